using System.Collections.Generic;
using Beam.Agent.Core;
using Beam.Agent.Core.SmsHandler;
using Beam.Agent.Core.SmsHandler.ConversationThreadProviders;
using Beam.Common.Core.Logs;

namespace Beam.Agent.Droid.SmsHandler.ConversationThreadProviders
{
    /// <summary>
    /// Conversation reader for Samsung devices, using the simple conversations view.
    /// </summary>
    public class SamsungConversationThreadProvider : ConversationThreadProvider
    {
        public SamsungConversationThreadProvider(IContentResolver contentResolver, IContentUris contentUris, IStringResourceProvider stringResourceProvider, ILogger logger, ISmsMmsColumnNames smsMmsColumnNames, ISmsHelper smsHelper) : base(contentResolver, contentUris, stringResourceProvider, logger, smsMmsColumnNames, smsHelper)
        {
        }

        public override List<string> FirstChoiceForManufacturers => new List<string> { "samsung" };

        protected override string ThreadId => "_id";

        protected override string Date => "date";

        /// <summary>
        /// No sent-date column is read here, so only "date" is available.
        /// </summary>
        protected override string DateSent => string.Empty;

        protected override string Body => "snippet";

        protected override string Address => string.Empty;

        protected override string Read => "read";

        protected override string Type => "type";

        protected override string ContentType => string.Empty;

        protected override string Contacts => "recipient_ids";

        protected override string Error => "error";

        protected override string ContentSmsUri => "content://mms-sms/conversations?simple=true";
    }
}
