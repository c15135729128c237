/*
 * Forwards actions to the MvvmCross main-thread dispatcher, resolved on each call, and returns
 * false without running the action when none is registered.
 */
using System;
using Cirrious.CrossCore.Core;

namespace Beam.Common.Core.Helpers
{
    public class MainThreadDispatcher : IMainThreadDispatcher, IMvxMainThreadDispatcher
    {
        public bool RequestMainThreadAction(Action action)
        {
            IMvxMainThreadDispatcher mvxDispatcher;
            if (!Cirrious.CrossCore.Mvx.TryResolve(out mvxDispatcher))
                return false;

            return mvxDispatcher.RequestMainThreadAction(action);
        }
    }
}
