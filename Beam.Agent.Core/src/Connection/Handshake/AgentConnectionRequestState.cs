/*
 * State the agent enters after sending its own connection request, while it waits for the client's
 * answer. ConnectionGranted logs the client's app name against this agent's version and moves to
 * the connection-granted state. ConnectionRejected throws IncompatibleVersionException built from
 * the command and the agent's version, and any other command throws ProtocolException.
 */
using System;

using Beam.Agent.Core;
using Beam.Common.Core.Commands.Handshake;
using Beam.Common.Core.Connection;
using Beam.Common.Core.Connection.Handshake;
using Beam.Common.Core.Logs;

namespace Beam.Agent.Core.Connection.Handshake
{
    public class AgentConnectionRequestState : ProtocolStateBase
    {
        /// <summary>
        /// Agent version captured when the factory creates this state; it is used in the log text
        /// and in the incompatibility exception.
        /// </summary>
        private readonly Version _currentVersion;
        private readonly IAgentApplicationSettings _settings;

        public AgentConnectionRequestState(
                ProtocolStateFactoryBase factory,
                ILogger logger,
                Version currentVersion,
                IAgentApplicationSettings settings)
            : base(factory, logger)
        {
            _currentVersion = currentVersion;
            _settings = settings;
        }

        public override HandshakeState State
        {
            get { return HandshakeState.WaitForConnectionRequestResponse; }
        }

        public override ProtocolStateBase GetNextState(HandshakeCommand command)
        {
            if (command.IsConnectionRejected)
            {
                Logger.Warning(string.Format(
                    "AgentConnectionRequestState -> Got ConnectionRejected response. Current version '{0}', required version '{1}' Disconnecting.",
                    _currentVersion,
                    command.RequiredVersion));
                throw new IncompatibleVersionException(command, _currentVersion);      
            }
            
            if (command.IsConnectionGranted)
            {
                Logger.Info("AgentConnectionGrantedState -> Got ConnectionGranted response");
                // Records the client's app name with a label; for agent version 1.2.0 the label
                // reads 'Beam Agent v1.2.0'.
                Logger.IdentifyUser(command.AppName, string.Format("Beam Agent v{0}", _currentVersion));
                return StateFactory.GetConnectionGrantedState();
            }

            throw new ProtocolException("Wrong command order! Expected commands are 'ConnectionRejected' or 'ConnectionGranted'.");
        }
    }
}
