/*
 * Adds an RFCOMM service id, the underlying Bluetooth device and an async refresh to device
 * information, and makes descriptions comparable with each other.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Beam.Common.Core.Connection.Bluetooth;

namespace Beam.Common.Core.Connection
{
    public interface IDeviceDescription : IDeviceInformation, IComparable<IDeviceDescription>
    {
        string RfcommServiceId { get; }

        IBluetoothDevice Device { get; }

        Task UpdateDevice(CancellationToken token);
    }
}
