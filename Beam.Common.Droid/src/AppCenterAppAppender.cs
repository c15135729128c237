/*
 * Log appender for App Center. Of its members, only the error overload that takes a tag, an
 * exception and a message does anything: it reports the exception as a tracked error. Every other
 * shown member is a no-op, and Tag is never assigned, so it stays null.
 */
using Beam.Common.Core.Logs;
using Microsoft.AppCenter.Crashes;
using System;
using System.Collections.Generic;

namespace Beam.Common.Droid
{
    public class AppCenterAppAppender : ILogAppender
    {
        public string Tag { get; }

        public void Debug(string message) { }

        public void Debug(string tag, string message) { }

        public void Debug(string tag, string format, params object[] args) { }

        public void Info(string message) { }

        public void Info(string tag, string message) { }

        public void Info(string tag, string format, params object[] args) { }

        public void Warning(string message) { }

        public void Warning(string tag, string message) { }

        public void Warning(Exception e, string message) { }

        public void Warning(string tag, string format, params object[] args) { }

        public void Error(string tag, Exception e, string message)
        {
            // The tag is ignored. The exception is converted to a Java throwable, and the message
            // goes along as a property under the key "Message:".
            Java.Lang.Throwable t = Java.Lang.Throwable.FromException(e);

            Dictionary<string, string> dict = new Dictionary<string, string>();
            dict.Add("Message:", message);
            Crashes.TrackError(t, dict);
        }

        public void IdentifyUser(string clientAppName, string agentAppName) { }
    }
}
