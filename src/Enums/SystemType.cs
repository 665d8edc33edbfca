/*
 * Building system kinds, with Unknown for anything else.
 */
namespace Calrerel.Stratus.Works.Revit.Enums
{
    public enum SystemType
    {
        CableTray,
        Conduit,
        Duct,
        Pipe,
        Unknown
    }
}
