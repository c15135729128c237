// Stand-in for MvvmCross 3.5 (Cirrious.MvvmCross.Droid): Cirrious.MvvmCross.Droid.Views.MvxSplashScreenActivity. Written from this project's callers.
using Android.App;
using Android.OS;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Droid.Platform;
using Cirrious.MvvmCross.Droid.Platform;
using Cirrious.MvvmCross.ViewModels;

namespace Cirrious.MvvmCross.Droid.Views
{
    /// <summary>
    /// Starts setup (secondary part in the background) and, once setup is complete while this
    /// screen is resumed, runs the app start.
    /// </summary>
    public abstract class MvxSplashScreenActivity : Activity
    {
        private readonly int _resourceId;
        private volatile bool _isResumed;

        protected MvxSplashScreenActivity(int resourceId)
        {
            _resourceId = resourceId;
        }

        /// <summary>
        /// Called by setup when initialisation is complete, on the thread that completed it.
        /// </summary>
        internal void InitializationComplete()
        {
            if (!_isResumed)
            {
                return;
            }

            Mvx.Resolve<IMvxAppStart>().Start();
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).InitializeFromSplashScreen(this);
            base.OnCreate(savedInstanceState);
            MvxAndroidLifetimeMonitor.Current.OnShown(this);
            SetContentView(_resourceId);
        }

        protected override void OnStart()
        {
            base.OnStart();
            MvxAndroidLifetimeMonitor.Current.OnShown(this);
        }

        protected override void OnResume()
        {
            base.OnResume();
            MvxAndroidLifetimeMonitor.Current.OnShown(this);
            _isResumed = true;
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).InitializeFromSplashScreen(this);
        }

        protected override void OnPause()
        {
            _isResumed = false;
            MvxAndroidSetupSingleton.EnsureSingletonAvailable(ApplicationContext).RemoveSplashScreen(this);
            base.OnPause();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            MvxAndroidLifetimeMonitor.Current.OnDestroy(this);
        }
    }
}
