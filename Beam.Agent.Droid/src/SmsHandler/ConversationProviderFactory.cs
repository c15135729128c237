/*
 * Builds a ConversationProvider wired with Android implementations. One ConversationColumnNames
 * and one SmsHelper instance are shared by the provider and its MmsReader, and a new
 * ContentResolver wrapper reaches the device providers. Each Get call builds a fresh set of
 * objects; nothing is cached between calls.
 */
using Android.Content;
using Beam.Agent.Core.SmsHandler;
using Beam.Agent.Core.SmsHandler.ConversationProviders;
using Beam.Agent.Core.Services;
using Beam.Agent.Core.Utils;
using Beam.Common.Core.Logs;
using Beam.Common.Core.Sms;

namespace Beam.Agent.Droid.SmsHandler
{
    public class ConversationProviderFactory : IConversationProviderFactory
    {
        private readonly ILogger _logger;
        private readonly Context _context;
        private readonly IFeatureVersionVerificator _featureVersionVerificator;
        private readonly IPermissionManager _permissionManager;

        public ConversationProviderFactory(
            ILogger logger,
            Context context,
            IFeatureVersionVerificator featureVersionVerificator,
            IPermissionManager permissionManager)
        {
            _logger = logger;
            _context = context;
            _featureVersionVerificator = featureVersionVerificator;
            _permissionManager = permissionManager;
        }

        public IConversationProvider Get()
        {
            var conversationColumn = new ConversationColumnNames();
            var smsHelper = new SmsHelper();
            // This reader uses the context injected into the factory, whereas AndroidSmsWatcher
            // builds its reader with the application context.
            var mmsReader = new MmsReader(_logger, smsHelper, _context, conversationColumn, _featureVersionVerificator, _permissionManager);

            var contentResolver = new ContentResolver();
            return new ConversationProvider(_logger, contentResolver, conversationColumn, smsHelper, mmsReader);
        }
    }
}
