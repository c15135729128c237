// Part of the Mono.Android stand-in: the device itself (not an Android API). Boots the phone, runs the main looper,
// keeps the clock, permissions, toasts, started intents and logcat, and gives the phone's user their actions.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;

namespace PhoneStandIn
{
    public static class Device
    {
        private static readonly object BootLock = new object();
        private static readonly object LogLock = new object();
        private static readonly Stopwatch Clock = new Stopwatch();
        private static readonly BlockingCollection<Action> MainQueue = new BlockingCollection<Action>();
        private static readonly List<ShownToast> ToastList = new List<ShownToast>();
        private static readonly object IntentLock = new object();
        private static Thread _mainThread;
        private static long _advancedMillis;
        private static Timer _alarmTimer;

        /// <summary>Anything visible changed: activities, views, dialogs, toasts, the shade, started intents.</summary>
        public static event Action Changed;

        /// <summary>An exception escaped code running on the main looper (on Android the app would crash).</summary>
        public static event Action<Exception> Crashed;

        public static PhoneOptions Options { get; private set; }

        public static bool IsMainThread => Thread.CurrentThread == _mainThread;

        /// <summary>Milliseconds since boot (SystemClock.ElapsedRealtime), moved on by AdvanceClock.</summary>
        public static long ElapsedRealtime => Clock.ElapsedMilliseconds + Interlocked.Read(ref _advancedMillis);

        public static IReadOnlyList<ShownToast> Toasts
        {
            get
            {
                lock (ToastList)
                {
                    return ToastList.ToList();
                }
            }
        }

        internal static AppManifest Manifest { get; private set; }

        internal static PackageManager PackageManager { get; private set; }

        internal static Resources Resources { get; private set; }

        internal static SynchronizationContext MainSynchronizationContext { get; private set; }

        /// <summary>
        /// Starts the phone: reads the manifest and resources, starts the main looper with the application context and
        /// the alarm clock. The app itself starts with LaunchMainActivity or a broadcast.
        /// </summary>
        public static void Boot(PhoneOptions options)
        {
            lock (BootLock)
            {
                if (Options != null)
                {
                    throw new InvalidOperationException("The phone is already booted.");
                }

                Directory.CreateDirectory(options.DataFolder);
                Options = options;
                Clock.Start();
                Manifest = AppManifest.Load(options.ManifestPath, options.AppAssemblies);
                ResourceTable.Load(options.ResourceDirectories, options.ResourceClasses);
                PackageManager = new PackageManager();
                Resources = new Resources();
                Permissions.Load();
                MainSynchronizationContext = new LooperSynchronizationContext();
                Application.Instance = new Application();
                _mainThread = new Thread(RunLooper) { Name = "main", IsBackground = true };
                _mainThread.Start();
                _alarmTimer = new Timer(_ => AlarmManager.Instance.FireDue(ElapsedRealtime), null, 250, 250);
                WriteLogcat('I', "PhoneStandIn", "Booted with " + Manifest.Package + " " + Manifest.VersionName);
            }
        }

        /// <summary>Posts the action to the main looper.</summary>
        public static void RunOnMain(Action action)
        {
            MainQueue.Add(action);
        }

