/*
 * Kinds of device assembly component, with Unknown as a catch-all member.
 */
namespace Calrerel.Stratus.Works.Revit.Enums
{
    public enum DeviceComponentType
    {
        Bracket,
        Box,
        Cover,
        Device,
        ExtensionRing,
        MudRing,
        Blank,
        Unknown
    }
}
