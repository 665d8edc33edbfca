/*
 * Holds one log event's type, message and optional exception in read-only fields, and the
 * constructor rejects a null or empty message with ArgumentNullException.
 */
using System;

namespace Calrerel.Stratus.Works.Revit.Logging
{
    public class LogEntry
    {
        public readonly LogEventType LogEventType;
        public readonly string Message;
        /// <summary>
        /// Null when the event carries no exception.
        /// </summary>
        public readonly Exception Exception;

        public LogEntry(LogEventType logEventType, string message, Exception exception)
        {
            if (string.IsNullOrEmpty(message))
            {
                throw new ArgumentNullException("message");
            }

            this.LogEventType = logEventType;
            this.Message = message;
            this.Exception = exception;
        }
    }
}
