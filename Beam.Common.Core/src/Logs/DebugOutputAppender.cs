/*
 * An appender whose untagged methods forward to the tagged overloads with the fixed tag "[BEAM]".
 * Every tagged overload has an empty body, so calls end there without output.
 */
namespace Beam.Common.Core.Logs
{
	using System;
	using System.Diagnostics;

	public class DebugOutputAppender : ILogAppender
	{
		public string Tag { get; } = "[BEAM]";

		public void Debug(string tag, string message)
		{
		}

		public void Debug(string tag, string format, params object[] args)
		{
		}

		public void Error(string tag, string message)
		{
		}

		public void Error(string tag, string format, params object[] args)
		{
		}

		public void IdentifyUser(string clientAppName, string agentAppName)
		{
			// The formatted text travels from Info(message) to Info(Tag, message).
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

		public void Error(string message)
		{
			// Resolves to Error(string, string), not to the overload that takes an exception.
			Error(Tag, message);
		}

		public void Error(string tag, Exception e, string message)
		{
		}

		public void Info(string tag, string message)
		{
		}

		public void Info(string tag, string format, params object[] args)
		{
		}

		public void Warning(string tag, string message)
		{
		}

		public void Warning(Exception e, string message)
		{
		}

		public void Warning(string tag, string format, params object[] args)
		{
		}
	}
}
