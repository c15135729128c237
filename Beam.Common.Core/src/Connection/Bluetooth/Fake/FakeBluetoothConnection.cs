/*
 * Stands in for a Bluetooth connection that has no socket: opening it starts a simulated
 * handshake, and writes are answered locally instead of being sent. A written handshake command
 * goes to a FakeHandshakeManager, which replies through FirePacketReceived. Written sync responses
 * come back as received packets after a short delay. It also listens to the adapter's status event
 * and reports a lost connection when the adapter turns off, and Dispose detaches that handler.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Beam.Common.Core.Commands;
using Beam.Common.Core.Commands.Handshake;
using Beam.Common.Core.Commands.Sync;
using Beam.Common.Core.Connection.Handshake;

namespace Beam.Common.Core.Connection.Bluetooth.Fake
{
    public class FakeBluetoothConnection : IBluetoothConnection, IFakeConnection
    {
        private readonly FakeHandshakeManager _handshakeManager;
        private readonly IBluetoothAdapterWrapper _adapter;

        public FakeBluetoothConnection(IApplicationVersion appVersion, IBluetoothAdapterWrapper adapter)
        {
            // The direct cast throws InvalidCastException unless the adapter also implements
            // IFakeBluetoothAdapter.
            var fakeAdapter = (IFakeBluetoothAdapter)adapter;
            fakeAdapter.BluetoothStatusChanged += FakeAdapter_BluetoothStatusChanged;

            _adapter = adapter;
            _handshakeManager = new FakeHandshakeManager(appVersion, this);
        }

        public event EventHandler OnConnectionLost;
        public event EventHandler<CommunicationPackageEventArgs> OnReceivePacket;

        public DateTime LastReceivedPacketTime { get; }

        public bool IsChannelOpen => true;

        public bool OpenChannel(IBluetoothSocket socket, CancellationToken token)
        {
            // The socket and token are not used; success is reported at once, and the simulated
            // connection request arrives about a second later.
            _handshakeManager.StartHandshake();
            return true;
        }

        public Task WriteAsync(Packet command)
        {
            if (command is HandshakeCommand)
            {
                _handshakeManager.OnHandshakePacket((HandshakeCommand) command);
            }

            // These responses are looped back as received packets about 100 ms later, so the app's
            // own handlers receive what it wrote.
            if (command is SyncConversationResponse ||
               command is StartSyncResponse)
            {
                Task.Run(() =>
                {
                    return Task
                            .Delay(100)
                            .ContinueWith(t => FirePacketReceived(command));
                });
            }
            
            // Completes at once, before any delayed echo has fired.
            return Task.FromResult(true);
        }

        public void ConnectionVerified(CancellationToken token)
        {
            
        }

        public void Close()
        {
        }
        
        public void FirePacketReceived(Packet packet)
        {
            FireReceivePacket(new CommunicationPackageEventArgs(packet));
        }

        public void Dispose()
        {
            ((IFakeBluetoothAdapter)_adapter).BluetoothStatusChanged -= FakeAdapter_BluetoothStatusChanged;
        }

        public Task WriteAsync(Packet command, CancellationToken token)
        {
            return WriteAsync(command);
        }

        protected virtual void FireConnectionLost(EventArgs e)
        {
            var handler = OnConnectionLost;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        protected virtual void FireReceivePacket(CommunicationPackageEventArgs e)
        {
            var handler = OnReceivePacket;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        /// <summary>
        /// Only a change to disabled is reported, with event args that describe a move from
        /// Connecting to Disconnected and carry no device.
        /// </summary>
        private void FakeAdapter_BluetoothStatusChanged()
        {
            if (!_adapter.IsEnabled)
            {
                FireConnectionLost(new ConnectionStateEventArgs(null, DeviceConnectionState.Connecting,
                    DeviceConnectionState.Disconnected));
            }
        }
    }
}
