/*
 * Drives the phone compatibility self-test screen: it validates the entered phone number, starts
 * and cancels the run through the self-test manager, and shows each test item's state along with
 * an overall result. A run goes through RunTest, which awaits the manager and then saves the
 * results to settings unless the run was cancelled meanwhile. LoadTestResults restores the items
 * from those settings on the next resume. The cancellation token source is shared between RunTest
 * and CancelTestIfRunning under a lock, and its being null after the await is how a cancellation
 * is detected. OnResume subscribes to two items' change events and OnPause unsubscribes, so the
 * two must stay paired.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Beam.Agent.Core.Properties;
using Beam.Agent.Core.SelfTest;
using Beam.Agent.Core.Services;
using Beam.Common.Core;
using Beam.Common.Core.Helpers;
using Beam.Common.Core.Logs;
using Cirrious.MvvmCross.ViewModels;

namespace Beam.Agent.Core.ViewModels
{
    public class SelfTestViewModel : AgentBaseViewModel
    {
        private readonly ISelfTestManager _testManager;
        private readonly ILogger _logger;
        private readonly IAgentApplicationSettings _settings;
        private readonly IWebBrowser _webBrowser;
        private readonly ICompatibilityTestMetricsCollector _metrics;
        private readonly IMetrics _generalMetrics;
        private readonly ITimerFactory _timerFactory;
        /// <summary>
        /// Countdown timer for the SMS-received step; it is created lazily and disposed or stopped
        /// at the end of a run and on pause.
        /// </summary>
        private ITimer _timer;

        public SelfTestViewModel(ISelfTestManager testManager, ILogger logger, IAgentApplicationSettings settings, IWebBrowser webBrowser, ICompatibilityTestMetricsCollector metrics, IMetrics generalMetrics, ITimerFactory timerFactory, IPermissionManager permissionManager, IServiceInitializer serviceInitializer) : base(permissionManager, serviceInitializer)
        {
            _testManager = testManager;
            _logger = logger;
            _settings = settings;
            _webBrowser = webBrowser;
            _metrics = metrics;
            _generalMetrics = generalMetrics;
            _timerFactory = timerFactory;
        }

        #region Properties

        public ObservableCollection<ITestItem> TestItems
        {
            get { return _testItems; }
            private set
            {
                _testItems = value;
                RaisePropertyChanged(() => TestItems);
            }
        }

        public string PhoneNumberText
        {
            get { return _phoneNumberText; }
            set
            {
                // Revalidates only on a real change; setting the same text raises no
                // notifications.
                if (_phoneNumberText != value)
                {
                    _phoneNumberText = value;
                    IsValidNumber = false;
                    if (!string.IsNullOrWhiteSpace(PhoneNumberText))
                    {
                        // A number is valid with no '+' and at least 4 characters, or with one
                        // leading '+' and at least 5: "1234" and "+1234" pass, while "+123",
                        // "12+34" and "++123" fail.
                        var plusCount = PhoneNumberText.ToCharArray().Count(c => c == '+');
                        if (plusCount == 0 || PhoneNumberText[0] == '+')
                        {
                            var lengthVerification = plusCount > 0 ? 5 : 4;
                            IsValidNumber = plusCount <= 1 &&
                                            PhoneNumberText.Length >= lengthVerification;
                        }
                    }
                    // Raised by hand because the dependent flags are computed from IsValidNumber
                    // and have no setters of their own.
                    RaisePropertyChanged(() => IsValidNumber);
                    RaisePropertyChanged(() => ShowTestResults);
                    RaisePropertyChanged(() => CanStartTest);
                    RaisePropertyChanged(() => ShowPhoneNumberHint);
                }
            }
        }

        public bool IsTestRunning
        {
            get { return _isTestRunning; }
            set
            {
                _isTestRunning = value;
                // UpdateUi re-raises every derived flag, since most of them depend on the running
                // state.
                UpdateUi();
            }
        }

        public CompatibilityTestResultEnum GeneralTestResult
        {
            get { return _generalTestResult; }
            set
            {
                _generalTestResult = value;
                RaisePropertyChanged(() => GeneralTestResult);
            }
        }

        /// <summary>
        /// Details are offered only for a Failed or PartlyPassed overall result, not for Unknown or
        /// Passed.
        /// </summary>
        public bool ShowDetails => GeneralTestResult == CompatibilityTestResultEnum.Failed || GeneralTestResult == CompatibilityTestResultEnum.PartlyPassed;

        public bool ShowTestResults
        {
            // Results stay hidden until a run has started or saved results were loaded, which is
            // what clears _runTestFirstTime.
            get { return (IsTestRunning || IsValidNumber) && !_runTestFirstTime; }
        }

        public bool ShowPhoneNumberHint
        {
            get { return !IsValidNumber && !IsTestRunning; }
        }

        public bool CanStartTest
        {
            get { return !IsTestRunning && IsValidNumber; }
        }

        public bool ShowBrandSpecificItem
        {
            // Also needs _showBranSpecificItem, which SetGeneralResult sets when the brand item
            // did not pass and only ResetTestResults clears.
            get { return ShowTestResults && _showBranSpecificItem; }
        }

        public bool IsValidNumber { get; private set; }

        public ITestItem PhoneBrandItem => _testManager.PhoneBrandTestItem;

        public ITestItem SendSmsItem => _testManager.SendSmsTestItem;
        
        public ITestItem SendSmsNotificationItem => _testManager.SmsSentNotificationTestItem;
        
        public ITestItem ReceiveSmsNotificationItem => _testManager.SmsReceivedNotificationTestItem;

        public ITestItem ReadSmsSmsItem => _testManager.SmsReadTestItem;

        public string SmsReceivedTimeOut
        {
            get
            {
                var waitingForString = Resources.WaitingFor + " ";
                var timerString = "00:00";

                if (ReceiveSmsNotificationItem.IsRunning)
                {
                    // Remaining time is the item's start time plus its CancelInterval in
                    // milliseconds, minus now. For example, a start at 10:00:00 with 120000 ms,
                    // read at 10:00:45, shows "01:15".
                    var timeOut = ReceiveSmsNotificationItem.StartedAt.AddMilliseconds(ReceiveSmsNotificationItem.CancelInterval);
                    timerString = timeOut.Subtract(DateTime.Now).ToString("mm\\:ss");
                }
            
                return waitingForString + timerString;
            }
        }

        /// <summary>
        /// The countdown shows only between the sent notification completing and the
        /// received-notification item finishing.
        /// </summary>
        public bool ShowCountDownForSmsReceived => SendSmsNotificationItem.IsCompleted && ReceiveSmsNotificationItem.IsRunning;

        #region Commands

        public IMvxCommand StartCompatibilityTest =>
            _startCompatibilityTest ?? (_startCompatibilityTest = new MvxCommand(RunTest));

        public IMvxCommand ResetTestResult => _resetTestResult ?? (_resetTestResult = new MvxCommand(ResetTestResults));

        public IMvxCommand OpenDetails => _openDetails ?? (_openDetails = new MvxCommand(OpenDetailsInformation));

        #endregion

        /// <summary>
        /// Non-null only while a run can still be cancelled; CancelTestIfRunning nulls it, and
        /// RunTest reads that as cancellation.
        /// </summary>
        protected CancellationTokenSource TestCancellationTokenSource { get; private set; }

        #endregion

        #region Override

        public override void OnResume()
        {
            base.OnResume();
            _logger.Info("SelfTestViewModel -> OnResume");
            GeneralTestResult = CompatibilityTestResultEnum.Unknown;
            // The list order sets the display order; the help-page lookup uses its own order.
            TestItems = new ObservableCollection<ITestItem>
            {
                PhoneBrandItem,
                SendSmsItem,
                SendSmsNotificationItem,
                ReceiveSmsNotificationItem,
                ReadSmsSmsItem
            };
            // Picks up a run that continued while the screen was paused, so the countdown can
            // restart below.
            IsTestRunning = _testManager.IsRunning;
            ReceiveSmsNotificationItem.PropertyChanged += ReceiveSmsNotificationItemPropertyChanged;
            SendSmsNotificationItem.PropertyChanged += SendSmsNotificationItemPropertyChanged;

            if (IsTestRunning)
            {
                StartCountDownForSmsReceivedTest();
            }

            // Runs after the subscriptions, and restoring may replace PhoneNumberText and the item
            // states.
            LoadTestResults();
            UpdateUi();
        }

        public override void OnPause()
        {
            _logger.Info("SelfTestViewModel -> OnPause");
            // Mirrors the subscriptions in OnResume so that repeated resumes do not attach
            // duplicate handlers.
            ReceiveSmsNotificationItem.PropertyChanged -= ReceiveSmsNotificationItemPropertyChanged;
            SendSmsNotificationItem.PropertyChanged -= SendSmsNotificationItemPropertyChanged;
            _timer?.Stop();
            _timer = null;
        }

        public override void OnStop()
        {
            _logger.Info("SelfTestViewModel -> OnStop");
            // Leaving the screen cancels the run and clears the manager's item state.
            CancelTestIfRunning();
            _testManager.Clear();
        }

        public override void OnDestroy()
        {
            _logger.Info("SelfTestViewModel -> OnDestroy");
            CancelTestIfRunning();
            _testManager.Clear();
        }

        protected override void Back()
        {
            CancelTestIfRunning();
            base.Back();
        }

        #endregion

        #region Privates

        /// <summary>
        /// Guards the check-then-cancel on TestCancellationTokenSource against RunTest's post-await
        /// check.
        /// </summary>
        private readonly object _syncCancel = new object();
        private IMvxCommand _startCompatibilityTest;
        private IMvxCommand _resetTestResult;
        private IMvxCommand _openDetails;
        private ObservableCollection<ITestItem> _testItems;
        private string _phoneNumberText;
        private bool _isTestRunning;
        private bool _showBranSpecificItem;
        private CompatibilityTestResultEnum _generalTestResult;
        /// <summary>
        /// True until a run starts or non-cancelled saved results load; it hides the results area.
        /// </summary>
        private bool _runTestFirstTime = true;

        protected virtual void CancelTestIfRunning()
        {
            _logger.Debug("SelfTestViewModel -> CancelTestIfRunning");
            lock (_syncCancel)
            {
                // A null source means no run is active or it was already cancelled, so a second
                // call does nothing.
                if (TestCancellationTokenSource != null)
                {
                    _logger.Debug("SelfTestViewModel -> Do canceling running task");
                    // Persisting the flag makes the next LoadTestResults skip restoring the
                    // partial results.
                    _settings.CompatibilityTestCancelled = true;
                    TestCancellationTokenSource?.Cancel();
                    TestCancellationTokenSource = null;
                }
            }
        }

        /// <summary>
        /// Async void, so the catch block below is the only place its exceptions are handled.
        /// </summary>
        protected virtual async void RunTest()
        {
            try
            {
                _generalMetrics.Track("start.compatibility.test");
                _settings.CompatibilityTestCancelled = false;
                _settings.CompatibilityTestPhoneNumber = PhoneNumberText;
                TestCancellationTokenSource = new CancellationTokenSource();
                // Cleared before IsTestRunning is set, so the UpdateUi it triggers already shows
                // the results area.
                _runTestFirstTime = false;
                IsTestRunning = true;
                await _testManager.RunTest(PhoneNumberText, TestCancellationTokenSource.Token);
                IsTestRunning = false;
                lock (_syncCancel)
                {
                    // If CancelTestIfRunning ran during the await, the source is null here and the
                    // results are saved as cancelled without the per-item values.
                    SaveAndReportTestResults(TestCancellationTokenSource == null);
                }
                TestCancellationTokenSource = null;
                // Runs after IsTestRunning is false, because SetGeneralResult ignores calls during
                // a run.
                SetGeneralResult();
                UpdateUi();
            }
            catch (Exception exc)
            {
                _logger.Error(exc, "SelfTestViewModel -> Unexpected exception on performing phone compatibility test");
                IsTestRunning = false;
            }
            finally
            {
                // The countdown timer is dropped whether the run finished, was cancelled or threw.
                _timer?.Dispose();
                _timer = null;
            }
        }

        private void ResetTestResults()
        {
            GeneralTestResult = CompatibilityTestResultEnum.Unknown;
            // Marking the stored run as cancelled makes the next resume treat the screen as never
            // tested.
            _settings.CompatibilityTestCancelled = true;
            _settings.PhoneSpecificVerification = CompatibilityTestResultEnum.Unknown;
            _settings.SendSmsVerification = CompatibilityTestResultEnum.Unknown;
            _settings.SendSmsNotificationVerification = CompatibilityTestResultEnum.Unknown;
            _settings.ReceiveSmsNotificationVerification = CompatibilityTestResultEnum.Unknown;
            _settings.PhoneSpecificVerification = CompatibilityTestResultEnum.Unknown;
            _settings.ReadSmsVerification = CompatibilityTestResultEnum.Unknown;
            _showBranSpecificItem = false;
            // Hides the results area again until the next run.
            _runTestFirstTime = true;
            UpdateUi();
        }

        private void UpdateUi()
        {
            // Notifications are marshalled to the main thread because callers include RunTest's
            // continuation and timer callbacks.
            InvokeOnMainThread(() =>
            {
                RaisePropertyChanged(() => IsValidNumber);
                RaisePropertyChanged(() => CanStartTest);
                RaisePropertyChanged(() => IsTestRunning);
                RaisePropertyChanged(() => ShowTestResults);
                RaisePropertyChanged(() => ShowPhoneNumberHint);
                RaisePropertyChanged(() => PhoneNumberText);
                RaisePropertyChanged(() => ShowDetails);
                RaisePropertyChanged(() => ShowBrandSpecificItem);
                RaisePropertyChanged(() => GeneralTestResult);
                RaisePropertyChanged(() => ShowCountDownForSmsReceived);
            });
        }
        
        private void SetGeneralResult()
        {
            // Skipped during a run so a partial state is not reported as the overall result.
            if (IsTestRunning)
            {
                return;
            }

            // Not passed includes a brand item that never completed, since IsPassed needs both
            // flags.
            if (!IsPassed(PhoneBrandItem))
            {
                _showBranSpecificItem = true;
            }

            // The overall result comes from the manager over all five displayed items.
            GeneralTestResult = _testManager.GetGeneralResult(TestItems);
            _logger.Info($"SelfTestViewModel -> General result is {GeneralTestResult}");
        }

        private bool IsPassed(ITestItem item)
        {
            return item.IsCompleted && item.Passed;
        }

        private void LoadTestResults()
        {
            _logger.Info("SelfTestViewModel -> Load test results.");
            // With no saved number, no run was ever saved, so nothing is restored and the results
            // stay hidden.
            if (string.IsNullOrEmpty(_settings.CompatibilityTestPhoneNumber))
            {
                _runTestFirstTime = true;
                return;
            }

            _runTestFirstTime = _settings.CompatibilityTestCancelled;

            // Only a completed, uncancelled run restores item states; the saved number is restored
            // either way.
            if (!_settings.CompatibilityTestCancelled)
            {
                SetTestItemResult(SendSmsItem, _settings.SendSmsVerification);
                SetTestItemResult(SendSmsNotificationItem, _settings.SendSmsNotificationVerification);
                SetTestItemResult(ReceiveSmsNotificationItem, _settings.ReceiveSmsNotificationVerification);
                SetTestItemResult(ReadSmsSmsItem, _settings.ReadSmsVerification);
                SetTestItemResult(PhoneBrandItem, _settings.PhoneSpecificVerification);
                PhoneBrandItem.Anchor = _settings.PhoneSpecificVerificationAnchor;
                SetGeneralResult();
            }

            // Going through the setter revalidates the number and raises the dependent flags.
            PhoneNumberText = _settings.CompatibilityTestPhoneNumber;
            RaisePropertyChanged(() => PhoneNumberText);
        }

        private void SaveAndReportTestResults(bool isCancelled)
        {
            _logger.Info($"SelfTestViewModel -> Save test results. Test was cancelled: {isCancelled}");
            _settings.CompatibilityTestPhoneNumber = PhoneNumberText;
            _settings.CompatibilityTestCancelled = isCancelled;
            // A cancelled run keeps the earlier per-item values in settings and sends no metrics
            // report.
            if (!isCancelled)
            {
                _settings.PhoneSpecificVerificationAnchor = PhoneBrandItem.Anchor;
                _settings.PhoneSpecificVerification = GetTestItemResult(PhoneBrandItem);
                _settings.SendSmsVerification = GetTestItemResult(SendSmsItem);
                _settings.SendSmsNotificationVerification = GetTestItemResult(SendSmsNotificationItem);
                _settings.ReceiveSmsNotificationVerification = GetTestItemResult(ReceiveSmsNotificationItem);
                _settings.ReadSmsVerification = GetTestItemResult(ReadSmsSmsItem);
                _metrics.ReportTestResults();
            }
        }

        private CompatibilityTestResultEnum GetTestItemResult(ITestItem item)
        {
            // Passed is checked first, so an item flagged both passed and partly passed maps to
            // Passed.
            if (item.Passed)
            {
                return CompatibilityTestResultEnum.Passed;
            }
            if (item.PartlyPassed)
            {
                return CompatibilityTestResultEnum.PartlyPassed;
            }
            return CompatibilityTestResultEnum.Failed;
        }

        private void SetTestItemResult(ITestItem item, CompatibilityTestResultEnum result)
        {
            // Inverse of GetTestItemResult: Passed becomes (true, partly true) and reads back as
            // Passed because Passed is checked first; PartlyPassed becomes (false, partly true),
            // and Failed becomes (false).
            switch (result)
            {
                case CompatibilityTestResultEnum.Failed:
                    item.SetCompleted(result: false);
                    break;
                case CompatibilityTestResultEnum.Passed:
                    item.SetCompleted(result: true, isPartlyPassed: true);
                    break;
                case CompatibilityTestResultEnum.PartlyPassed:
                    item.SetCompleted(result: false, isPartlyPassed: true);
                    break;
                default:
                    // Unknown or any other value leaves the item in its current state.
                    return;
            }
        }

        private void OpenDetailsInformation()
        {
            _generalMetrics.Track("open.compatibility.help.page");
            var anchor = GetAnchorForHelpPage();
            // An empty anchor opens the details page itself rather than a section of it.
            _webBrowser.OpenPage(Resources.DetailsPath + anchor);
        }

        private string GetAnchorForHelpPage()
        {
            var items = new List<ITestItem>
            {
                SendSmsItem,
                SendSmsNotificationItem,
                ReceiveSmsNotificationItem,
                ReadSmsSmsItem,
                PhoneBrandItem
            };

            // The first item the manager reports as failed wins, in this order; if there is none,
            // the first item that has not passed is used.
            var failingTestItem = items.FirstOrDefault(i => _testManager.IsFailed(i));

            if (failingTestItem != null)
            {
                return "#" + failingTestItem.Anchor;
            }

            var failedItem = items.FirstOrDefault(i => !_testManager.IsPassed(i));
            if (failedItem != null)
            {
                return "#" + failedItem.Anchor;
            }

            // Every item passed, so no section anchor is added.
            return string.Empty;
        }

        private void StartCountDownForSmsReceivedTest()
        {
            // Guards against a second timer when both OnResume and the IsRunning change event try
            // to start one.
            if (_timer == null)
            {
                _timer = _timerFactory.GetTimer(_logger);
                // The first tick fires immediately and then every 1000; the flag keeps ticks from
                // overlapping a slow callback.
                _timer.Start(OnTick, null, 0, 1000, waitForCallbackBeforeNextPeriod:true);
            }
            
        }

        private void OnTick(object obj)
        {
            InvokeOnMainThread(() =>
            {
                // Re-reading the computed property recomputes the remaining time from the current
                // clock.
                RaisePropertyChanged(() => SmsReceivedTimeOut);
            });
        }

        private void ReceiveSmsNotificationItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Start or stop alike tries to start the timer, which the null check makes harmless
            // once one exists.
            if (e.PropertyName == "IsRunning")
            {
                StartCountDownForSmsReceivedTest();
            }

            if (e.PropertyName == "IsCompleted")
            {
                InvokeOnMainThread(() =>
                {
                    RaisePropertyChanged(() => ShowCountDownForSmsReceived);
                });
            }
        }

        private void SendSmsNotificationItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsCompleted")
            {
                InvokeOnMainThread(() =>
                {
                    RaisePropertyChanged(() => ShowCountDownForSmsReceived);
                });
            }
        }

        #endregion
    }
}
