/*
 * Fans each log call out to every registered appender, in the order they were added.
 * LogsExtensions.Run invokes the appenders one by one and swallows any appender's exception, so
 * the rest still receive the message.
 */
namespace Beam.Common.Core.Logs
{
	using System;
	using System.Collections.Generic;

	public class BeamLogger : ILogger, ILogAppendersHandler
	{
		/// <summary>
		/// Starts empty, so every log call does nothing until AddAppender is called.
		/// </summary>
		private readonly List<ILogAppender> _appenders = new List<ILogAppender>();

		public void Debug(string tag, string message)
		{
			_appenders.Run(a => a.Debug(tag, message));
		}

		public void Debug(string tag, string format, params object[] args)
		{
			_appenders.Run(a => a.Debug(tag, format, args));
		}

		public void Warning(Exception e, string message)
		{
			_appenders.Run(a => a.Warning(e, message));
		}

		public void Error(string tag, Exception e, string message)
		{
			_appenders.Run(a => a.Error(tag, e, message));
		}

		public void Info(string tag, string message)
		{
			_appenders.Run(a => a.Info(tag, message));
		}

		public void Info(string tag, string format, params object[] args)
		{
			_appenders.Run(a => a.Info(tag, format, args));
		}

		public void Warning(string tag, string message)
		{
			_appenders.Run(a => a.Warning(tag, message));
		}

		public void Warning(string tag, string format, params object[] args)
		{
			_appenders.Run(a => a.Warning(tag, format, args));
		}

		public void Debug(string message)
		{
			_appenders.Run(a => a.Debug(message));
		}

		public void Info(string message)
		{
			_appenders.Run(a => a.Info(message));
		}

		public void Warning(string message)
		{
			_appenders.Run(a => a.Warning(message));
		}

		public void Error(Exception e, string message)
		{
			// Each appender supplies its own Tag here, so the same error can carry a different tag
			// per appender.
			_appenders.Run(a => a.Error(a.Tag, e, message));
		}

		public void IdentifyUser(string clientAppName, string agentAppName)
		{
			_appenders.Run(a => a.IdentifyUser(clientAppName, agentAppName));
		}

		/// <summary>
		/// Duplicates are not checked, so an appender added twice receives every message twice.
		/// </summary>
		public void AddAppender(ILogAppender appender)
		{
			_appenders.Add(appender);
		}
	}
}
