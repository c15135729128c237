/*
 * Describes a remote device by name, address and RFCOMM service id, with Beam and
 * telephony-service flags, and can open an RFCOMM socket for a UUID, compare itself to a device
 * id, and refresh asynchronously.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Beam.Common.Core.Connection;

namespace Beam.Common.Core.Connection.Bluetooth
{
    public interface IBluetoothDevice : IDisposable
    {
        #region Properties

        string Name { get; }

        string Address { get; }

        string RfcommServiceId { get; }

        bool HasBeam { get; }

        bool HasTelephonyService { get; }

        #endregion

        #region Method

        Task<IBluetoothSocket> CreateRfcommSocketToServiceRecord(string uuid);
        bool IsEqualRfcommDevice(string deviceId);
        Task UpdateBluetoothDevice(CancellationToken token);

        #endregion

    }
}
