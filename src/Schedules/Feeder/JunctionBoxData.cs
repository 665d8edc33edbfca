namespace Calrerel.Stratus.Works.Revit.Schedules.Feeder
{
    /// <summary>
    /// Element id of a junction box and whether the wire was spliced in it.
    /// </summary>
    public class JunctionBoxData
    {
        public string ElementId { get; set; } // Element Id
        public bool IsSpliced { get; set; } // Whether or not the wire was spliced in the junction well...
    }
}
