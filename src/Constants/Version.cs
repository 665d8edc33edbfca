/*
 * Holds the release year used to build versioned folder and bundle paths.
 */
namespace Calrerel.Stratus.Works.Revit.Constants
{
    public static class Version
    {
        public static readonly string YEAR = "2022";
    }
}
