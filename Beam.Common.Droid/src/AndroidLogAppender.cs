/*
 * Sends log entries to the Android system log. Each level maps to the matching Log call: Debug,
 * Info, Warn or Error. Overloads that take no tag use the fixed Tag. Overloads with a format
 * string leave the formatting to Android's Log.
 */
using Android.Util;
using Beam.Common.Core.Logs;
using System;

namespace Beam.Common.Droid
{
    public class AndroidLogAppender : ILogAppender
    {
        /// <summary>
        /// The default tag for every overload that is not given one, so these entries can be
        /// filtered together in the system log.
        /// </summary>
        public string Tag { get; } = "[BEAM]";

        public void Debug(string tag, string message)
        {
            Log.Debug(tag, message);
        }

        public void Debug(string tag, string format, params object[] args)
        {
            Log.Debug(tag, format, args);
        }

        public void Info(string tag, string message)
        {
            Log.Info(tag, message);
        }

        public void Info(string tag, string format, params object[] args)
        {
            Log.Info(tag, format, args);
        }

        public void Warning(string tag, string message)
        {
            Log.Warn(tag, message);
        }

        /// <summary>
        /// The caller cannot pass a tag here, so Tag is used. This writes two separate warning
        /// entries: the message first, then the exception converted to a Java throwable so that its
        /// stack is printed.
        /// </summary>
        public void Warning(Exception e, string message)
        {
            Log.Warn(Tag, message);
            Log.Warn(Tag, Java.Lang.Throwable.FromException(e));
        }

        public void Warning(string tag, string format, params object[] args)
        {
            Log.Warn(tag, format, args);
        }

        public void Error(string tag, string message)
        {
            Log.Error(tag, message);
        }

        public void Error(string tag, Exception e, string message)
        {
            Log.Error(tag, Java.Lang.Throwable.FromException(e), message);
        }

        public void Error(string tag, string format, params object[] args)
        {
            Log.Error(tag, format, args);
        }

        public void IdentifyUser(string clientAppName, string agentAppName)
        {
            // This resolves to the single-string Info overload, so the identification is logged at
            // info level under Tag.
            Info($"Identify client '{clientAppName}', agent '{agentAppName}'");
        }

        public void Debug(string message)
        {
            Debug(Tag, message);
        }

        public void Info(string message)
        {
            Info(Tag, message);
        }

        public void Warning(string message)
        {
            Warning(Tag, message);
        }

        public void Error(Exception e, string message)
        {
            Error(Tag, e, message);
        }
    }
}
