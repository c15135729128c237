using System;
using System.Threading.Tasks;
using System.Threading;
using Android.Bluetooth;
using Beam.Common.Core.Connection.Bluetooth;

namespace Beam.Common.Droid.Connection.Bluetooth
{
    /// <summary>
    /// Wraps a platform device; after Dispose the device is null and the members throw.
    /// </summary>
    public class BluetoothDeviceWrapper : IBluetoothDevice, IDisposable
    {
        private BluetoothDevice _device;
        private bool _isDisposed;

        public BluetoothDeviceWrapper(BluetoothDevice device)
        {
            _device = device;
        }

        public string Name
        {
            get { return _device.Name; }
        }

        public string Address
        {
            get { return _device.Address; }
        }

        public string RfcommServiceId
        {
            // The address is used as the service id, so comparing ids is comparing addresses.
            get { return _device.Address; }
        }

        public bool HasBeam
        {
            get { return true; }
        }

        bool IBluetoothDevice.HasTelephonyService
        {
            get
            {
                var bluetoothClass = _device.BluetoothClass;
                // BluetoothClass can be null for some devices; such a device reports no telephony.
                return bluetoothClass != null && bluetoothClass.HasService(ServiceClass.Telephony);
            }
        }

        public bool IsEqualRfcommDevice(string deviceId)
        {
            return deviceId == Address;
        }

        public Task UpdateBluetoothDevice(CancellationToken token)
        {
            // Already complete, since the platform device needs no refresh.
            return Task.FromResult(true);
        }

        public Task<IBluetoothSocket> CreateRfcommSocketToServiceRecord(string uuid)
        {
            // Only creates the socket; connecting to it is left to the caller.
            var u = Java.Util.UUID.FromString(uuid);
            var socket = _device.CreateRfcommSocketToServiceRecord(u);
            IBluetoothSocket result = new BluetoothSocketWrapper(socket);
            return Task.FromResult(result);
        }

        /// <summary>
        //  Implements IDisposable interface pattern to guarantee deterministic resource clean up.
        /// </summary>
        /// <param name="disposing">Sets to true to clean all managed and unmanaged resources. Sets to false to clean only unmanaged resources.</param>
        protected void Dispose(bool disposing)
        {
            if (_isDisposed)
                return;

            if (disposing)
            {
                // A failure while disposing the native object is ignored so that the wrapper still
                // ends up disposed.
                try
                {
                    _device.Dispose();
                }
                catch
                {
                }

                _device = null;
            }

            _isDisposed = true;
        }

        /// <summary>
        //  Clean up resources associated with this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
