/*
 * Represents the final handshake state: it reports HandshakeState.Terminate and rejects every
 * further command by throwing ProtocolException, so once a handshake reaches this state no command
 * can advance it.
 */
using Beam.Common.Core.Commands.Handshake;
using Beam.Common.Core.Logs;

namespace Beam.Common.Core.Connection.Handshake
{
    public class ConnectionTerminateState : ProtocolStateBase
    {
        public ConnectionTerminateState (ProtocolStateFactoryBase stateFactory, ILogger logger) : base (stateFactory, logger)
        {
        }

        public override HandshakeState State
        {
            get
            {
                return HandshakeState.Terminate;
            }
        }

        public override ProtocolStateBase GetNextState(HandshakeCommand command)
        {
            throw new ProtocolException("Wrong command order! Can't receive command when in the 'Terminate' state!");
        }
    }
}
