/*
 * Three progress stages: not started, executing, completed.
 */
namespace Beam.Common.Core.Helpers
{
    public enum LazyState
    {
        NotStarted,
        Executing,
        Completed,
    }
}
