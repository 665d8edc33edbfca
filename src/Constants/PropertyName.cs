/*
 * Exact display names of four part properties, so callers share one spelling of each key.
 */
namespace Calrerel.Stratus.Works.Revit.Constants
{
    public static class PropertyName
    {
        public const string Description = "Description";
        public const string PartNumber = "Part Number";
        public const string RevitFamily = "Revit Family";
        public const string Url = "URL";
    }
}
