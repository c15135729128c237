/*
 * Adapts an Android Bluetooth server socket to the shared IBluetoothServerSocket interface. Each
 * accepted connection is wrapped in a BluetoothSocketWrapper. Dispose closes the socket and drops
 * the reference, so no other member may be called afterwards.
 */
using System;
using System.Threading.Tasks;
using Beam.Common.Core.Connection.Bluetooth;

namespace Beam.Common.Droid.Connection.Bluetooth
{
    public class BluetoothServerSocketWrapper : IBluetoothServerSocket, IDisposable
    {
        public BluetoothServerSocketWrapper(Android.Bluetooth.BluetoothServerSocket serverSocket)
        {
            _serverSocket = serverSocket;
        }

        public Task<IBluetoothSocket> AcceptAsync()
        {
            // Accept blocks until a client connects, so it runs on a thread-pool thread to keep
            // the caller free. Close from another thread ends the wait with a fault.
            return Task.Run<IBluetoothSocket>(() =>
            {
                var socket = _serverSocket.Accept();
                return new BluetoothSocketWrapper(socket);
            });
        }

        public void Close()
        {
            _serverSocket.Close();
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
                // Close errors are swallowed so that Dispose never throws, even on a socket that
                // is already closed.
                try
                {
                    _serverSocket.Close();
                }
                catch
                {
                }

                _serverSocket = null;
            }

            _isDisposed = true;
        }

        private Android.Bluetooth.BluetoothServerSocket _serverSocket;
        private bool _isDisposed = false;
    }
}
