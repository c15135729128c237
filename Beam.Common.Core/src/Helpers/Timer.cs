/*
 * Runs a callback repeatedly after a delay, using a CancellationTokenSource whose token cancels
 * both the waits and the queued callbacks. Start waits the due time and then loops: it checks
 * disposal and cancellation under a lock, invokes the callback inline or queues it with Task.Run,
 * and creates the next period delay under the same lock. Stop cancels the token; Dispose cancels,
 * marks the timer disposed and frees the source, and the lock keeps disposal from racing the
 * loop's use of the token. Cancellation ends the loop with an info log, and any other exception is
 * logged as an error.
 */
using System;
using System.Threading.Tasks;
using System.Threading;
using Beam.Common.Core.Logs;

namespace Beam.Common.Core.Helpers
{
    internal sealed class Timer : CancellationTokenSource, ITimer
    {
        private readonly ILogger _logger;
        private bool _disposed;
        private readonly object _syncLocker = new object();

        public Timer (ILogger logger)
        {
            _logger = logger;
        }

        /// <summary>
        /// Reflects disposal only; cancelling through Stop leaves it true.
        /// </summary>
        public bool InRun
        {
            get { return !_disposed; }
        }

        /// <summary>
        /// Returns to the caller at the first await. With waitForCallbackBeforeNextPeriod set, the
        /// period counts from when the callback finishes; otherwise it counts from when the
        /// callback is queued, so slow callbacks may overlap.
        /// </summary>
        public async void Start(Action<object> delegatCallback, object state, int millisecondsDueTime, int millisecondsPeriod, bool waitForCallbackBeforeNextPeriod = false)
        {
            Action taskCallback = () => delegatCallback(state);

            // Clamped because Task.Delay waits forever on -1 and rejects other negative values; a
            // negative due time therefore means the first run starts at once.
            if (millisecondsDueTime < 0)
            {
                millisecondsDueTime = 0;
            }
          
            try
            {
                // wait before start work.
                await Task.Delay(millisecondsDueTime, Token).ConfigureAwait(false);

                while (true)
                {
                    // make sure the Task is not cancelled before calling the from-code delegate
                    lock (_syncLocker)
                    {
                        if (_disposed)
                        {
                            break;
                        }

                        Token.ThrowIfCancellationRequested();
                    }
                    
                    if (waitForCallbackBeforeNextPeriod)
                    {
                        // execute the worker body.
                        delegatCallback(state);
                    }
                    else
                    {
                        // execute the worker body.
                        Task.Run(taskCallback, Token);
                    }

                    Task delay;

                    lock (_syncLocker)
                    {
                        if (_disposed)
                        {
                            break;
                        }

                        // Created under the lock so that Token is never read after Dispose has
                        // freed the source.
                        delay = Task.Delay(millisecondsPeriod, Token);
                    }

                    // wait before next execution.
                    await delay.ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
                _logger.Info("Timer -> Handle cancellation of the task");
            }
            catch (Exception e)
            {
                _logger.Error (e, "Timer -> Unhandled exception ");
            }
        }

        public void Stop()
        {
            Cancel();
        }

        protected override void Dispose(bool disposing)
        {
            lock (_syncLocker)
            {
                // A second Dispose returns here, because the flag is checked under the same lock
                // the loop uses.
                if (_disposed)
                    return;

                if (disposing)
                {
                    Stop();
                }

                _disposed = true;
                base.Dispose(disposing);
            }
        }
    }
}
