/*
 * Adapts a log4net ILog to the program's ILogger by sending each LogEntry to the log4net call for
 * its event type. CreateRollingFileLogger builds a separately named log4net repository and returns
 * an adapter over a logger from it. That repository's root logger sends events at or above a
 * chosen level both to the trace output and to a file rolled by size, and both outputs share one
 * layout.
 */
using log4net;
using log4net.Appender;
using log4net.Repository.Hierarchy;
using System;

namespace Calrerel.Stratus.Works.Revit.Logging
{
    public class Log4netLogger : ILogger
    {
        private readonly ILog log;

        public Log4netLogger(ILog log)
        {
            this.log = log;
        }

        public static Log4netLogger CreateRollingFileLogger(
            string repositoryName, string logFilePath, LogEventType minimumLogLevel)
        {
            // Prints date, thread, level padded to five characters, message and newline, so a
            // level such as INFO becomes 'INFO ' and columns line up.
            var layout = new log4net.Layout.PatternLayout()
            {
                ConversionPattern = "%d [%t] %-5p %m%n",
            };
            // log4net components need ActivateOptions after their properties are set and before
            // use; both appenders below follow the same rule.
            layout.ActivateOptions();

            var traceAppender = new TraceAppender()
            {
                Layout = layout,
            };
            traceAppender.ActivateOptions();

            Hierarchy hierarchy = (Hierarchy)log4net.LogManager.CreateRepository(repositoryName);
            hierarchy.Root.AddAppender(traceAppender);

            // When the file reaches 1MB it is moved aside and a new one started, with at most four
            // old files kept, while StaticLogFileName keeps the active file at logFilePath.
            var rollingFileAppender = new RollingFileAppender()
            {
                Layout = layout,
                AppendToFile = true,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                MaxSizeRollBackups = 4,
                MaximumFileSize = "1MB",
                StaticLogFileName = true,
                File = logFilePath,
            };
            rollingFileAppender.ActivateOptions();

            hierarchy.Root.AddAppender(rollingFileAppender);

            // The root logger drops events below this level, so a Warning minimum discards Debug
            // and Information entries.
            hierarchy.Root.Level = GetLogLevel(minimumLogLevel);
            hierarchy.RaiseConfigurationChanged(EventArgs.Empty);
            hierarchy.Configured = true;

            // The logger name itself is not too relevant when using a separate repository.
            return new Log4netLogger(log4net.LogManager.GetLogger(repositoryName, repositoryName + ".log"));
        }

        /// <summary>
        /// Enum values not listed fall to Level.All, which lets every event through.
        /// </summary>
        private static log4net.Core.Level GetLogLevel(LogEventType minimumLogLevel)
        {
            switch (minimumLogLevel)
            {
                case LogEventType.Debug:
                    return log4net.Core.Level.Debug;
                case LogEventType.Information:
                    return log4net.Core.Level.Info;
                case LogEventType.Warning:
                    return log4net.Core.Level.Warn;
                case LogEventType.Error:
                    return log4net.Core.Level.Error;
                case LogEventType.Fatal:
                    return log4net.Core.Level.Fatal;
                default:
                    return log4net.Core.Level.All;
            }
        }

        /// <summary>
        /// Building a LogEntry first applies its message check, so a null or empty message throws
        /// ArgumentNullException before anything is logged.
        /// </summary>
        public void Error(Exception ex, string message)
        {
            var entry = new LogEntry(LogEventType.Error, message, ex);
            log.Error(entry.Message, entry.Exception);
        }

        public void Log(LogEntry entry)
        {
            switch (entry.LogEventType)
            {
                case LogEventType.Debug:
                    log.Debug(entry.Message, entry.Exception);
                    break;
                case LogEventType.Information:
                    log.Info(entry.Message, entry.Exception);
                    break;
                case LogEventType.Warning:
                    log.Warn(entry.Message, entry.Exception);
                    break;
                case LogEventType.Error:
                    log.Error(entry.Message, entry.Exception);
                    break;
                case LogEventType.Fatal:
                    log.Fatal(entry.Message, entry.Exception);
                    break;
                default:
                    // Only the five known event types are accepted; any other value throws.
                    throw new NotImplementedException();
            }
        }
    }
}
