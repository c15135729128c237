/*
 * Log appender that writes through the NLog logger returned by FileLogConfiguration. Tags are
 * ignored, and Tag is always empty. Each level maps to NLog's Debug, Info, Warn or Error. Creating
 * an appender calls Configure, which replaces NLog's global configuration.
 */
using System;
using Beam.Common.Core.Logs;
using NLog;

namespace Beam.Common.Droid
{
    public class FileLogAppender : ILogAppender
    {
        private readonly Logger _logger;

        public FileLogAppender(FileLogConfiguration configuration)
        {
            // Configure sets LogManager.Configuration, so this affects every NLog logger in the
            // process, not just this appender.
            _logger = configuration.Configure();
        }
        
        public string Tag
        {
            get { return string.Empty; }
        }

        public void Debug(string message)
        {
            _logger.Debug(message);
        }

        public void Debug(string tag, string message)
        {
            Debug(message);
        }

        public void Debug(string tag, string format, params object[] args)
        {
            _logger.Debug(format, args);
        }

        public void Info(string message)
        {
            _logger.Info(message);
        }

        public void Info(string tag, string message)
        {
            Info(message);
        }

        public void Info(string tag, string format, params object[] args)
        {
            _logger.Info(format, args);
        }

        public void Warning(string message)
        {
            _logger.Warn(message);
        }

        public void Warning(string tag, string message)
        {
            Warning(message);
        }

        public void Warning(string tag, string format, params object[] args)
        {
            _logger.Warn(format,args);
        }

        public void IdentifyUser(string clientAppName, string agentAppName)
        {
            Info($"Identify client '{clientAppName}', agent '{agentAppName}'");
        }

        /// <summary>
        /// The tag is dropped. The layout set in FileLogConfiguration holds only date and message,
        /// so the exception object does not itself show up in the written line.
        /// </summary>
        public void Error(string tag, Exception e, string message)
        {
            _logger.Error(e,message);
        }
        
        public void Warning(Exception e, string message)
        {
            // When an exception is given, its full text follows the message.
            _logger.Warn(e, e != null? $"{message} {e}": message);
        }
    }
}
