using Beam.Common.Core.Logs;

namespace Beam.Common.Core.Helpers
{
    /// <summary>
    /// Returns system timer implementation which controls system thread pool tasks.
    /// </summary>
    public class DefaultTimerFactory : ITimerFactory
    {
        /// <summary>
        /// Every call creates a new timer, so each caller owns and disposes its own instance.
        /// </summary>
        public ITimer GetTimer(ILogger logger)
        {
            return new Timer(logger);
        }
    }
}
