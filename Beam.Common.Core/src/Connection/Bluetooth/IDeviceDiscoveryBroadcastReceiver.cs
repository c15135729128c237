/*
 * Raises events for discovery start, found devices with DeviceFoundEventArgs, and discovery end,
 * with paired calls to register and unregister.
 */
using System;

namespace Beam.Common.Core.Connection.Bluetooth
{
    public interface IDeviceDiscoveryBroadcastReceiver
    {
        #region Events

        event EventHandler DeviceDiscoveryStartedEvent;

        event EventHandler<DeviceFoundEventArgs> DeviceFoundEvent;

        event EventHandler DeviceDiscoveryFinishedEvent;

        #endregion

        #region Methods

        void RegisterBroadcastReceiver();

        void UnRegisterBroadcastReceiver();

        #endregion

    }
}
