using Android.Database;
using Android.Provider;
using Beam.Agent.Core.SelfTest;
using Beam.Agent.Core.Services;
using Beam.Agent.Core.SmsHandler;
using Beam.Agent.Core.Utils;
using Beam.Common.Core.Logs;
using System;

namespace Beam.Agent.Droid.SmsHandler
{
    public class AndroidSmsWatcher : ISmsNotifier
    {
        private readonly ILogger _logger;
        private readonly IMmsDownloadedTracker _mmsDownloadedTracker;
        private readonly IFeatureVersionVerificator _featureVersionVerificator;
        private readonly IPermissionManager _permissionManager;
        /// <summary>
        /// Stays null until Init is called; the change handler then skips test notifications.
        /// </summary>
        private INotificationTestManager _notificationTestManager;
        private SmsSentContentObserver _smsProviderObserver;
        /// <summary>
        /// Set only once permissions have passed, so a TryRegister made without permissions can be
        /// retried later.
        /// </summary>
        private bool _isInitialized;

        public AndroidSmsWatcher(
            ILogger logger,
            IMmsDownloadedTracker mmsDownloadedTracker,
            IFeatureVersionVerificator featureVersionVerificator,
            IPermissionManager permissionManager)
        {
            _logger = logger;
            _mmsDownloadedTracker = mmsDownloadedTracker;
            _featureVersionVerificator = featureVersionVerificator;
            _permissionManager = permissionManager;
        }
        public event EventHandler<SmsResultEventArgs> SmsSent;
        public event EventHandler<SmsResultEventArgs> SmsReceived;

        public void TryRegister()
        {
            if (_isInitialized)
            {
                return;
            }

            if (_permissionManager.HasAllPermissions())
            {
                _isInitialized = true;
                _logger.Info("AndroidSmsWatcher -> All required permissions are Granted. Register listener for SMS/MMS");
                var contentResolver = GetContentResolver();
                // The parameterless Handler binds to the calling thread's Looper, so observer
                // callbacks arrive on that thread. TryRegister therefore has to run on a thread
                // that has a Looper.
                var handler = new Android.OS.Handler();
                _smsProviderObserver = new SmsSentContentObserver(handler, _logger, contentResolver, new MmsReader(_logger, new SmsHelper(), Android.App.Application.Context.ApplicationContext, new ConversationColumnNames(), _featureVersionVerificator, _permissionManager), _mmsDownloadedTracker);
                _smsProviderObserver.SmsStorageUpdated += OnSmsStorageUpdated;
                contentResolver.RegisterContentObserver("content://mms-sms", _smsProviderObserver, true);
                return;
            }

            _logger.Info("AndroidSmsWatcher -> No required permissions. Ignore initialization for now...");
        }

        public void UnRegister()
        {
            if (_isInitialized && _smsProviderObserver != null)
            {
                _logger.Info("AndroidSmsWatcher -> Unregister listener");
                var contentResolver = GetContentResolver();
                contentResolver.UnregisterContentObserver(_smsProviderObserver);
                _isInitialized = false;
                _smsProviderObserver = null;
                return;
            }

            _logger.Info("AndroidSmsWatcher -> Ignore Unregister observers since not initialized");
        }

        public void Init(INotificationTestManager notificationTestManager)
        {
            _notificationTestManager = notificationTestManager;
        }

        /// <summary>
        /// Returns a new stateless wrapper each time. Every wrapper reaches the application
        /// context's ContentResolver, so the instance used to unregister need not be the one used
        /// to register.
        /// </summary>
        private IContentResolver GetContentResolver()
        {
            return new ContentResolver();
        }

        /// <summary>
        /// Received changes pass the body to the test manager; sent changes pass nothing. The test
        /// manager is notified before any subscriber of the matching event.
        /// </summary>
        private void OnSmsStorageUpdated(object sender, SmsResultEventArgs e)
        {
            _logger.Info("AndroidSmsWatcher -> OnSmsStorageUpdated event");

            if (e.IsReceived)
            {
                _notificationTestManager?.SmsReceiveNotification(e.Body);
                SmsReceived?.Invoke(this, e);
            }
            else
            {
                _notificationTestManager?.SmsSentNotification();
                SmsSent?.Invoke(this, e);
            }
        }
    }
}
