using System.Collections.Generic;
using System.Linq;
using Beam.Agent.Core;
using Beam.Agent.Core.SmsHandler;
using Beam.Agent.Core.SmsHandler.ConversationThreadProviders;
using Beam.Common.Core.Logs;
using Beam.Common.Core.Sms;

namespace Beam.Agent.Droid.SmsHandler.ConversationThreadProviders
{
    /// <summary>
    /// Generic reader that reads the plain SMS table, so it returns one row per message, not one
    /// per thread.
    /// </summary>
    public class V19ConversationThreadProvider : ConversationThreadProvider
    {
        public V19ConversationThreadProvider(IContentResolver contentResolver, IContentUris contentUris, IStringResourceProvider stringResourceProvider, ILogger logger, ISmsMmsColumnNames smsMmsColumnNames, ISmsHelper smsHelper) : base(contentResolver, contentUris, stringResourceProvider, logger, smsMmsColumnNames, smsHelper)
        {
        }

        public override List<string> FirstChoiceForManufacturers => new List<string>();

        protected override string ThreadId => "thread_id";

        protected override string Date => "date";

        protected override string DateSent => "date_sent";

        protected override string Body => "body";

        protected override string Address => "address";

        protected override string Read => "read";

        protected override string Type => "type";

        protected override string ContentType => "ct_t";

        protected override string Contacts => "recipient_ids";

        protected override string Error => string.Empty;

        protected override string ContentSmsUri => "content://sms/";

        /// <summary>
        /// Keeps only the newest message of each thread id, turning the per-message rows into one
        /// entry per thread.
        /// </summary>
        protected override List<ConversationThread> SortConversationThreadsIfNeeded(List<ConversationThread> threads)
        {
            return threads.GroupBy(i => i.Id)
                .Select(gr => gr.OrderByDescending(x => x.SentReceiveDateUnixTicks).First())
                .ToList();
        }

        /// <summary>
        /// Returns the newest thread by sent/received time, or null when the list is empty.
        /// </summary>
        protected override ConversationThread SortConversationThreadIfNeededAndReturnFirst(List<ConversationThread> threads)
        {
            return threads.OrderByDescending(x => x.SentReceiveDateUnixTicks).FirstOrDefault();
        }
    }
}
