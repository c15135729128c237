/*
 * Serves SMS send requests from the client. OnExecute passes the request's fields to SendSmsAsync,
 * which gets a sender from the factory and sends the message to the GSM network. It then writes a
 * SendSmsResponse, tagged with the request's CommandId, over the connection, but only while the
 * Bluetooth channel is open. When the base class builds an error response for missing permissions,
 * GetDefaultResponseOnError marks that response MissingSendPermission.
 */
using System;
using System.Threading.Tasks;
using Beam.Agent.Core.Connection.Bluetooth;
using Beam.Agent.Core.SmsHandler;
using Beam.Common.Core.Commands;
using Beam.Common.Core.Commands.Sms;
using Beam.Common.Core.Logs;
using Beam.Common.Core.Sms;

namespace Beam.Agent.Core.Commands.Handlers
{
    public class SendSmsRequestHandler : AgentCommandHandlerBase<SendSmsResponse>
    {
        private readonly IAgentSmsSenderFactory _agentSmsSenderFactory;
        private readonly IAgentConnectionManager _connectionManager;
        private readonly ILogger _logger;
        private readonly IMetrics _metrics;

        public SendSmsRequestHandler(
            IAgentSmsSenderFactory agentSmsSenderFactory, 
            IAgentConnectionManager connectionManager,
            ILogger logger,
            IMetrics metrics,
            IAgentApplicationSettings settings)
            : base(logger, connectionManager, settings)
        {
            _agentSmsSenderFactory = agentSmsSenderFactory;
            _connectionManager = connectionManager;
            _logger = logger;
            _metrics = metrics;
        }

        public override CommandHandlerType Type => CommandHandlerType.Permanent;

        public override bool CanExecute(Packet packet)
        {
            return packet is SendSmsRequest;
        }

        protected override async Task OnExecute(Packet packet)
        {
            // The cast holds only for packets that passed CanExecute; any other packet type would
            // throw InvalidCastException here.
            var request = (SendSmsRequest)packet;

            // The packet's CommandId goes through to the response as its RequestId.
            await SendSmsAsync(request.MessageId, request.Recipient, request.Body, packet.CommandId);
        }

        /// <summary>
        /// Only the noPermissions case changes the base response; every other error keeps the base
        /// class's default unchanged.
        /// </summary>
        protected override SendSmsResponse GetDefaultResponseOnError(Packet packet, bool noPermissions)
        {
            var response = base.GetDefaultResponseOnError(packet, noPermissions);
            if (noPermissions)
            {
                response.SendState = SendSmsState.MissingSendPermission;
            }

            return response;
        }

        /// <summary>
        /// Returns true only when a response was written and WriteCommand reported success, and
        /// false when the channel was closed.
        /// </summary>
        private async Task<bool> SendSmsAsync(int messageId, string recipient, string body, string commandId)
        {
            _logger.Info("SendSmsRequestHandler -> SendSmsAsync");
            _metrics.Track("send.sms.request");

            // The send is awaited before any reply is tried, so the response always carries the
            // final SendSmsResult.
            var result = await SendSmsToGsmNetwork(messageId, recipient, body)
                .ConfigureAwait(false);

            return await SendSmsSentResultToClient(result, commandId)
                .ConfigureAwait(false);
        }

        private Task<SendSmsResult> SendSmsToGsmNetwork(int messageId, string recipient, string body)
        {
            _logger.Info("SendSmsRequestHandler -> Sending sms to gsm network");

            // A new sender is created for every request.
            var sender = _agentSmsSenderFactory.CreateAgentSmsSender();
            return sender.SendSms(recipient, body, messageId);
        }

        private async Task<bool> SendSmsSentResultToClient(SendSmsResult result, string commandId)
        {
            // With the channel closed, the result is logged and dropped, not queued for later.
            if (_connectionManager.BluetoothConnection.IsChannelOpen)
            {
                return await _connectionManager.WriteCommand(new SendSmsResponse(result)
                {
                    RequestId = commandId
                }).ConfigureAwait(false);
            }

            _logger.Info("SendSmsRequestHandler -> Bluetooth channel not open, failed to write response");
            return false;
        }
    }
}
