using System.Collections.Generic;
using Beam.Agent.Core;
using Beam.Agent.Core.SmsHandler;
using Beam.Agent.Core.SmsHandler.ConversationThreadProviders;
using Beam.Common.Core.Logs;

namespace Beam.Agent.Droid.SmsHandler.ConversationThreadProviders
{
    /// <summary>
    /// Conversation reader for HTC devices, reading the simple conversations view.
    /// </summary>
    public class HTCConversationThreadProvider : ConversationThreadProvider
    {
        public HTCConversationThreadProvider(IContentResolver contentResolver, IContentUris contentUris, IStringResourceProvider stringResourceProvider, ILogger logger, ISmsMmsColumnNames smsMmsColumnNames, ISmsHelper smsHelper) : base(contentResolver, contentUris, stringResourceProvider, logger, smsMmsColumnNames, smsHelper)
        {
        }

        public override List<string> FirstChoiceForManufacturers => new List<string> { "htc" };

        protected override string ThreadId => "_id";

        protected override string Date => "date";

        /// <summary>
        /// This view has no separate sent-date column, so the sent date reuses "date".
        /// </summary>
        protected override string DateSent => "date";

        protected override string Body => "snippet";

        protected override string Address => "recipient_address";

        protected override string Read => "read";

        protected override string Type => "type";

        /// <summary>
        /// An empty name means the column is not read for this provider.
        /// </summary>
        protected override string ContentType => string.Empty;

        protected override string Contacts => string.Empty;

        protected override string Error => string.Empty;

        protected override string ContentSmsUri => "content://mms-sms/conversations?simple=true";
    }
}
