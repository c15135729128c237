namespace Beam.Common.Core.Logs
{
	using System;
	using System.Collections.Generic;
	using Beam.Common.Core.Utilities;

	public static class LogsExtensions
	{
		/// <summary>
		/// Calls each appender in turn; an exception from one is swallowed so the rest still log.
		/// </summary>
		public static void Run(this List<ILogAppender> appenders, Action<ILogAppender> action)
		{
			// не используем ForEach чтобы не падала итерация работы аппендеров
			for (var i = 0; i < appenders.Count; i++)
			{
				try
				{
					action(appenders[i]);
				}
				catch (Exception)
				{
				}
			}
		}
	}
}
