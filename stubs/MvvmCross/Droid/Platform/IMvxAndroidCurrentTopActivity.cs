// Stand-in for MvvmCross 3.5 (Cirrious.CrossCore.Droid): IMvxAndroidCurrentTopActivity and the lifetime monitor behind it. Written from this project's callers.
using Android.App;

namespace Cirrious.CrossCore.Droid.Platform
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }

    /// <summary>
    /// Tracks the activity most recently created, started, restarted or resumed; its destroy clears it.
    /// The MvvmCross activities report their lifecycle here.
    /// </summary>
    internal sealed class MvxAndroidLifetimeMonitor : IMvxAndroidCurrentTopActivity
    {
        private volatile Activity _activity;

        /// <summary>
        /// The monitor registered by the running setup (null before primary initialisation).
        /// </summary>
        internal static MvxAndroidLifetimeMonitor Current { get; set; }

        public Activity Activity
        {
            get { return _activity; }
        }

        internal void OnShown(Activity activity)
        {
            _activity = activity;
        }

        internal void OnDestroy(Activity activity)
        {
            if (_activity == activity)
            {
                _activity = null;
            }
        }
    }
}
