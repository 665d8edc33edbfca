/*
 * Holds a minimum and a maximum Point; both are null until they are assigned.
 */
using Autodesk.Revit.DB;

namespace Calrerel.Stratus.Works.Revit.Geometry
{
    public class Extents
    {
        public Point Minimum { get; set; }

        public Point Maximum { get; set; }

        public Extents()
        {
            Minimum = null;
            Maximum = null;
        }
    }
}
