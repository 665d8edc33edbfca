/*
 * Overall outcome of a method, from success through failure with exceptions.
 */
namespace Calrerel.Stratus.Works.Revit.Enums
{
    public enum MethodResultStatus
    {
        Success,
        FinishedWithWarnings,
        FinishedWithErrors,
        FailedWithErrors,
        FailedWithExceptions
    }
}
