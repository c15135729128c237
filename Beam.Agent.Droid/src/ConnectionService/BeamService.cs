/*
 * Runs the agent as a sticky foreground service that finishes MvvmCross setup, starts the agent's
 * services and, when its task is removed, arranges to be started again. OnCreate awaits framework
 * setup and then completes _initializationTask. OnStartCommand, on its first call, posts the
 * foreground notification and attaches a continuation to that task, so service initialization
 * waits for OnCreate however the two calls interleave. The static StopRequested flag decides
 * whether OnDestroy and OnTaskRemoved tear state down or, in OnTaskRemoved, schedule a restart
 * through AlarmManager.
 */
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Beam.Common.Core.Connection;
using Beam.Common.Core.Connection.Bluetooth;
using Beam.Common.Core.Logs;
using Beam.Common.Droid.Model;
using Beam.Agent.Core.Services;
using Beam.Agent.Core.ViewModels;
using Beam.Agent.Droid.NotificationBar;
using Beam.Agent.Droid.Permissons;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.ViewModels;

namespace Beam.Agent.Droid.ConnectionService
{
    [Service(Exported = true)]
    public class BeamService : Service
    {
        /// <summary>
        /// Action put on the intent that RestartServiceWithDelay schedules.
        /// </summary>
        public const string StartServiceCommand = "BeamService.Start";
        /// <summary>
        /// Delay in milliseconds: 60 * 1000 = 60000, which the log lines divide back to 60 seconds.
        /// </summary>
        private const int RestartDelay = 60 * 1000;

        /// <summary>
        /// Set by the first start command, so later ones are ignored while this service runs.
        /// </summary>
        public bool Started;
        /// <summary>
        /// Completed once OnCreate has resolved the logger and service initializer, and
        /// SetupInitializationTask continues from it. TrySetResult keeps a second completion from
        /// throwing.
        /// </summary>
        private readonly TaskCompletionSource<bool> _initializationTask = new TaskCompletionSource<bool>();
        /// <summary>
        /// Cancelled on a requested stop, so a continuation that has not started yet is skipped.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource();

        private ILogger _logger;
        private IServiceInitializer _serviceInitializer;

        /// <summary>
        /// Static, so every instance of the service in the process shares it; while it is false,
        /// OnTaskRemoved schedules a restart instead of clearing state.
        /// </summary>
        private static bool StopRequested = false;

        private IPermissionManager _permissionManager;

        /// <summary>
        /// From Android O on it uses StartForegroundService, after which the service must call
        /// StartForeground promptly, as OnStartCommand does; extras and action are added only when
        /// given.
        /// </summary>
        public static void StartForegroundServiceCompat(Context context, string action, Bundle args = null)
        {
            var intent = new Intent(context, typeof(BeamService));

            if (args != null)
                intent.PutExtras(args);

            if (!string.IsNullOrEmpty(action))
                intent.SetAction(action);

            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                context.StartForegroundService(intent);
            else
                context.StartService(intent);
        }

        /// <summary>
        /// Returning null means the service can be started but not bound.
        /// </summary>
        public override IBinder OnBind(Intent intent) => null;

        /// <summary>
        /// async void, so Android does not wait for it and OnStartCommand may run before the await
        /// finishes; readiness is signalled only through _initializationTask.
        /// </summary>
        public override async void OnCreate()
        {
            Android.Util.Log.Info(LogTags.Tag, "Start BeamService");
            base.OnCreate();
            await SafeMvxInitializer.SafeEnsureInitialized(Application);

            _logger = Mvx.Resolve<ILogger>();
            _logger?.Info($"{nameof(BeamService)} -> Done base MVX initialization");
            _serviceInitializer = Mvx.Resolve<IServiceInitializer>();

            _initializationTask.TrySetResult(true);
        }

        /// <summary>
        /// Returns Sticky so Android recreates the service after killing it; the Started check
        /// keeps repeated start intents from posting the notification or attaching the
        /// initialization continuation a second time.
        /// </summary>
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Android.Util.Log.Info(LogTags.Tag, "BeamService -> OnStartCommand");

            if (Started)
            {
                _logger?.Info($"{nameof(BeamService)} -> Requested starting service, but it is already running. Ignore request...");
            }
            else
            {
                _logger?.Info($"{nameof(BeamService)} -> Starting service...");

                // Foreground registration comes before any waiting on initialization, because a
                // service started with StartForegroundService has to enter the foreground
                // promptly.
                RegisterForegroundService();
                SetupInitializationTask();
                Started = true;
            }

            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            _logger?.Info($"{nameof(BeamService)} -> Destroy");
            // Only a requested stop cancels pending initialization and destroys the initialized
            // services; otherwise they are left running.
            if (StopRequested)
            {
                _cancellationTokenSource.Cancel();
                _serviceInitializer?.Destroy();
            }

