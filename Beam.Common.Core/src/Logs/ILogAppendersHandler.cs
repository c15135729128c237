/*
 * Accepts log appenders through AddAppender.
 */
namespace Beam.Common.Core.Logs
{
    public interface ILogAppendersHandler
    {
        #region Methods

        void AddAppender(ILogAppender appender);

        #endregion
    }
}
