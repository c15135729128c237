/*
 * Resume, pause, stop and destroy callbacks that an implementer receives.
 */
namespace Beam.Common.Core
{
    public interface IActivityLifecycle
    {
        void OnResume();

        void OnPause();

        void OnStop();

        void OnDestroy();
    }
}
