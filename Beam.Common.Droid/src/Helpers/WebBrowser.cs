/*
 * Opens a URL in whatever external app handles it, using a view intent started from the current
 * activity. With no current activity it logs an error and does nothing.
 */
using Android.Content;
using Android.Net;
using Beam.Common.Core.Helpers;
using Beam.Common.Core.Logs;
using Beam.Common.Droid.Model;
using Cirrious.CrossCore;
using System;

namespace Beam.Common.Droid.Helpers
{
    public class WebBrowser : IWebBrowser
    {
        public void OpenPage(string pageUrl)
        {
            var logger = Mvx.Resolve<ILogger>();
            logger.Info("WebBrowser -> Open external web page");
            var uri = Android.Net.Uri.Parse(pageUrl);
            var intent = new Intent(Intent.ActionView, uri); 
            var activityUpdater = Mvx.Resolve<IActivityUpdater>();

            // The intent needs an activity to start from. CurrentActivity is null whenever no
            // activity has set itself as current.
            if (activityUpdater?.CurrentActivity != null)
            {
                activityUpdater.CurrentActivity.StartActivity(intent);
                logger.Info("WebBrowser -> Started activity for showing URL in browser");
            }
            else
                logger.Error(new InvalidOperationException(), "WebBrowser -> Not able to open url in browser");
        }
    }
}
