// Part of the Mono.Android stand-in: the activity manager (not an Android API). The app's task, activity lifecycles
// in Android's order, dialogs and system screens, runtime permission requests. State changes run on the main looper.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace PhoneStandIn
{
    internal static class Tasks
    {
        private static readonly List<Activity> Stack = new List<Activity>();
        private static readonly List<PhoneDialog> Dialogs = new List<PhoneDialog>();

        public static Activity Top
        {
            get
            {
                lock (Stack)
                {
                    return Stack.LastOrDefault();
                }
            }
        }

        public static IReadOnlyList<Activity> Snapshot
        {
            get
            {
                lock (Stack)
                {
                    return Stack.ToList();
                }
            }
        }

        public static PhoneDialog TopDialog
        {
            get
            {
                lock (Dialogs)
                {
                    return Dialogs.LastOrDefault();
                }
            }
        }

        private static bool Covered
        {
            get
            {
                lock (Dialogs)
                {
                    return Dialogs.Any(d => d.Covers);
                }
            }
        }

        private static string AppLabel => Device.Manifest.Label == null ? Device.Manifest.Package : ResourceTable.ResolveValue(Device.Manifest.Label);

        /// <summary>
        /// An intent for one of the app's activities starts it (later, on the main looper); any other intent is recorded
        /// as started for another app, and the settings and discoverable requests show the phone's own screens.
        /// </summary>
        public static void StartActivity(Intent intent)
        {
            var type = intent.Component?.ComponentType;
            if (type != null)
            {
                var info = Device.Manifest.FindComponent(type);
                if (info == null || info.Kind != "activity")
                {
                    throw new ActivityNotFoundException("Unable to find explicit activity class {" + intent.Component
                        + "}; have you declared this activity in your AndroidManifest.xml?");
                }

                var copy = new Intent(intent);
                Device.RunOnMain(() => Launch(copy, info));
                return;
            }

            Device.RecordStartedIntent(new Intent(intent));
            if (intent.Action == Android.Provider.Settings.ActionApplicationDetailsSettings)
            {
                Device.RunOnMain(ShowAppSettings);
            }
            else if (intent.Action == Android.Bluetooth.BluetoothAdapter.ActionRequestDiscoverable)
            {
                var seconds = intent.GetIntExtra(Android.Bluetooth.BluetoothAdapter.ExtraDiscoverableDuration, 120);
                Device.RunOnMain(() => ShowDiscoverable(seconds));
            }
        }

        public static void LaunchMain()
        {
            var top = Top;
            if (top != null)
            {
                ResumeTop();
                return;
            }

            var info = Device.Manifest.MainActivity;
            var intent = new Intent(Application.Context, info.Type).SetAction(Intent.ActionMain).SetFlags(ActivityFlags.NewTask);
            intent.Categories.Add(Intent.CategoryLauncher);
            Launch(intent, info);
        }

        /// <summary>Finishing: the activity below comes back before the finished one stops and is destroyed.</summary>
        public static void Finish(Activity activity)
        {
            Device.RunOnMain(() =>
            {
                if (activity.State == ActivityState.Destroyed)
                {
                    return;
                }

                if (activity.State == ActivityState.Resumed)
                {
                    Pause(activity);
                }

                lock (Stack)
                {
                    Stack.Remove(activity);
                }

                ResumeTop();
                Destroy(activity);
                Device.RaiseChanged();
            });
        }

        public static void Back()
        {
            var dialog = TopDialog;
            if (dialog != null)
            {
                Dismiss(dialog, -1);
                return;
            }

            var top = Top;
            if (top != null)
            {
                top.Finish();
            }
        }

        /// <summary>The task is swiped away: every activity is destroyed, then the running services are told.</summary>
        public static void RemoveTask()
        {
            var activities = Snapshot;
            if (activities.Count == 0)
            {
                return;
            }

            var rootIntent = activities[0].Intent;
            foreach (var activity in activities.Reverse())
            {
                Destroy(activity);
            }

            Device.RaiseChanged();
            Services.TaskRemoved(rootIntent);
        }

        public static bool Answer(bool allow)
        {
            var dialog = TopDialog;
            if (dialog == null)
            {
                return false;
            }

            Dismiss(dialog, allow ? 0 : dialog.Buttons.Count > 1 ? 1 : -1);
            return true;
        }

        /// <summary>Closes the dialog and calls it with the button index (-1: dismissed); the app resumes behind a system screen.</summary>
        public static void Dismiss(PhoneDialog dialog, int button)
        {
            lock (Dialogs)
            {
                if (!Dialogs.Remove(dialog))
                {
                    return;
                }
            }

            dialog.OnButton(button);
            if (dialog.Covers)
            {
                ResumeTop();
            }

            Device.RaiseChanged();
        }

        /// <summary>
        /// The system permission dialog for the declared runtime permissions not yet granted. The answer reaches the
        /// activity as OnRequestPermissionsResult before it resumes. Nothing to ask: the result comes at once.
        /// </summary>
        public static void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            // On the main thread the dialog covers the activity at once, so one asking in OnCreate is not resumed first.
            Action request = () =>
            {
                if (activity.State == ActivityState.Destroyed)
                {
                    return;
                }

                var ask = permissions.Where(p => !Permissions.IsGranted(p) && Permissions.CanAsk(p)).Distinct().ToArray();
                void Deliver(int button)
                {
                    if (button == 0)
                    {
                        Permissions.Grant(ask);
                    }

                    var results = permissions.Select(p => Permissions.IsGranted(p) ? Permission.Granted : Permission.Denied).ToArray();
                    if (activity.State != ActivityState.Destroyed)
                    {
                        activity.OnRequestPermissionsResult(requestCode, permissions, results);
                    }
                }

                if (ask.Length == 0)
                {
                    if (activity.State == ActivityState.Resumed)
                    {
                        Pause(activity);
                    }

                    Deliver(-1);
                    ResumeTop();
                    return;
                }

                var names = string.Join(", ", ask.Select(p => p.Split('.').Last()));
                AddDialog(new PhoneDialog("permission", "Allow " + AppLabel + " to use " + names + "?",
                    string.Join(Environment.NewLine, ask), new[] { "Allow", "Don't allow" }, activity, true, Deliver));
            };
            if (Device.IsMainThread)
            {
                request();
            }
            else
            {
                Device.RunOnMain(request);
            }
        }

        private static void ShowAppSettings()
        {
            var top = Top;
            if (top != null)
            {
                Stop(top);
            }

            var state = Permissions.Runtime.Select(p => p.Split('.').Last() + ": " + (Permissions.IsGranted(p) ? "allowed" : "not allowed"));
            AddDialog(new PhoneDialog("app-settings", "App info: " + AppLabel, "Permissions" + Environment.NewLine + string.Join(Environment.NewLine, state),
                new[] { "Allow all", "Back" }, null, true, button =>
                {
                    if (button == 0)
                    {
                        Permissions.Grant(Permissions.Runtime);
                        Android.Util.Log.Info("Settings", "User allowed all permissions of " + Device.Manifest.Package);
                    }
                }));
        }

        private static void ShowDiscoverable(int seconds)
        {
            AddDialog(new PhoneDialog("discoverable", "Bluetooth permission request",
                AppLabel + " wants to make your phone visible to other Bluetooth devices for " + seconds + " seconds.",
                new[] { "Allow", "Deny" }, null, true, button =>
                {
                    if (button == 0)
                    {
                        BluetoothRadio.MakeDiscoverable(seconds);
                    }
                }));
        }

        /// <summary>Shows the dialog (unless its activity is gone); a system screen pauses the activity behind it.</summary>
        public static void AddDialog(PhoneDialog dialog)
        {
            if (dialog.Owner != null && dialog.Owner.State == ActivityState.Destroyed)
            {
                return;
            }

            var top = Top;
            if (dialog.Covers && top?.State == ActivityState.Resumed)
            {
                Pause(top);
            }

            lock (Dialogs)
            {
                Dialogs.Add(dialog);
            }

            Device.RaiseChanged();
        }

        /// <summary>A: OnPause, B: created, started and resumed, A: OnStop (and OnDestroy when NoHistory, finishing or cleared).</summary>
        private static void Launch(Intent intent, ComponentInfo info)
        {
            var previous = Top;
            var clear = intent.Flags.HasFlag(ActivityFlags.NewTask) && intent.Flags.HasFlag(ActivityFlags.ClearTask);
            if (previous?.State == ActivityState.Resumed)
            {
                Pause(previous);
            }

            var activity = (Activity)Activator.CreateInstance(info.Type);
            activity.Intent = intent;
            activity.NoHistory = info.NoHistory;
            activity.Title = ResourceTable.ResolveValue(info.Label ?? Device.Manifest.Label ?? string.Empty);
            List<Activity> old;
            lock (Stack)
            {
                old = Stack.ToList();
                Stack.Add(activity);
            }

            activity.PerformCreate();
            activity.State = ActivityState.Created;
            if (!activity.IsFinishing)
            {
                Start(activity);
                if (!Covered && Top == activity)
                {
                    Resume(activity);
                }
            }

            // An activity finished in OnCreate never shows: the one behind only paused and resumes when it is gone.
            foreach (var other in activity.IsFinishing ? new List<Activity>() : old)
            {
                if (clear || (other == previous && (other.NoHistory || other.IsFinishing)))
                {
                    Destroy(other);
                }
                else if (other == previous)
                {
                    Stop(other);
                }
            }

            Device.RaiseChanged();
        }

        private static void ResumeTop()
        {
            var top = Top;
            if (top != null && !Covered && top.State != ActivityState.Resumed && top.State != ActivityState.Destroyed)
            {
                Resume(top);
            }
        }

        private static void Start(Activity activity)
        {
            if (activity.State == ActivityState.Stopped)
            {
                activity.PerformRestart();
            }

            activity.PerformStart();
            activity.State = ActivityState.Started;
        }

        private static void Resume(Activity activity)
        {
            if (activity.State == ActivityState.Created || activity.State == ActivityState.Stopped)
            {
                Start(activity);
            }

            activity.PerformResume();
            activity.State = ActivityState.Resumed;
        }

        private static void Pause(Activity activity)
        {
            activity.PerformPause();
            activity.State = ActivityState.Paused;
        }

        private static void Stop(Activity activity)
        {
            if (activity.State == ActivityState.Resumed)
            {
                Pause(activity);
            }

            if (activity.State == ActivityState.Started || activity.State == ActivityState.Paused)
            {
                activity.PerformStop();
                activity.State = ActivityState.Stopped;
            }
        }

        private static void Destroy(Activity activity)
        {
            if (activity.State == ActivityState.Destroyed)
            {
                return;
            }

            Stop(activity);
            activity.IsFinishing = true;
            lock (Stack)
            {
                Stack.Remove(activity);
            }

            lock (Dialogs)
            {
                Dialogs.RemoveAll(d => d.Owner == activity);
            }

            activity.PerformDestroy();
            activity.State = ActivityState.Destroyed;
        }
    }
}
