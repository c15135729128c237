using System;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using Beam.Common.Core.Logs;

namespace Beam.Common.Core.Helpers
{
    public static class TaskExtensions
    {
        /// <summary>
        /// Blocks the calling thread until the task finishes.
        /// </summary>
        public static void AwaitWithUnwrapError(this Task task)
        {
            try
            {
                task.Wait();
            }
            catch (AggregateException ex)
            {
                // rethrow original exception if it was "unwrapped".
                // We should use the ExceptionDispatchInfo.Capture API to rethow original exception without modifying the stack trace
                // with it - https://msdn.microsoft.com/en-us/library/system.runtime.exceptionservices.exceptiondispatchinfo.throw.aspx
                ExceptionDispatchInfo.Capture(ex.Flatten().InnerException).Throw();
            }
        }

        /// <summary>
        /// The continuation runs only for faulted tasks. Every exception is marked handled, so the
        /// returned task never faults, and cancellations are not logged.
        /// </summary>
        public static Task ContinueWithErrorHandling(this Task task, string message, ILogger logger)
        {
            return task.ContinueWith(t =>
            {
                t.Exception?.Handle(ex =>
                {
                    if (ex is TaskCanceledException)
                        return true;

                    logger.Error(ex, message);
                    return true;
                });
            }, TaskContinuationOptions.NotOnRanToCompletion | TaskContinuationOptions.NotOnCanceled);
        }
    }
}
