/*
 * Takes incoming packets through PackageReceived and exposes the handshake state the connection
 * has reached.
 */
using Beam.Common.Core.Connection.Handshake;
using Beam.Common.Core.Commands;

namespace Beam.Common.Core.Connection
{
    public interface IProtocolHandlerService
    {
        HandshakeState CurrentConnectionState { get; }

        void PackageReceived(Packet command);
    }
}
