/*
 * Adds convenience methods to ILogger. Each one builds a LogEntry of a fixed or given event type
 * and passes it to ILogger.Log. The Format variants run string.Format first, so DebugFormat("{0}
 * of {1}", 3, 5) logs "3 of 5", and a format that names a missing argument throws FormatException
 * before anything is logged. Only the Error methods and LogExceptionFormat attach an exception;
 * the rest pass null.
 */
using System;

namespace Calrerel.Stratus.Works.Revit.Logging
{
    public static class LoggerExtensions
    {
        public static void Debug(this ILogger logger, string message)
        {
            // A null or empty message makes the LogEntry constructor throw ArgumentNullException.
            // This holds for every method here, including a format that yields an empty string.
            logger.Log(new LogEntry(LogEventType.Debug, message, null));
            return;
        }

        public static void DebugFormat(this ILogger logger, string format, params object[] args)
        {
            logger.Log(new LogEntry(LogEventType.Debug, string.Format(format, args), null));
            return;
        }

        public static void Error(this ILogger logger, Exception ex, string message)
        {
            logger.Log(new LogEntry(LogEventType.Error, message, ex));
            return;
        }

        public static void ErrorFormat(this ILogger logger, Exception ex, string format, params object[] args)
        {
            logger.Log(new LogEntry(LogEventType.Error, string.Format(format, args), ex));
            return;
        }


        public static void Info(this ILogger logger, string message)
        {
            logger.Log(new LogEntry(LogEventType.Information, message, null));
            return;
        }

        public static void InfoFormat(this ILogger logger, string format, params object[] args)
        {
            logger.Log(new LogEntry(LogEventType.Information, string.Format(format, args), null));
            return;
        }


        public static void Warn(this ILogger logger, string message)
        {
            logger.Log(new LogEntry(LogEventType.Warning, message, null));
            return;
        }

        public static void WarnFormat(this ILogger logger, string format, params object[] args)
        {
            logger.Log(new LogEntry(LogEventType.Warning, string.Format(format, args), null));
            return;
        }

        /// <summary>
        /// Unlike the fixed-level helpers, the caller picks the event type; with Log4netLogger, a
        /// value outside its five known types throws NotImplementedException.
        /// </summary>
        public static void LogFormat(this ILogger logger, LogEventType logEventType, string format, params object[] args)
        {
            logger.Log(new LogEntry(logEventType, string.Format(format, args), null));
        }

        public static void LogExceptionFormat(this ILogger logger, Exception ex, LogEventType logEventType, string format, params object[] args)
        {
            logger.Log(new LogEntry(logEventType, string.Format(format, args), ex));
        }
    }
}
