/*
 * Kinds of family file for device parts, such as boxes, covers, rings and devices.
 */
namespace Calrerel.Stratus.Works.Revit.Enums
{
    public enum FamilyFileType
    {
        BackBox,
        Blank,
        Bracket,
        Cover,
        ExtensionRing,
        MudRing,
        Receptacle,
        Switch,
        ThreePositionHost
    }
}
