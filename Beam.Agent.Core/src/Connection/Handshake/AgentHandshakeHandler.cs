/*
 * Agent handshake handler that, when a handshake starts, passes the caller's cancellation token to
 * the base class's StartConnectionCancellationSpotter and leaves everything else, including the
 * timeout, to HandshakeHandlerBase.
 */
using System.Threading;

using Beam.Common.Core.Connection.Bluetooth;
using Beam.Common.Core.Connection.Handshake;
using Beam.Common.Core.Logs;

namespace Beam.Agent.Core.Connection.Handshake
{
    public class AgentHandshakeHandler : HandshakeHandlerBase
    {
        public AgentHandshakeHandler(ILogger logger, ProtocolStateFactoryBase factory, int handshakeTimeout) 
            : base(logger, factory, handshakeTimeout)
        {
        }

        protected override void OnHandshakeStart(IBluetoothConnection connection, CancellationToken token)
        {
            StartConnectionCancellationSpotter(token);
        }
    }
}
