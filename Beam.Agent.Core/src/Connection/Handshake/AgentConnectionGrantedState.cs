/*
 * Handshake state the agent holds after the client has granted the connection. The only command it
 * accepts is a disconnect request, which the agent answers with DisconnectConfirmed before ending
 * in the terminate state.
 */
using System;

using Beam.Common.Core.Commands.Handshake;
using Beam.Common.Core.Connection;
using Beam.Common.Core.Connection.Bluetooth;
using Beam.Common.Core.Connection.Handshake;
using Beam.Common.Core.Logs;

namespace Beam.Agent.Core.Connection.Handshake
{
    public class AgentConnectionGrantedState : ProtocolStateBase
    {
        private readonly IBluetoothConnection _connection;
        
        public AgentConnectionGrantedState(
            ProtocolStateFactoryBase factory,
            ILogger logger,
            IBluetoothConnection connection)
            : base(factory, logger)
        {
            _connection = connection;
        }

        public override HandshakeState State
        {
            get { return HandshakeState.ConnectionGranted; }
        }

        /// <summary>
        /// Any other command throws ProtocolException. A successful confirmation and a failed one
        /// both lead to the terminate state, so a write error only changes what is logged.
        /// </summary>
        public override ProtocolStateBase GetNextState(HandshakeCommand command)
        {
            if (!command.IsDisconnectRequest)
            {
                throw new ProtocolException("Wrong command order! Expected command is 'DisconnectRequest'.");
            }

            Logger.Debug("AgentConnectionGrantedState -> Got disconnection request");

            try
            {
                Logger.Debug("AgentConnectionGrantedState -> Confirm disconnection");
                // Wait blocks until the write finishes, and a failed write surfaces as an
                // exception caught below.
                _connection.WriteAsync(HandshakeCommand.DisconnectConfirmed()).Wait();

                Logger.Debug("AgentConnectionGrantedState -> Disconnect from device");

                return StateFactory.GetTerminateState();
            }
            catch (Exception)
            {
                Logger.Debug("AgentConnectionGrantedState -> Exception while closing connection. ");
            }

            return StateFactory.GetTerminateState();
        }
    }
}
