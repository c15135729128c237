/*
 * Backs the settings screen: toggles that write through to application settings and track each
 * change, a link to the self-test screen, and a log e-mail composed from device and app details.
 * Tapping the version label ten times unlocks a test mode, with the counter reset on each resume.
 * The log toggle writes the setting and then switches file logging on the file provider.
 */
using System.Collections.Generic;
using Beam.Agent.Core.Services;
using Beam.Agent.Core.Utils;
using Beam.Common.Core;
using Beam.Common.Core.Connection.Handshake;
using Beam.Common.Core.Logs;
using Cirrious.MvvmCross.ViewModels;

namespace Beam.Agent.Core.ViewModels
{
    public class SettingsViewModel : AgentBaseViewModel
    {
        private readonly IApplicationVersion _version;
        private readonly IAgentApplicationSettings _settings;
        private readonly ISystemInfo _systemInfo;
        private readonly IMetrics _metrics;
        private readonly IMessageBox _messageBox;
        private readonly ILogger _logger;
        private readonly IStringResourceProvider _resourceProvider;
        private readonly IFileLoger _filesProvider;
        private readonly IEmailClient _emailClient;

        private MvxCommand _runSelfTestCommand;
        private MvxCommand _sendLogsCommand;
        /// <summary>
        /// Remaining taps needed to unlock test mode; it counts down to 0 and then stays there
        /// until OnResume resets it.
        /// </summary>
        private int _clickCount = 10;

        public SettingsViewModel(IApplicationVersion version, IAgentApplicationSettings settings, ISystemInfo systemInfo, IMetrics metrics, IMessageBox messageBox, ILogger logger, IStringResourceProvider resourceProvider, IFileLoger filesProvider, IEmailClient emailClient, IPermissionManager permissionManager, IServiceInitializer serviceInitializer) : base(permissionManager, serviceInitializer)
        {
            _version = version;
            _settings = settings;
            _systemInfo = systemInfo;
            _metrics = metrics;
            _messageBox = messageBox;
            _logger = logger;
            _resourceProvider = resourceProvider;
            _filesProvider = filesProvider;
            _emailClient = emailClient;
        }

        #region Commands

        /// <summary>
        /// Commands are created on first access and reused afterwards.
        /// </summary>
        public IMvxCommand RunSelfTestCommand => _runSelfTestCommand ?? (_runSelfTestCommand =
            new MvxCommand(RunSelfTest, CanRunSelfTest));

        public IMvxCommand SendLogsCommand => _sendLogsCommand ?? (_sendLogsCommand =
            new MvxCommand(SendLogs));

        #endregion

        public string AppVersion => "v" + _version.UserVersion;
        
        public string ApplicationId => string.Empty;

        public bool SendCrashReports
        {
            get { return _settings.SendCrashReports; }
            set
            {
                // Each toggle records its new value as lowercase "true" or "false" before storing
                // it.
                _metrics.Track("should.send.crash.report", new Dictionary<string, string>
                {
                    {"new.value", value.ToString().ToLower()}
                });
                _settings.SendCrashReports = value;
                RaisePropertyChanged(() => SendCrashReports);
            }
        }

        public bool EnableLogging
        {
            get { return _settings.EnableLogging; }
            set
            {
                _metrics.Track("enable.logging", new Dictionary<string, string>
                {
                    {"new.value", value.ToString().ToLower()}
                });
                _settings.EnableLogging = value;
                // Persists the preference first, then applies it to the file logger.
                SetEnabledLogging(value);
                RaisePropertyChanged(() => EnableLogging);
            }
        }

        public bool IsRegisteredAsTestDevice
        {
            get { return _settings.IsRegisteredAsTestDevice; }
            set
            {
                _metrics.Track("register.test.device", new Dictionary<string, string>
                {
                    {"new.value", value.ToString().ToLower()}
                });
                _settings.IsRegisteredAsTestDevice = value;
                RaisePropertyChanged(() => IsRegisteredAsTestDevice);
            }
        }

        public bool IsTestModeUnlocked => _settings.IsTestModeUnlocked;

        public override void OnResume()
        {
            // Each visit to the screen starts the unlock count from 10 again.
            _clickCount = 10;
            base.OnResume();
        }

        public void RunSelfTest()
        {
            _logger.Info("SettingsViewModel -> Run Selftest");
            _metrics.Track("open.compatibility.test");
            ShowViewModel<SelfTestViewModel>();
        }

        public bool CanRunSelfTest()
        {
            return true;
        }

        public void OnAppVersionClick()
        {
            _logger.Info("SettingsViewModel -> Click on App version");
            // Devices already registered for testing ignore the taps.
            if (_settings.IsRegisteredAsTestDevice)
            {
                return;
            }
            if (_clickCount > 0)
            {
                // Taps 1–4 are silent (count 9 to 6), taps 5–9 show "5" down to "1" step(s), and
                // tap 10 reaches 0 and unlocks.
                --_clickCount;
                if (_clickCount == 0)
                {
                    _logger.Info("SettingsViewModel -> Enable tester menu");
                    _metrics.Track("enable.test.mode");
                    _messageBox.ShowShortMessage("Congratulation, you can become a tester now...");
                    // The unlock is persisted, so it does not depend on the in-memory count after
                    // this point.
                    _settings.IsTestModeUnlocked = true;
                    RaisePropertyChanged(() => IsTestModeUnlocked);
                    return;
                }
                if (_clickCount <= 5)
                {
                    _messageBox.ShowShortMessage($"You are '{_clickCount}' step(s) from enabling test mode");
                }
            }
            else if (_clickCount <= 0)
            {
                // Reached on any further tap after unlocking in this visit, because the count
                // stays at 0.
                _messageBox.ShowShortMessage("You have test mode enabled ");
            }
        }

        public void SendLogs()
        {
            _metrics.Track("send.logs.action");
            _logger.Info("SettingsViewModel -> Trigger sending logs");
            var logPath = _filesProvider.GetLogPath(_logger);
            // The argument order must match the placeholders {0} to {6} in the resource string:
            // device model, OS version, app version, protocol, SDK, test-device flag, and thread
            // provider.
            var body = string.Format(_resourceProvider.SendLogsEmailBody,
                        _systemInfo.DeviceModel,
                        _systemInfo.OsVersion,
                        _version.UserVersion,
                        _settings.ClientProtocolVersion,
                        _settings.ClientSdkVersion,
                        _settings.IsRegisteredAsTestDevice,
                        _settings.PreferredConversationThreadProvider);
            // A registered test device leaves the recipient empty; others address the support
            // e-mail from resources.
            var to = IsRegisteredAsTestDevice ? string.Empty : _resourceProvider.SupportEmailAddress;

            _emailClient.RequestSendingEmail(to, _resourceProvider.SendLogsEmailSubject, body, logPath);
        }

        #region Private members

        void SetEnabledLogging(bool value)
        {
            // The disable message is logged before file logging stops and the enable message after
            // it starts, so each one is written while file logging is on.
            if (!value)
            {
                _logger.Info("SettingsViewModel-> Disable file logging");
            }
            _filesProvider.SetEnabledLogging(value);
            if (value)
            {
                _logger.Info("SettingsViewModel-> File logging enabled");
            }
        }

        #endregion
    }
}
