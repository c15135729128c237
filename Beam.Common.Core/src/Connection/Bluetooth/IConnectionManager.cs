/*
 * Exposes the current connection's state, device description, device name and
 * IBluetoothConnection, and raises events on connection-state changes and incompatible remote
 * versions, which carry a VersionValidationResult.
 */
using System;
using Beam.Common.Core.Connection.Handshake;

namespace Beam.Common.Core.Connection.Bluetooth
{
    public interface IConnectionManager
    {
        #region Events

        event EventHandler<ConnectionStateEventArgs> ConnectionStateChanged;

        event EventHandler<VersionValidationResult> IncompatibleDeviceVersion;

        #endregion

        #region Properties

        DeviceConnectionState ConnectionState { get; }

        IDeviceDescription ConnectedDevice { get; }

        string ConnectedDeviceName { get; }

        IBluetoothConnection BluetoothConnection { get; }

        #endregion

    }
}
