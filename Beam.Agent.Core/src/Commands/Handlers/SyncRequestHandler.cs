using System;
using System.Threading.Tasks;
using Beam.Agent.Core.Connection.Bluetooth;
using Beam.Agent.Core.SmsHandler;
using Beam.Common.Core.Commands;
using Beam.Common.Core.Commands.Sync;
using Beam.Common.Core.Connection;
using Beam.Common.Core.Logs;

namespace Beam.Agent.Core.Commands.Handlers
{
    /// <summary>
    /// Answers sync requests from the paired client; each request gets exactly one response
    /// carrying the request's CommandId so the client can match it.
    /// </summary>
    public class SyncRequestHandler : AgentCommandHandlerBase<StartSyncResponse>
    {
        private readonly ISyncManager _syncManager;
        private readonly ILogger _logger;
        private readonly IAgentConnectionManager _connectionManager;

        public SyncRequestHandler(ISyncManager syncManager, IAgentConnectionManager connectionManager, ILogger logger, IAgentApplicationSettings settings) 
            : base(logger, connectionManager, settings)
        {
            _syncManager = syncManager;
            _connectionManager = connectionManager;
            _logger = logger;
        }

        public override CommandHandlerType Type { get { return CommandHandlerType.Permanent; } }

        public override bool CanExecute(Packet packet)
        {
            return packet is SyncRequest;
        }

        /// <summary>
        /// A reply for a failure other than missing permissions marks the operation failed, so
        /// the client does not take it for an empty result.
        /// </summary>
        protected override StartSyncResponse GetDefaultResponseOnError(Packet packet, bool noPermissions)
        {
            var response = base.GetDefaultResponseOnError(packet, noPermissions);
            response.OperationFailed = !noPermissions;
            return response;
        }

        protected override async Task OnExecute(Packet packet)
        {
            var request = (SyncRequest) packet;

            // An initial request gets the conversation list; any other request is read as a
            // request for one conversation's messages.
            if (request.IsInitialRequest)
            {
                await GetAllConversations(packet);
            }
            else
            {
                // ConversationId is read with .Value, so a non-initial request without a
                // conversation id throws InvalidOperationException here.
                await GetConversation(packet, request);
            }
        }

        private async Task GetAllConversations(Packet packet)
        {
            try
            {
                _logger.Info("SyncRequestHandler -> Initial synchronization request. Collect all conversations.");

                // ConfigureAwait(false) lets the rest run off the captured context; nothing below
                // depends on the UI thread.
                var conversations = await _syncManager.GetConversations().ConfigureAwait(false);

                _logger.Info("SyncRequestHandler -> Read all conversations succeeded");

                await _connectionManager.WriteCommand(new StartSyncResponse
                {
                    RequestId = packet.CommandId,
                    Conversations = conversations,
                    OperationFailed = conversations == null
                }).ConfigureAwait(false);
            }
            catch (CommunicationException ex)
            {
                _logger.Info("SyncRequestHandler -> Failed to process GetAllConversations request. " + ex.Message);
            }
        }

        private async Task GetConversation(Packet packet, SyncRequest request)
        {
            try
            {
                _logger.Info(string.Format("SyncRequestHandler -> Get request for reading messages and conversation details. ConvId='{0}', LastSyncDate='{1}'", request.ConversationId.Value, request.LastSyncDate));

                var convAndMessages = await _syncManager.GetConversation(request.ConversationId.Value, request.LastSyncDate).ConfigureAwait(false);
                
                _logger.Info("SyncRequestHandler -> Read messages and detailed conversation information succeeded");

                await _connectionManager.WriteCommand(new SyncConversationResponse
                {
                    RequestId = packet.CommandId,
                    Conversation = convAndMessages != null
                            ? convAndMessages.Item1
                            : null,
                    Messages = convAndMessages != null
                            ? convAndMessages.Item2
                            : null,
                    OperationFailed = convAndMessages == null
                });
            }
            catch (CommunicationException ex)
            {
                _logger.Info("SyncRequestHandler -> Failed to process GetConversation request. " + ex.Message);
            }
        }
    }
}
