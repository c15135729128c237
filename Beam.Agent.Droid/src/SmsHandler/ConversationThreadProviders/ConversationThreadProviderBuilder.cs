using Beam.Agent.Core;
using Beam.Agent.Core.SmsHandler;
using Beam.Common.Core.Logs;
using Beam.Common.Core.Sms;
using System.Collections.Generic;

namespace Beam.Agent.Droid.SmsHandler.ConversationThreadProviders
{
    public class ConversationThreadProviderBuilder : IConversationThreadProviderBuilder
    {
        private readonly IStringResourceProvider _stringResourceProvider;
        private readonly ILogger _logger;

        public ConversationThreadProviderBuilder(IStringResourceProvider stringResourceProvider, ILogger logger)
        {
            _stringResourceProvider = stringResourceProvider;
            _logger = logger;
        }

        /// <summary>
        /// Order matters if the caller takes the first match: the manufacturer-specific providers
        /// come first, and the two generic ones come last.
        /// </summary>
        public List<IConversationThreadProvider> GetProviderList()
        {
            // Every provider shares the same new resolver, URI, column-name and helper instances.
            ContentResolver contentResolver = new ContentResolver();
            ContentUris contentUris = new ContentUris();
            SmsMmsColumnNames smsMmsColumnNames = new SmsMmsColumnNames();
            SmsHelper smsHelper = new SmsHelper();

            return new List<IConversationThreadProvider>
            {
                new SamsungConversationThreadProvider(contentResolver, contentUris, _stringResourceProvider, _logger, smsMmsColumnNames, smsHelper),
                new HTCConversationThreadProvider(contentResolver, contentUris, _stringResourceProvider, _logger, smsMmsColumnNames, smsHelper),
                new LenovoConversationThreadProvider(contentResolver, contentUris, _stringResourceProvider, _logger, smsMmsColumnNames, smsHelper),
                new AboveV19ConversationThreadProvider(contentResolver, contentUris, _stringResourceProvider, _logger, smsMmsColumnNames, smsHelper),
                new V19ConversationThreadProvider(contentResolver, contentUris, _stringResourceProvider, _logger, smsMmsColumnNames, smsHelper)
            };
        }
    }
}
