/*
 * Describes the outcome of a method run: its name, status, separate lists of information, warning,
 * error and exception messages, a stopwatch, and a typed value in the generic form. The lists
 * start empty, so callers can add to them without null checks.
 */
using Calrerel.Stratus.Works.Revit.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Calrerel.Stratus.Works.Revit.Results
{
    public class MethodResult<T> : MethodResult
    {
        public T Value { get; set; }
    }

    public class Message
    {
        public string Content { get; set; }
        public DateTime TimeStamp { get; set; }
        public MethodResultMessageType Type { get; set; }

        public Message()
        { }

        /// <summary>
        /// This constructor leaves TimeStamp at default(DateTime).
        /// </summary>
        public Message(string content, MethodResultMessageType messageType)
        {
            this.Content = content;
            this.Type = messageType;
        }
    }

    public class MethodResult
    {
        public string MethodName { get; set; }
        public MethodResultStatus Status { get; set; }
        public List<Message> Information { get; set; } = new List<Message>();
        public List<Message> Warnings { get; set; } = new List<Message>();
        public List<Message> Errors { get; set; } = new List<Message>();
        public List<ExceptionMessage> ExceptionMessages { get; set; } = new List<ExceptionMessage>();
        /// <summary>
        /// The stopwatch is created stopped; any timing is whatever the caller starts and stops.
        /// </summary>
        public Stopwatch Stopwatch { get; set; } = new Stopwatch();
    }
}
