// Stand-in for Mono.Android (Xamarin.Android): Android.App (Activity, Application, Service, attributes, enums).
// Written from this project's callers. The device (PhoneStandIn) creates these and drives their lifecycles.
using System;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using PhoneStandIn;

namespace Android.App
{
    /// <summary>
    /// A screen. The device creates it with the parameterless constructor and calls its lifecycle methods on the main
    /// looper in Android's order.
    /// </summary>
    public class Activity : Context
    {
        private string _title;
        private Window _window;

        public Application Application => Android.App.Application.Instance;

        public Intent Intent { get; set; }

        public bool IsFinishing { get; internal set; }

        public string Title
        {
            get => _title;
            set
            {
                _title = value;
                Device.RaiseChanged();
            }
        }

        public Window Window => _window ??= new Window(this);

        internal View ContentView { get; private set; }

        internal ActivityState State { get; set; }

        internal bool NoHistory { get; set; }

        public bool RequestWindowFeature(WindowFeatures featureId)
        {
            return Window.RequestFeature(featureId);
        }

        /// <summary>Inflates the layout and makes it the content of the screen.</summary>
        public virtual void SetContentView(int layoutResID)
        {
            SetContentView(LayoutInflater.From(this).Inflate(layoutResID, null));
        }

        public void SetContentView(View view)
        {
            ContentView = view;
            Device.RaiseChanged();
        }

        /// <summary>Finds a view in the content and in the custom title.</summary>
        public T FindViewById<T>(int id) where T : View
        {
            return (T)(ContentView?.FindViewById(id) ?? Window.TitleView?.FindViewById(id));
        }

        public void Finish()
        {
            IsFinishing = true;
            Tasks.Finish(this);
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnRestart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        internal void PerformCreate() => OnCreate(null);

        internal void PerformStart() => OnStart();

        internal void PerformRestart() => OnRestart();

        internal void PerformResume() => OnResume();

        internal void PerformPause() => OnPause();

        internal void PerformStop() => OnStop();

        internal void PerformDestroy() => OnDestroy();

        public override string ToString() => GetType().Name;
    }

    internal enum ActivityState
    {
        Initialized,
        Created,
        Started,
        Resumed,
        Paused,
        Stopped,
        Destroyed,
    }

    /// <summary>The app's single application object and its main-thread synchronization context.</summary>
    public class Application : Context
    {
        internal Application()
        {
        }

        internal static Application Instance { get; set; }

        public static Android.Content.Context Context => Instance;

        public static System.Threading.SynchronizationContext SynchronizationContext => Device.MainSynchronizationContext;
    }

    /// <summary>A background component. The device creates it once, then calls OnStartCommand for every start.</summary>
    public abstract class Service : Context
    {
        public Application Application => Android.App.Application.Instance;

        public abstract IBinder OnBind(Intent intent);

        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnTaskRemoved(Intent rootIntent)
        {
        }

        /// <summary>Makes this a foreground service: its notification goes to the shade.</summary>
        public void StartForeground(int id, Notification notification)
        {
            NotificationManager.Instance.Notify(id, notification);
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public bool Exported { get; set; }

        public bool MainLauncher { get; set; }

        public bool NoHistory { get; set; }

        public ConfigChanges ConfigurationChanges { get; set; }

        public ScreenOrientation ScreenOrientation { get; set; }

        public string Icon { get; set; }

        public string Label { get; set; }

        public string RoundIcon { get; set; }

        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
        public bool Exported { get; set; }
    }

    public enum AlarmType
    {
        ElapsedRealtime = 3,
    }

    public enum NotificationImportance
    {
        Low = 2,
    }

    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 67108864,
        UpdateCurrent = 134217728,
    }

    public enum Result
    {
        Ok = -1,
    }

    [Flags]
    public enum StartCommandFlags
    {
    }

    public enum StartCommandResult
    {
        Sticky = 1,
    }
}
