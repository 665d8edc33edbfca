/*
 * Holds level, zone and room text describing a location.
 */
#nullable disable

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class LocationInformation
    {
        public string Level { get; set; }
        public string Zone { get; set; }
        public string Room { get; set; }
    }
}
