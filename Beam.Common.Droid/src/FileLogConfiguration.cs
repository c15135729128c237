/*
 * Configures NLog to write to a single file, beamlogs.txt, in a "Beam" folder under the app's
 * external files directory. It also switches NLog logging on or off and lists the files in that
 * folder. Configure must run before logging can reach the file, and it replaces any earlier global
 * configuration.
 */
using Android.App;
using Beam.Common.Core.Logs;
using NLog;
using NLog.Config;
using NLog.Targets;
using System.IO;
using System.Linq;
using ILogger = Beam.Common.Core.Logs.ILogger;

namespace Beam.Common.Droid
{
    public class FileLogConfiguration : IFileLoger
    {
        public Logger Configure()
        {
            var config = new LoggingConfiguration();
            var target = new FileTarget();
            config.AddTarget("file", target);
            // Each line is a millisecond timestamp followed by the message. Level and logger name
            // are not written.
            target.Layout = @"${date:format=yyyy-MM-dd HH\:mm\:ss.fff} ${message}";

            target.FileName = Path.Combine(GetLogsFolder(), "beamlogs.txt");
            // The file is archived once it exceeds 1048576 bytes (1 MiB) or once a day, whichever
            // comes first. Archives are named by date, and only one is kept.
            target.MaxArchiveFiles = 1;
            target.ArchiveAboveSize = 1048576;
            target.ArchiveEvery = FileArchivePeriod.Day;
            target.ArchiveNumbering = ArchiveNumberingMode.Date;
            // The "*" pattern covers every logger, at Debug level and above.
            var rule = new LoggingRule("*", LogLevel.Debug, target);
            config.LoggingRules.Add(rule);
            LogManager.Configuration = config;
            return LogManager.GetLogger(nameof(FileLogAppender));
        }

        public void SetEnabledLogging(bool enabled)
        {
            // NLog is called only when the requested state differs from the current one, so
            // repeating the same value changes nothing.
            if (enabled && !LogManager.IsLoggingEnabled())
                LogManager.EnableLogging();
            else if (!enabled && LogManager.IsLoggingEnabled())
                LogManager.DisableLogging();
        }

        public System.Collections.Generic.List<string> GetLogPath(ILogger logger)
        {
            var path = GetLogsFolder();
            if (Directory.Exists(path))
            {
                return Directory.EnumerateFiles(path).ToList();
            }

            // Returns null, not an empty list, when the folder does not exist yet.
            return null;
        }

        private static void SetupEnvironmentIfNeeded(string directory)
        {
            if(!Directory.Exists(directory))
                Directory.CreateDirectory(directory);
        }

        private static string GetLogsFolder()
        {
            return Path.Combine(Application.Context.GetExternalFilesDir(null).AbsolutePath, "Beam");
        }
    }
}
