using System;

namespace Calrerel.Stratus.Works.Revit.Logging
{
    /// <summary>
    /// The add-in's logger. Info, Warn and the other helpers come from LoggerExtensions, which all
    /// go through Log.
    /// </summary>
    public interface ILogger
    {
        void Log(LogEntry entry);

        void Error(Exception ex, string message);
    }
}
