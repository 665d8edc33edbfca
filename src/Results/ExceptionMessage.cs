/*
 * Wraps an exception as a report message, copying its text, tagging it with the exception message
 * type and stamping the local time when it is created.
 */
using Calrerel.Stratus.Works.Revit.Enums;
using System;

namespace Calrerel.Stratus.Works.Revit.Results
{
    public class ExceptionMessage : Message
    {
        public Exception Exception { get; set; }

        public ExceptionMessage(Exception exception)
        {
            this.Exception = exception;
            this.Content = exception.Message;
            this.Type = MethodResultMessageType.Exception;
            this.TimeStamp = DateTime.Now;
        }
    }
}
