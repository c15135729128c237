/*
 * A factory gives out disposable timers tied to a logger; Start takes a callback with state, a due
 * time and a period in milliseconds, and there is an InRun flag.
 */
using System;

namespace Beam.Common.Core.Helpers
{
    public interface ITimerFactory
    {
        ITimer GetTimer(Beam.Common.Core.Logs.ILogger logger);
    }

    public interface ITimer : IDisposable
    {
        #region Properties

        bool InRun { get; }

        #endregion

        #region Methods

        void Start(Action<object> delegatCallback, object state, int millisecondsDueTime, int millisecondsPeriod, bool waitForCallbackBeforeNextPeriod = false);

        void Stop();

        #endregion
    }

}
