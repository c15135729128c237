/*
 * Read-only access to the current Android activity and context.
 */
using Android.App;
using Android.Content;

namespace Beam.Common.Droid.Model
{
    public interface IActivityProvider
    {
        Activity CurrentActivity { get; }
        Context CurrentContext { get; }
    }
}
