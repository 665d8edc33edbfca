/*
 * Plain data holder for an offset: start and end points, per-axis deltas, rise, run, length, a
 * rotation angle, two bend angles and element ids. Nothing here keeps these values consistent with
 * one another.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    public class OffsetData
    {
        public XYZ StartPoint { get; set; }
        public XYZ EndPoint { get; set; }
        public double DeltaX { get; set; }
        public double DeltaY { get; set; }
        public double DeltaZ { get; set; }
        public double Rise { get; set; }
        public double Run { get; set; }
        public double Length { get; set; }
        public double RotationAngle { get; set; }
        public double BendAngle1 { get; set; }
        public double BendAngle2 { get; set; }
        public List<ElementId> ElementIds { get; set; }
    }
}