            base.OnDestroy();
        }

        public override void OnTaskRemoved(Intent rootIntent)
        {
            Android.Util.Log.Info(LogTags.Tag, "Connection service stopped");
            _logger?.Info($"{nameof(BeamService)} -> {nameof(OnTaskRemoved)}");

            // On a requested stop, state and the permissions notice are cleared; otherwise the
            // service schedules itself to be started again.
            if (StopRequested)
            {
                _cancellationTokenSource.Cancel();
                _serviceInitializer.Clear();
                _permissionManager?.ClearNotification();
            }
            else
            {
                RestartServiceWithDelay();
            }

            base.OnTaskRemoved(rootIntent);
        }

        /// <summary>
        /// set up initialization process (listening communication, initialize features depending on permissions ...)
        /// </summary>
        private void SetupInitializationTask()
        {
            // The continuation runs once OnCreate completes and may run off the main thread, so
            // UI-bound calls go through the main thread dispatcher; it is skipped if the token is
            // cancelled before it starts.
            _initializationTask.Task.ContinueWith(t =>
            {
                _permissionManager = Mvx.Resolve<IPermissionManager>();

                var mainThreadDispatcher = Mvx.Resolve<IMvxMainThreadDispatcher>();

                // Trusted services start whatever the permissions; untrusted ones start only when
                // every required permission is held.
                _serviceInitializer.InitializeTrustedServices();
                // The service itself is passed as the context, so the check works with no
                // activity; the cast reaches the overload that takes a Context.
                if (((PermissionManager)_permissionManager).HasAllPermissions(this))
                {
                    mainThreadDispatcher.RequestMainThreadAction(() => _serviceInitializer.InitializeUntrustedServices());
                    return;
                }

                // With permissions missing and no activity on screen, the user is told through the
                // notification; when an activity is showing, nothing is done here.
                var activityProvider = Mvx.Resolve<IActivityProvider>();
                if (activityProvider.CurrentActivity == null)
                {
                    mainThreadDispatcher.RequestMainThreadAction(() => _permissionManager.NotifyAboutLackOfPermissions());
                }
            }, _cancellationTokenSource.Token);
        }
        
        private void RegisterForegroundService()
        {
            // TryResolve leaves connectionManager null if none is registered; the lambda captures
            // that value, and the status text then falls back to the starting message.
            Mvx.TryResolve<IConnectionManager>(out var connectionManager);

            var notificationManager = new NotificationBar.NotificationManager(new StringResourceProvider(this), () => connectionManager);

            // GetPersistentNotification returns the shared persistent id, so later posts under
            // that id replace this foreground notification.
            var foregroundNotification = notificationManager.GetPersistentNotification(out var notificationId);
            StartForeground(notificationId, foregroundNotification);
        }

        private void RestartServiceWithDelay()
        {
            Android.Util.Log.Info(LogTags.Tag, $"Schedule service restart in '{RestartDelay / 1000}' seconds");
            _logger?.Info($"{nameof(BeamService)} -> Schedule service restart in '{RestartDelay / 1000}' seconds");

            // The explicit component, the package and the StartServiceCommand action make the
            // alarm start this service through OnStartCommand.
            var intent = new Intent(Application.Context, typeof(BeamService));
            intent.SetPackage(PackageName);
            intent.SetAction(StartServiceCommand);
            var pendingIntent = PendingIntent.GetService(Application.Context, 1, intent, PendingIntentFlags.Immutable);

            var alarmManager = (AlarmManager)Application.Context.GetSystemService(AlarmService);
            // Below Android 12 the exact alarm is set directly; ElapsedRealtime counts from boot
            // and does not wake the device, so the start fires 60000 ms from now, or when the
            // device is next awake.
            if (Build.VERSION.SdkInt < BuildVersionCodes.S)
            {
                alarmManager?.SetExact(AlarmType.ElapsedRealtime, SystemClock.ElapsedRealtime() + RestartDelay, pendingIntent);
            }
            else // from Android 12 you need special permissions
            {
                // From Android 12 exact alarms need the user's permission; without it no restart
                // is scheduled, and a log line is the only trace.
                if (alarmManager != null && alarmManager.CanScheduleExactAlarms())
                {
                    alarmManager.SetExact(AlarmType.ElapsedRealtime, SystemClock.ElapsedRealtime() + RestartDelay, pendingIntent);
                }
                else
                {
                    Android.Util.Log.Info(LogTags.Tag, "User doesn't have SCHEDULE_EXACT_ALARM Permission.");
                }
            }
        }
    }
}
