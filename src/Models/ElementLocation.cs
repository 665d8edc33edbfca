/*
 * Records where an element sits and which way it points, as a start point and a unit direction,
 * and serializes only those two properties to JSON. The constructor tries a location curve first,
 * then a point-located family instance, then a located fabrication part's end connectors; if none
 * applies, both properties stay unset.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Geometry;
using Newtonsoft.Json;
using System;
using Point = Calrerel.Stratus.Works.Revit.Geometry.Point;

namespace Calrerel.Stratus.Works.Revit.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class ElementLocation
    {
        public ElementLocation() { }

        public ElementLocation(Element element)
        {
            var locationCurve = element.Location as LocationCurve;
            var locationPoint = element.Location as LocationPoint;
            var familyInstance = element as FamilyInstance;

            if (locationCurve != null && locationCurve.Curve != null)
            {
                // Direction runs from the curve's start to its end, normalized; a start (0,0,0)
                // and end (3,4,0) give (0.6,0.8,0).
                Direction = (locationCurve.Curve.GetEndPoint(1) - locationCurve.Curve.GetEndPoint(0)).Normalize().ToPoint();
                Point = locationCurve.Curve.GetEndPoint(0).ToPoint();
            }
            else if (locationPoint != null && familyInstance != null)
            {
                // The instance transform's Y basis serves as the facing direction.
                Direction = familyInstance.GetTransform().BasisY.ToPoint();
                Point = locationPoint.Point.ToPoint();
            }
            else if (element.Location != null)
            {
                var fabricationPart = element as FabricationPart;
                if (fabricationPart != null && fabricationPart.ConnectorManager != null && fabricationPart.ConnectorManager.Connectors != null)
                {
                    // Starting at int.MaxValue lets the first End connector match; afterwards only
                    // a lower Id replaces it, so Ids 3 then 1 settle on 1.
                    int connectorId = int.MaxValue;
                    foreach (Connector connector in fabricationPart.ConnectorManager.Connectors)
                    {
                        if (connector.ConnectorType == ConnectorType.End && connector.Id < connectorId)
                        {
                            Direction = connector.CoordinateSystem.BasisZ.ToPoint();
                            Point = new Point(connector.Origin.X, connector.Origin.Y, connector.Origin.Z);
                            connectorId = connector.Id;
                        }
                    }
                }
            }
        }

        [JsonProperty]
        public Point Direction { set; get; }

        [JsonProperty]
        public Point Point { set; get; }
    }
}
