/*
 * Groups selected Revit conduits into banks or sets of parallel runs and works out connectors,
 * draw directions and offsets for them. GetElementList turns ids into elements. GetConduitBanks
 * and GetConduitSets run a pairwise geometric test over every ordered pair in the selection and
 * build disjoint groups from the results. GetOffsetBankConduitData then measures each conduit of a
 * group against the first one, using that conduit's draw direction. The static class holds no
 * fields, so each call works only on its arguments and the model; the filter at the end limits
 * picking to conduits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI.Selection;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    public static class ConduitSelectionHelper
    {
        /// <summary>
        /// Ids are resolved in input order, and any id for which GetElement returns null is
        /// dropped, so the result can be shorter than the input.
        /// </summary>
        public static List<Element> GetElementList(Document document, IList<ElementId> elementIdList)
        {
            var elementList = new List<Element>();
            foreach (var elementId in elementIdList)
            {
                var element = document.GetElement(elementId);
                if (element == null)
                {
                    continue;
                }
                elementList.Add(element);
            }
            return elementList;
        }

        /// <summary>
        /// Every element must be a Conduit, because the cast throws otherwise. Groups form greedily
        /// in selection order. An unplaced element opens a group keyed by its own id, and every
        /// unplaced element it accepts joins that group. Placed elements never move, so a chain can
        /// split: with order A, B, C, where A accepts C and B accepts only C, C joins A's group and
        /// B stays alone. An empty selection gives an empty list.
        /// </summary>
        public static List<List<Element>> GetConduitBanks(List<Element> selection)
        {

            var dictionary = new Dictionary<ElementId, List<Element>>();
            var handled = new List<ElementId>();
            foreach (var element in selection)
            {
                var conduit = (Conduit)element;
                var locationCurve = conduit.Location as LocationCurve;
                var line = locationCurve?.Curve as Line;
                var conduitDirection =
                    new XYZ(Math.Round(line.Direction.X, 7), Math.Round(line.Direction.Y, 7), Math.Round(line.Direction.Z, 7));

                ElementId key;
                if (!handled.Contains(element.Id))
                {
                    dictionary.Add(element.Id, new List<Element> { element });
                    handled.Add(element.Id);
                    key = element.Id;
                }
                else
                {
                    // An element placed during an earlier scan adds its own matches to the group
                    // it already sits in.
                    key = dictionary.FirstOrDefault(x => x.Value.Contains(element)).Key;
                }

                foreach (var element2 in selection)
                {
                    var startingConduit = element as Conduit;
                    var matchConduit = element2 as Conduit;

                    if (element == element2 || startingConduit == null || matchConduit == null) continue;

                    var locationCurve2 = matchConduit.Location as LocationCurve;
                    var curve = locationCurve2?.Curve;

                    if (!AreLinesInTheSameBank(startingConduit, matchConduit)) continue;
                    // Skipping placed elements keeps each element in exactly one list.
                    if (handled.Contains(element2.Id)) continue;

                    dictionary[key].Add(element2);
                    handled.Add(element2.Id);
                }
            }

            return dictionary.Values.ToList();
        }

        /// <summary>
        /// Picks a sign that ignores endpoint order when one endpoint is less than or equal to the
        /// other in every coordinate. For example, (0,0,0)-(1,1,0) and (1,1,0)-(0,0,0) both give
        /// (-0.707,-0.707,0), which points toward the smaller coordinates. When the coordinates
        /// cross, as in (0,1,0)-(1,0,0), the result flips with endpoint order.
        /// </summary>
        public static XYZ GetLineDirection(Line line)
        {
            var start = line.GetEndPoint(0);
            var end = line.GetEndPoint(1);
            if (start.X <= end.X && start.Y <= end.Y && start.Z <= end.Z)
            {
                return new XYZ(start.X - end.X, start.Y - end.Y, start.Z - end.Z).Normalize();
            }

            return new XYZ(end.X - start.X, end.Y - start.Y, end.Z - start.Z).Normalize();
        }

        /// <summary>
        /// Uses the same greedy grouping as GetConduitBanks, with AreLinesInTheSameSet as the
        /// pairwise test. A conduit whose location curve is not a Line never starts a group, and
        /// the pairwise test rejects it as a match, so it appears in no list.
        /// </summary>
        public static List<List<Element>> GetConduitSets(List<Element> selection)
        {

            var dictionary = new Dictionary<ElementId, List<Element>>();
            var handled = new List<ElementId>();
            foreach (var element in selection)
            {
                var conduit = (Conduit)element;
                var locationCurve = conduit.Location as LocationCurve;
                var line = locationCurve?.Curve as Line;

                if (line == null) continue;

                var lineDirection = GetLineDirection(line);
                var conduitDirection =
                    new XYZ(Math.Round(lineDirection.X, 7), Math.Round(lineDirection.Y, 7), Math.Round(lineDirection.Z, 7));

                ElementId key;

                if (!handled.Contains(element.Id))
                {
                    dictionary.Add(element.Id, new List<Element> { element });
                    handled.Add(element.Id);
                    key = element.Id;
                }
                else
                {
                    key = dictionary.FirstOrDefault(x => x.Value.Contains(element)).Key;
                }

                foreach (var element2 in selection)
                {

                    var startingConduit = element as Conduit;
                    var matchConduit = element2 as Conduit;

                    if (element == element2 || startingConduit == null || matchConduit == null) continue;

                    var locationCurve2 = matchConduit.Location as LocationCurve;
                    var curve = locationCurve2?.Curve;

                    if (!AreLinesInTheSameSet(startingConduit, matchConduit)) continue;
                    if (handled.Contains(element2.Id)) continue;

                    dictionary[key].Add(element2);
                    handled.Add(element2.Id);
                }
            }

            return dictionary.Values.ToList();
        }

        /// <summary>
        /// Parallel or antiparallel conduits are in one bank when the start of line2 lies within the
        /// threshold of line1's centreline, extended past its ends, both across in plan and in
        /// height; how far apart they sit along the run does not count.
        /// </summary>
        private static bool AreLinesInTheSameBank(Conduit conduit1, Conduit conduit2)
        {
            var locationCurve1 = conduit1.Location as LocationCurve;
            var line1 = locationCurve1?.Curve as Line;
            var locationCurve2 = conduit2.Location as LocationCurve;
            var line2 = locationCurve2?.Curve as Line;

            var origin1Point1 = line1.GetEndPoint(0);
            var origin1Point2 = line1.GetEndPoint(1);
            var origin2Point1 = line2.GetEndPoint(0);
            var origin2Point2 = line2.GetEndPoint(1);

            origin1Point1.DistanceTo(origin2Point1);
            origin1Point2.DistanceTo(origin2Point1);
            origin2Point1.DistanceTo(origin1Point1);
            origin2Point2.DistanceTo(origin2Point1);

            if (line1 == null || line2 == null) return false;

            // The threshold is 1.5 plus both radii, in Revit internal length units. Diameters of
            // 0.1 and 0.2 give 1.5 + 0.05 + 0.1 = 1.65.
            var distThreshold = 1.5 + conduit1.Diameter * 0.5 + conduit2.Diameter * 0.5;
            // The lines must point the same way or exactly opposite, within a tolerance of 0.0001
            // per vector.
            if (!(line1.Direction.IsAlmostEqualTo(line2.Direction, 0.0001) ||
                    line1.Direction.Negate().IsAlmostEqualTo(line2.Direction, 0.0001))) return false;

            // The point of line1's centreline nearest to the start of line2.
            var normalizedBankPoint = origin1Point1 + line1.Direction * line1.Direction.DotProduct(origin2Point1 - origin1Point1);

            var normalizedOtherBankPoint = new XYZ(origin2Point1.X, origin2Point1.Y, normalizedBankPoint.Z);
            var isDistXYLessThanThreshold = normalizedBankPoint.DistanceTo(normalizedOtherBankPoint) <= distThreshold;

            var normalizedBankPointXYZ = new XYZ(normalizedBankPoint.X, normalizedBankPoint.Y, normalizedBankPoint.Z);
            var normalizedOtherBankPointXYZ =
                new XYZ(normalizedBankPoint.X, normalizedBankPoint.Y, origin2Point1.Z);
            var isDistXYZLessThanThreshold = normalizedBankPointXYZ.DistanceTo(normalizedOtherBankPointXYZ) <= distThreshold;

            // The plan and height distances are tested separately, so a diagonal gap of up to the
            // threshold times √2 still passes. With a threshold of 1.65, a bank point at (0,0,10)
            // and a line2 start at (1,0,11) give 1 and 1, so the conduits share a bank.
            if (isDistXYLessThanThreshold && isDistXYZLessThanThreshold)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The list must not be empty, since index 0 is read first. That first conduit is the
        /// reference for the whole bank. A conduit without exactly one unused connector shows a
        /// message box and throws, which aborts the whole call.
        /// </summary>
        public static List<OffsetBankConduitData> GetOffsetBankConduitData(List<Element> conduitSets)
        {
            var data = new List<OffsetBankConduitData>();
            var refConduit = conduitSets[0] as Conduit;

            // Every entry gets the reference's draw direction, so all offsets are measured along
            // one axis.
            var refDrawDirection = GetDrawDirection(refConduit);

            foreach (var element in conduitSets)
            {
                var dataElement = new OffsetBankConduitData();
                var conduit = element as Conduit;
                dataElement.Conduit = conduit;
                var unusedConnectors = conduit.ConnectorManager.UnusedConnectors;
                if (unusedConnectors.Size != 1)
                {
                    var message = unusedConnectors.Size == 0
                        ? "Failed to find unused connector on selected conduit. Please check your selection"
                        : "Selected conduit has two unused connectors. Please check your selection";

                    MessageBox.Show(message, "No Available Connector Found", MessageBoxButton.OK);
                    throw new Exception("No Available Connector Found");
                }

                // Exactly one unused connector is known to exist here, so the first item of the
                // set is that connector.
                var iterator = unusedConnectors.ForwardIterator();
                iterator.MoveNext();
                var connector = iterator.Current as Connector;
                if (connector == null)
                {
                    MessageBox.Show("Failed to find unused connector on selected conduit. Please check your selection",
                        "No Available Connector Found", MessageBoxButton.OK);
                    throw new Exception("No Available Connector Found");
                }

                dataElement.Connector = connector;
                dataElement.EndPoint = connector.Origin;
                dataElement.DrawDirection = refDrawDirection;


                // The reference conduit's own entry keeps the default RefConduit and distance
                // values.
                if (element != refConduit)
                {
                    var results = GetConduitLocationComparisonResult(element, refConduit, dataElement.DrawDirection);
                    dataElement.RefConduit = refConduit;
                    dataElement.RefConduitHorizontalDistance = results.HorizontalDistance;
                    dataElement.RefConduitVerticalDistance = results.VerticalDistance;
                }

                data.Add(dataElement);
            }

            return data;
        }

        /// <summary>
        /// Picks the entry whose end point lies farthest along drawDirection, using the dot product
        /// as the distance along it. With direction (1,0,0) and end points at x = 2 and x = 5, the
        /// point at x = 5 wins.
        /// </summary>
        public static XYZ GetConduitOffsetBankEndPoint(List<OffsetBankConduitData> conduitBank, XYZ drawDirection)
        {
            return conduitBank.OrderByDescending(x => x.EndPoint.X * drawDirection.X + x.EndPoint.Y * drawDirection.Y + x.EndPoint.Z * drawDirection.Z).FirstOrDefault()
                .EndPoint;
        }

        /// <summary>
        /// The horizontal offset is signed, taken across drawDirection in plan. The vertical offset
        /// is the difference of the level offsets.
        /// </summary>
        private static ConduitLocationComparisonResult GetConduitLocationComparisonResult(Element element1,
            Element element2, XYZ drawDirection)
        {
            var results = new ConduitLocationComparisonResult();
            var conduit1 = element1 as Conduit;
            var conduit2 = element2 as Conduit;
            var locationCurve1 = conduit1.Location as LocationCurve;
            var line1 = locationCurve1?.Curve as Line;
            var locationCurve2 = conduit2.Location as LocationCurve;
            var line2 = locationCurve2?.Curve as Line;
            var element1Point1 = line1.GetEndPoint(0);
            var element2Point1 = line2.GetEndPoint(0);
            var element2Point2 = line2.GetEndPoint(1);

            // The endpoint of conduit2 nearer to conduit1's start is compared, so drawing order
            // does not matter.
            var element2Point = element1Point1.DistanceTo(element2Point1) <=
                                element1Point1.DistanceTo(element2Point2)
                ? element2Point1
                : element2Point2;

            var vectorToOtherElement = element1Point1.Subtract(element2Point);
            // AngleOnPlaneTo measures counterclockwise about +Z in the XY plane, with a result
            // from 0 to 2π.
            var drawDirAngle = drawDirection.AngleOnPlaneTo(vectorToOtherElement, new XYZ(0, 0, 1));
            var initialVector = new XYZ(vectorToOtherElement.X, vectorToOtherElement.Y, 0);
            // Sine times the plan length gives the component perpendicular to drawDirection.
            // Direction (1,0,0) with vector (3,2,0) gives an angle of about 0.588 and sin × √13 =
            // 2. The vector (3,-2,0) gives -2.
            var horizDist = Math.Sin(drawDirAngle) * initialVector.GetLength();
            // This comes from the LevelOffset values, not from the curve geometry.
            var vertDist = conduit1.LevelOffset - conduit2.LevelOffset;

            results.HorizontalDistance = horizDist;
            results.VerticalDistance = vertDist;

            return results;
        }

        /// <summary>
        /// The threshold is in degrees and is converted to radians before comparing with each
        /// fitting's Angle value. For example, 45 becomes 0.785, so a fitting at 0.524 returns
        /// true. The method returns on the first hit, and an empty list returns false.
        /// </summary>
        public static bool ConduitSelectionHitsAnglesUnderThreshold(List<Element> conduitFittingList,
            double threshold)
        {
            var thresholdRadians = threshold * Math.PI / 180;

            foreach (var element in conduitFittingList)
            {
                var instance = element as FamilyInstance;
                // Elements that are not family instances, and fittings whose facing vector has a Z
                // of exactly zero, are not checked.
                if (!(instance.FacingOrientation.Z > 0.0 ||
                    instance.FacingOrientation.Z < 0.0)) continue;

                ParameterHelper.LookupParameterValueAsDouble(element, "Angle", out double angle);
                if (angle < thresholdRadians)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Two parallel or opposite conduits form a set when their far ends are within the
        /// threshold of each other.
        /// </summary>
        private static bool AreLinesInTheSameSet(Conduit conduit1, Conduit conduit2)
        {
            var locationCurve1 = conduit1.Location as LocationCurve;
            var line1 = locationCurve1?.Curve as Line;
            var locationCurve2 = conduit2.Location as LocationCurve;
            var line2 = locationCurve2?.Curve as Line;

            if (line1 == null || line2 == null) return false;

            var origin1Point1 = line1.GetEndPoint(0);
            var origin1Point2 = line1.GetEndPoint(1);
            var origin2Point1 = line2.GetEndPoint(0);
            var origin2Point2 = line2.GetEndPoint(1);

            // origin1 is line1's endpoint farther from line2's start, and origin2 is line2's
            // endpoint farther from line1's start.
            var origin1 = origin1Point1.DistanceTo(origin2Point1) > origin1Point2.DistanceTo(origin2Point1)
                ? origin1Point1
                : origin1Point2;
            var origin2 = origin2Point1.DistanceTo(origin1Point1) > origin2Point2.DistanceTo(origin1Point1)
                ? origin2Point1
                : origin2Point2;

            var line1Direction = GetLineDirection(line1);
            var line2Direction = GetLineDirection(line2);

            var distThreshold = 1.5 + conduit1.Diameter * 0.5 + conduit2.Diameter * 0.5;
            if (!(line1.Direction.IsAlmostEqualTo(line2.Direction, 0.0001) ||
                  line1.Direction.Negate().IsAlmostEqualTo(line2.Direction, 0.0001))) return false;

            // For (0,0,0)-(10,0,0) and (0,1,0)-(10,1,0), the far ends are (10,0,0) and (10,1,0).
            // They are 1 apart, which is within 1.5 plus the radii.
            var originDist = origin1.DistanceTo(origin2);
            return originDist <= distThreshold;
        }

        /// <summary>
        /// Returns two dictionaries per group, start first and then end, at positions 2k and 2k+1.
        /// The cast throws for non-conduits. A conduit appearing twice in a group throws on the
        /// duplicate Add.
        /// </summary>
        public static List<Dictionary<Element, Connector>> GetEndPointLists(
            List<List<Element>> selectionList)
        {
            var list = new List<Dictionary<Element, Connector>>();
            foreach (var elementList in selectionList)
            {
                var startPointDictionary = new Dictionary<Element, Connector>();
                var endPointDictionary = new Dictionary<Element, Connector>();

                foreach (var element in elementList)
                {
                    var conduit = (Conduit)element;

                    var connectors = conduit.ConnectorManager.Connectors;
                    Connector connector1 = null;
                    Connector connector2 = null;
                    var i = 0;
                    // Only the first two connectors in enumeration order are used.
                    foreach (Connector connector3 in connectors)
                    {
                        if (i == 0)
                        {
                            connector1 = connector3;
                        }

                        if (i == 1)
                        {
                            connector2 = connector3;
                            i = 0;
                            break;
                        }

                        i++;
                    }

                    // Conduits with fewer than two connectors are left out of both dictionaries.
                    if (connector1 == null || connector2 == null)
                    {
                        continue;
                    }

                    // The connector with the larger X becomes the start. Equal X is decided by Y,
                    // then by Z, with exact comparisons. If the two origins are identical, the
                    // conduit is left out.
                    if (connector1.Origin.X > connector2.Origin.X)
                    {
                        startPointDictionary.Add(element, connector1);
                        endPointDictionary.Add(element, connector2);
                    }
                    else if (connector1.Origin.X < connector2.Origin.X)
                    {
                        startPointDictionary.Add(element, connector2);
                        endPointDictionary.Add(element, connector1);
                    }
                    else if (connector1.Origin.Y >connector2.Origin.Y)
                    {
                        startPointDictionary.Add(element, connector1);
                        endPointDictionary.Add(element, connector2);
                    }
                    else if (connector1.Origin.Y < connector2.Origin.Y)
                    {
                        startPointDictionary.Add(element, connector2);
                        endPointDictionary.Add(element, connector1);
                    }
                    else if (connector1.Origin.Z > connector2.Origin.Z)
                    {
                        startPointDictionary.Add(element, connector1);
                        endPointDictionary.Add(element, connector2);
                    }
                    else if (connector1.Origin.Z < connector2.Origin.Z)
                    {
                        startPointDictionary.Add(element, connector2);
                        endPointDictionary.Add(element, connector1);
                    }
                }

                list.Add(startPointDictionary);
                list.Add(endPointDictionary);
            }

            return list;
        }

        /// <summary>
        /// Returns two dictionaries per group. If any conduit's first two connectors are both
        /// connected, the method returns at once with only the pairs from earlier groups.
        /// </summary>
        public static List<Dictionary<Element, Connector>> GetUnusedEndPointLists(
            List<List<Element>> selectionList)
        {
            var list = new List<Dictionary<Element, Connector>>();
            foreach (var elementList in selectionList)
            {
                var startPointDictionary = new Dictionary<Element, Connector>();
                var endPointDictionary = new Dictionary<Element, Connector>();

                foreach (var element in elementList)
                {
                    var conduit = (Conduit)element;

                    var connectors = conduit.ConnectorManager.Connectors;
                    Connector connector1 = null;
                    Connector connector2 = null;
                    var i = 0;
                    foreach (Connector connector3 in connectors)
                    {
                        if (i == 0)
                        {
                            connector1 = connector3;
                        }

                        if (i == 1)
                        {
                            connector2 = connector3;
                            i = 0;
                            break;
                        }

                        i++;
                    }

                    if (connector1 == null || connector2 == null) continue;
                    if (connector1.IsConnected && connector2.IsConnected) return list;
                }

                list.Add(startPointDictionary);
                list.Add(endPointDictionary);
            }

            return list;
        }

        /// <summary>
        /// With exactly one unused connector, that connector is returned. Otherwise the method
        /// returns whichever connector, connected or not, lies closest to the start of
        /// referenceConduit's curve, and referenceConduit must then have a location curve.
        /// </summary>
        public static Connector GetUnusedConnector(Conduit conduit, Conduit referenceConduit)
        {
            var connectors = conduit.ConnectorManager.Connectors;
            if (conduit.ConnectorManager.UnusedConnectors.Size == 1)
            {
                foreach (Connector connector in connectors)
                {
                    if (!connector.IsConnected)
                    {
                        return connector;
                    }
                }
            }
            else
            {
                Connector closestConnector = null;
                // A value of 0 means no connector has been measured yet, so the first connector is
                // always taken.
                var closest = 0.0;
                var startPoint = (referenceConduit.Location as LocationCurve).Curve.GetEndPoint(0);
                foreach (Connector connector3 in connectors)
                {
                    var distance = connector3.Origin.DistanceTo(startPoint);
                    if (distance < closest || closest == 0)
                    {
                        closestConnector = connector3;
                        closest = distance;
                    }
                }

                return closestConnector;
            }

            return null;
        }

        /// <summary>
        /// Three cases are tried in order: a connected end to a free end, then the reversed curve
        /// when refConduit is given, then GetLineDirection.
        /// </summary>
        public static XYZ GetDrawDirection(Conduit conduit, Conduit refConduit = null)
        {
            var connectors = conduit.ConnectorManager.Connectors;
            Connector unusedConnector = null;
            Connector usedConnector = null;
            // If several connectors share a state, the last one enumerated wins.
            foreach (Connector connector in connectors)
            {
                if (!connector.IsConnected)
                {
                    unusedConnector = connector;
                }

                if (connector.IsConnected)
                {
                    usedConnector = connector;
                }
            }

            if (unusedConnector != null && usedConnector != null)
            {
                // The vector points from the used connector to the free one. With (0,0,0) to
                // (10,0,0) the result is (1,0,0). Rounding to 6 places before normalising and 5
                // after turns tiny noise such as 0.9999999 into exact values.
                var drawDir = new XYZ(
                        Math.Round(unusedConnector.Origin.X - usedConnector.Origin.X, 6),
                        Math.Round(unusedConnector.Origin.Y - usedConnector.Origin.Y, 6),
                        Math.Round(unusedConnector.Origin.Z - usedConnector.Origin.Z, 6))
                    .Normalize();

                return new XYZ(
                    Math.Round(drawDir.X, 5),
                    Math.Round(drawDir.Y, 5),
                    Math.Round(drawDir.Z, 5));
            }

            // refConduit only selects this branch, and its point is read and discarded. The
            // direction runs from the curve's end to its start.
            if (refConduit != null)
            {
                var _ = ((refConduit.Location as LocationCurve).Curve).GetEndPoint(0);
                var startPoint = ((conduit.Location as LocationCurve).Curve).GetEndPoint(0);
                var endPoint = ((conduit.Location as LocationCurve).Curve).GetEndPoint(1);

                var drawDir =
                    new XYZ(Math.Round(startPoint.X - endPoint.X, 6),
                        Math.Round(startPoint.Y - endPoint.Y, 6),
                        Math.Round(startPoint.Z - endPoint.Z, 6))
                        .Normalize();

                return new XYZ(
                    Math.Round(drawDir.X, 5),
                    Math.Round(drawDir.Y, 5),
                    Math.Round(drawDir.Z, 5));
            }

            return GetLineDirection((conduit.Location as LocationCurve).Curve as Line);
        }
    }

    /// <summary>
    /// Limits interactive picking to whole elements of the Conduits category.
    /// </summary>
    public class ConnectorSelectionFilter : ISelectionFilter
    {
        public bool AllowElement(Element elem)
        {
            // This is an exact, case-sensitive match on the category name.
            if (elem.Category.Name.Equals("Conduits"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Always rejecting references means faces, edges and points cannot be picked.
        /// </summary>
        public bool AllowReference(Reference reference, XYZ position)
        {
            return false;
        }
    }
}
