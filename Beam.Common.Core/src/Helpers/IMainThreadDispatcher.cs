using System;

namespace Beam.Common.Core.Helpers
{
    /// <summary>
    /// Runs an action on the UI thread; the same member as MvvmCross' IMvxMainThreadDispatcher.
    /// </summary>
    public interface IMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action);
    }
}
