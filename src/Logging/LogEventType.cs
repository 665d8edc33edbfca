namespace Calrerel.Stratus.Works.Revit.Logging
{
    /// <summary>
    /// Severity of a log entry, lowest first. Log4netLogger maps each value to a log4net level.
    /// </summary>
    public enum LogEventType
    {
        Debug,
        Information,
        Warning,
        Error,
        Fatal
    }
}
