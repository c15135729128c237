/*
 * Sends an SMS through Android's default SmsManager and returns the task that the sending-status
 * queue hands back for the message id. SendTextMessage registers the id with the queue first. It
 * then builds a broadcast PendingIntent with the SMS_SENT action that carries the id. Finally it
 * splits the body into parts and sends them all with that one intent, recording a metrics event
 * with the part count. A Java SecurityException raised on the way is rethrown as
 * LackPermissionsException.
 */
using System.Collections.Generic;
using Android.App;
using Android.Telephony;
using System.Threading.Tasks;
using Android.Content;
using Beam.Common.Core.Logs;
using Beam.Common.Core.Sms;
using Beam.Agent.Core.SmsHandler;
using Beam.Common.Core.Connection.Handshake;
using Beam.Agent.Core.Services;
using Android.OS;

namespace Beam.Agent.Droid.SmsHandler
{
    internal class AndroidSmsManagerWrapper : IAndroidSmsManagerWrapper
    {
        private const string Tag = nameof(AndroidSmsManagerWrapper);
        private const string MessageIdExtraField = "MessageId";
        private const string SmsSentIntentName = "SMS_SENT";

        private readonly ILogger _logger;
        private readonly ISendingSmsStatusQueue _messageToSendQueue;
        private readonly IMetrics _metrics;
        private readonly IPermissionManager _permissionManager;

        public AndroidSmsManagerWrapper(
            ILogger logger,
            ISendingSmsStatusQueue messageToSendQueue,
            IMetrics metrics,
            IPermissionManager permissionManager)
        {
            _logger = logger;
            _messageToSendQueue = messageToSendQueue;
            _metrics = metrics;
            _permissionManager = permissionManager;
        }

        public Task<SmsState> SendTextMessage(string phoneNumber, string body, int messageId)
        {
            try
            {
                // The id is put in the queue before the send starts, so it is already registered
                // by the time the platform can fire the sent intent.
                var task = _messageToSendQueue.Put(messageId);
                var sendIntent = CreateSendIntent(messageId);

                SendMultipartTextMessage(phoneNumber, body, sendIntent);

                return task;
            }
            catch (Java.Lang.SecurityException e)
            {
                // Only the message text of the Java exception is carried over.
                throw new LackPermissionsException(e.Message);
            }
        }

        private PendingIntent CreateSendIntent(int messageId)
        {
            var intent = new Intent(SmsSentIntentName);
            // The id travels as an int extra under the MessageId key; this is the value a sent
            // broadcast carries back.
            intent.PutExtra(MessageIdExtraField, messageId);
            // The message id is the request code, so each send has its own PendingIntent and
            // UpdateCurrent only refreshes the extra of a send with the same id.
            var pendingIntent = PendingIntent.GetBroadcast(Application.Context, messageId, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
            _logger.Info($"{Tag} -> created PendingIntent {SmsSentIntentName} for messageId {messageId}");
            return pendingIntent;
        }

        private void SendMultipartTextMessage(string phoneNumber, string body, PendingIntent sentPendingIntent)
        {
            var divided = SmsManager.Default.DivideMessage(body);

            List<PendingIntent> sentIntents = new List<PendingIntent>();

            // Every part gets the same PendingIntent, and the platform fires a sent intent per
            // part. For example, a body divided into 3 parts yields 3 sent callbacks for one
            // message id.
            for (int i = 0; i < divided.Count; i++)
            {
                sentIntents.Add(sentPendingIntent);
            }
            _metrics.Track("send.sms.action", 
                new Dictionary<string, string>{
                    { "sms.parts", divided.Count.ToString() }
                });
            // The null service-center address uses the device default, and the null delivery list
            // asks for no delivery-report intents.
            SmsManager.Default.SendMultipartTextMessage(phoneNumber, null, divided, sentIntents, null);
            _logger.Info(Tag + " -> Multi-part message sent. Message length: " + body.Length + " Message part count: " + divided.Count);
        }
    }
}
