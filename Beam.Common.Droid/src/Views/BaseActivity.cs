/*
 * Base MvvmCross activity. It logs each lifecycle step and forwards that step to the view model
 * when the view model implements IActivityLifecycle. It publishes itself as the current activity
 * while resumed, setting it in OnResume and clearing it in OnPause. Code that starts intents, such
 * as the web browser helper, relies on this.
 */
using Cirrious.MvvmCross.Droid.Views;

using Android.OS;
using Beam.Common.Core;
using Beam.Common.Core.Logs;
using Beam.Common.Droid.Model;
using Cirrious.CrossCore;

namespace Beam.Common.Droid.Views
{      
    public abstract class BaseActivity : MvxActivity
    {
        private ILogger _logger;
        private IActivityUpdater _activityUpdater;
        
        /// <summary>
        /// Resolved lazily on first use, then cached.
        /// </summary>
        protected ILogger Logger => _logger ?? (_logger = Mvx.Resolve<ILogger>());
        protected IActivityUpdater ActivityUpdater => _activityUpdater ?? (_activityUpdater = Mvx.Resolve<IActivityUpdater>());

        protected IActivityLifecycle ActivityLifecycleViewModel => ViewModel as IActivityLifecycle;

        protected override void OnResume()
        {   
            Logger.Debug("OnResume event");
            base.OnResume();
            if (ActivityUpdater != null)
            {
                ActivityUpdater.CurrentActivity = this;
            }
            ActivityLifecycleViewModel?.OnResume();
        }

        protected override void OnPause()
        {
            Logger.Debug("OnPause event");
            base.OnPause();
            ActivityLifecycleViewModel?.OnPause();
            if (ActivityUpdater != null)
            {
                // Android pauses the outgoing activity before resuming the incoming one. Clearing
                // here therefore happens before the next activity sets itself, and the next
                // activity's value remains.
                ActivityUpdater.CurrentActivity = null;
            }
        }

        protected override void OnStop()
        {
            Logger.Debug("OnStop event");
            base.OnStop();
            ActivityLifecycleViewModel?.OnStop();
        }

        protected override void OnDestroy()
        {
            Logger.Debug("OnDestroy event");
            base.OnDestroy();
            ActivityLifecycleViewModel?.OnDestroy();
        }
    }
}
