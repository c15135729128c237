/*
 * Sends one text message through the Android SMS manager wrapper. It reports the resulting state
 * to the notification test manager and returns it to the caller as a SendSmsResult. Missing
 * permissions propagate as LackPermissionsException and skip the report. Every other exception is
 * logged and turned into SmsState.Exception.
 */
using System;
using System.Threading.Tasks;
using Beam.Common.Core.Logs;
using Beam.Common.Core.Sms;
using Beam.Common.Core.Connection.Handshake;
using Beam.Agent.Core.SelfTest;
using Beam.Common.Core;

namespace Beam.Agent.Core.SmsHandler
{
    public sealed class AgentSmsSender : IAgentSmsSender
    {
        private const string Tag = "AgentSmsSender";

        private readonly ILogger _logger;
        private readonly IAndroidSmsManagerWrapper _androidSmsManagerWrapper;
        private readonly INotificationTestManager _notificationTestManager;

        public AgentSmsSender(IAndroidSmsManagerWrapper androidSmsManagerWrapper, INotificationTestManager notificationTestManager, ILogger logger)
        {
            _androidSmsManagerWrapper = androidSmsManagerWrapper;
            _notificationTestManager = notificationTestManager;
            _logger = logger;
        }

        public async Task<SendSmsResult> SendSms(string phoneNumber, string body, int messageId)
        {
            // Stays Unknown only if the wrapper returns it; any failure becomes Exception.
            var state = SmsState.Unknown;
            try
            {
                state = await _androidSmsManagerWrapper.SendTextMessage(phoneNumber, body, messageId);
            }
            catch (LackPermissionsException)
            {
                // The exception is rethrown unchanged so the caller can react to missing
                // permissions; nothing is reported to the test manager in this case.
                throw;
            }
            catch (Exception e)
            {
                state = SmsState.Exception;
                _logger.Warning("AgentSmsSender -> Not able to put sms into queue. "+e.Message);
            }

            // This runs for both a wrapper result and the Exception state.
            _notificationTestManager.SendSmsResult(state);

            return new SendSmsResult(phoneNumber, state);
        }
    }
}
