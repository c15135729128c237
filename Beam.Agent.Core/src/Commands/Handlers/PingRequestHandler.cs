/*
 * Answers each ping packet by writing a PingResponse back through the agent connection manager.
 * The response's RequestId is set to the ping's CommandId, which lets the sender pair the reply
 * with its request.
 */
using Beam.Agent.Core.Connection.Bluetooth;
using Beam.Common.Core.Commands;
using Beam.Common.Core.Commands.Connection;
using Beam.Common.Core.Logs;
using System.Threading.Tasks;

namespace Beam.Agent.Core.Commands.Handlers
{
    public class PingRequestHandler : AgentCommandHandlerBase<PingResponse>
    {
        private readonly IAgentConnectionManager _connectionManager;
        public PingRequestHandler(
            IAgentConnectionManager connectionManager,
            ILogger logger,
            IAgentApplicationSettings settings)
            : base(logger, connectionManager, settings)
        {
            _connectionManager = connectionManager;
        }

        public override CommandHandlerType Type => CommandHandlerType.Permanent;

        public override bool CanExecute(Packet packet)
        {
            // Only PingRequest packets are accepted; any other packet type is left for other
            // handlers.
            return packet is PingRequest;
        }

        protected override async Task OnExecute(Packet packet)
        {
            // The write is awaited, so OnExecute finishes only after the connection manager's
            // WriteCommand task completes.
            await _connectionManager.WriteCommand(new PingResponse
            {
                // return this back to the client so we can get a round trip time for how long
                // the request took
                RequestId = packet.CommandId
            })
                .ConfigureAwait(false);
        }
    }
}
