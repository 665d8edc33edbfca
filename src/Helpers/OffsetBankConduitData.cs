/*
 * Carries one conduit with its connector, end point and draw direction, plus a reference conduit
 * and the horizontal and vertical distances to it. The constructor sets only the two distances, to
 * zero.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    public class OffsetBankConduitData
    {
        public OffsetBankConduitData()
        {
            RefConduitHorizontalDistance = 0;
            RefConduitVerticalDistance = 0;
        }
       
        public Conduit Conduit { get; set; }
        public Connector Connector { get; set; }
        public XYZ EndPoint { get; set; }
        public XYZ DrawDirection { get; set; }
        public Conduit RefConduit { get; set; }
        public double RefConduitHorizontalDistance { get; set; }
        public double RefConduitVerticalDistance { get; set; }
    }
}
