/*
 * Data origin: an Excel file or the Revit model.
 */
namespace Calrerel.Stratus.Works.Revit.Enums
{
    public enum SourceType
    {
        Excel,
        Revit
    }
}
