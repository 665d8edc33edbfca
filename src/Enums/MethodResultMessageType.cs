/*
 * Severity levels for messages attached to a method result.
 */
namespace Calrerel.Stratus.Works.Revit.Enums
{
    public enum MethodResultMessageType
    {
        Information,
        Warning,
        Error,
        Exception,
        Debug
    }
}
