using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Beam.Agent.Core;
using Beam.Agent.Core.SelfTest;
using Beam.Agent.Core.Services;
using Beam.Agent.Core.SmsHandler;
using Beam.Agent.Core.ViewModels;
using Beam.Common.Core;
using Beam.Common.Core.Helpers;
using Beam.Common.Core.Logs;
using Beam.Common.Core.Services;
using Xunit;

namespace Beam.Tests
{
    /// <summary>The screens' rules with branches, called through their view models.</summary>
    public class ScreenRuleTests
    {
        private readonly Dictionary<string, object> _settings = new Dictionary<string, object>();
        private readonly List<string> _messages = new List<string>();

        [Theory]
        [InlineData(1, 1, 1, 1, 1, CompatibilityTestResultEnum.Passed)]
        [InlineData(1, 3, 1, 1, 1, CompatibilityTestResultEnum.Failed)]
        [InlineData(2, 1, 1, 1, 1, CompatibilityTestResultEnum.PartlyPassed)]
        [InlineData(1, 1, 3, 1, 1, CompatibilityTestResultEnum.PartlyPassed)]
        [InlineData(2, 1, 1, 1, 0, CompatibilityTestResultEnum.Unknown)]
        public void TheSelfTestsOverallResultFollowsItsStoredItems(int brand, int send, int sentNotice, int received, int read, CompatibilityTestResultEnum overall)
        {
            _settings["CompatibilityTestPhoneNumber"] = "+15550100";
            _settings["PhoneSpecificVerification"] = (CompatibilityTestResultEnum)brand;
            _settings["SendSmsVerification"] = (CompatibilityTestResultEnum)send;
            _settings["SendSmsNotificationVerification"] = (CompatibilityTestResultEnum)sentNotice;
            _settings["ReceiveSmsNotificationVerification"] = (CompatibilityTestResultEnum)received;
            _settings["ReadSmsVerification"] = (CompatibilityTestResultEnum)read;
            var viewModel = SelfTest();

            viewModel.OnResume();

            Assert.Equal(overall, viewModel.GeneralTestResult);
            Assert.Equal(overall == CompatibilityTestResultEnum.Failed || overall == CompatibilityTestResultEnum.PartlyPassed, viewModel.ShowDetails);
        }

        [Theory]
        [InlineData("1234", true)]
        [InlineData("+1234", true)]
        [InlineData("123", false)]
        [InlineData("+123", false)]
        [InlineData("12+34", false)]
        [InlineData("++1234", false)]
        [InlineData("   ", false)]
        public void ThePhoneNumberIsValidWithAtMostOneLeadingPlusAndFourOtherCharacters(string number, bool valid)
        {
            var viewModel = SelfTest();

            viewModel.PhoneNumberText = number;

            Assert.Equal(valid, viewModel.IsValidNumber);
            Assert.Equal(valid, viewModel.CanStartTest);
            Assert.Equal(!valid, viewModel.ShowPhoneNumberHint);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TenTapsOnTheVersionUnlockTestModeWithACountdownUnlessAlreadyATestDevice(bool testDevice)
        {
            _settings["IsRegisteredAsTestDevice"] = testDevice;
            var viewModel = new SettingsViewModel(null, Settings(), null, Fake<IMetrics>.Create(),
                Fake<IMessageBox>.Create((name, args) => { _messages.Add((string)args[0]); return null; }),
                Fake<ILogger>.Create(), null, null, null, Permissions(), Fake<IServiceInitializer>.Create());

            for (var tap = 0; tap < 11; tap++)
            {
                viewModel.OnAppVersionClick();
            }

            var expected = testDevice ? new string[0] : new[]
            {
                "You are '5' step(s) from enabling test mode", "You are '4' step(s) from enabling test mode",
                "You are '3' step(s) from enabling test mode", "You are '2' step(s) from enabling test mode",
                "You are '1' step(s) from enabling test mode", "Congratulation, you can become a tester now...",
                "You have test mode enabled "
            };
            Assert.Equal(expected, _messages);
            Assert.Equal(!testDevice, viewModel.IsTestModeUnlocked);
        }

        /// <summary>The self-test view model on its real SelfTestManager, with settings from the dictionary.</summary>
        private SelfTestViewModel SelfTest()
        {
            var logger = Fake<ILogger>.Create();
            var dispatcher = Fake<IMainThreadDispatcher>.Create((name, args) => { ((Action)args[0])(); return true; });
            var manager = new SelfTestManager(logger, Fake<ICommandHandlerService>.Create(), Fake<ISyncManager>.Create(),
                Fake<IPhoneBrandProvider>.Create(), dispatcher);
            return new SelfTestViewModel(manager, logger, Settings(), Fake<IWebBrowser>.Create(), Fake<ICompatibilityTestMetricsCollector>.Create(),
                Fake<IMetrics>.Create(), Fake<ITimerFactory>.Create((name, args) => Fake<ITimer>.Create()), Permissions(), Fake<IServiceInitializer>.Create());
        }

        /// <summary>Settings kept in a dictionary by property name.</summary>
        private IAgentApplicationSettings Settings()
        {
            return Fake<IAgentApplicationSettings>.Create((name, args) =>
            {
                var property = name.Substring(4);
                if (name.StartsWith("set_"))
                {
                    _settings[property] = args[0];
                }

                return _settings.TryGetValue(property, out var value) ? value : null;
            });
        }

        /// <summary>A permission manager for which every permission is granted.</summary>
        private static IPermissionManager Permissions()
        {
            return Fake<IPermissionManager>.Create((name, args) => name == "EnsureAllPermissonsGranted" ? Task.FromResult(true) : null);
        }
    }
}
