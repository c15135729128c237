// Stand-in for Plugin.CurrentActivity: CrossCurrentActivity.Current.Activity. Written from this project's callers.
using Android.App;

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        Activity Activity { get; set; }
    }

    /// <summary>
    /// Holds the activity the app last reported as current.
    /// </summary>
    public class CrossCurrentActivity : ICurrentActivity
    {
        private static readonly CrossCurrentActivity Instance = new CrossCurrentActivity();

        private CrossCurrentActivity()
        {
        }

        public static ICurrentActivity Current
        {
            get { return Instance; }
        }

        public Activity Activity { get; set; }
    }
}
