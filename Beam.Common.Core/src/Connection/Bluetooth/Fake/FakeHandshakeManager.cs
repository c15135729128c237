/*
 * Simulates the device side of the handshake for a fake connection. StartHandshake makes the
 * device send a connection request after about one second. When the app then writes its own
 * connection request, OnHandshakePacket answers with a connection-granted packet about 100 ms
 * later. Every reply is delivered by calling FirePacketReceived on the connection, as if it came
 * from the device.
 */
using System.Threading.Tasks;
using Beam.Common.Core.Commands;
using Beam.Common.Core.Commands.Handshake;
using Beam.Common.Core.Connection.Handshake;
using Beam.Common.Core.Logs;

namespace Beam.Common.Core.Connection.Bluetooth.Fake
{
    public class FakeHandshakeManager
    {
        private readonly IApplicationVersion _appVersion;
        private readonly IFakeConnection _connection;

        public FakeHandshakeManager(IApplicationVersion appVersion, IFakeConnection connection)
        {
            _connection = connection;
            _appVersion = appVersion;
            IsConnected = false;
        }

        public bool IsConnected { get; set; }

        public void StartHandshake()
        {
            Task.Delay(1000).ContinueWith(
                t =>
                    _connection.FirePacketReceived(
                        HandshakeCommand.ConnectionRequest(_appVersion.MinimumSupported, _appVersion.MinimumSupported, string.Empty,
                            string.Empty, 1)));
        }

        public void OnHandshakePacket(HandshakeCommand command)
        {
            if (command.IsConnectionRequest)
            {
                WritePacket(HandshakeCommand.ConnectionGranted(string.Empty, string.Empty));
                // Set at once, before the delayed grant packet has been delivered.
                IsConnected = true;
            }
        }

        private void WritePacket(Packet packet)
        {
            Task.Delay(100).ContinueWith(t => { _connection.FirePacketReceived(packet); });
        }
    }
}
