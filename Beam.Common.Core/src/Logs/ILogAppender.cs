/*
 * A logging sink with a Tag and Debug, Info, Warning and Error methods; most levels accept a plain
 * message, a tag plus message, or a tag with a format string and arguments, and IdentifyUser takes
 * the client and agent app names.
 */
using System;
namespace Beam.Common.Core.Logs
{
    public interface ILogAppender
    {
        #region Properties

        string Tag { get; }

        #endregion

        #region Methods

        void Debug(string message);

        void Debug(string tag, string message);

        void Debug(string tag, string format, params object[] args);

        void Info(string message);

        void Info(string tag, string message);

        void Info(string tag, string format, params object[] args);

        void Warning(string message);

        void Warning(string tag, string message);

        void Warning(Exception e, string message);

        void Warning(string tag, string format, params object[] args);

        void Error(string tag, Exception e, string message);

        void IdentifyUser(string clientAppName, string agentAppName);

        #endregion
    }
}
