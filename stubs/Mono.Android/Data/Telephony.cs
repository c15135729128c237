// Stand-in for Mono.Android (Xamarin.Android): Android.Telephony.SmsManager, and the phone's radio (PhoneStandIn.Radio)
// that delivers incoming SMS into the message store. Written from this project's callers.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using PhoneStandIn;

namespace Android.Telephony
{
    public sealed class SmsManager
    {
        private const string SendSms = "android.permission.SEND_SMS";
        private const int MaxPartLength = 160;

        private SmsManager()
        {
        }

        public static SmsManager Default { get; } = new SmsManager();

        /// <summary>Splits the text into parts of at most 160 characters; empty text gives one empty part.</summary>
        public IList<string> DivideMessage(string text)
        {
            if (text == null)
            {
                throw new Java.Lang.NullPointerException("text is null");
            }

            var parts = new List<string>();
            for (int start = 0; start < text.Length; start += MaxPartLength)
            {
                parts.Add(text.Substring(start, Math.Min(MaxPartLength, text.Length - start)));
            }

            if (parts.Count == 0)
            {
                parts.Add(string.Empty);
            }

            return parts;
        }

        /// <summary>
        /// Needs SEND_SMS. The message is sent in the background: its row goes into content://sms as sent (type 2),
        /// observers are notified, then each sent intent is fired with Result.Ok. A message to the phone's own
        /// number comes back in through the radio after <see cref="Radio.LoopbackDelay"/>.
        /// </summary>
        public void SendMultipartTextMessage(string destinationAddress, string scAddress, IList<string> parts,
            IList<PendingIntent> sentIntents, IList<PendingIntent> deliveryIntents)
        {
            if (!Device.IsPermissionGranted(SendSms))
            {
                throw new Java.Lang.SecurityException("Sending SMS message: the app does not have " + SendSms + ".");
            }

            if (string.IsNullOrEmpty(destinationAddress))
            {
                throw new Java.Lang.IllegalArgumentException("Invalid destinationAddress");
            }

            if (parts == null || parts.Count < 1)
            {
                throw new Java.Lang.IllegalArgumentException("Invalid message body");
            }

            var body = string.Concat(parts);
            var intents = sentIntents?.ToList() ?? new List<PendingIntent>();
            var store = SmsStore.Current;
            Task.Run(async () =>
            {
                try
                {
                    var now = SmsStore.Now;
                    store.InsertSms(destinationAddress, body, 2, now, now, 1, null);
                    foreach (var intent in intents)
                    {
                        intent?.Send((int)Result.Ok);
                    }

                    if (Radio.SameNumber(destinationAddress, Device.Options.OwnNumber))
                    {
                        await Task.Delay(Radio.LoopbackDelay).ConfigureAwait(false);
                        Radio.ReceiveSms(Device.Options.OwnNumber, body);
                    }
                }
                catch (Exception e)
                {
                    Device.WriteLogcat('E', "SmsManager", "sending failed: " + e);
                }
            });
        }
    }
}

namespace PhoneStandIn
{
    /// <summary>The phone's cellular radio: messages arriving from the network.</summary>
    public static class Radio
    {
        /// <summary>
        /// How long a message sent to the phone's own number takes to come back in. Longer than the app's 3 s
        /// observer delay, so the sent status is seen before the incoming message.
        /// </summary>
        internal static readonly TimeSpan LoopbackDelay = TimeSpan.FromSeconds(5);

        /// <summary>An SMS arrives: an inbox row (type 1, read 0, protocol 0, dated now) is stored and observers notified. Returns its _id.</summary>
        public static long ReceiveSms(string from, string body)
        {
            var now = SmsStore.Now;
            return SmsStore.Current.InsertSms(from, body, 1, now, now, 0, 0);
        }

        /// <summary>An MMS arrives: an inbox pdu with its text part, dated now, is stored and observers notified.</summary>
        public static void ReceiveMms(string from, string text)
        {
            SmsStore.Current.InsertMms(from, 1, null, text, SmsStore.Now / 1000);
        }

        /// <summary>Phone numbers compare by their digits; other addresses (e.g. alphanumeric senders) ignoring case.</summary>
        internal static bool SameNumber(string a, string b)
        {
            if (a == null || b == null)
            {
                return false;
            }

            if (a.Any(char.IsLetter) || b.Any(char.IsLetter))
            {
                return string.Equals(a.Trim(), b.Trim(), StringComparison.OrdinalIgnoreCase);
            }

            var digitsA = new string(a.Where(char.IsDigit).ToArray());
            return digitsA.Length > 0 && digitsA == new string(b.Where(char.IsDigit).ToArray());
        }
    }
}
