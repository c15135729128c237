using System;
using System.Threading;

namespace Beam.Common.Core.Connection
{
    public class DeviceDescriptionEventArgs : EventArgs
    {
        public DeviceDescriptionEventArgs (IDeviceDescription device, CancellationToken token)
        {
            Device = device;
            Token = token;
        }

        public string DeviceName
        {
            get
            {
                return Device == null ? string.Empty : Device.Name;
            }
        }

        public IDeviceDescription Device { get; private set; }

        /// <summary>
        /// Gets the token that can be used to indicate whether server cancellation was requested.
        /// </summary>
        public CancellationToken Token { get; }
    }
}
