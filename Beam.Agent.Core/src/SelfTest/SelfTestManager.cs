/*
 * Runs a phone compatibility self-test made of five test items and reduces their outcomes to one
 * verdict. RunTest resets every item, generates a random SMS body, and runs the phone-brand check
 * alone first. It then starts the sent-notification, received-notification and send-SMS items
 * together under one linked token, and runs the read-SMS item only after all of them finish and a
 * delay has passed. External callbacks complete the waiting items, and the received-message
 * callback matches on the shared SmsBody. Each TestItem returns a task that ends on a result, on
 * its CancelInterval timeout or on cancellation, and publishes its observable state through the
 * main-thread dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Beam.Agent.Core.Properties;
using Beam.Agent.Core.SmsHandler;
using Beam.Common.Core.Helpers;
using Beam.Common.Core.Logs;
using Beam.Common.Core.Services;
using Beam.Common.Core.Sms;
using Cirrious.CrossCore.Core;

namespace Beam.Agent.Core.SelfTest
{
	/// <summary>
	/// Holds the five items as observable properties and orders them within one run; IsRunning and
	/// AllChainWasCancelled are plain auto-properties that raise no change notification.
	/// </summary>
	public class SelfTestManager : BaseNotifyingModel, INotificationTestManager, ISelfTestManager
    {
        /// <summary>
        /// Pause in milliseconds between the parallel group and the read test when built through
        /// the injected constructor; the item-taking constructor defaults to 0, which makes
        /// Task.Delay finish at once.
        /// </summary>
        private const int DelayIntervalBeforeStartReadSmsTest = 5 * 1000;

        private readonly ILogger _logger;

        private ITestItem _smsSentNotificationTestItem;
        private ITestItem _smsReceivedNotificationTestItem;
        private ITestItem _smsReadTestItem;
        private ITestItem _sendSmsTestItem;
        private ITestItem _phoneBrandTestItem;
        private int _delayBeforeReadTest;

        /// <summary>
        /// Builds the concrete verification items and chains to the item-taking constructor with
        /// the 5-second read delay.
        /// </summary>
        public SelfTestManager(ILogger logger,
            ICommandHandlerService commandHandlerService,
            ISyncManager syncManager,
            IPhoneBrandProvider phoneBrandProvider,
            IMainThreadDispatcher dispatcher)
            : this(logger,
                new SendSmsVerification(logger, commandHandlerService, dispatcher), 
                new SentNotificationVerification(logger, dispatcher),
                new SmsReceivedNotificationVerification(logger, dispatcher),
                new ReadSmsVerification(logger, syncManager, dispatcher),
                new PhoneSpecificIssueVerification(logger, phoneBrandProvider, dispatcher),
                DelayIntervalBeforeStartReadSmsTest)
        {
            logger.Info("SelfTestManager -> constructing");
        }

        /// <summary>
        /// Incoming message bodies are compared with this value to recognise the test message;
        /// ResetTestItems clears it before each run.
        /// </summary>
        public string SmsBody { get; private set; } = string.Empty;

        /// <summary>
        /// Stores the items through the private setters, so each assignment raises PropertyChanged.
        /// </summary>
        public SelfTestManager(ILogger logger,
			TestItem sendSms,
			TestItem sentNotification,
			TestItem receiveNotification,
			TestItem readSms,
            TestItem phoneBrand,
			int delayBeforeReadSms = 0)
        {
            _logger = logger;
            SendSmsTestItem = sendSms;
            SmsSentNotificationTestItem = sentNotification;
            SmsReceivedNotificationTestItem = receiveNotification;
            SmsReadTestItem = readSms;
            PhoneBrandTestItem = phoneBrand;
            _delayBeforeReadTest = delayBeforeReadSms;
        }

        /// <summary>
        /// The item properties can only be set inside this class, and in the shown code only the
        /// constructor sets them.
        /// </summary>
        public ITestItem PhoneBrandTestItem
        {
            get => _phoneBrandTestItem;
            private set
            {
                _phoneBrandTestItem = value;
                OnPropertyChanged(() => PhoneBrandTestItem);
            }
        }

        public ITestItem SendSmsTestItem
        {
            get => _sendSmsTestItem;
            private set
            {
                _sendSmsTestItem = value;
                OnPropertyChanged(() => SendSmsTestItem);
            }
        }

        public ITestItem SmsSentNotificationTestItem
        {
            get => _smsSentNotificationTestItem;
            private set
            {
                _smsSentNotificationTestItem = value;
                OnPropertyChanged(() => SmsSentNotificationTestItem);
            }
        }

        public ITestItem SmsReceivedNotificationTestItem
        {
            get => _smsReceivedNotificationTestItem;
            private set
            {
                _smsReceivedNotificationTestItem = value;
                OnPropertyChanged(() => SmsReceivedNotificationTestItem);
            }
        }

        public ITestItem SmsReadTestItem
        {
            get => _smsReadTestItem;
            private set
            {
                _smsReadTestItem = value;
                OnPropertyChanged(() => SmsReadTestItem);
            }
        }

        public bool IsRunning { get; set; }
        public bool AllChainWasCancelled { get; set; }

        /// <summary>
        /// ResetTestItems runs on the caller's thread before the background work is queued. The
        /// returned task ends normally even when the chain throws, because exceptions are logged
        /// and not rethrown.
        /// </summary>
        public Task RunTest(string phoneNumber, CancellationToken token)
        {
            ResetTestItems();

            return Task.Run(async () =>
            {
                try
                {
                    IsRunning = true;
                    AllChainWasCancelled = false;
                    // A linked source lets the send-SMS continuation cancel the remaining chain
                    // without cancelling the caller's token.
                    var aggregatedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, token);

                    try
                    {
                        SmsBody = RandomSmsGenerator.GetSmsBody();
                        // The brand check is awaited before the other items start, so it never
                        // overlaps them.
                        var phoneBrandTask = PhoneBrandTestItem.Run(aggregatedTokenSource.Token, phoneNumber, SmsBody);
                        await phoneBrandTask;

                        // The notification items do no work of their own; their tasks finish only
                        // through SmsSentNotification, SmsReceiveNotification, timeout or
                        // cancellation.
                        var smsSentTask = SmsSentNotificationTestItem.Run(aggregatedTokenSource.Token, phoneNumber, SmsBody);

                        var smsReceivedTask = SmsReceivedNotificationTestItem.Run(aggregatedTokenSource.Token, phoneNumber, SmsBody);

                        // OnlyOnRanToCompletion skips the continuation when the send task is
                        // cancelled. If the send completed without passing, both notification
                        // items are forced to failed and the linked token is cancelled, which also
                        // interrupts the read delay.
                        var sendSmsTask = SendSmsTestItem.Run(aggregatedTokenSource.Token, phoneNumber, SmsBody)
                            .ContinueWith(t =>
                            {
                                if (SendSmsTestItem.IsCompleted && !SendSmsTestItem.Passed)
                                {
                                    AllChainWasCancelled = true;
                                    SmsReceivedNotificationTestItem.SetFailed();
                                    SmsSentNotificationTestItem.SetFailed();
                                    aggregatedTokenSource?.Cancel();
                                }
                            }, TaskContinuationOptions.OnlyOnRanToCompletion);

                        await AwaitAllTasks(phoneNumber, phoneBrandTask, smsSentTask, smsReceivedTask, sendSmsTask, aggregatedTokenSource);
                    }
                    catch (Exception ex)
                    {
                        _logger.Info("SelfTestManager -> Handled exception detected: " + ex.ToString());
                    }
                    finally
                    {
                        // Disposed only after the read test has ended too, because AwaitAllTasks
                        // keeps using this source's token.
                        aggregatedTokenSource?.Dispose();
                    }
                }
                finally
                {
                    IsRunning = false;
                }
            });
        }

        /// <summary>
        /// Any exception, cancellation included, is logged and swallowed. The read item is marked
        /// failed when the chain was cancelled before it completed, so GetGeneralResult does not
        /// stay Unknown.
        /// </summary>
        private async Task AwaitAllTasks(string phoneNumber, Task phoneBrandTask, Task smsSentTask, Task smsReceivedTask, Task sendSmsTask, CancellationTokenSource aggregatedTokenSource)
        {
            try
            {
                await Task.WhenAll(
                    phoneBrandTask,
                    smsSentTask,
                    smsReceivedTask,
                    sendSmsTask)
                    .ConfigureAwait(false);

                await Task.Delay(_delayBeforeReadTest, aggregatedTokenSource.Token).ConfigureAwait(false);

                await SmsReadTestItem.Run(aggregatedTokenSource.Token, phoneNumber, SmsBody).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.Info("SelfTestManager -> Handled exception detected: " + ex.ToString());

                // Example: a failed send cancels the linked token, the Task.Delay then throws
                // TaskCanceledException, and the read item, which never started, is completed as
                // failed.
                if (ex is TaskCanceledException && aggregatedTokenSource.IsCancellationRequested && !SmsReadTestItem.IsCompleted)
                {
                    SmsReadTestItem.SetCompleted(false, false);
                }
            }
        }

        /// <summary>
        /// Only a body equal to the current SmsBody counts. A received message implies it was sent,
        /// so a pending sent-notification item is closed with result false and partly-passed true
        /// before the received item passes.
        /// </summary>
        public void SmsReceiveNotification(string body)
        {
            if (SmsBody == body)
            {
                _logger.Info("SelfTestManager -> Sms received notification detected");

                if (SmsSentNotificationTestItem is { IsCompleted: false } item)
                {
                    _logger.Info("SelfTestManager -> Cancel Sms sent notification test, since sms was received");
                    item.SetCompleted(false, true);
                }

                SmsReceivedNotificationTestItem?.SetCompleted(true);
            }
        }

        public void SmsSentNotification()
        {
            _logger.Info("SelfTestManager -> Sms sent notification detected");

            SmsSentNotificationTestItem?.SetCompleted(true);
        }

        /// <summary>
        /// Sent passes the item and NotFound is ignored, which leaves the item to its timeout. Any
        /// other state fails it, which triggers the chain-cancelling continuation in RunTest.
        /// </summary>
        public void SendSmsResult(SmsState result)
        {
            if (SendSmsTestItem != null)
            {
                _logger.Info($"SelfTestManager -> Send sms result detected with state: {result}");
                
                if (result == SmsState.Sent)
                {
                    SendSmsTestItem.SetCompleted(true);
                }
                else if (result != SmsState.NotFound)
                {
                    SendSmsTestItem.SetCompleted(false);
                }
            }
        }

        /// <summary>
        /// Stops each item's pending timeout and drops its token registration; results stay
        /// unchanged.
        /// </summary>
        public void Clear()
        {
            _smsSentNotificationTestItem?.ClearResources();
            SendSmsTestItem?.ClearResources();
            SmsReceivedNotificationTestItem?.ClearResources();
            SmsReadTestItem?.ClearResources();
            PhoneBrandTestItem?.ClearResources();
        }

        public CompatibilityTestResultEnum GetGeneralResult()
        {
            return GetGeneralResult(new []{PhoneBrandTestItem, SendSmsTestItem, SmsSentNotificationTestItem, SmsReceivedNotificationTestItem, SmsReadTestItem});
        }

        /// <summary>
        /// The check order decides the verdict: any incomplete item gives Unknown, all passed gives
        /// Passed, any failed gives Failed, and otherwise the result is PartlyPassed. For example,
        /// four passed items plus one with Passed false and PartlyPassed true give PartlyPassed. An
        /// empty list gives Passed, because All is true for no elements.
        /// </summary>
        public CompatibilityTestResultEnum GetGeneralResult(IEnumerable<ITestItem> items)
        {
            List<ITestItem> list = items.ToList();

            if (list.Any(i => !i.IsCompleted))
            {
                return CompatibilityTestResultEnum.Unknown;
            }
            else if (list.All(IsPassed))
            {
                return CompatibilityTestResultEnum.Passed;
            }
            else if (list.Any(IsFailed))   
            {
                return CompatibilityTestResultEnum.Failed;
            }
            else
            {
                return CompatibilityTestResultEnum.PartlyPassed;
            }
        }

        /// <summary>
        /// Completed with neither flag set; a passed item also has PartlyPassed true, because
        /// SetCompletedResultInternal ORs the two values.
        /// </summary>
        public bool IsFailed(ITestItem item)
        {
            return item.IsCompleted && !item.Passed && !item.PartlyPassed;
        }

        public bool IsPassed(ITestItem item)
        {
            return item.IsCompleted && item.Passed;
        }

        /// <summary>
        /// Each Reset only posts its flag changes to the main thread, so the items may still show
        /// old values when this method returns; SmsBody is cleared at once.
        /// </summary>
        private void ResetTestItems()
        {
            PhoneBrandTestItem?.Reset();
            SmsSentNotificationTestItem?.Reset();
            SmsReceivedNotificationTestItem?.Reset();
            SendSmsTestItem?.Reset();
            SmsReadTestItem?.Reset();

            SmsBody = string.Empty;
        }
    }

	/// <summary>
	/// Completes only through SmsReceiveNotification, through its 180000 ms timeout or through
	/// cancellation.
	/// </summary>
	public class SmsReceivedNotificationVerification : TestItem
    {
        public SmsReceivedNotificationVerification(ILogger logger, IMainThreadDispatcher dispatcher) : base(logger, dispatcher)
        {
        }

        public override int CancelInterval
        {
            get { return 180000; }
        }

        public override string Caption { get { return Resources.ReceiveSMSNotificationTest; } }
        public override string Anchor
        {
            get { return "sms-received-test"; }
            set { }
        }

        protected override string Tag
        {
            get { return nameof(SmsReceivedNotificationVerification); }
        }

        /// <summary>
        /// Result flags as key/value pairs, formatted with bool.ToString.
        /// </summary>
        public override List<KeyValuePair<string, string>> GetSerializedResult()
        {
            var result = new List<KeyValuePair<string, string>>();

            result.Add(new KeyValuePair<string, string>("sms.received.passed", Passed.ToString()));
            result.Add(new KeyValuePair<string, string>("sms.received.partlypassed", PartlyPassed.ToString()));

            return result;
        }

        /// <summary>
        /// Does no work; the result comes from SetCompleted on this source.
        /// </summary>
        protected override Task StartTest(CancellationToken token)
        {
            return TestCompletionSource.Task;
        }
    }

	/// <summary>
	/// Completed by SmsSentNotification, or as partly passed by SmsReceiveNotification; its 20000
	/// ms timeout equals the base default.
	/// </summary>
	public class SentNotificationVerification : TestItem
    {
        public SentNotificationVerification(ILogger logger, IMainThreadDispatcher dispatcher) : base(logger, dispatcher)
        {
        }
        public override string Caption { get { return Resources.SendSMSNotificationTest; } }
        public override string Anchor
        {
            get { return "sms-sent-test"; }
            set { }
        }

        protected override string Tag
        {
            get { return nameof(SentNotificationVerification); }
        }

        public override int CancelInterval
        {
            get { return 20000; }
        }

        public override List<KeyValuePair<string, string>> GetSerializedResult()
        {
            var result = new List<KeyValuePair<string, string>>();

            result.Add(new KeyValuePair<string, string>("sms.sent.passed", Passed.ToString()));
            result.Add(new KeyValuePair<string, string>("sms.sent.partlypassed", PartlyPassed.ToString()));

            return result;
        }

        /// <summary>
        /// SetCompleted, SetFailed and timeouts all go through this override, so once the posted
        /// update has run this item always has PartlyPassed true and IsFailed never holds for it. A
        /// failed sent notification alone therefore makes the overall verdict PartlyPassed, not
        /// Failed.
        /// </summary>
        protected override void SetCompletedResultInternal(bool result, bool isPartlyPassed)
        {
            base.SetCompletedResultInternal(result, isPartlyPassed: true);
        }

        protected override Task StartTest(CancellationToken token)
        {
            return TestCompletionSource.Task;
        }
    }

    /// <summary>
    /// Run arms a timeout, registers for cancellation, calls StartTest and returns a
    /// completion-source task. SetCompleted records only the first result, and the observable
    /// properties and the task result are then published on the main thread.
    /// </summary>
    public abstract class TestItem : BaseNotifyingModel, ITestItem
    {
        protected readonly ILogger Logger;
        private readonly IMainThreadDispatcher _dispatcher;
        /// <summary>
        /// Links the caller's token with the timeout source; cancelling it stops the pending
        /// timeout delay.
        /// </summary>
        private CancellationTokenSource _aggregatedTokenSource;
        private CancellationTokenSource _timeoutTokenSource;
        /// <summary>
        /// Registration on the caller's token; ClearResources disposes it.
        /// </summary>
        private CancellationTokenRegistration _tokenRegistration;

        /// <summary>
        /// _setResultLocker guards _isCompleted so only the first completion counts; _syncStart
        /// guards the _isRunning check in Run.
        /// </summary>
        private readonly object _setResultLocker = new object();
        private readonly object _syncStart = new object();

        private bool _passed;
        private bool _partlyPassed;
        private bool _isCompleted;

        private bool _isRunning;

        private DateTime _startedAt;

        /// <summary>
        /// Run replaces this with a fresh source before StartTest reads it.
        /// </summary>
        protected TaskCompletionSource<bool> TestCompletionSource { get; set; } = new TaskCompletionSource<bool>();
        protected TestItem(ILogger logger, IMainThreadDispatcher dispatcher)
        {
            Logger = logger;
            _dispatcher = dispatcher;
        }

        public virtual bool IsCompleted
        {
            get { return _isCompleted; }
            protected set
            {
                _isCompleted = value;
                OnPropertyChanged(() => IsCompleted);
            }
        }

        /// <summary>
        /// Timeout in milliseconds, after which a pending item is failed.
        /// </summary>
        public virtual int CancelInterval { get { return 20000; } }

        public virtual bool Passed
        {
            get { return _passed; }
            protected set
            {
                _passed = value;
                OnPropertyChanged(() => Passed);
            }
        }

        public bool IsRunning
        {
            get { return _isRunning; }
        }

        public DateTime StartedAt
        {
            get { return _startedAt; }
        }

        public virtual bool PartlyPassed
        {
            get { return _partlyPassed; }
            protected set
            {
                _partlyPassed = value;
                OnPropertyChanged(() => PartlyPassed);
            }
        }

        protected CancellationToken Token { get; set; }
        protected string PhoneNumber { get; private set; }
        protected string MessageBody { get; private set; }

        /// <summary>
        /// Calling Run while the item is running returns an already-completed task and does not
        /// restart the item. A new completion source is created before RegisterCancellationHandler
        /// because the handler captures the current source as its state. Faults from StartTest are
        /// only logged, so such an item can still end by timeout or cancellation.
        /// </summary>
        public Task Run(CancellationToken token, string phoneNumber, string messageBody)
        {
            lock (_syncStart)
            {
                if (_isRunning)
                {
                    return Task.Delay(0);
                }

                _isRunning = true;
            }


            _startedAt = DateTime.Now;
            OnPropertyChanged(() => StartedAt);
            Token = token;
            TestCompletionSource = new TaskCompletionSource<bool>();
            RegisterCancellationHandler(token);
            PhoneNumber = phoneNumber;
            MessageBody = messageBody;
            Reset();
            TimeOutTask(Token);

            StartTest(Token).ContinueWith(t =>
            {
                t.Exception?.Handle(exception =>
                {
                    Logger.Info(Tag + " -> Failed to run Beam Self Test Item: " + exception.Message);
                    return true;
                });
            });
            return TestCompletionSource.Task;
        }

        /// <summary>
        /// Clears the outcome flags on the main thread; _isRunning and the completion source are
        /// left as they are.
        /// </summary>
        public void Reset()
        {
            _dispatcher.RequestMainThreadAction(() =>
            {
                Passed = false;
                PartlyPassed = false;
                IsCompleted = false;
                OnPropertyChanged(() => IsRunning);
            });
        }

        /// <summary>
        /// _isCompleted is set under the lock at once, while the observable properties change later
        /// on the main thread. When a timeout and a callback race, whichever takes the lock first
        /// decides the result, and later calls return early.
        /// </summary>
        public virtual void SetCompleted(bool result, bool isPartlyPassed = false)
        {
            _isRunning = false;
            lock (_setResultLocker)
            {
                if (_isCompleted)
                {
                    return;
                }

                _isCompleted = true;

                Logger.Info($"{Tag} -> Test passed = '{result}'");
                SetCompletedResultInternal(result, isPartlyPassed);
            }
        }

        public void ClearResources()
        {
            _aggregatedTokenSource?.Cancel();
            _aggregatedTokenSource?.Dispose();
            _aggregatedTokenSource = null;

            _tokenRegistration.Dispose();
        }

        /// <summary>
        /// Marks the item completed even if it already was, then runs the completion path;
        /// TrySetResult keeps a task result that was already set.
        /// </summary>
        public void SetFailed()
        {
            lock (_setResultLocker)
            {
                _isCompleted = true;
                _passed = false;
            }

            SetCompletedResultInternal(false, false);
        }

        public virtual List<KeyValuePair<string, string>> GetSerializedResult()
        {
            return new List<KeyValuePair<string, string>>();
        }

        public abstract string Caption { get; }
        public abstract string Anchor { get; set; }

        protected abstract string Tag { get; }

        protected abstract Task StartTest(CancellationToken token);

        /// <summary>
        /// PartlyPassed is result OR isPartlyPassed: (true,false) sets both flags true,
        /// (false,true) sets only PartlyPassed, and (false,false) sets both false. ClearResources
        /// then stops the timeout and drops the token registration.
        /// </summary>
        protected virtual void SetCompletedResultInternal(bool result, bool isPartlyPassed)
        {
            _dispatcher.RequestMainThreadAction(() =>
            {
                Passed = result;
                PartlyPassed = result | isPartlyPassed;
                IsCompleted = true;
                _isRunning = false;
                OnPropertyChanged(() => IsRunning);

                TestCompletionSource.TrySetResult(result);

                ClearResources();
            });
        }

        /// <summary>
        /// If the delay is cancelled, either because a result arrived and ClearResources ran or
        /// because the caller cancelled, the continuation still runs. It then finds the source null
        /// or cancelled and does nothing, so only an elapsed delay on a pending task fails the
        /// item.
        /// </summary>
        private void TimeOutTask(CancellationToken token)
        {
            _timeoutTokenSource = new CancellationTokenSource();
            _aggregatedTokenSource?.Dispose();
            _aggregatedTokenSource = null;
            _aggregatedTokenSource = CancellationTokenSource.CreateLinkedTokenSource(token, _timeoutTokenSource.Token);

            Task.Delay(CancelInterval, _aggregatedTokenSource.Token).ContinueWith(t =>
            {
                // Observes a fault so it is not left unobserved; a cancelled delay has no
                // Exception, so this is skipped.
                t.Exception?.Handle(ex =>
                {
                    return true;
                });

                lock (_setResultLocker)
                {
                    try
                    {
                        if (!TestCompletionSource.Task.IsCompleted && _aggregatedTokenSource != null && !_aggregatedTokenSource.IsCancellationRequested)
                        {
                            Logger.Info(Tag + " -> Test timeout detected! Set it to Failed");
                            // SetCompleted takes _setResultLocker again, which Monitor allows on
                            // the thread that already holds it.
                            SetCompleted(false, false);
                            ClearResources();
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Error(ex, Tag + " -> Exception when trying to set timeout result.");
                    }
                }
            });
        }

        /// <summary>
        /// If the token is already cancelled, Register runs the callback at once. The state is the
        /// source that existed at registration, so a later Run's new source is not touched.
        /// Whichever of TrySetCanceled and the posted TrySetResult runs first decides the task's
        /// final state.
        /// </summary>
        private void RegisterCancellationHandler(CancellationToken token)
        {
            _tokenRegistration = token.Register(s =>
            {
                _isRunning = false;
                _dispatcher.RequestMainThreadAction(() =>
                {
                    SetCompleted(false, false);

                    ((TaskCompletionSource<bool>)s).TrySetCanceled();

                    ClearResources();
                });

            }, TestCompletionSource);
        }
    }
}
