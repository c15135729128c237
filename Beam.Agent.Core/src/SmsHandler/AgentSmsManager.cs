/*
 * Relays phone SMS/MMS events to the connected client over the Bluetooth connection. The
 * constructor subscribes to the notifier's received and sent events, so relaying starts as soon as
 * an instance exists; nothing here unsubscribes. A received message is first counted in metrics
 * and then written as an SmsReceivedRequest. A send-status change is written as an
 * SmsStatusChangedRequest. Both handlers catch every exception: communication failures are logged
 * at info level and anything else as an error.
 */
using Beam.Common.Core.Connection.Bluetooth;
using Beam.Common.Core.Logs;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Beam.Common.Core.Commands.Sms;
using Beam.Common.Core.Connection;

namespace Beam.Agent.Core.SmsHandler
{
    public class AgentSmsManager
    {
        private readonly ILogger _logger;
        private readonly IMetrics _metrics;
        private readonly IBluetoothConnection _connection;
        private readonly ISmsNotifier _smsNotifier;

        public AgentSmsManager(IBluetoothConnection connection, ISmsNotifier smsNotifier, ILogger logger, IMetrics metrics)
        {
            _logger = logger;
            _metrics = metrics;
            _connection = connection;
            _smsNotifier = smsNotifier;
            _smsNotifier.SmsReceived += OnSmsReceived;
            _smsNotifier.SmsSent += OnSmsSent;
        }

        /// <summary>
        /// The handler must be async void to match the event signature, so the try/catch is the
        /// only place a failed write can be handled; nothing outside can observe it.
        /// </summary>
        private async void OnSmsReceived(object sender, SmsResultEventArgs e)
        {
            _logger.Info("AgentSmsManager -> Received new SMS/MMS. Send it to the Client");
            try
            {
                // Metrics are tracked before the write, so the count is recorded even when the
                // client cannot be reached.
                TrackMessageReceived(e);
                await _connection.WriteAsync(new SmsReceivedRequest { Body = e.Body, PhoneNumber = e.PhoneNumber, MessageId = e.MessageId }).ConfigureAwait(false);
            }
            catch (CommunicationException ce)
            {
                _logger.Info($"AgentSmsManager -> Failed to notify client about incoming SMS/MMS, CommunicationException: {ce.Message}");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "AgentSmsManager -> Unexpected exception while notifying client about incoming sms");
            }
        }

        private void TrackMessageReceived(SmsResultEventArgs e)
        {
            if (e.IsSms)
            {
                // The tag records whether the channel was open when the message arrived, as "true"
                // or "false" lowercased from bool.ToString.
                _metrics.Track("sms.received", new Dictionary<string, string> { { "connected.to.client", _connection.IsChannelOpen.ToString().ToLower() } });
            }
            else
            {
                _metrics.Track("mms.received", new Dictionary<string, string> { { "connected.to.client", _connection.IsChannelOpen.ToString().ToLower() } });
            }
        }

        private async void OnSmsSent(object sender, SmsResultEventArgs e)
        {
            _logger.Info("AgentSmsManager -> Sent sms SMS/MMS status changed. Send it to the Client");
            try
            {
                // SendState carries the send result as its integer enum value.
                await _connection.WriteAsync(new SmsStatusChangedRequest { PhoneNumber = e.PhoneNumber, SendState = (int)e.SmsSentResult }).ConfigureAwait(false);
            }
            catch (CommunicationException ce)
            {
                _logger.Info($"AgentSmsManager -> Failed to notify client about sent SMS, CommunicationException: {ce.Message}");
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "AgentSmsManager -> Unexpected exception while notifying client about sent sms");
            }
        }
    }
}
