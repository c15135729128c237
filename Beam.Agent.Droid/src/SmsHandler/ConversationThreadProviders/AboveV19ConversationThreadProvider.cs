using System.Collections.Generic;
using Beam.Agent.Core;
using Beam.Agent.Core.SmsHandler;
using Beam.Agent.Core.SmsHandler.ConversationThreadProviders;
using Beam.Common.Core.Logs;

namespace Beam.Agent.Droid.SmsHandler.ConversationThreadProviders
{
    /// <summary>
    /// Generic reader matched to no manufacturer; it reads the conversations URI with per-message
    /// column names.
    /// </summary>
    public class AboveV19ConversationThreadProvider : ConversationThreadProvider
    {
        public AboveV19ConversationThreadProvider(IContentResolver contentResolver, IContentUris contentUris, IStringResourceProvider stringResourceProvider, ILogger logger, ISmsMmsColumnNames smsMmsColumnNames, ISmsHelper smsHelper) : base(contentResolver, contentUris, stringResourceProvider, logger, smsMmsColumnNames, smsHelper)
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

        protected override string ContentSmsUri => "content://mms-sms/conversations/";
    }
}