        /// <summary>Runs the function on the main looper and waits for its result; its exception is rethrown here.</summary>
        public static T InvokeOnMain<T>(Func<T> func)
        {
            if (IsMainThread)
            {
                return func();
            }

            T result = default;
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                RunOnMain(() =>
                {
                    try
                    {
                        result = func();
                    }
                    catch (Exception e)
                    {
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }

            error?.Throw();
            return result;
        }

        public static void RaiseChanged()
        {
            try
            {
                Changed?.Invoke();
            }
            catch (Exception e)
            {
                WriteLogcat('W', "PhoneStandIn", "Changed handler failed: " + e);
            }
        }

        public static bool IsPermissionGranted(string permission) => Permissions.IsGranted(permission);

        /// <summary>Sends the intent to the registered receivers and the manifest receivers that match it.</summary>
        public static void SendBroadcast(Intent intent) => Broadcasts.Send(intent, (int)Result.Ok);

        /// <summary>Moves the clock on; alarms that become due fire.</summary>
        public static void AdvanceClock(TimeSpan by)
        {
            Interlocked.Add(ref _advancedMillis, (long)by.TotalMilliseconds);
            AlarmManager.Instance.FireDue(ElapsedRealtime);
        }

        /// <summary>The user taps the app's icon: starts the MAIN/LAUNCHER activity, or brings the task to the front.</summary>
        public static void LaunchMainActivity() => RunOnMain(Tasks.LaunchMain);

        /// <summary>The back key: dismisses the dialog in front, else finishes the top activity.</summary>
        public static void Back() => RunOnMain(Tasks.Back);

        /// <summary>The user swipes the app away from the recent tasks: its activities are destroyed, services told.</summary>
        public static void RemoveTask() => RunOnMain(Tasks.RemoveTask);

        /// <summary>Answers the dialog in front: allow = its first (positive) button, deny = its second one or cancel.</summary>
        public static bool Answer(bool allow) => InvokeOnMain(() => Tasks.Answer(allow));

        /// <summary>Taps a dialog button by text, else a visible view of the top activity by id name, text or description,
        /// else a notification by title or text. False if nothing matched or the view is disabled.</summary>
        public static bool Tap(string idOrText) => InvokeOnMain(() => Screen.Tap(idOrText));

        /// <summary>Types text into the view found as for Tap (an EditText first).</summary>
        public static bool Type(string idOrText, string text) => InvokeOnMain(() => Screen.Type(idOrText, text));

        /// <summary>Text of what the phone shows: top activity and its views, dialog, shade and current toasts.</summary>
        public static string DescribeScreen() => InvokeOnMain(Screen.Describe);

        internal static void ShowToast(string text, bool isLong)
        {
            lock (ToastList)
            {
                ToastList.Add(new ShownToast(text, isLong, DateTime.UtcNow));
            }

            WriteLogcat('I', "Toast", text);
            RaiseChanged();
        }

        /// <summary>Records an intent meant for another app or the system and appends it to DataFolder/intents.log.</summary>
        internal static void RecordStartedIntent(Intent intent)
        {
            lock (IntentLock)
            {
                File.AppendAllText(Path.Combine(Options.DataFolder, "intents.log"),
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + DescribeIntent(intent) + Environment.NewLine);
            }

            RaiseChanged();
        }

        internal static string DescribeIntent(Intent intent)
        {
            var extras = intent.ExtrasMap.Select(p => p.Key + "=" + DescribeValue(p.Value));
            return "action=" + intent.Action + " data=" + intent.Data + " type=" + intent.Type
                + " extras={" + string.Join(", ", extras) + "}";
        }

        internal static void WriteLogcat(char level, string tag, string message)
        {
            if (Options == null)
            {
                return;
            }

            var line = DateTime.Now.ToString("MM-dd HH:mm:ss.fff") + " " + Environment.CurrentManagedThreadId.ToString().PadLeft(5)
                + " " + level + " " + tag + ": " + message + Environment.NewLine;
            lock (LogLock)
            {
                File.AppendAllText(Path.Combine(Options.DataFolder, "logcat.txt"), line);
            }
        }

        private static string DescribeValue(object value)
        {
            switch (value)
            {
                case Intent inner:
                    return "{" + DescribeIntent(inner) + "}";
                case string text:
                    return text;
                case System.Collections.IEnumerable items:
                    return "[" + string.Join(", ", items.Cast<object>()) + "]";
                default:
                    return value?.ToString();
            }
        }

        private static void RunLooper()
        {
            SynchronizationContext.SetSynchronizationContext(MainSynchronizationContext);
            foreach (var action in MainQueue.GetConsumingEnumerable())
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    WriteLogcat('E', "AndroidRuntime", "FATAL EXCEPTION: main" + Environment.NewLine + e);
                    Crashed?.Invoke(e);
                }
            }
        }

        /// <summary>Posts continuations and callbacks to the main looper.</summary>
        private sealed class LooperSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => RunOnMain(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => InvokeOnMain<object>(() =>
            {
                d(state);
                return null;
            });

            public override SynchronizationContext CreateCopy() => this;
        }
    }

    public sealed class ShownToast
    {
        internal ShownToast(string text, bool isLong, DateTime shownAt)
        {
            Text = text;
            IsLong = isLong;
            ShownAt = shownAt;
        }

        public string Text { get; }

        public bool IsLong { get; }

        public DateTime ShownAt { get; }

        /// <summary>Still on screen: 3.5 s for a long toast, 2 s for a short one.</summary>
        public bool IsVisible => DateTime.UtcNow - ShownAt < TimeSpan.FromMilliseconds(IsLong ? 3500 : 2000);
    }

    /// <summary>A dialog on the screen, answered by the phone's user.</summary>
    public sealed class PhoneDialog
    {
        internal PhoneDialog(string kind, string title, string message, string[] buttons, Activity owner, bool covers, Action<int> onButton)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons;
            Owner = owner;
            Covers = covers;
            OnButton = onButton;
        }

        /// <summary>"alert" (the app's), "permission", "discoverable" or "app-settings" (the system's).</summary>
        public string Kind { get; }

        public string Title { get; }

        public string Message { get; }

        /// <summary>Button texts; the first is the positive (allow) one.</summary>
        public IReadOnlyList<string> Buttons { get; }

        internal Activity Owner { get; }

        /// <summary>A system screen in front of the app's activity (which is paused while it shows).</summary>
        internal bool Covers { get; }

        /// <summary>Called with the index of the pressed button, or -1 when dismissed with back.</summary>
        internal Action<int> OnButton { get; }
    }
}
