/*
 * Event arguments carrying one IDeviceDescription that is set by the constructor and read-only
 * from outside.
 */
using System;

namespace Beam.Common.Core.Connection.Bluetooth
{
	public class DeviceFoundEventArgs : EventArgs
	{

		public DeviceFoundEventArgs(IDeviceDescription deviceDescription)
		{
			DeviceDescription = deviceDescription;
		}

		public IDeviceDescription DeviceDescription { get; private set; }
	}
}
