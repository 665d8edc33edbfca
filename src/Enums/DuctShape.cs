/*
 * Duct cross-section shapes, with Unspecified as the default zero value.
 */
namespace Calrerel.Stratus.Works.Revit.Enums
{
    public enum DuctShape
    {
        Unspecified,
        Rectangular,
        Round,
        Oval
    }
}
