using Android.App;
using Android.Content;
using AndroidX.Core.Content;
using Beam.Common.Core.Logs;
using Beam.Agent.Core.SmsHandler;
using Beam.Common.Core.Utilities;
using Beam.Common.Core.Sms;

namespace Beam.Agent.Droid.SmsHandler
{
    /// <summary>
    /// Turns the SMS_SENT result broadcast into a result on the sending queue, keyed by the
    /// "MessageId" extra.
    /// </summary>
    [BroadcastReceiver(Exported = false)]
    public class SmsSentReceiver : BroadcastReceiver, IBroadcastReceiver
    {
        /// <summary>
        /// Static, so the last Init call sets the logger for every instance; the null-conditional
        /// calls cover OnReceive running before Init.
        /// </summary>
        private static ILogger _logger;
        private bool _isRegistered;
        private ISendingSmsStatusQueue _sendingSmsStatusQueue;

        public void Init(ILogger logger, ISendingSmsStatusQueue sendingSmsStatusQueue)
        {
            _logger = logger;
            _sendingSmsStatusQueue = sendingSmsStatusQueue;
        }

        /// <summary>
        /// Registers only once per instance and is not exported, so only this app can deliver
        /// SMS_SENT to it.
        /// </summary>
        public void RegisterBroadcastReceiver()
        {
            if (_isRegistered)
            {
                return;
            }

            ContextCompat.RegisterReceiver(Application.Context, this, new IntentFilter("SMS_SENT"),
                ContextCompat.ReceiverNotExported);
            BroadcastReceiverHandler.Add(this);
            _isRegistered = true;
        }

        public void UnRegisterBroadcastReceiver()
        {
            if (_isRegistered)
            {
                Application.Context.UnregisterReceiver(this);
            }

            _isRegistered = false;
        }

        public override void OnReceive(Context context, Intent intent)
        {
            // Broadcasts without the extra report id -1.
            int messageId = intent.GetIntExtra("MessageId", -1);
            switch ((int)ResultCode)
            {
                case (int)Result.Ok:
                    _logger?.Info($"{nameof(SmsSentReceiver)} -> Sms has been sent");
                    _sendingSmsStatusQueue.SetResult(messageId, SmsState.Sent);
                    break;
                case (int)PhoneAppResult.ErrorGenericFailure:
                    _logger?.Info($"{nameof(SmsSentReceiver)} -> Sms was not sent because of 'Generic Failure'");
                    _sendingSmsStatusQueue.SetResult(messageId, SmsState.GenericFailure);
                    break;
                case (int)PhoneAppResult.ErrorNoService:
                    _logger?.Info($"{nameof(SmsSentReceiver)} -> Sms was not sent because of 'No Service'");
                    _sendingSmsStatusQueue.SetResult(messageId, SmsState.NoService);
                    break;
                case (int)PhoneAppResult.ErrorNullPdu:
                    _logger?.Info($"{nameof(SmsSentReceiver)} -> Sms was not sent because of 'Null PDU'");
                    _sendingSmsStatusQueue.SetResult(messageId, SmsState.NullPdu);
                    break;
                case (int)PhoneAppResult.ErrorRadioOff:
                    _logger?.Info($"{nameof(SmsSentReceiver)} -> Sms was not sent because of 'Radio Off'");
                    _sendingSmsStatusQueue.SetResult(messageId, SmsState.RadioOff);
                    break;
                // Result codes not listed here are ignored and leave the queue entry unresolved.
                default:
                    return;
            }
        }
    }
}
