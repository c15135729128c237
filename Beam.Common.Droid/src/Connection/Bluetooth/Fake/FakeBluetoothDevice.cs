/*
 * Fixed-value Bluetooth device for the fake adapter: it reports Beam and telephony support,
 * equates IDs only with its constant address, and does no real I/O.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Beam.Common.Core.Connection.Bluetooth;

namespace Beam.Common.Droid.Connection.Bluetooth.Fake
{
    public class FakeBluetoothDevice : IBluetoothDevice, IDisposable
    {
        public string Name => "Fake device";

        public string Address => "Fake device adderess";

        public bool HasBeam => true;

        bool IBluetoothDevice.HasTelephonyService => true;

        public string RfcommServiceId => "Fake device RfcommServiceId";

        public Task<IBluetoothSocket> CreateRfcommSocketToServiceRecord(string uuid)
        {
            // Returns a null task rather than a task holding null, so awaiting the result throws a
            // NullReferenceException.
            return null;
        }

        public bool IsEqualRfcommDevice(string deviceId)
        {
            return this.Address == deviceId;
        }

        /// <summary>
        /// Completes at once and never looks at the token.
        /// </summary>
        public Task UpdateBluetoothDevice(CancellationToken token)
        {
            return Task.FromResult(true);
        }

        public void Dispose()
        {
        }
    }
}
