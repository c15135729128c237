/*
 * Lets code assign the current Android activity, not only read it.
 */
using Android.App;
using Android.Content;

namespace Beam.Common.Droid.Model
{
    public interface IActivityUpdater
    {
        Activity CurrentActivity { get; set; }
    }
}
