/*
 * Wire arrangement shapes, with Unknown as the default zero value.
 */
namespace Calrerel.Stratus.Works.Revit.Enums
{
    public enum WireConfigurationType
    {
        Unknown,
        Single,
        Triangular,
        Cradled,
        Diamond,
        Complex
    }
}
