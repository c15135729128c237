/*
 * Holds whichever activity an updater last set, null until one does, and always gives the
 * application context regardless of that activity.
 */
using Android.App;
using Android.Content;

namespace Beam.Common.Droid.Model
{
    public class AndroidActivityProvider : IActivityProvider, IActivityUpdater
    {   
        public AndroidActivityProvider()
        {
            CurrentActivity = null;
        }

        public Activity CurrentActivity { get; set; }

        public Context CurrentContext
        {
            get { return Application.Context; }
        }     
    }
}
