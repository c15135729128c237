/*
 * Fake server socket whose accept completes only when CompleteIncomingConnection is called.
 */
using System;
using System.Threading.Tasks;
using Beam.Common.Core.Connection.Bluetooth;

namespace Beam.Common.Droid.Connection.Bluetooth.Fake
{
    public class FakeBluetoothServerSocket : IBluetoothServerSocket, IDisposable
    {
        public FakeBluetoothServerSocket()
        {
            _incomingConnection = new TaskCompletionSource<IBluetoothSocket>();
        }

        public Task<IBluetoothSocket> AcceptAsync()
        {
            // Every call before Close returns the same task, so all waiters get the same fake
            // socket.
            return _incomingConnection.Task;
        }

        public void Close()
        {
            // Swaps in a fresh pending source; tasks already returned stay as they were, and later
            // accepts wait for a new completion.
            _incomingConnection = new TaskCompletionSource<IBluetoothSocket>();
        }

        public void Dispose()
        {
        }

        public void CompleteIncomingConnection()
        {
            // TrySetResult makes repeat calls no-ops until Close resets the source.
            _incomingConnection.TrySetResult(new FakeBluetoothSocket());
        }

        private TaskCompletionSource<IBluetoothSocket> _incomingConnection;
    }
}
