/*
 * Checks that a message with the expected body can be read back from the SMS store for the
 * configured phone number. StartTest runs on a pool thread. It fetches every conversation from the
 * sync manager, keeps those matching PhoneNumber, loads each one's recent messages and looks for
 * MessageBody in the Sent and Inbox folders. The two volatile flags carry that result to
 * GetSerializedResult. SetCompleted reports the outcome, and any exception ends the test as
 * (false, false).
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Beam.Agent.Core.Properties;
using Beam.Agent.Core.SmsHandler;
using Beam.Common.Core.Helpers;
using Beam.Common.Core.Logs;
using Beam.Common.Core;
using Beam.Common.Core.Sms;

namespace Beam.Agent.Core.SelfTest
{
    public class ReadSmsVerification : TestItem
    {
        #region Fields

        private readonly ISyncManager _syncManager;
        /// <summary>
        /// Written by the worker thread in StartTest and read by GetSerializedResult, which may run
        /// on another thread; volatile keeps the latest write visible.
        /// </summary>
        private volatile bool _canSeeSentMessage;
        private volatile bool _canSeeInboxMessage;

        #endregion

        #region ctor

        public ReadSmsVerification(ILogger logger, ISyncManager syncManager, IMainThreadDispatcher dispatcher) : base(logger, dispatcher)
        {
            _syncManager = syncManager;
        }

        #endregion

        #region TestItem Implementation

        public override string Caption => Resources.ReadSMSTest;

        /// <summary>
        /// The setter discards any value, so the anchor stays fixed.
        /// </summary>
        public override string Anchor { get { return "read-sms-test"; } set {  } }

        public override int CancelInterval
        {
            get { return 60000; }
        }

        protected override string Tag { get { return "ReadSmsVerification"; } }

        /// <summary>
        /// Reports both folder flags next to Passed and PartlyPassed; the flags hold the values
        /// from the last conversation checked.
        /// </summary>
        public override List<KeyValuePair<string, string>> GetSerializedResult()
        {
            var item=new List<KeyValuePair<string, string>>();

            item.Add(new KeyValuePair<string, string>("read.sms.passed", Passed.ToString()));
            item.Add(new KeyValuePair<string, string>("read.sms.partlypassed", PartlyPassed.ToString()));
            item.Add(new KeyValuePair<string, string>("read.sms.inbox", _canSeeInboxMessage.ToString()));
            item.Add(new KeyValuePair<string, string>("read.sms.sent", _canSeeSentMessage.ToString()));

            return item;
        }

        protected override Task StartTest(CancellationToken token)
        {
            // The token goes only to Task.Run, so it prevents the work from starting but is not
            // checked inside the loop.
            return Task.Run(async () =>
            {
                Logger.Info($"{Tag} -> Check for read sms compatibility");

                // Reset so a rerun does not report flags from an earlier run, including when no
                // conversation matches.
                _canSeeSentMessage = false;
                _canSeeInboxMessage = false;

                // The window starts five minutes before local now and is then converted to UTC; at
                // 12:00 local in UTC+2 this gives 09:55 UTC.
                var since=DateTime.Now;
                since = since.AddMinutes(-5);
                var sinceUtc = since.ToUniversalTime();

                try
                {
                    var conversations = await _syncManager.GetConversations()
                                                          .ConfigureAwait(false);
                    var conversationsWithPhoneNumber = conversations.Where(c => ConversationValidator.IsEqualConversation(c.PhoneNumber, PhoneNumber))
                                                                    .ToList();

                    Logger.Info(
                        $"{Tag} ->Got all conversations. Found {conversationsWithPhoneNumber.Count} conversation(s) with expected phone number");
                    foreach (var conversationDescription in conversationsWithPhoneNumber)
                    {
                        // Reset for each conversation, so a Sent match in one conversation and an
                        // Inbox match in another never combine.
                        _canSeeSentMessage = false;
                        _canSeeInboxMessage = false;

                        var conversation = await _syncManager.GetConversation(conversationDescription.Id, sinceUtc)
                                                             .ConfigureAwait(false);

                        if (conversation.Item2.Any(message => message.Body == MessageBody && message.Folder == SmsType.Sent))
                        {
                            _canSeeSentMessage = true;
                        }

                        if (conversation.Item2.Any(message => message.Body == MessageBody && message.Folder == SmsType.Inbox))
                        {
                            _canSeeInboxMessage = true;
                        }

                        Logger.Info($"{Tag} ->Found '{SmsType.Inbox}' message = '{_canSeeInboxMessage}'");
                        Logger.Info($"{Tag} ->Found '{SmsType.Sent}' message = '{_canSeeSentMessage}'");

                        // Both folders matched in this conversation, so the test completes with
                        // (true, false) and stops scanning.
                        if (_canSeeSentMessage && _canSeeInboxMessage)
                        {
                            SetCompleted(true, false);
                            return;
                        }

                        // An Inbox match alone also ends the scan, with (false, true); a Sent-only
                        // match falls through to the next conversation.
                        if (_canSeeInboxMessage)
                        {
                            SetCompleted(false, true);
                            return;
                        }
                    }

                    // Reached when no conversation matches, or when the last one matched only Sent
                    // or nothing.
                    SetCompleted(false, false);
                }
                catch (Exception ex)
                {
                    Logger.Error(ex, $"{Tag} ->Exception detected while doing test for read sms compatibility.");
                    SetCompleted(false, false);
                }
            }, token);
        }

        #endregion
    }
}
