/*
 * Property keys for dimensions, family, voltage and three apparent loads.
 */
namespace Calrerel.Stratus.Works.Revit.Enums
{
    public enum PropertyNameType
    {
        Height,
        Width,
        Depth,
        Family,
        Voltage,
        ApparentLoad1,
        ApparentLoad2,
        ApparentLoad3
    }
}
