/*
 * Reports a device's move from one connection state to another to event handlers, holding the
 * device and both the old and new state, all fixed at construction.
 */
using System;

namespace Beam.Common.Core.Connection
{
    public class ConnectionStateEventArgs : EventArgs
    {
        public ConnectionStateEventArgs (IDeviceDescription device, DeviceConnectionState oldConnectionState, DeviceConnectionState newConnectionState)
        {
            Device = device;
            NewConnectionState = newConnectionState;
            OldConnectionState = oldConnectionState;
        }

        public string DeviceName
        {
            get
            {
                // Yields an empty string instead of throwing when the device is null.
                return Device == null ? string.Empty : Device.Name;
            }
        }

        public IDeviceDescription Device { get; private set; }

        public DeviceConnectionState NewConnectionState { get; private set; }

        public DeviceConnectionState OldConnectionState { get; private set; }
    }
}
