using System;
using System.IO;
using System.Threading.Tasks;
using Beam.Common.Core.Connection.Bluetooth;

namespace Beam.Common.Droid.Connection.Bluetooth
{
    /// <summary>
    /// Adapts an Android Bluetooth socket to IBluetoothSocket, forwarding streams, connect and
    /// close to the wrapped socket. Dispose closes it and clears the reference, after which every
    /// member would throw a NullReferenceException.
    /// </summary>
    public class BluetoothSocketWrapper : IBluetoothSocket, IDisposable
    {
        public BluetoothSocketWrapper(Android.Bluetooth.BluetoothSocket socket)
        {
            _socket = socket;
        }

        public System.IO.Stream InputStream => _socket.InputStream;

        public System.IO.Stream OutputStream => _socket.OutputStream;

        /// <summary>
        /// A new BluetoothDeviceWrapper is created on each read, so two reads give distinct wrapper
        /// objects for the same device.
        /// </summary>
        public IBluetoothDevice RemoteDevice
        {
            get
            {
                Android.Bluetooth.BluetoothDevice remoteDevice = _socket.RemoteDevice;
                return new BluetoothDeviceWrapper(remoteDevice);
            }
        }

        public Task ConnectAsync()
        {
            return _socket.ConnectAsync();
        }

        public void Close()
        {
            _socket.Close();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected void Dispose(bool disposing)
        {
            if (_isDisposed)
            {
                return;
            }

            if (disposing)
            {
                // Close errors are swallowed so that Dispose never throws, even if the socket was
                // already closed through Close.
                try
                {
                    _socket.Close();
                }
                catch
                {
                }
                _socket = null;
            }

            _isDisposed = true;
        }

        private Android.Bluetooth.BluetoothSocket _socket;
        private bool _isDisposed = false;
    }
}
