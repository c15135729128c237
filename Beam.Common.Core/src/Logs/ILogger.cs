/*
 * A smaller logging surface than ILogAppender, with Debug with or without a tag, Info, Warning
 * with or without an exception, Error with an exception, and IdentifyUser.
 */
using System;

namespace Beam.Common.Core.Logs
{
    public interface ILogger
    {
        #region Methods

        void Debug(string tag, string message);
        void Warning(Exception e, string message);
        void Debug(string message);
        void Info(string message);
        void Warning(string message);
        void Error(Exception e, string message);

        void IdentifyUser(string clientAppName, string agentAppName);

        #endregion

    }
}
