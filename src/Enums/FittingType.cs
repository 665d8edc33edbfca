/*
 * Fitting kinds in alphabetical order, so Bend is the default zero value, not Unknown.
 */
namespace Calrerel.Stratus.Works.Revit.Enums
{
    public enum FittingType
    {
        Bend,
        Cap,
        Cross,
        Elbow,
        Flange,
        HorizontalBend,
        Junction,
        Straight,
        Tap,
        Tee,
        Transition,
        Union,
        Unknown,
        VerticalInsideBend,
        VerticalOutsideBend
    }
}
