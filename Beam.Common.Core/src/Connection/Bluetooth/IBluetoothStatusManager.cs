/*
 * Reports the local Bluetooth state, covering whether it is enabled, whether an adapter exists,
 * the device name and visibility, and raises events on status or visibility changes, alongside
 * Initialize, UnInitialize and ToggleBluetooth.
 */
using System;

namespace Beam.Common.Core.Connection.Bluetooth
{
    public interface IBluetoothStatusManager
    {
        #region Events

        event EventHandler BluetoothStatusChangedEvent;

        event EventHandler VisibilityStateChangedEvent;

        #endregion

        #region Properties

        bool IsEnabled { get; }

        bool HasAdapter { get; }

        string BluetoothDeviceName { get; }

        BluetoothVisibilityState VisibilityState { get; }

        #endregion

        #region Method

        void EnableVisibility(int visibilityTimeout);

        void Initialize();

        void UnInitialize();

        void ToggleBluetooth();

        #endregion
    }

}
