// Stand-in for MvvmCross 3.5 (Cirrious.CrossCore): Cirrious.CrossCore.Core (singleton base, main-thread dispatching). Written from this project's callers.
using System;
using Cirrious.CrossCore.Exceptions;

namespace Cirrious.CrossCore.Core
{
    public interface IMvxMainThreadDispatcher
    {
        bool RequestMainThreadAction(Action action);
    }

    /// <summary>
    /// Base of a process-wide single instance, reachable through <see cref="Instance"/>; a second
    /// instance is refused.
    /// </summary>
    public abstract class MvxSingleton<TInterface> where TInterface : class
    {
        private static readonly object SyncRoot = new object();

        protected MvxSingleton()
        {
            lock (SyncRoot)
            {
                if (Instance != null)
                {
                    throw new MvxException("You cannot create more than one instance of MvxSingleton<" + typeof(TInterface).Name + ">");
                }

                Instance = this as TInterface;
            }
        }

        public static TInterface Instance { get; private set; }
    }

    /// <summary>
    /// Base of the platform's dispatcher, which becomes MvxSingleton&lt;IMvxMainThreadDispatcher&gt;.Instance.
    /// </summary>
    public abstract class MvxMainThreadDispatcher : MvxSingleton<IMvxMainThreadDispatcher>, IMvxMainThreadDispatcher
    {
        public abstract bool RequestMainThreadAction(Action action);

        /// <summary>
        /// Runs the action; an exception from it is written to the debug output and not rethrown.
        /// </summary>
        protected static void ExceptionMaskedAction(Action action)
        {
            try
            {
                action();
            }
            catch (Exception exception)
            {
                System.Diagnostics.Debug.WriteLine("Exception masked in main thread action: " + exception);
            }
        }
    }

    /// <summary>
    /// Runs actions through the main thread dispatcher, or inline while there is none.
    /// </summary>
    public abstract class MvxMainThreadDispatchingObject
    {
        protected void InvokeOnMainThread(Action action)
        {
            var dispatcher = MvxSingleton<IMvxMainThreadDispatcher>.Instance;
            if (dispatcher != null)
            {
                dispatcher.RequestMainThreadAction(action);
            }
            else
            {
                action();
            }
        }
    }
}
