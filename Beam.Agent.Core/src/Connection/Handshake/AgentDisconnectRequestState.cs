/*
 * State that waits for the client to confirm a disconnect the agent asked for. DisconnectConfirmed
 * leads to the terminate state, and any other command throws ProtocolException.
 */
using Beam.Common.Core.Commands.Handshake;
using Beam.Common.Core.Connection;
using Beam.Common.Core.Connection.Handshake;
using Beam.Common.Core.Logs;

namespace Beam.Agent.Core.Connection.Handshake
{
    public class AgentDisconnectRequestState : ProtocolStateBase
    {
        public AgentDisconnectRequestState(ProtocolStateFactoryBase factory, ILogger logger)
            : base(factory, logger)
        {
        }

        public override HandshakeState State
        {
            get { return HandshakeState.WaitForConnectionRequestResponse; }
        }

        /// <summary>
        /// Nothing is written back here; the confirmation alone ends the exchange.
        /// </summary>
        public override ProtocolStateBase GetNextState(HandshakeCommand command)
        {
            if (!command.IsDisconnectConfirmed)
            {
                throw new ProtocolException("Wrong command order! Expected command is 'DisconnectConfirmed'.");
            }

            Logger.Debug("AgentConnectionGrantedState -> Disconnection confirmed. Disconnect!");

            return StateFactory.GetTerminateState();
        }
    }
}
