/*
 * Builds and measures conduit geometry in a Revit model. It pairs conduits from neighbouring
 * connector sets, trims each pair to where their extended centerlines meet and joins them with
 * elbows. It also draws offsets and kicks from user-chosen dimensions, and reads an existing
 * offset back into bend angles, rise, run, length and roll for configured parameters. Pairing runs
 * GetConnectorsFromPointSet, connectConduitsToEachOther, then CreateConduitConnections; drawing
 * runs GetBodyEndPoint, GetTailEndPoint, conduit creation, then ConnectConduitComponents. Reading
 * runs GetConnectedElements through GetOffsetComponents and the direction and angle helpers into
 * OffsetData, with FormatFeetInchFraction rendering lengths.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI.Selection;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.DocumentManager;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Models;
using Syncfusion.UI.Xaml.Grid;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    /// <summary>
    /// Every member is static and the class declares no fields. Calls therefore share nothing
    /// except the model they edit, the application settings and the current document data they
    /// read.
    /// </summary>
    public class ConduitRoutingHelper
    {
        #region VALRELIO Creation Methods
        /// <summary>
        /// Trims each key/value conduit pair to the point where their extended centerlines cross,
        /// then joins the connector pairs in connectorDictionary with elbow fittings. The casts
        /// throw if either element is not a Conduit. A conduit used in two pairs makes the second
        /// Add throw a duplicate-key ArgumentException. The model is edited without starting a
        /// transaction, so the caller must already have one open. connectorDictionary is passed
        /// through unchanged, and the elbows are placed between the connectors it lists.
        /// </summary>
        public static void connectConduitsToEachOther(Dictionary<Element, Element> connectionDictionary, Dictionary<Autodesk.Revit.DB.Connector, Autodesk.Revit.DB.Connector> connectorDictionary, Autodesk.Revit.Creation.Document creationDocument)
        {
            Dictionary<Element, Line> _elementLineDictionary = new Dictionary<Element, Line>();
            Dictionary<Conduit, Line> _lineConduitDictionary = new Dictionary<Conduit, Line>();
            foreach (KeyValuePair<Autodesk.Revit.DB.Element, Autodesk.Revit.DB.Element> keyValuePair in connectionDictionary)
            {
                Autodesk.Revit.DB.Electrical.Conduit _elementConduit = (Autodesk.Revit.DB.Electrical.Conduit)keyValuePair.Key;
                Autodesk.Revit.DB.Electrical.Conduit _elementConduitTwo = (Autodesk.Revit.DB.Electrical.Conduit)keyValuePair.Value;
                Autodesk.Revit.DB.Curve _line1 = ((LocationCurve)_elementConduit.Location).Curve;
                Autodesk.Revit.DB.Curve _line2 = ((LocationCurve)_elementConduitTwo.Location).Curve;

                // The crossing is computed from the curves as they stand. No curve is changed
                // inside this loop, so a later pair never sees an earlier pair's trimmed geometry.
                CalculateIntersection(_line1, _line2, out Line setLine1, out Line setLine2);
                _lineConduitDictionary.Add(_elementConduit, setLine1);
                _lineConduitDictionary.Add(_elementConduitTwo, setLine2);
                _elementLineDictionary.Add(keyValuePair.Key, setLine1);
                _elementLineDictionary.Add(keyValuePair.Value, setLine2);
            }

            // New curves are applied only after every pair is computed. Moving each conduit's ends
            // this way puts its end connectors at the shared crossing point before the elbows are
            // requested.
            foreach (KeyValuePair<Conduit, Line> keyValuePair in _lineConduitDictionary)
            {
                (keyValuePair.Key.Location as LocationCurve).Curve = keyValuePair.Value;
            }

            // Connections come last because the elbows need the connectors at their final, trimmed
            // positions.
            CreateConduitConnections(connectorDictionary, creationDocument);
        }
        /// <summary>
        /// Counts, for every element, how many other elements' lines it crosses according to
        /// LinesIntersect, and reports whether any element exceeds two. Each unordered pair is
        /// visited twice (A,B and B,A), and each visit increments both elements, so a single
        /// crossing between A and B adds 2 to each. Example: A crosses only B gives A=2 and B=2, so
        /// the result is false. A crossing both B and C gives A=4, so the result is true. Elements
        /// that cross nothing never get an entry in the output dictionary.
        /// </summary>
        private static bool ReviewConduitPathsIntersecting(Dictionary<Element, Line> elementList, out Dictionary<Element, int> intersectionCountDictionary)
        {
            bool hasMoreThanTwoIntersection = false;
            intersectionCountDictionary = new Dictionary<Element, int>();
            foreach (KeyValuePair<Element, Line> elementLinePair1 in elementList)
            {
                Element element1 = elementLinePair1.Key;
                Line line1 = elementLinePair1.Value;

                foreach (KeyValuePair<Element, Line> elementLinePair2 in elementList)
                {
                    Element element2 = elementLinePair2.Key;
                    Line line2 = elementLinePair2.Value;

                    // The inequality compares Line references, which keeps an element from being
                    // tested against itself. Two keys holding the same Line instance would also be
                    // skipped.
                    if (line1 != line2 && LinesIntersect(line1, line2))
                    {
                        if (intersectionCountDictionary.ContainsKey(element1))
                        {
                            intersectionCountDictionary[element1] += 1;
                        }
                        else
                        {
                            intersectionCountDictionary.Add(element1, 1);
                        }
                        if (intersectionCountDictionary.ContainsKey(element2))
                        {
                            intersectionCountDictionary[element2] += 1;
                        }
                        else
                        {
                            intersectionCountDictionary.Add(element2, 1);
                        }
                    }
                }
            }
            // The first count above two found ends the scan. A count of exactly two, meaning one
            // crossing partner, is not flagged.
            foreach (KeyValuePair<Element, int> elementIntersectionCointPair in intersectionCountDictionary)
            {
                if (elementIntersectionCointPair.Value > 2)
                {
                    hasMoreThanTwoIntersection = true;
                    break;
                }
            }
            return hasMoreThanTwoIntersection;
        }

        /// <summary>
        /// Moves a conduit end point along drawDirection by the part of its offset from the
        /// reference point that lies across that direction. directionToRef runs from the reference
        /// point to the conduit end. Its angle to drawDirection gives the sideways distance as
        /// sin(angle) times its length. Example: length 10 at 30° gives a distance of 5, so the
        /// point moves 5 along drawDirection. The move equals that distance only when drawDirection
        /// has unit length, since Multiply scales the vector as given.
        /// </summary>
        public static XYZ GetAlignedEndpoint(XYZ conduitEndPoint, XYZ referencEndPoint, XYZ drawDirection)
        {
            XYZ directionToRef = conduitEndPoint.Subtract(referencEndPoint);

            double angle = directionToRef.AngleTo(drawDirection);
            // Angles past a right angle are folded back by taking the remainder modulo 90°, so
            // 120° becomes 30°. Exactly 0 or exactly 90° returns the end point unchanged. These
            // are exact floating-point comparisons, so a value a hair off 90° still goes on to the
            // calculation.
            if (angle > Math.PI / 2)
            {
                angle %= (Math.PI / 2);
            }
            else if (angle == Math.PI / 2 || angle == 0)
            {
                return conduitEndPoint;
            }
            double disToRef = Math.Sin(angle) * directionToRef.GetLength();
            // A zero distance arises when the folded angle is 0, for example an angle of exactly
            // 180°, since 180 % 90 = 0. In that case the point moves by the full length of
            // directionToRef instead. Example: length 10 moves it 10.
            if (disToRef == 0)
            {
                return conduitEndPoint.Add(drawDirection.Multiply(directionToRef.GetLength()));
            }
            return conduitEndPoint.Add(drawDirection.Multiply(disToRef));
        }
        /// <summary>
        /// Returns true only when Revit's Line.Intersect reports SetComparisonResult.Overlap. Every
        /// other result, such as Disjoint, gives false.
        /// </summary>
        public static bool LinesIntersect(Line line1, Line line2)
        {
            if (line1.Intersect(line2).Equals(SetComparisonResult.Overlap))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Rebuilds the element pairing from intersection counts. A pair is kept as is when both
        /// its key and its value count exactly 2. Every other key that has a partner is set aside
        /// together with that partner. The set-aside keys are then re-paired by matching counts,
        /// and the connector dictionary is rebuilt for the new pairs. Elements missing from
        /// intersectionDictionary are never visited. A partner missing from it makes the indexer
        /// throw KeyNotFoundException.
        /// </summary>
        private static void UpdateConduitPaths(Dictionary<Element, int> intersectionDictionary, Dictionary<Element, Element> elementConnectionDictionary, Dictionary<Autodesk.Revit.DB.Connector, Autodesk.Revit.DB.Connector> connectorDictionary,
            out Dictionary<Element, Element> updatedConnectionDictionary, out Dictionary<Autodesk.Revit.DB.Connector, Autodesk.Revit.DB.Connector> updatedConnectorDictionary)
        {
            updatedConnectionDictionary = new Dictionary<Element, Element>();
            List<Element> keyElements = new List<Element>();
            List<Element> valueElements = new List<Element>();
            foreach (KeyValuePair<Element, int> keyValuePair in intersectionDictionary)
            {
                if (keyValuePair.Value == 2)
                {
                    if (elementConnectionDictionary.ContainsKey(keyValuePair.Key))
                    {
                        if (intersectionDictionary[elementConnectionDictionary[keyValuePair.Key]] == 2)
                        {
                            updatedConnectionDictionary.Add(keyValuePair.Key, elementConnectionDictionary[keyValuePair.Key]);
                        }
                        else
                        {
                            keyElements.Add(keyValuePair.Key);
                            valueElements.Add(elementConnectionDictionary[keyValuePair.Key]);
                        }
                    }
                }
                else if (elementConnectionDictionary.ContainsKey(keyValuePair.Key))
                {
                    keyElements.Add(keyValuePair.Key);
                    valueElements.Add(elementConnectionDictionary[keyValuePair.Key]);
                }
            }

            // Each set-aside key takes the first set-aside value whose count equals its own.
            // Example: keys counting 4 and 6 and values counting 6 and 4 pair key(4) with value(4)
            // and key(6) with value(6). A key with no equal count is left out of the result.
            foreach (Element keyElement in keyElements)
            {
                int curIntersection = intersectionDictionary[keyElement];
                foreach (Element valueElement in valueElements)
                {
                    if (intersectionDictionary[valueElement] == curIntersection)
                    {
                        updatedConnectionDictionary.Add(keyElement, valueElement);
                        break;
                    }
                }
            }
            elementConnectionDictionary = updatedConnectionDictionary;
            // The connectors are looked up again so that they follow the new element pairs rather
            // than the old ones.
            updatedConnectorDictionary = UpdateConnectorDictionary(updatedConnectionDictionary, connectorDictionary);
        }

        /// <summary>
        /// For every element pair, scans all connector pairs and picks the connectors owned by the
        /// key element and by the value element, comparing owner Ids. The result maps the key
        /// element's connector to the value element's connector, giving one entry per element pair.
        /// </summary>
        public static Dictionary<Autodesk.Revit.DB.Connector, Autodesk.Revit.DB.Connector> UpdateConnectorDictionary(Dictionary<Autodesk.Revit.DB.Element, Autodesk.Revit.DB.Element> updatedConnectionDictionary,
            Dictionary<Autodesk.Revit.DB.Connector, Autodesk.Revit.DB.Connector> connectorDictionary)
        {
            Dictionary<Autodesk.Revit.DB.Connector, Autodesk.Revit.DB.Connector> updatedConnectorDictionary = new Dictionary<Autodesk.Revit.DB.Connector, Autodesk.Revit.DB.Connector>();
            foreach (KeyValuePair<Autodesk.Revit.DB.Element, Autodesk.Revit.DB.Element> keyValuePair in updatedConnectionDictionary)
            {
                Autodesk.Revit.DB.Connector connectorOne = null;
                Autodesk.Revit.DB.Connector connectorTwo = null;
                foreach (KeyValuePair<Autodesk.Revit.DB.Connector, Autodesk.Revit.DB.Connector> connectorPair in connectorDictionary)
                {
                    // Both sides of every connector pair are checked, because an element may
                    // appear as a key in one pair and as a value in another. When an element owns
                    // connectors in several pairs, the last one scanned wins.
                    if (connectorPair.Key.Owner.Id == keyValuePair.Key.Id)
                    {
                        connectorOne = connectorPair.Key;
                    }
                    if (connectorPair.Value.Owner.Id == keyValuePair.Key.Id)
                    {
                        connectorOne = connectorPair.Value;
                    }
                    if (connectorPair.Key.Owner.Id == keyValuePair.Value.Id)
                    {
                        connectorTwo = connectorPair.Key;
                    }
                    if (connectorPair.Value.Owner.Id == keyValuePair.Value.Id)
                    {
                        connectorTwo = connectorPair.Value;
                    }
                }
                // If no connector is found for the key element, connectorOne stays null and Add
                // throws ArgumentNullException. A connector already used as a key for an earlier
                // element pair makes Add throw ArgumentException.
                updatedConnectorDictionary.Add(connectorOne, connectorTwo);
            }
            return updatedConnectorDictionary;
        }

        /// <summary>
        /// Turns two curves into lines that meet where their unbounded extensions cross. Each curve
        /// keeps its endpoint farther from the crossing, and its other end moves onto the crossing.
        /// Example: curve1 runs (0,0,0)→(10,0,0) and curve2 runs (12,5,0)→(12,20,0), so the
        /// crossing is (12,0,0). curve1 becomes (0,0,0)→(12,0,0). curve2 first becomes
        /// (12,20,0)→(12,0,0); because that reverses its direction, it is rebuilt as
        /// (12,0,0)→(12,20,0).
        /// </summary>
        private static void CalculateIntersection(Curve curve1, Curve curve2, out Line line1, out Line line2)
        {
            Line origLine1 = Line.CreateBound(curve1.GetEndPoint(0), curve1.GetEndPoint(1));
            Line origLine2 = Line.CreateBound(curve2.GetEndPoint(0), curve2.GetEndPoint(1));

            line1 = Line.CreateBound(curve1.GetEndPoint(0), curve1.GetEndPoint(1));
            line1.MakeUnbound();
            line2 = Line.CreateBound(curve2.GetEndPoint(0), curve2.GetEndPoint(1));
            line2.MakeUnbound();

            // The copies are made unbound so that the crossing can lie beyond either conduit's
            // current ends. When no intersection point is reported, the result array is null and
            // the else branch runs.
            line1.Intersect(line2, out IntersectionResultArray intersectionResults);

            if (intersectionResults != null)
            {
                XYZ intersectionPoint = intersectionResults[0].XYZPoint;

                // The end farther from the crossing is kept, so the nearer end is the one trimmed
                // or extended onto the crossing point.
                if (curve1.GetEndPoint(0).DistanceTo(intersectionPoint) > curve1.GetEndPoint(1).DistanceTo(intersectionPoint))
                {
                    line1 = Line.CreateBound(curve1.GetEndPoint(0), intersectionPoint);
                    line1.Direction.AngleTo(origLine1.Direction);
                    // A new line whose direction differs from the original by more than 1e-8
                    // radians is rebuilt the other way round. This keeps the conduit's
                    // start-to-end orientation, so its end points keep the same order.
                    if (line1.Direction.AngleTo(origLine1.Direction) > 0.00000001)
                    {
                        line1 = Line.CreateBound(intersectionPoint, curve1.GetEndPoint(0));
                    }
                }
                else
                {
                    line1 = Line.CreateBound(curve1.GetEndPoint(1), intersectionPoint);
                    if (line1.Direction.AngleTo(origLine1.Direction) > 0.00000001)
                    {
                        line1 = Line.CreateBound(intersectionPoint, curve1.GetEndPoint(1));
                    }
                }

                if (curve2.GetEndPoint(0).DistanceTo(intersectionPoint) > curve2.GetEndPoint(1).DistanceTo(intersectionPoint))
                {
                    line2 = Line.CreateBound(curve2.GetEndPoint(0), intersectionPoint);
                    if (line2.Direction.AngleTo(origLine2.Direction) > 0.00000001)
                    {
                        line2 = Line.CreateBound(intersectionPoint, curve2.GetEndPoint(0));
                    }
                }
                else
                {
                    line2 = Line.CreateBound(curve2.GetEndPoint(1), intersectionPoint);
                    if (line2.Direction.AngleTo(origLine2.Direction) > 0.00000001)
                    {
                        line2 = Line.CreateBound(intersectionPoint, curve2.GetEndPoint(1));
                    }
                }
            }
            else
            {
                // Without a crossing, the original curves are handed back unchanged, cast to Line.
                line1 = curve1 as Line;
                line2 = curve2 as Line;
            }
        }
        /// <summary>
        /// Same crossing search as CalculateIntersection, but the orientation is kept without an
        /// angle test. When end 0 is farther from the crossing, end 1 is replaced and the line runs
        /// end0→crossing. Otherwise end 0 is replaced and it runs crossing→end1. Example: curve
        /// (0,0,0)→(10,0,0) with a crossing at (12,0,0) becomes (0,0,0)→(12,0,0). With a crossing
        /// at (-3,0,0) it becomes (-3,0,0)→(10,0,0).
        /// </summary>
        private static void CalculateKick(Curve curve1, Curve curve2, out Line line1, out Line line2)
        {
            line1 = Line.CreateBound(curve1.GetEndPoint(0), curve1.GetEndPoint(1));
            line1.MakeUnbound();
            line2 = Line.CreateBound(curve2.GetEndPoint(0), curve2.GetEndPoint(1));
            line2.MakeUnbound();

            line1.Intersect(line2, out IntersectionResultArray intersectionResults);

            if (intersectionResults != null)
            {
                XYZ intersectionPoint = intersectionResults[0].XYZPoint;

                if (curve1.GetEndPoint(0).DistanceTo(intersectionPoint) > curve1.GetEndPoint(1).DistanceTo(intersectionPoint))
                {
                    line1 = Line.CreateBound(curve1.GetEndPoint(0), intersectionPoint);
                }
                else
                {
                    line1 = Line.CreateBound(intersectionPoint, curve1.GetEndPoint(1));
                }

                if (curve2.GetEndPoint(0).DistanceTo(intersectionPoint) > curve2.GetEndPoint(1).DistanceTo(intersectionPoint))
                {
                    line2 = Line.CreateBound(curve2.GetEndPoint(0), intersectionPoint);
                }
                else
                {
                    line2 = Line.CreateBound(intersectionPoint, curve2.GetEndPoint(1));
                }
            }
            else
            {
                line1 = curve1 as Line;
                line2 = curve2 as Line;
            }
        }

        /// <summary>
        /// Walks the sets in overlapping windows of four (A1, A2, B1, B2) and keeps the sets that
        /// lie closest to each other. For each window it averages the distances between connector
        /// origins at the same position j for all four A×B combinations. If B1 is nearer than B2 to
        /// both A sets, it keeps B1 and whichever A set is nearer to B1. The mirror case keeps B2.
        /// A mixed result adds nothing, and a list with fewer than four sets returns empty.
        /// </summary>
        public static List<Dictionary<Element, Connector>> CompareConnectorSetsAndReturnClosest(List<Dictionary<Element, Connector>> pointSetList)
        {
            List<Dictionary<Element, Connector>> linesToCompare = new List<Dictionary<Element, Connector>>();
            // The window starts at index 0 and advances by two. Six sets give windows (0..3) and
            // (2..5). Five sets give only (0..3), because at i=4 the test 5 < 5 fails.
            for (int i = 2; i + 1 < pointSetList.Count; i += 2)
            {
                Dictionary<Element, Connector> connectorSetA1 = pointSetList[i - 2];
                Dictionary<Element, Connector> connectorSetA2 = pointSetList[i - 1];
                Dictionary<Element, Connector> connectorSetB1 = pointSetList[i];
                Dictionary<Element, Connector> connectorSetB2 = pointSetList[i + 1];
                double distA1B1 = 0;
                double distA1B2 = 0;
                double distA2B1 = 0;
                double distA2B2 = 0;

                // Positions are paired through ElementAt(j), so the comparison relies on each
                // dictionary's enumeration order. Every sum is divided by the A set's count, even
                // when the B set is shorter and fewer distances were added.
                for (int j = 0; j < connectorSetA1.Count && j < connectorSetB1.Count; j++)
                {
                    distA1B1 += connectorSetA1.ElementAt(j).Value.Origin.DistanceTo(connectorSetB1.ElementAt(j).Value.Origin);
                }
                distA1B1 /= connectorSetA1.Count;
                for (int j = 0; j < connectorSetA2.Count && j < connectorSetB1.Count; j++)
                {
                    distA2B1 += connectorSetA2.ElementAt(j).Value.Origin.DistanceTo(connectorSetB1.ElementAt(j).Value.Origin);
                }
                distA2B1 /= connectorSetA2.Count;
                for (int j = 0; j < connectorSetA1.Count && j < connectorSetB2.Count; j++)
                {
                    distA1B2 += connectorSetA1.ElementAt(j).Value.Origin.DistanceTo(connectorSetB2.ElementAt(j).Value.Origin);
                }
                distA1B2 /= connectorSetA1.Count;
                for (int j = 0; j < connectorSetA2.Count && j < connectorSetB2.Count; j++)
                {
                    distA2B2 += connectorSetA2.ElementAt(j).Value.Origin.DistanceTo(connectorSetB2.ElementAt(j).Value.Origin);
                }
                distA2B2 /= connectorSetA2.Count;

                if (distA1B1 < distA1B2 && distA2B1 < distA2B2)
                {
                    if (!linesToCompare.Contains(connectorSetB1))
                    {
                        linesToCompare.Add(connectorSetB1);
                    }
                    // When A1 is nearer to B1 but is already in the list, the else branch runs and
                    // adds A2 if A2 is absent.
                    if (distA1B1 < distA2B1 && !linesToCompare.Contains(connectorSetA1))
                    {
                        linesToCompare.Add(connectorSetA1);
                    }
                    else if (!linesToCompare.Contains(connectorSetA2))
                    {
                        linesToCompare.Add(connectorSetA2);
                    }
                }
                else if (distA1B1 > distA1B2 && distA2B1 > distA2B2)
                {
                    if (!linesToCompare.Contains(connectorSetB2))
                    {
                        linesToCompare.Add(connectorSetB2);
                    }
                    if (distA1B2 < distA2B2 && !linesToCompare.Contains(connectorSetA1))
                    {
                        linesToCompare.Add(connectorSetA1);
                    }
                    else if (!linesToCompare.Contains(connectorSetA2))
                    {
                        linesToCompare.Add(connectorSetA2);
                    }
                }
            }
            return linesToCompare;
        }
        /// <summary>
        /// Pairs the elements and connectors of every set with the next set in the list. Matching
        /// by diameter, class and run or equipment parameters is tried first. If that fails to pair
        /// every connector, its results are thrown away and consecutive sets are paired by position
        /// instead. Positional pairing throws when two neighbouring sets differ in size.
        /// </summary>
        public static void GetConnectorsFromPointSet(List<Dictionary<Element, Connector>> pointSetsForComparison, out Dictionary<Element, Element> connectionDictionary, out Dictionary<Connector, Connector> connectorDictionary)
        {

            connectionDictionary = new Dictionary<Element, Element>();
            connectorDictionary = new Dictionary<Connector, Connector>();


            // Both out dictionaries are replaced by the attempt's own results, and are reset again
            // before the positional fallback.
            if (!CompareConnectionsByParameters(pointSetsForComparison, out connectorDictionary, out connectionDictionary))
            {
                connectionDictionary = new Dictionary<Element, Element>();
                connectorDictionary = new Dictionary<Connector, Connector>();
                for (int i = 1; i < pointSetsForComparison.Count; i++)
                {
                    Dictionary<Element, Connector> connectorSetOne = (pointSetsForComparison)[i - 1];
                    Dictionary<Element, Connector> connectorSetTwo = (pointSetsForComparison)[i];

                    // Sets with more than one conduit are sorted along an axis before pairing. The
                    // axis runs between the start points of set one's first two conduits, and each
                    // connector is placed by the dot product of its origin with that axis.
                    // Example: conduits starting at (0,2,0) and (0,0,0) give the axis (0,2,0), so
                    // origins at y=5, 3 and 1 sort as 1, 3, 5. Both sets use set one's axis so
                    // that their members line up side by side.
                    if (connectorSetOne.Keys.Count > 1 && connectorSetTwo.Keys.Count > 1)
                    {
                        Conduit _elementConduit = (connectorSetOne.Keys.ToList()[0] as Autodesk.Revit.DB.Electrical.Conduit);
                        Conduit _elementConduitTwo = (connectorSetOne.Keys.ToList()[1] as Autodesk.Revit.DB.Electrical.Conduit);
                        XYZ set1Direction = (_elementConduit.Location as LocationCurve).Curve.GetEndPoint(0).Subtract((_elementConduitTwo.Location as LocationCurve).Curve.GetEndPoint(0));
                        // The sorted copies replace only these local variables. The dictionaries
                        // in the list keep their order, so the next iteration sorts its own copy
                        // again.
                        connectorSetOne = connectorSetOne.OrderBy(y => set1Direction.DotProduct(y.Value.Origin)).ToDictionary(y => y.Key, y => y.Value);
                        connectorSetTwo = connectorSetTwo.OrderBy(y => set1Direction.DotProduct(y.Value.Origin)).ToDictionary(y => y.Key, y => y.Value);
                    }
                    // After sorting, the j-th member of set one is paired with the j-th member of
                    // set two.
                    if (connectorSetOne.Count == connectorSetTwo.Count)
                    {
                        for (int j = 0; j < connectorSetOne.Count; j++)
                        {
                            KeyValuePair<Element, Connector> connectorPairOne = connectorSetOne.ElementAt(j);
                            KeyValuePair<Element, Connector> connectorPairTwo = connectorSetTwo.ElementAt(j);

                            connectorDictionary.Add(connectorPairOne.Value, connectorPairTwo.Value);
                            connectionDictionary.Add(connectorPairOne.Key, connectorPairTwo.Key);
                        }
                    }
                    else
                    {
                        throw new Exception("There was a mismatch between the sizes of the selected conduit sets.");
                    }
                }
            }
        }

        /// <summary>
        /// For every consecutive pair of sets, each member of set one takes the first member of set
        /// two that passes all the checks, and its scan then stops. A member of set one with no
        /// such candidate stays unpaired, and the count test at the end decides success.
        /// Non-conduit members are read through an `as Conduit` cast.
        /// </summary>
        private static bool CompareConnectionsByParameters(List<Dictionary<Element, Connector>> pointSetsForComparison, out Dictionary<Connector, Connector> connectorDictionary, out Dictionary<Element, Element> connectionDictionary)
        {
            connectionDictionary = new Dictionary<Element, Element>();
            connectorDictionary = new Dictionary<Connector, Connector>();

            double connectionCount = 0;
            foreach (var connection in pointSetsForComparison)
            {
                connectionCount += connection.Count;
            }

            for (int i = 1; i < pointSetsForComparison.Count; i++)
            {
                Dictionary<Element, Connector> connectorSetOne = (pointSetsForComparison)[i - 1];
                Dictionary<Element, Connector> connectorSetTwo = (pointSetsForComparison)[i];

                foreach (var connectorSetOnePair in connectorSetOne)
                {
                    KeyValuePair<Element, Connector> setTwoMatch = new KeyValuePair<Element, Connector>();
                    Conduit set1Conduit = connectorSetOnePair.Key as Conduit;
                    foreach (var connectorSetTwoPair in connectorSetTwo)
                    {
                        Conduit set2Conduit = connectorSetTwoPair.Key as Conduit;
                        // Diameter is compared with exact double equality. GetType compares the
                        // .NET runtime class, which is Conduit on both sides, not the Revit
                        // conduit type.
                        if (set1Conduit.Diameter == set2Conduit.Diameter           //compare diameters
                            && set1Conduit.GetType() == set2Conduit.GetType()      //compare types
                            && !connectionDictionary.ContainsKey(connectorSetOnePair.Key) && !connectionDictionary.ContainsValue(connectorSetTwoPair.Key)   //Ensure none of connectors or elements have already been matched for a connection.
                            && ValrelioParameterMatch(connectorSetOnePair.Key, connectorSetTwoPair.Key))
                        {
                            connectorDictionary.Add(connectorSetOnePair.Value, connectorSetTwoPair.Value);
                            connectionDictionary.Add(connectorSetOnePair.Key, connectorSetTwoPair.Key);
                            break;
                        }
                    }
                }
            }
            // Success means every connector was paired. End sets pair once and inner sets twice,
            // so the pairs are the total less half of the first and last sets. For example, two
            // sets of 3 give 6 - 3 = 3 pairs. Any shortfall returns false, and the caller then
            // discards these results and tries again by position.
            double expectedPairs = connectionCount - ((pointSetsForComparison.FirstOrDefault()?.Count ?? 0) + (pointSetsForComparison.LastOrDefault()?.Count ?? 0)) / 2.0;
            // The count and the expected total are both whole or half numbers, so exact equality
            // works. If the first and last sets have an odd combined size, the expected total ends
            // in .5 and can never match. Example: sets of 3 and 2 give 5 − 2.5 = 2.5, so the
            // method returns false.
            if (connectorDictionary.Count == expectedPairs)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Decides whether two elements belong to the same run. The check uses the parameter names
        /// configured in the current document's import configuration. A missing configuration, or
        /// elements with different parameter counts, never match.
        /// </summary>
        private static bool ValrelioParameterMatch(Element element1, Element element2)
        {
            Schedules.Feeder.ExcelImportConfiguration config = DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic.Project.GetConfiguration();

            // Parameters.Size only gates the comparison. Equal counts do not mean the two elements
            // carry the same parameters.
            if (element1.Parameters.Size == element2.Parameters.Size && config != null)
            {
                Schedules.Feeder.WorksheetMap map = config.WorksheetMap;
                if (map.RunIDMapping != null)
                {
                    //Get RunId Parameter values from Conduits
                    ParameterHelper.LookupParameterValue(element1, map.RunIDMapping.ParameterName, out string element1RunID);
                    ParameterHelper.LookupParameterValue(element2, map.RunIDMapping.ParameterName, out string element2RunID);

                    // A run ID match needs a non-empty value on the first element that is equal to
                    // the second element's value. Two elements with empty run IDs do not match by
                    // this rule and fall through to the origin and destination test.
                    if (!string.IsNullOrEmpty(element1RunID))
                    {
                        if (element1RunID == element2RunID)
                        {
                            return true;
                        }
                    }
                }
                if (map.EquipmentOriginMapping != null && map.EquipmentDestinationMapping != null)
                {
                    //get Origin and destination parameter values from Conduits
                    ParameterHelper.LookupParameterValue(element1, map.EquipmentOriginMapping.ParameterName, out string element1Origin);
                    ParameterHelper.LookupParameterValue(element2, map.EquipmentOriginMapping.ParameterName, out string element2Origin);
                    ParameterHelper.LookupParameterValue(element1, map.EquipmentDestinationMapping.ParameterName, out string element1Dest);
                    ParameterHelper.LookupParameterValue(element2, map.EquipmentDestinationMapping.ParameterName, out string element2Dest);

                    // The equipment test needs both origin and destination present on the first
                    // element, and both must equal the second element's values. The run ID test is
                    // tried first, so a run ID mismatch can still be rescued here.
                    if (!string.IsNullOrEmpty(element1Origin) && !string.IsNullOrEmpty(element1Dest) && element1Origin == element2Origin && element1Dest == element2Dest)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// For every connector pair, links the two connectors and then asks Revit for an elbow
        /// between them, passing the value connector first. The model is edited without a
        /// transaction of its own, so one must be open.
        /// </summary>
        public static void CreateConduitConnections(Dictionary<Autodesk.Revit.DB.Connector, Autodesk.Revit.DB.Connector> connectionDictionary, Autodesk.Revit.Creation.Document creationDocument)
        {
            foreach (KeyValuePair<Autodesk.Revit.DB.Connector, Autodesk.Revit.DB.Connector> keyValuePair in connectionDictionary)
            {
                keyValuePair.Key.ConnectTo(keyValuePair.Value);
                creationDocument.NewElbowFitting(keyValuePair.Value, keyValuePair.Key);
            }
        }
        #endregion
        #region Manual Drawing Methods
        public static void DrawKicks(Dictionary<Element, Element> _elementConnectionDictionary)
        {
            foreach (KeyValuePair<Autodesk.Revit.DB.Element, Autodesk.Revit.DB.Element> keyValuePair in _elementConnectionDictionary)
            {
                Autodesk.Revit.DB.Electrical.Conduit _elementConduit = (Autodesk.Revit.DB.Electrical.Conduit)keyValuePair.Key;
                Autodesk.Revit.DB.Electrical.Conduit _elementConduitTwo = (Autodesk.Revit.DB.Electrical.Conduit)keyValuePair.Value;

                Autodesk.Revit.DB.Curve _line1 = ((LocationCurve)_elementConduit.Location).Curve;
                Autodesk.Revit.DB.Curve _line2 = ((LocationCurve)_elementConduitTwo.Location).Curve;
                CalculateIntersection(_line1, _line2, out Line _conduitSet1Line, out Line _conduitSet2Line);
            }
        }
        /// <summary>
        /// Draws an offset from a conduit end in one transaction. It computes the body's far point
        /// from the chosen dimensions and a tail point 3 units past it. Next it trims or extends
        /// the selected conduit to endPointOverride and creates body and tail conduits of the
        /// selected conduit's type and level. Finally it links connector, body and tail with
        /// elbows. Because the method starts its own transaction, it must be called outside any
        /// open one. An exception propagates before Commit is reached.
        /// </summary>
        public static void DrawOffset(Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.Electrical.Conduit selectedConduit, Autodesk.Revit.DB.Connector connector, XYZ endPointOverride, XYZ drawDirection, string direction, bool drawByLength, bool drawByAngle, bool drawByRise, bool drawByRun, double rise, double run, double length, double angle)
        {
            double thetaRadians = ConvertDegreesToRadians(angle);

            XYZ tailEndPoint = null;

            XYZ originalEndPoint = endPointOverride;

            // GetBodyEndPoint returns null for a direction name it does not recognise, and that
            // null then becomes the body's end point.
            XYZ bodyEndPoint = GetBodyEndPoint(direction, angle, drawByLength, drawByAngle, drawByRise, drawByRun, rise, run, length, endPointOverride, drawDirection);

            // The tail length is the literal 3, in Revit's internal length unit, the foot.
            tailEndPoint = GetTailEndPoint(direction, 3, bodyEndPoint, drawDirection);

            Transaction transaction = new Transaction(document, "VALRELIO Draw Offset");
            transaction.Start();

            // The selected conduit is reshaped only when the override point lies more than 0.0001
            // from the connector. The overloads that pass connector.Origin therefore skip this
            // step.
            if (connector.Origin.DistanceTo(endPointOverride) > 0.0001)
            {
                LocationCurve conduitCurveLocation = selectedConduit.Location as LocationCurve;
                XYZ conduitPoint1 = conduitCurveLocation.Curve.GetEndPoint(0);
                XYZ conduitPoint2 = conduitCurveLocation.Curve.GetEndPoint(1);
                // If end 0 is not at the connector, the connector sits at end 1, so end 0 is kept
                // and end 1 moves to the override. Otherwise end 1 is kept and end 0 moves.
                if (conduitPoint1.DistanceTo(connector.Origin) > 0.0001)
                {
                    conduitCurveLocation.Curve = Line.CreateBound(conduitPoint1, endPointOverride);
                }
                else
                {
                    conduitCurveLocation.Curve = Line.CreateBound(endPointOverride, conduitPoint2);
                }
            }
            // The body starts at the override point so that it meets the reshaped conduit end.
            Conduit offsetBody = Conduit.Create(document, selectedConduit.GetTypeId(), originalEndPoint, bodyEndPoint, selectedConduit.LevelId);
            // The trade size is copied from the selected conduit by reading its value as a double
            // and passing its string form to ParameterHelper.SetParameterValue.
            ParameterHelper.SetParameterValue(offsetBody.GetParameters("Diameter(Trade Size)").FirstOrDefault(), selectedConduit.GetParameters("Diameter(Trade Size)").FirstOrDefault().AsDouble().ToString());
            Conduit offsetTail2 = Conduit.Create(document, selectedConduit.GetTypeId(), bodyEndPoint, tailEndPoint, selectedConduit.LevelId);
            ParameterHelper.SetParameterValue(offsetTail2.GetParameters("Diameter(Trade Size)").FirstOrDefault(), selectedConduit.GetParameters("Diameter(Trade Size)").FirstOrDefault().AsDouble().ToString());

            // Connections are found by comparing coordinates within 0.0001 per axis. The body
            // joins the source only if its start coincides with the connector's current origin.
            ConnectConduitComponents(document, connector, offsetBody, offsetTail2);
            transaction.Commit();
        }

        /// <summary>
        /// Uses the connector's own origin as the override, so the selected conduit keeps its
        /// length and the offset starts right at the connector.
        /// </summary>
        public static void DrawOffset(Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.Electrical.Conduit selectedConduit, Autodesk.Revit.DB.Connector connector, XYZ drawDirection, string direction, bool drawByLength, bool drawByAngle, bool drawByRise, bool drawByRun, double rise, double run, double length, double angle)
        {
            DrawOffset(document, selectedConduit, connector, connector.Origin, drawDirection, direction, drawByLength, drawByAngle, drawByRise, drawByRun, rise, run, length, angle);
        }

        /// <summary>
        /// Uses the connector's own origin as the override, so the selected conduit keeps its
        /// length and the kick starts right at the connector.
        /// </summary>
        public static void DrawKick(Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.Electrical.Conduit selectedConduit, Autodesk.Revit.DB.Connector connector, XYZ drawDirection, string direction, bool drawByLength, bool drawByAngle, bool drawByRise, bool drawByRun, double rise, double run, double length, double angle)
        {
            DrawKick(document, selectedConduit, connector, connector.Origin, drawDirection, direction, drawByLength, drawByAngle, drawByRise, drawByRun, rise, run, length, angle);
        }

        /// <summary>
        /// Builds the same body and tail geometry as DrawOffset, under the same transaction name.
        /// Here any exception from reshaping, creation or connection is logged, and the transaction
        /// still commits whatever was made before the failure.
        /// </summary>
        public static void DrawKick(Document document, Conduit selectedConduit, Autodesk.Revit.DB.Connector connector, XYZ endPointOverride, XYZ drawDirection, string direction, bool drawByLength, bool drawByAngle, bool drawByRise, bool drawByRun, double rise, double run, double length, double angle)
        {
            double thetaRadians = ConvertDegreesToRadians(angle);
            double zIncrement = Math.Abs(rise / Math.Sin(thetaRadians));
            double increment = Math.Round((Math.Sqrt(1 - Math.Pow((Math.Sin(thetaRadians)), 2))), 6);
            XYZ directionXYZ = new XYZ(increment * drawDirection.X, increment * drawDirection.Y, Math.Sin(thetaRadians)); XYZ tailEndPoint = null;
            XYZ originalEndPoint = endPointOverride;

            XYZ bodyEndPoint = GetBodyEndPoint(direction, angle, drawByLength, drawByAngle, drawByRise, drawByRun, rise, run, length, endPointOverride, drawDirection);

            tailEndPoint = GetTailEndPoint(direction, 3, bodyEndPoint, drawDirection);

            Transaction transaction = new Transaction(document, "VALRELIO Draw Offset");
            transaction.Start();
            try
            {
                if (connector.Origin.DistanceTo(endPointOverride) > 0.0001)
                {
                    LocationCurve conduitCurveLocation = selectedConduit.Location as LocationCurve;
                    XYZ conduitPoint1 = conduitCurveLocation.Curve.GetEndPoint(0);
                    XYZ conduitPoint2 = conduitCurveLocation.Curve.GetEndPoint(1);
                    if (conduitPoint1.DistanceTo(connector.Origin) > 0.0001)
                    {
                        conduitCurveLocation.Curve = Line.CreateBound(conduitPoint1, endPointOverride);
                    }
                    else
                    {
                        conduitCurveLocation.Curve = Line.CreateBound(endPointOverride, conduitPoint2);
                    }
                }
                Conduit offsetBody = Conduit.Create(document, selectedConduit.GetTypeId(), originalEndPoint, bodyEndPoint, selectedConduit.LevelId);
                ParameterHelper.SetParameterValue(offsetBody.GetParameters("Diameter(Trade Size)").FirstOrDefault(), selectedConduit.GetParameters("Diameter(Trade Size)").FirstOrDefault().AsDouble().ToString());
                Conduit offsetTail2 = Conduit.Create(document, selectedConduit.GetTypeId(), bodyEndPoint, tailEndPoint, selectedConduit.LevelId);
                ParameterHelper.SetParameterValue(offsetTail2.GetParameters("Diameter(Trade Size)").FirstOrDefault(), selectedConduit.GetParameters("Diameter(Trade Size)").FirstOrDefault().AsDouble().ToString());

                ConnectConduitComponents(document, connector, offsetBody, offsetTail2);
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so the caller receives no signal that
                // the kick failed.
                LogManager.Logger.Error(e, "Failed to Draw Kick: " + e.Message + " ");
            }
            transaction.Commit();
        }

        public static void ConnectKick(Dictionary<Element, Element> elementConnectionDictionary)
        {
            foreach (KeyValuePair<Element, Element> elementConnectionPair in elementConnectionDictionary)
            {
                if (elementConnectionPair.Key is Conduit && elementConnectionPair.Value is Conduit)
                {
                    Conduit element1 = elementConnectionPair.Key as Conduit;
                    Conduit element2 = elementConnectionPair.Value as Conduit;
                    Autodesk.Revit.DB.Connector Element1Connector = ConduitSelectionHelper.GetUnusedConnector(element1, element2);
                    Autodesk.Revit.DB.Connector Element2Connector = ConduitSelectionHelper.GetUnusedConnector(element2, element1);
                    XYZ element1Qextent = ConduitSelectionHelper.GetDrawDirection(element1, null);
                    XYZ element2Qextent = ConduitSelectionHelper.GetDrawDirection(element2, null);
                }
            }
        }

        /// <summary>
        /// Joins every conduit pair with one straight section at the given bend angle. Pairs where
        /// either side is not a Conduit are skipped. For each pair it orders the two conduits along
        /// the first one's draw direction and finds their free connectors. It computes the meeting
        /// point with GetOffsetData, creates the section, stretches the second conduit to that
        /// point, and adds elbows at both ends. Each pair gets its own transaction, so pairs
        /// finished before a failure stay committed.
        /// </summary>
        public static void ConnectOffset(Dictionary<Element, Element> elementConnectionDictionary, double angle, Autodesk.Revit.DB.Document document)
        {
            foreach (KeyValuePair<Element, Element> elementConnectionPair in elementConnectionDictionary)
            {
                if (!(elementConnectionPair.Key is Conduit) || !(elementConnectionPair.Value is Conduit))
                {
                    continue;
                }
                Conduit element1 = elementConnectionPair.Key as Conduit;
                Conduit element2 = elementConnectionPair.Value as Conduit;
                XYZ element1Qextent = ConduitSelectionHelper.GetDrawDirection(element1, element2);
                XYZ element2Qextent = ConduitSelectionHelper.GetDrawDirection(element2, element1);

                //check to ensure element1 corresponds to smaller x values
                XYZ element1FirstCurvePoint = (element1.Location as LocationCurve).Curve.GetEndPoint(0);
                XYZ element2FirstCurvePoint = (element2.Location as LocationCurve).Curve.GetEndPoint(0);
                // Positions are compared by projecting both start points onto element1's draw
                // direction. Example: with direction (1,0,0), starts at x=10 and x=4 give 10 > 4,
                // so the two conduits swap and their directions are taken again.
                if ((element1FirstCurvePoint).DotProduct(element1Qextent) > (element2FirstCurvePoint).DotProduct(element1Qextent))
                {
                    element1 = elementConnectionPair.Value as Conduit;
                    element2 = elementConnectionPair.Key as Conduit;
                    element1Qextent = ConduitSelectionHelper.GetDrawDirection(element1, element2);
                    element2Qextent = ConduitSelectionHelper.GetDrawDirection(element2, element1);
                }

                XYZ element2FirstPoint = (element2.Location as LocationCurve).Curve.GetEndPoint(0);
                XYZ element2SecondPoint = (element2.Location as LocationCurve).Curve.GetEndPoint(1);

                // GetUnusedConnector, from ConduitSelectionHelper, supplies each conduit's free
                // end, measured against the other conduit. The section is built from element1's
                // free end.
                Connector Element1Connector = ConduitSelectionHelper.GetUnusedConnector(element1, element2);
                Connector Element2Connector = ConduitSelectionHelper.GetUnusedConnector(element2, element1);


                //Get offset Direction and magnitude
                XYZ origin = Element1Connector.Origin;
                // GetOffsetData throws for pairs whose geometry cannot form an offset at this
                // angle, and that exception ends the whole loop.
                XYZ endPoint = GetOffsetData(angle, element1Qextent, Element1Connector.Origin, element2Qextent, Element2Connector.Origin).EndPoint;

                using (Transaction transaction = new Transaction(document))
                {
                    transaction.Start("CALREREL Connect Offset");
                    Conduit firstSection = Conduit.Create(document, element1.GetTypeId(), origin, endPoint, element1.LevelId);
                    ParameterHelper.SetParameterValue(firstSection.GetParameters("Diameter(Trade Size)").FirstOrDefault(), element1.GetParameters("Diameter(Trade Size)").FirstOrDefault().AsDouble().ToString());
                    // element2's end nearer the meeting point is moved onto it, and its far end
                    // stays. Example: ends at distances 1 and 9 from the point mean end 0 moves.
                    if (element2FirstPoint.DistanceTo(endPoint) < element2SecondPoint.DistanceTo(endPoint))
                    {
                        (element2.Location as LocationCurve).Curve = Line.CreateBound(endPoint, element2SecondPoint);
                    }
                    else
                    {
                        (element2.Location as LocationCurve).Curve = Line.CreateBound(element2FirstPoint, endPoint);
                    }

                    // element2 takes the tail role, so the new section joins element1's connector
                    // at one end and element2 at the other.
                    ConnectConduitComponents(document, Element1Connector, firstSection, element2);
                    transaction.Commit();
                }
            }
        }

        /// <summary>
        /// Places one vertical conduit of the named type at the plan position of point. It starts
        /// at the given elevation and runs length up or down, inside its own transaction. Any
        /// direction other than exactly "Up" runs down. Example: elevation 10 and length 4 give
        /// 10→14 for "Up", and 10→6 for "Down" or "up".
        /// </summary>
        public static void PlaceVerticalConduit(Autodesk.Revit.DB.Document doc, XYZ point, Level referenceLevel, string conduitTypeName, string direction, double elevation, double length, string runId)
        {
            ElementId conduitTypeId = new FilteredElementCollector(doc).OfCategory(BuiltInCategory.OST_Conduit).OfClass(typeof(Autodesk.Revit.DB.Electrical.ConduitType)).FirstOrDefault(x => x.Name == conduitTypeName).Id;

            XYZ firstPoint = new XYZ(point.X, point.Y, elevation);
            XYZ secondPoint = new XYZ(firstPoint.X, firstPoint.Y, direction == "Up" ? firstPoint.Z + length : firstPoint.Z - length);
            Transaction t = new Transaction(doc, "Place Vertical Stub");
            t.Start();
            Conduit verticalConduit = Conduit.Create(doc, conduitTypeId, firstPoint, secondPoint, referenceLevel.Id);
            // The run ID is written only when it is non-empty and a run ID parameter is
            // configured. It goes to the first configured parameter, looked up by GUID. If the
            // conduit lacks that parameter, the null-conditional call skips the write.
            if (!string.IsNullOrEmpty(runId) && WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersRunId.Any())
            {
                verticalConduit.get_Parameter(new Guid(WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersRunId.First().ID))?.Set(runId);
            }
            t.Commit();
        }
        #endregion
        #region Additional Methods
        /// <summary>
        /// Writes the offset's identity, rise, run, length, rotation and bend summary into the
        /// parameters named in the global settings. A setting left null skips its parameter. The
        /// writes go to the body plus its fittings, and also to the tails when includeTails is set.
        /// No transaction is started here, so the caller must hold one.
        /// </summary>
        public static void AddOffsetPropertiesToConduitElements(Autodesk.Revit.DB.Document document, OffsetData offsetData, Conduit offsetBody, bool includeTails)
        {
            List<Element> connectedElements = (GetConnectedElements(document, offsetBody, true));
            List<Element> elementsForCommonParameters = connectedElements;
            // GetConnectedElements puts the body first, but it is not a FamilyInstance. The filter
            // therefore keeps only the fittings, and the body is added back explicitly.
            if (!includeTails)
            {
                elementsForCommonParameters = connectedElements.Where(x => x is FamilyInstance).ToList();
                elementsForCommonParameters.Add(offsetBody);
            }
            SetupParameter setupParameter = WorksApplication.SettingsViewModel.GlobalSettings.OffsetIdParameter;
            SetupParameter setupParameter1 = WorksApplication.SettingsViewModel.GlobalSettings.OffsetRiseParameter;
            SetupParameter setupParameter2 = WorksApplication.SettingsViewModel.GlobalSettings.OffsetRunParameter;
            SetupParameter setupParameter3 = WorksApplication.SettingsViewModel.GlobalSettings.OffsetLengthParameter;
            SetupParameter setupParameter4 = WorksApplication.SettingsViewModel.GlobalSettings.OffsetRotationalAngleParameter;
            SetupParameter setupParameter5 = WorksApplication.SettingsViewModel.GlobalSettings.OffsetBendSummaryParameter;

            // Bend angles more than 1° apart mark a kick. Example: 90 and 22.5 is a kick, while 30
            // and 30 is an offset.
            bool isKick = Math.Abs(offsetData.BendAngle1 - offsetData.BendAngle2) > 1;
            string summaryText = string.Empty;
            if (setupParameter5 != null)
            {
                if (!isKick)
                {
                    // Offset example: bend angles 30 and 30 give "30°-30°".
                    summaryText = offsetData.BendAngle1.ToString() + "°" + "-" + offsetData.BendAngle2.ToString() + "°";
                }
                else
                {
                    // For a kick, the summary shows the bend angle that is not 90 and appends the
                    // roll direction. Example: 90 and 22.5 gives "22.5° - Roll Left" or "22.5° -
                    // Roll Right".
                    if (!offsetData.BendAngle1.ToString().Equals("90"))
                    {
                        string direction = GetKickRollDirection(offsetBody, connectedElements);
                        summaryText = (offsetData.BendAngle1.ToString() + "° - " + direction);
                    }
                    else
                    {
                        string direction = GetKickRollDirection(offsetBody, connectedElements);
                        summaryText = (offsetData.BendAngle2.ToString() + "° - " + direction);
                    }
                }
            }

            // The rise, run and length strings follow the configured unit format. An unrecognised
            // format leaves them empty, and empty strings are then written.
            GetFormattedValue(offsetData, out string riseValue, out string runValue, out string lengthValue);

            foreach (Element element in elementsForCommonParameters)
            {
                if (setupParameter != null)
                {
                    ParameterHelper.SetParameterValue(element.GetParameters(setupParameter.Name).FirstOrDefault(), isKick ? "KICK 90" : "OFFSET");
                }
                if (setupParameter1 != null)
                {
                    ParameterHelper.SetParameterValue(element.GetParameters(setupParameter1.Name).FirstOrDefault(), riseValue);
                }
                if (setupParameter2 != null)
                {
                    ParameterHelper.SetParameterValue(element.GetParameters(setupParameter2.Name).FirstOrDefault(), runValue);
                }
                if (setupParameter3 != null)
                {
                    ParameterHelper.SetParameterValue(element.GetParameters(setupParameter3.Name).FirstOrDefault(), lengthValue);
                }
                if (setupParameter4 != null && !isKick)
                {
                    // The rotation is skipped for kicks. Below 1° it is written as an empty
                    // string; otherwise it gets one decimal place, so 45 becomes "45.0°".
                    ParameterHelper.SetParameterValue(element.GetParameters(setupParameter4.Name).FirstOrDefault(), Math.Abs(offsetData.RotationAngle) < 1 ? "" : offsetData.RotationAngle.ToString("F1") + "°");
                }
                if (setupParameter5 != null)
                {
                    ParameterHelper.SetParameterValue(element.GetParameters(setupParameter5.Name).FirstOrDefault(), summaryText);
                }
            }
        }




        /// <summary>
        /// Break up kick-90 direction arrow into two segments on each of the offsetlegs
        /// </summary>
        /// <param name="offsetBody"></param>
        /// <param name="offsetElements"></param>
        private static Kick90ElementBreakdownResult BreakElementsIntoOffsetLegsAndDirections(Conduit offsetBody, List<Element> offsetElements)
        {
            // Picks the first two conduits other than the body as the two legs, in list order. The
            // offset direction points toward body end 0. Each leg's direction points toward
            // whichever of its ends is nearer body end 0. The result is marked unoriented.
            XYZ offsetBodyP1 = (offsetBody.Location as LocationCurve).Curve.GetEndPoint(0);
            XYZ offsetBodyP2 = (offsetBody.Location as LocationCurve).Curve.GetEndPoint(1);
            Kick90ElementBreakdownResult elementBreakdownResult = new Kick90ElementBreakdownResult
            {
                Oriented = false,
                OffsetDirection = offsetBodyP1.Subtract(offsetBodyP2).Normalize(),
                OffsetBody = offsetBody,
                OffsetLeg1 = offsetElements.FirstOrDefault(x => x.Id != offsetBody.Id && x is Conduit),
            };

            XYZ offsetLeg1P1 = (elementBreakdownResult.OffsetLeg1.Location as LocationCurve).Curve.GetEndPoint(0);
            XYZ offsetLeg1P2 = (elementBreakdownResult.OffsetLeg1.Location as LocationCurve).Curve.GetEndPoint(1);
            if (offsetLeg1P1.DistanceTo(offsetBodyP1) < offsetLeg1P2.DistanceTo(offsetBodyP1))
                elementBreakdownResult.OffsetLeg1Direction = offsetLeg1P1.Subtract(offsetLeg1P2).Normalize();
            else
                elementBreakdownResult.OffsetLeg1Direction = offsetLeg1P2.Subtract(offsetLeg1P1).Normalize();

            // The second leg excludes both the body and the first leg. With fewer than two such
            // conduits it is null, and reading its Location then fails.
            elementBreakdownResult.OffsetLeg2 = offsetElements.FirstOrDefault(x => x.Id != offsetBody.Id && x.Id != elementBreakdownResult.OffsetLeg1.Id && x is Conduit);
            XYZ offsetLeg2P1 = (elementBreakdownResult.OffsetLeg2.Location as LocationCurve).Curve.GetEndPoint(0);
            XYZ offsetLeg2P2 = (elementBreakdownResult.OffsetLeg2.Location as LocationCurve).Curve.GetEndPoint(1);
            if (offsetLeg2P1.DistanceTo(offsetBodyP1) < offsetLeg2P2.DistanceTo(offsetBodyP1))
                elementBreakdownResult.OffsetLeg2Direction = offsetLeg2P1.Subtract(offsetLeg2P2).Normalize();
            else
                elementBreakdownResult.OffsetLeg2Direction = offsetLeg2P2.Subtract(offsetLeg2P1).Normalize();

            return elementBreakdownResult;
        }

        /// <summary>
        /// Decides which leg counts as the first by the angle from leg 1's direction to the offset
        /// direction. The angle is measured on the plane whose normal is the negated cross product
        /// of the two. A non-zero angle keeps the legs as they are; an angle of 0 modulo 90°, such
        /// as 90°, swaps them. The offset direction is then recomputed to point away from the body
        /// end nearest the chosen first leg's end 0.
        /// </summary>
        private static Kick90ElementBreakdownResult BreakElementsIntoOffsetLegsAndDirections(Kick90ElementBreakdownResult elementBreakdownResult)
        {
            Kick90ElementBreakdownResult orientedElementBreakdownResult = new Kick90ElementBreakdownResult
            {
                Oriented = true,
                OffsetBody = elementBreakdownResult.OffsetBody,
            };

            XYZ offsetBodyP1 = (elementBreakdownResult.OffsetBody.Location as LocationCurve).Curve.GetEndPoint(0);
            XYZ offsetBodyP2 = (elementBreakdownResult.OffsetBody.Location as LocationCurve).Curve.GetEndPoint(1);

            XYZ normalVector = elementBreakdownResult.OffsetLeg1Direction.CrossProduct(elementBreakdownResult.OffsetDirection).Normalize().Negate();
            double angle = elementBreakdownResult.OffsetLeg1Direction.AngleOnPlaneTo(elementBreakdownResult.OffsetDirection, normalVector);
            // Rounding to four places before the modulo makes a near-right angle such as 89.99999°
            // count as 90 and so fold to 0. Example: 60° keeps the order, while 90° or 180° swaps
            // the legs.
            double angleDeg = Math.Round(angle * (180 / Math.PI), 4) % 90D;

            XYZ offsetLeg1P1 = (elementBreakdownResult.OffsetLeg1.Location as LocationCurve).Curve.GetEndPoint(0);
            XYZ offsetLeg2P1 = (elementBreakdownResult.OffsetLeg2.Location as LocationCurve).Curve.GetEndPoint(0);

            if (angleDeg != 0)
            {
                orientedElementBreakdownResult.OffsetLeg1 = elementBreakdownResult.OffsetLeg1;
                orientedElementBreakdownResult.OffsetLeg1Direction = elementBreakdownResult.OffsetLeg1Direction;
                orientedElementBreakdownResult.OffsetLeg2 = elementBreakdownResult.OffsetLeg2;
                orientedElementBreakdownResult.OffsetLeg2Direction = elementBreakdownResult.OffsetLeg2Direction;

                // Example: if body end 0 is nearer leg 1's end 0, the offset direction runs from
                // body end 0 toward body end 1.
                if (offsetBodyP1.DistanceTo(offsetLeg1P1) < offsetBodyP2.DistanceTo(offsetLeg1P1))
                    orientedElementBreakdownResult.OffsetDirection = offsetBodyP2.Subtract(offsetBodyP1).Normalize();
                else
                    orientedElementBreakdownResult.OffsetDirection = offsetBodyP1.Subtract(offsetBodyP2).Normalize();
            }
            else
            {
                orientedElementBreakdownResult.OffsetLeg1 = elementBreakdownResult.OffsetLeg2;
                orientedElementBreakdownResult.OffsetLeg1Direction = elementBreakdownResult.OffsetLeg2Direction;
                orientedElementBreakdownResult.OffsetLeg2 = elementBreakdownResult.OffsetLeg1;
                orientedElementBreakdownResult.OffsetLeg2Direction = elementBreakdownResult.OffsetLeg1Direction;

                if (offsetBodyP1.DistanceTo(offsetLeg2P1) < offsetBodyP2.DistanceTo(offsetLeg2P1))
                    orientedElementBreakdownResult.OffsetDirection = offsetBodyP2.Subtract(offsetBodyP1).Normalize();
                else
                    orientedElementBreakdownResult.OffsetDirection = offsetBodyP1.Subtract(offsetBodyP2).Normalize();
            }
            return orientedElementBreakdownResult;
        }



        /// <summary>
        /// Assumes that the offset body is already oriented so that OffsetLeg1 is the first
        /// element connected to the body (with lowest x,y,z coordinates of the two possible), and
        /// and OffsetLeg2 is the second element connected.
        /// </summary>
        /// <param name="orientedElementBreakdownResult"></param>
        /// <returns></returns>
        public static string GetRollDirectionForKickOffset(Kick90ElementBreakdownResult orientedElementBreakdownResult)
        {
            // Names the kick's roll from the oriented legs. An offset direction rising above 1e-5
            // in Z is Roll Left when the plan angle, measured counter-clockwise about +Z from leg
            // 2's direction to the offset direction, is under 180°, and Roll Right otherwise. A
            // falling direction reverses that rule. Example: rising, with leg 2 along (1,0,0) and
            // the offset along (0,1,1), gives a plan angle of 90°, so Roll Left.
            string rollDirection = string.Empty;

            if (orientedElementBreakdownResult.OffsetDirection.Z > 0.00001) //direction is towards Up, assuming Up is in the +Z direction
            {
                if (orientedElementBreakdownResult.OffsetLeg2Direction.AngleOnPlaneTo(orientedElementBreakdownResult.OffsetDirection, new XYZ(0, 0, 1)) * (180 / Math.PI) < 180)
                {
                    rollDirection = "Roll Left";
                }
                else
                {
                    rollDirection = "Roll Right";
                }
            }
            else if (orientedElementBreakdownResult.OffsetDirection.Z < -0.00001) //direction is towards Down, assuming Down is in the -Z direction
            {
                if (orientedElementBreakdownResult.OffsetLeg2Direction.AngleOnPlaneTo(orientedElementBreakdownResult.OffsetDirection, new XYZ(0, 0, 1)) * (180 / Math.PI) < 180)
                {
                    rollDirection = "Roll Right";
                }
                else
                {
                    rollDirection = "Roll Left";
                }
            }
            else if (orientedElementBreakdownResult.OffsetLeg1Direction.AngleOnPlaneTo(orientedElementBreakdownResult.OffsetDirection, new XYZ(0, 0, 1)) * (180 / Math.PI) < 180)
            {
                if (orientedElementBreakdownResult.OffsetLeg2Direction.Z > 0) //offset leg 2 is +z direction
                {
                    rollDirection = "Roll Left";
                }
                else
                {
                    rollDirection = "Roll Right";
                }
            }
            else
            {
                if (orientedElementBreakdownResult.OffsetLeg2Direction.Z > 0) //offset leg 2 is +z direction
                {
                    rollDirection = "Roll Right";
                }
                else
                {
                    rollDirection = "Roll Left";
                }
            }
            return rollDirection;
        }

        /// <summary>
        /// Orients the legs connected to the kick body and returns the roll direction of the kick.
        /// </summary>
        /// <param name="offsetBody"></param>
        /// <param name="offsetElements"></param>
        /// <returns></returns>
        private static string GetKickRollDirection(Conduit offsetBody, List<Element> offsetElements)
        {
            // Runs the raw breakdown, then the orientation step, which reads the leg directions
            // computed by the first. Only the oriented result is given to the roll rule.
            Kick90ElementBreakdownResult initialResult = BreakElementsIntoOffsetLegsAndDirections(offsetBody, offsetElements);
            Kick90ElementBreakdownResult orientedResult = BreakElementsIntoOffsetLegsAndDirections(initialResult);
            string rollDirection = GetRollDirectionForKickOffset(orientedResult);
            return rollDirection;
        }


        /// <summary>
        /// Connects Tail to the body and the body to an existing conduit or fitting. If Bend Angle is not 90 degrees, then this
        /// will create a valid FHOffset;
        /// </summary>
        /// <param name="document"></param>
        /// <param name="SourceConnector"></param>
        /// <param name="body"></param>
        /// <param name="tail"></param>
        public static void ConnectConduitComponents(Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.Connector SourceConnector, Conduit body, Conduit tail)
        {
            // Joins body to source and tail to body with elbows, matching connectors by position
            // within 0.0001 on each axis. If the source connector is no longer a valid object,
            // nothing is connected and no error is raised. Model edits need the caller's open
            // transaction.
            if (SourceConnector.IsValidObject)
            {
                Autodesk.Revit.Creation.Document creationDocument = document.Create;
                foreach (Autodesk.Revit.DB.Connector bodyConnector in body.ConnectorManager.Connectors)
                {
                    if (Math.Abs(bodyConnector.Origin.X - SourceConnector.Origin.X) < 0.0001 &&
                        Math.Abs(bodyConnector.Origin.Y - SourceConnector.Origin.Y) < 0.0001 &&
                        Math.Abs(bodyConnector.Origin.Z - SourceConnector.Origin.Z) < 0.0001)
                    {
                        bodyConnector.ConnectTo(SourceConnector);
                        creationDocument.NewElbowFitting(bodyConnector, SourceConnector);
                        break;
                    }
                }

                // Once the first connection is made, that body end is no longer unused, so the
                // iterator's first item is the body's other end. If no body connector matched the
                // source, this may be either end.
                ConnectorSetIterator t = body.ConnectorManager.UnusedConnectors.ForwardIterator();
                t.MoveNext();
                Autodesk.Revit.DB.Connector bodyTwoConnector = t.Current as Autodesk.Revit.DB.Connector;

                // The tail joins only if one of its ends coincides with the body's free end.
                // Otherwise the tail stays unconnected and nothing reports it.
                foreach (Autodesk.Revit.DB.Connector tailConnector in tail.ConnectorManager.Connectors)
                {
                    if (Math.Abs(tailConnector.Origin.X - bodyTwoConnector.Origin.X) < 0.0001 &&
                        Math.Abs(tailConnector.Origin.Y - bodyTwoConnector.Origin.Y) < 0.0001 &&
                        Math.Abs(tailConnector.Origin.Z - bodyTwoConnector.Origin.Z) < 0.0001)
                    {
                        tailConnector.ConnectTo(bodyTwoConnector);
                        creationDocument.NewElbowFitting(tailConnector, bodyTwoConnector);
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Generates the offset data for an offset whose origin is sourceLocation and whose angle of offset is angle.
        /// </summary>
        /// <param name="angle"> the angle of trajectory that the offset body takes in degrees</param>
        /// <param name="sourceDirection"> direction line that the first offset leg is going in</param>
        /// <param name="sourceLocation"> first point of the source direction line</param>
        /// <param name="destinationDirection"> direction line that the destination is going in</param>
        /// <param name="destinationLocation">first point of the destination direction line</param>
        /// <returns></returns>
        public static OffsetData GetOffsetData(double angle, XYZ sourceDirection, XYZ sourceLocation, XYZ destinationDirection, XYZ destinationLocation)
        {
            // Finds where a line leaving sourceLocation at the given bend angle meets the
            // destination line, and fills OffsetData from that point. First it builds the plane
            // containing the source line and the destination point, and rejects destinations lying
            // on the source line or behind the source. Then it rotates the source direction by the
            // angle within that plane and intersects the result with the destination line. Rise
            // and run come from that segment's length and the requested angle.
            OffsetData offsetData = new OffsetData { ElementIds = new List<ElementId>() };
            offsetData.StartPoint = sourceLocation;
            // A point 1.5 units ahead on the source line. Because the normal below equals
            // sourceDirection × (destination − source) up to scale, any non-zero distance here
            // gives the same plane.
            XYZ sLocationPlusOffset = sourceLocation.Add(sourceDirection.Multiply(1.5));

            XYZ LocationDifference = new XYZ(sourceLocation.X - destinationLocation.X, sourceLocation.Y - destinationLocation.Y, sourceLocation.Z - destinationLocation.Z);
            XYZ sourceOffsetVector = sourceLocation.Subtract(sLocationPlusOffset).Normalize();
            XYZ destinationVector = destinationLocation.Subtract(sLocationPlusOffset).Normalize();
            // Example: source (0,0,0) heading (1,0,0) and destination (5,2,0) give (-1,0,0) ×
            // (3.5,2,0) = (0,0,-2). That normalises and negates to (0,0,1), so the offset turns
            // about +Z.
            XYZ repDirection = sourceOffsetVector.CrossProduct(destinationVector).Normalize().Negate();

            if (repDirection.IsZeroLength())
            {
                throw new Exception("The selected conduits are not suitable for offsets");
            }
            else
            {
                //Test if offset will be possible
                double angleBetweenPoints1 = 180 - ConvertRadiansToDegrees((LocationDifference.Normalize().AngleOnPlaneTo(sourceDirection, repDirection)));
                double angleInRadians = ConvertDegreesToRadians(angle);
                if (angleBetweenPoints1 >= 90)
                {
                    double angleBetweenPoints2 = Math.Abs(180 - ConvertRadiansToDegrees((LocationDifference.Normalize().AngleOnPlaneTo(sourceDirection.Negate(), repDirection))));
                    throw new Exception("There was an angle mismatch between the selected conduits");
                }
                else
                {
                    // The ahead point is rotated about the plane normal through the bend angle at
                    // the source. Example: 45° about +Z turns (1.5,0,0) into about (1.06,1.06,0),
                    // a heading of (0.707,0.707,0).
                    XYZ sLocationPlusOffset2 = Transform.CreateRotationAtPoint(repDirection, angleInRadians, sourceLocation).OfPoint(sLocationPlusOffset);
                    XYZ sDirectionRotated = new XYZ(sLocationPlusOffset2.X - sourceLocation.X, sLocationPlusOffset2.Y - sourceLocation.Y, sLocationPlusOffset2.Z - sourceLocation.Z);

                    Line inComingLine = Line.CreateUnbound((sourceLocation), sDirectionRotated.Normalize());
                    // Both lines are unbound, so the meeting point may lie beyond either conduit.
                    // Example: the 45° heading from the origin and a destination line through
                    // (5,2,0) along (1,0,0) meet at (2,2,0).
                    Line outgoingLine = Line.CreateUnbound((destinationLocation), destinationDirection);

                    inComingLine.Intersect(outgoingLine, out IntersectionResultArray lines);

                    XYZ iresult = lines[0]?.XYZPoint;

                    if (iresult == null)
                    {
                        throw new Exception("There was an error determining the intersection point of the offset. If this continues try adjusting the elevation of the conduits to elevations of factors of 1/16 or greater.");
                    }
                    // The meeting point becomes the end point, and the body vector is rebuilt from
                    // the source to that exact point.
                    offsetData.EndPoint = iresult;

                    sDirectionRotated = new XYZ(iresult.X - sourceLocation.X, iresult.Y - sourceLocation.Y, iresult.Z - sourceLocation.Z);

                    //calculate the angle of the rotation.
                    // Currently, this code only rotates the along the X-Y plane which means rotation will be clockwise or counter-clockwise

                    XYZ upVector = new XYZ(0, 0, 1);
                    XYZ rightVector = new XYZ(1, 0, 0);

                    double rotationAngleInRadians;
                    // The rotation is measured on the plane normal to the source direction. The
                    // reference is +X when both directions are vertical up, where +Z would have no
                    // projection, and +Z otherwise.
                    if (sourceDirection.IsAlmostEqualTo(upVector) && destinationDirection.IsAlmostEqualTo(upVector))
                    {
                        rotationAngleInRadians = rightVector.AngleOnPlaneTo(sDirectionRotated, sourceDirection.Normalize());
                    }
                    else
                    {
                        rotationAngleInRadians = upVector.AngleOnPlaneTo(sDirectionRotated, sourceDirection.Normalize());
                    }
                    // The degrees are rounded to two places and folded by modulo 90, so 135°
                    // reports as 45 and 270° as 0.
                    double rotationAngle = Math.Round(ConvertRadiansToDegrees(rotationAngleInRadians), 2) % (90);
                    //Finish assembling offset data using what we now know about the final geometry for this offset
                    offsetData.Length = sDirectionRotated.GetLength();
                    // Rise and run split the body length by the requested angle, not by coordinate
                    // differences. Example: length 2.828 at 45° gives a rise of 2 and a run of 2.
                    offsetData.Rise = sDirectionRotated.GetLength() * Math.Sin(angleInRadians);
                    offsetData.Run = sDirectionRotated.GetLength() * Math.Cos(angleInRadians);
                    // The deltas are source minus end point, so the (2,2,0) example gives -2, -2
                    // and 0.
                    offsetData.DeltaX = sourceLocation.X - iresult.X;
                    offsetData.DeltaY = sourceLocation.Y - iresult.Y;
                    offsetData.DeltaZ = sourceLocation.Z - iresult.Z;
                    // Both bend angles hold the one requested angle, so
                    // AddOffsetPropertiesToConduitElements labels the result an offset, not a
                    // kick.
                    offsetData.BendAngle1 = angle;
                    offsetData.BendAngle2 = angle;
                    offsetData.RotationAngle = rotationAngle;
                    return offsetData;
                }
            }
        }


        /// <summary>
        /// Gets the conduit tails connected to the offset body, ordered by the coordinates of their first end point.
        /// </summary>
        private static void GetOffsetComponents(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.Electrical.Conduit offsetBody, out Autodesk.Revit.DB.Electrical.Conduit offsetTail1, out Autodesk.Revit.DB.Electrical.Conduit offsetTail2)
        {
            // Collects the conduits connected through the body's fittings, excluding the body
            // itself. They are sorted by end 0's X, then Y, then Z. The first sorted conduit
            // becomes tail 1, and every later one overwrites tail 2. With three or more, the last
            // in sort order is tail 2; with one, tail 2 stays null.
            offsetTail1 = null;
            offsetTail2 = null;
            var bodyCurve = (offsetBody.Location as LocationCurve).Curve;
            XYZ bodyPoint1 = bodyCurve.GetEndPoint(0);
            XYZ bodyPoint2 = bodyCurve.GetEndPoint(1);
            XYZ up = new XYZ(0, 0, 1);
            XYZ right = new XYZ(1, 0, 0);
            var nearestComponents = GetConnectedElements(doc, offsetBody, true)
                .Where(x => x is Conduit && x.Id != offsetBody.Id)
                .OrderBy(x => (x.Location as LocationCurve).Curve.GetEndPoint(0).X)
                .ThenBy(x => (x.Location as LocationCurve).Curve.GetEndPoint(0).Y)
                .ThenBy(x => (x.Location as LocationCurve).Curve.GetEndPoint(0).Z);
            foreach (Autodesk.Revit.DB.Element element in nearestComponents)
            {
                if (offsetTail1 == null)
                {
                    offsetTail1 = element as Autodesk.Revit.DB.Electrical.Conduit;
                }
                else
                {
                    offsetTail2 = element as Autodesk.Revit.DB.Electrical.Conduit;
                }
            }
        }


        /// <summary>
        /// Determines offset data from a selected offset body and its components
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="offsetBody"></param>
        /// <returns></returns>
        public static OffsetData GetOffsetData(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.Electrical.Conduit offsetBody)
        {
            // Returns null unless two tails are found and the measured geometry classifies as an
            // offset or a kick. Otherwise it turns the body and its tails into directions, then
            // into bend angles and a meeting point, then into OffsetData.
            OffsetData offsetData = null;
            GetOffsetComponents(doc, offsetBody, out Autodesk.Revit.DB.Electrical.Conduit offsetTail1, out Autodesk.Revit.DB.Electrical.Conduit offsetTail2);
            if (offsetTail1 != null && offsetTail2 != null)
            {
                GetDirectionalDataFromOffsetComponents(offsetBody, offsetTail1, offsetTail2, out XYZ offsetVector, out XYZ tailLine1Direction, out XYZ tailLine2Direction, out XYZ tailLine1Point1, out XYZ tailLine2Point1, out double tail1ConnectionPointToBodyConnectionPointHalfLength, out double tail2ConnectionPointToBodyConnectionPointHalfLength);
                GetAngleAndNormalFromDirectionalData(offsetVector, tailLine1Direction, tailLine2Direction, tail1ConnectionPointToBodyConnectionPointHalfLength, tailLine1Point1, out double angleInDegrees1Adjusted, out double angleInDegrees2Adjusted, out double angleInRadians1, out double angleInRadians2, out XYZ intersectionPoint1);

                // IsOffset asks for equal non-zero bend angles on parallel tails. IsKick asks for
                // one 90° bend on perpendicular tails. Anything else, such as zeroed angles,
                // leaves the result null.
                if (IsOffset(tailLine1Direction, tailLine2Direction, angleInDegrees1Adjusted, angleInDegrees2Adjusted) ||
                    IsKick(tailLine1Direction, tailLine2Direction, angleInDegrees1Adjusted, angleInDegrees2Adjusted))
                {
                    offsetData = GetOffsetDataFromComponents(angleInRadians1, angleInRadians2, tailLine2Point1, angleInDegrees1Adjusted, angleInDegrees2Adjusted, tail2ConnectionPointToBodyConnectionPointHalfLength, tailLine2Direction, tailLine1Direction, intersectionPoint1, offsetVector, offsetBody);
                }
            }
            return offsetData;
        }

        /// <summary>
        /// Measures each tail's bend against the body direction on the plane spanned by the two. It
        /// also projects tail 1's near end outward to the point where tail 1 and the body's
        /// centerline meet. If either normal fails IsUnitLength, every output is zero, and the
        /// caller's classification then rejects the geometry.
        /// </summary>
        private static void GetAngleAndNormalFromDirectionalData(
            XYZ offsetVector, XYZ tailLine1Direction, XYZ tailLine2Direction,
            double tail1ConnectionPointToBodyConnectionPointHalfLength, XYZ tailLine1Point1,
            out double angleInDegrees1Adjusted, out double angleInDegrees2Adjusted,
            out double angleInRadians1, out double angleInRadians2, out XYZ intersectionPoint1)
        {
            XYZ normal1 = offsetVector.Normalize().CrossProduct(tailLine1Direction.Normalize()).Normalize();
            XYZ normal2 = offsetVector.Normalize().CrossProduct(tailLine2Direction.Normalize()).Normalize();

            if (normal1.IsUnitLength() && normal2.IsUnitLength())
            {
                angleInRadians1 = offsetVector.AngleOnPlaneTo(tailLine1Direction, normal1);
                double angleInDegreesBeforeAdjustment = Math.Round(ConvertRadiansToDegrees(angleInRadians1), 2) % (90); ;
                // Angle 1 is rounded to two places, folded by modulo 90, and a fold to 0 is
                // reported as 90. Example: 135° gives 45, and 90° gives 0 and so 90.
                angleInDegrees1Adjusted = (angleInDegreesBeforeAdjustment == 0 ? 90 : angleInDegreesBeforeAdjustment);
                // The gap to the body is divided by the cosine of half the bend. Example: a
                // half-gap of 0.5 at 90° gives 0.5 / 0.707 ≈ 0.707 along tail 1's direction.
                double connector1ToBodyHalfLength = tail1ConnectionPointToBodyConnectionPointHalfLength / Math.Cos(angleInRadians1 / 2);
                intersectionPoint1 = tailLine1Point1.Add(tailLine1Direction.Multiply(connector1ToBodyHalfLength));

                angleInRadians2 = offsetVector.AngleOnPlaneTo(tailLine2Direction, normal2);
                double angleInDegreesBeforeAdjustment2 = Math.Round(ConvertRadiansToDegrees(angleInRadians2), 2) % (90);
                // Angle 2 is reported as its complement after folding, and a fold to 0 is again
                // 90. Example: a raw 30° gives 60, 45° gives 45, and 90° gives 90.
                angleInDegrees2Adjusted = (angleInDegreesBeforeAdjustment2 == 0 ? 90 : (90 - angleInDegreesBeforeAdjustment2));
            }
            else
            {
                angleInRadians1 = 0;
                angleInRadians2 = 0;
                angleInDegrees1Adjusted = 0;
                angleInDegrees2Adjusted = 0;
                intersectionPoint1 = new XYZ();
            }
        }

        /// <summary>
        /// Directs both tails toward the body. Tail 1's near end is the one closer to body end 0,
        /// and tail 2's near end is the one closer to body end 1. Each tail's direction points from
        /// its far end to that near end. The body's ends are then swapped if needed so that
        /// offsetVector runs from the tail 1 side to the other. The half-length outputs are half
        /// the gap between each tail's connecting end and the nearest body end. Example: a fitting
        /// spanning 0.4 gives 0.2.
        /// </summary>
        private static void GetDirectionalDataFromOffsetComponents(
            Autodesk.Revit.DB.Electrical.Conduit offsetBody, Autodesk.Revit.DB.Electrical.Conduit offsetTail1, Autodesk.Revit.DB.Electrical.Conduit offsetTail2,
            out XYZ offsetVector, out XYZ tailLine1Direction, out XYZ tailLine2Direction,
            out XYZ tailLine1Point1, out XYZ tailLine2Point1,
            out double tail1ConnectionPointToBodyConnectionPointHalfLength, out double tail2ConnectionPointToBodyConnectionPointHalfLength)
        {
            //Use Curve attribute of curve to determine the direction data
            Curve bodyCurve = (offsetBody.Location as LocationCurve).Curve;
            XYZ bodyPoint1 = bodyCurve.GetEndPoint(0);
            XYZ bodyPoint2 = bodyCurve.GetEndPoint(1);

            Curve tail1Curve = (offsetTail1.Location as LocationCurve).Curve;
            tailLine1Point1 = tail1Curve.GetEndPoint(0);
            XYZ tailLine1Point2 = tail1Curve.GetEndPoint(1);

            if (tailLine1Point1.DistanceTo(bodyPoint1) > tailLine1Point2.DistanceTo(bodyPoint1))
            {
                tailLine1Point1 = tail1Curve.GetEndPoint(1);
                tailLine1Point2 = tail1Curve.GetEndPoint(0);
            }
            tailLine1Direction = tailLine1Point1.Subtract(tailLine1Point2).Normalize();

            Curve tail2Curve = (offsetTail2.Location as LocationCurve).Curve;
            tailLine2Point1 = tail2Curve.GetEndPoint(0);
            XYZ tailLine2Point2 = tail2Curve.GetEndPoint(1);
            if (tailLine2Point1.DistanceTo(bodyPoint2) > tailLine2Point2.DistanceTo(bodyPoint2))
            {
                tailLine2Point1 = tail2Curve.GetEndPoint(1);
                tailLine2Point2 = tail2Curve.GetEndPoint(0);
            }
            tailLine2Direction = tailLine2Point1.Subtract(tailLine2Point2).Normalize();

            if (bodyPoint1.DistanceTo(tailLine1Point1) > bodyPoint2.DistanceTo(tailLine1Point1))
            {
                bodyPoint1 = bodyCurve.GetEndPoint(1);
                bodyPoint2 = bodyCurve.GetEndPoint(0);
            }
            offsetVector = bodyPoint2.Subtract(bodyPoint1).Normalize();

            // Tail 1's connecting end is the end nearer tail 2's near end, and tail 2's is the end
            // nearer tail 1's near end. Each is then matched to the nearer body end.
            XYZ tail1ConnectionPoint = tailLine1Point1.DistanceTo(tailLine2Point1) < tailLine1Point2.DistanceTo(tailLine2Point1) ? tailLine1Point1 : tailLine1Point2;
            XYZ tail1ConnectionPointBody = bodyPoint1.DistanceTo(tail1ConnectionPoint) < bodyPoint2.DistanceTo(tail1ConnectionPoint) ? bodyPoint1 : bodyPoint2;
            XYZ tail2ConnectionPoint = tailLine2Point1.DistanceTo(tailLine1Point1) < tailLine2Point2.DistanceTo(tailLine1Point1) ? tailLine2Point1 : tailLine2Point2;
            XYZ tail2ConnectionPointBody = bodyPoint1.DistanceTo(tail2ConnectionPoint) < bodyPoint2.DistanceTo(tail2ConnectionPoint) ? bodyPoint1 : bodyPoint2;

            XYZ tail1ConnectionPointToBodyConnectionPoint = (tail1ConnectionPoint.Subtract(tail1ConnectionPointBody));
            tail1ConnectionPointToBodyConnectionPointHalfLength = tail1ConnectionPointToBodyConnectionPoint.GetLength() / 2;

            XYZ tail2ConnectionPointToBodyConnectionPoint = (tail2ConnectionPoint.Subtract(tail2ConnectionPointBody));
            tail2ConnectionPointToBodyConnectionPointHalfLength = tail2ConnectionPointToBodyConnectionPoint.GetLength() / 2;
        }

        /// <summary>
        /// Completes OffsetData from the measured angles. It projects tail 2's near end outward to
        /// meet the body line, the same way as for tail 1, and takes the body segment between the
        /// two meeting points. That segment gives length, rise, run, deltas and rotation.
        /// </summary>
        private static OffsetData GetOffsetDataFromComponents(double angleInRadians1, double angleInRadians2, XYZ tailLine2Point1, double angleInDegrees1Adjusted, double angleInDegrees2Adjusted, double tail2ConnectionPointToBodyConnectionPointHalfLength, XYZ tailLine2Direction, XYZ tailLine1Direction, XYZ intersectionPoint1, XYZ offsetVector, Autodesk.Revit.DB.Electrical.Conduit offsetBody)
        {
            XYZ up = new XYZ(0, 0, 1);

            OffsetData offsetData = new OffsetData { ElementIds = new List<ElementId>() };
            // Tail 2's projection divides by the sine of half the bend, where tail 1's used the
            // cosine.
            double connector2ToBodyHalfLength = tail2ConnectionPointToBodyConnectionPointHalfLength / Math.Sin(angleInRadians2 / 2);
            XYZ intersectionPoint2 = tailLine2Point1.Add(tailLine2Direction.Multiply(connector2ToBodyHalfLength));

            XYZ sDirectionRotated = intersectionPoint1.Subtract(intersectionPoint2);


            //calculate the angle of the rotation.
            // Currently, this code only rotates the along the X-Y plane which means rotation will be clockwise or counter-clockwise

            double rotationAngleInRadians;
            if (tailLine1Direction.IsAlmostEqualTo(up) && tailLine2Direction.IsAlmostEqualTo(up))
            {
                rotationAngleInRadians = (offsetVector.AngleOnPlaneTo(offsetVector, angleInDegrees1Adjusted <= angleInDegrees2Adjusted ? tailLine1Direction.Normalize() : tailLine2Direction.Normalize()));
            }
            else
            {
                // The rotation is measured from +Z on the plane normal to the tail with the
                // smaller adjusted bend angle; a tie uses tail 1.
                rotationAngleInRadians = up.AngleOnPlaneTo(offsetVector, angleInDegrees1Adjusted <= angleInDegrees2Adjusted ? tailLine1Direction.Normalize() : tailLine2Direction.Normalize());
            }
            // Rise and run use angle 1 unless it lies within 1e-5 radians of a right angle, in
            // which case angle 2 is used. Example: length 2 at 30° gives a rise of 1 and a run of
            // 1.732.
            double angleForDisplay = Math.Abs(Math.Abs(angleInRadians1) - (Math.PI / 2)) > .00001 ? angleInRadians1 : angleInRadians2;
            double rotationAngle = Math.Round(ConvertRadiansToDegrees(rotationAngleInRadians), 2) % (90);

            // For a kick, the length adds half of the body's "Outside Diameter" parameter.
            // Example: 0.1 adds 0.05.
            if (Math.Abs(angleInDegrees1Adjusted - angleInDegrees2Adjusted) > 1)
            {
                Autodesk.Revit.DB.Parameter p = offsetBody.GetParameters("Outside Diameter").FirstOrDefault();
                offsetData.Length = intersectionPoint1.Subtract(intersectionPoint2).GetLength() + p.AsDouble() * 0.5;
            }
            else
            {
                offsetData.Length = intersectionPoint1.Subtract(intersectionPoint2).GetLength();
            }
            offsetData.Rise = Math.Abs(intersectionPoint1.Subtract(intersectionPoint2).GetLength() * Math.Sin(angleForDisplay));
            offsetData.Run = Math.Abs(intersectionPoint1.Subtract(intersectionPoint2).GetLength() * Math.Cos(angleForDisplay));
            // The deltas run from meeting point 2 to meeting point 1.
            offsetData.DeltaX = intersectionPoint1.X - intersectionPoint2.X;
            offsetData.DeltaY = intersectionPoint1.Y - intersectionPoint2.Y;
            offsetData.DeltaZ = intersectionPoint1.Z - intersectionPoint2.Z;
            offsetData.RotationAngle = rotationAngle;
            offsetData.BendAngle1 = angleInDegrees1Adjusted;
            offsetData.BendAngle2 = angleInDegrees2Adjusted;

            return offsetData;
        }
        /// <summary>
        /// A kick needs exactly one adjusted angle at 90 and tail directions that IsPerpendicularTo
        /// accepts within 0.00001. Example: 90 and 30 on perpendicular tails is a kick, but 90 and
        /// 90 is not.
        /// </summary>
        private static bool IsKick(XYZ tailLine1Direction, XYZ tailLine2Direction, double angleInDegrees1Adjusted, double angleInDegrees2Adjusted)
        {
            return (angleInDegrees1Adjusted == 90 || angleInDegrees2Adjusted == 90) && (angleInDegrees1Adjusted != 90 || angleInDegrees2Adjusted != 90) && tailLine1Direction.IsPerpendicularTo(tailLine2Direction, 0.00001);
        }
        /// <summary>
        /// An offset needs equal non-zero adjusted angles, two distinct direction objects, and
        /// tails that IsParallelTo accepts within 0.00001.
        /// </summary>
        private static bool IsOffset(XYZ tailLine1Direction, XYZ tailLine2Direction, double angleInDegrees1Adjusted, double angleInDegrees2Adjusted)
        {
            return angleInDegrees1Adjusted == angleInDegrees2Adjusted && angleInDegrees1Adjusted != 0 && angleInDegrees2Adjusted != 0 && (object)tailLine1Direction != (object)tailLine2Direction && tailLine1Direction.IsParallelTo(tailLine2Direction, 0.00001);
        }
        /// <summary>
        /// Gets the offset body together with the fittings connected to it and, when includeTails is set, the elements connected beyond those fittings.
        /// </summary>
        /// <returns></returns>
        public static List<Autodesk.Revit.DB.Element> GetConnectedElements(Autodesk.Revit.DB.Document document, Autodesk.Revit.DB.Electrical.Conduit offsetBody, bool includeTails)
        {
            // Returns the body at index 0 followed by every FamilyInstance attached to its
            // connectors, typically the fittings. With includeTails, it also returns whatever
            // those instances connect to, apart from themselves and the body. Conduits joined to
            // the body directly, without a fitting, are not included. Tails are added only if not
            // already listed; attached instances are added without that check.
            List<Autodesk.Revit.DB.Element> connectedElements = new List<Autodesk.Revit.DB.Element>() { offsetBody as Autodesk.Revit.DB.Element};
            foreach (Autodesk.Revit.DB.Connector bodyConnector in offsetBody.ConnectorManager.Connectors)
            {
                foreach (Autodesk.Revit.DB.Connector otherConnector in bodyConnector.AllRefs)
                {
                    if (otherConnector.Owner.Id != offsetBody.Id)
                    {
                        Autodesk.Revit.DB.Element bundledElementTest = document.GetElement(otherConnector.Owner.Id);
                        // Only instances whose MEPModel exposes a connector set are treated as
                        // attached fittings.
                        if (bundledElementTest is Autodesk.Revit.DB.FamilyInstance && (bundledElementTest as Autodesk.Revit.DB.FamilyInstance).MEPModel.ConnectorManager.Connectors != null)
                        {
                            connectedElements.Add(bundledElementTest);
                            if (includeTails)
                            {
                                foreach (Autodesk.Revit.DB.Connector orientedConnector in (bundledElementTest as Autodesk.Revit.DB.FamilyInstance).MEPModel.ConnectorManager.Connectors)
                                {
                                    foreach (Autodesk.Revit.DB.Connector bundlerConnector in orientedConnector.AllRefs)
                                    {
                                        // Excluding the fitting and the body leaves the elements
                                        // on the far side of each fitting, which are the tails.
                                        if (bundlerConnector.Owner.Id != bundledElementTest.Id && bundlerConnector.Owner.Id != offsetBody.Id)
                                        {
                                            Autodesk.Revit.DB.Element nestedElement = document.GetElement(bundlerConnector.Owner.Id);
                                            if (!connectedElements.Contains(nestedElement))
                                            {
                                                connectedElements.Add(nestedElement);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return connectedElements;
        }
        /// <summary>
        /// Resolves one bend angle from whichever inputs were chosen, then walks the resulting
        /// length from sourceLocation in the named direction. By angle, the degrees are used
        /// directly. With length and rise it is asin(rise/length), and with length and run it is
        /// acos(run/length). With rise and run alone it is atan(rise/run). Examples: length 10 with
        /// rise 5 gives 30°; rise 3 with run 4 gives 36.87° and length 5. Length with neither rise
        /// nor run leaves the angle at 0.
        /// </summary>
        public static XYZ GetBodyEndPoint(string direction, double angle, bool drawByLength, bool drawByAngle, bool drawByRise, bool drawByRun, double rise, double run, double length, XYZ sourceLocation, XYZ drawDirection)
        {
            double angleInRadians = 0; //Represents the angle of the resultant vector of offset with respect to the vertical axis
            if (!drawByAngle)
            {
                if (drawByLength)
                {
                    if (drawByRise)
                    {
                        // Rise must be non-zero and strictly shorter than the length, otherwise
                        // asin would have no real result or no offset would exist.
                        if (rise >= length || rise == 0 || length == 0)
                        {
                            throw new Exception("The provided dimensions are not acceptable. Please make sure the length value is the largest value and rise is non-zero");
                        }
                        else
                        {
                            angleInRadians = Math.Asin(rise / length);
                        }
                    }
                    else if (drawByRun)
                    {
                        if (run >= length || run == 0 || length == 0)
                        {
                            throw new Exception("The provided dimensions are not acceptable. Please make sure the length value is the largest value and run is non-zero");
                        }
                        else
                        {
                            angleInRadians = Math.Acos(run / length);
                        }
                    }
                }
                else if (drawByRise || drawByRun)
                {
                    // Without a length, both rise and run must be non-zero. This check applies
                    // whichever of the two flags was chosen.
                    if (rise == 0 || run == 0)
                    {
                        throw new Exception("The provided dimensions are not acceptable. Please make sure the length value is the largest value and run is non-zero");
                    }
                    else
                    {
                        angleInRadians = Math.Atan(rise / run);
                    }
                }
            }
            else
            {
                angleInRadians = ConvertDegreesToRadians(angle);
            }
            double offsetLength = GetOffsetLength(angleInRadians, drawByLength, drawByAngle, drawByRise, drawByRun, rise, run, length);

            double increment = 0;
            switch (direction)
            {
                // The horizontal groups swing the heading by the bend angle in plan. "Left" adds
                // the angle and "Right" subtracts it, and the point is placed at source minus
                // length times that vector. Example: drawDirection (1,0,0) sets the heading to π.
                // At 30° with length 2, "Right" moves (+1.732,−1) and "Left" moves (+1.732,+1).
                // All three groups give the same body point; the Up or Down in the name only
                // changes the tail.
                case "Right - Up":
                case "Left - Up":
                    // The plan heading comes from atan2(Y, X), turned half a circle. The exact axis
                    // cases below replace it, and because they are checked in order, an X of ±1
                    // overrides the Y result.
                    increment = Math.Atan2(drawDirection.Y, drawDirection.X) + Math.PI;
                    double incrementalAngle = Math.Atan(Math.Round(Math.Sin(angleInRadians), 6) / Math.Round(Math.Cos(angleInRadians), 6));
                    // Exact equality tests mean only unit axis directions take these shortcuts. A
                    // direction like (0.7071,0.7071,0) keeps the atan2-based heading.
                    if (drawDirection.Y == 1)
                    {
                        increment = -1 * (Math.PI / 2);
                    }
                    if (drawDirection.Y == -1)
                    {
                        increment = (Math.PI / 2);
                    }
                    if (drawDirection.X == 1)
                    {
                        increment = (Math.PI);
                    }
                    if (drawDirection.X == -1)
                    {
                        increment = 0;
                    }
                    XYZ incrementalDirectionXYZ;
                    if (direction == "Left - Up")
                    {
                        // The vertical component is drawDirection.Z scaled by the length,
                        // independent of the bend angle.
                        incrementalDirectionXYZ = new XYZ(Math.Cos(increment + angleInRadians), Math.Sin(increment + angleInRadians), drawDirection.Z);
                    }
                    else
                    {
                        incrementalDirectionXYZ = new XYZ(Math.Cos(increment - angleInRadians), Math.Sin(increment - angleInRadians), drawDirection.Z);
                    }
                    return new XYZ(sourceLocation.X - offsetLength * incrementalDirectionXYZ.X, sourceLocation.Y - offsetLength * incrementalDirectionXYZ.Y, sourceLocation.Z - offsetLength * incrementalDirectionXYZ.Z);
                case "Right - Down":
                case "Left - Down":
                    increment = Math.Atan2(drawDirection.Y, drawDirection.X) + Math.PI;
                    incrementalAngle = Math.Atan(Math.Round(Math.Sin(angleInRadians), 6) / Math.Round(Math.Cos(angleInRadians), 6));
                    if (drawDirection.Y == 1)
                    {
                        increment = -1 * (Math.PI / 2);
                    }
                    if (drawDirection.Y == -1)
                    {
                        increment = (Math.PI / 2);
                    }
                    if (drawDirection.X == 1)
                    {
                        increment = (Math.PI);
                    }
                    if (drawDirection.X == -1)
                    {
                        increment = 0;
                    }
                    if (direction == "Left - Down")
                    {
                        incrementalDirectionXYZ = new XYZ(Math.Cos(increment + angleInRadians), Math.Sin(increment + angleInRadians), drawDirection.Z);
                    }
                    else
                    {
                        incrementalDirectionXYZ = new XYZ(Math.Cos(increment - angleInRadians), Math.Sin(increment - angleInRadians), drawDirection.Z);
                    }
                    return new XYZ(sourceLocation.X - offsetLength * incrementalDirectionXYZ.X, sourceLocation.Y - offsetLength * incrementalDirectionXYZ.Y, sourceLocation.Z - offsetLength * incrementalDirectionXYZ.Z);
                case "Left":
                case "Right":
                    increment = Math.Atan2(drawDirection.Y, drawDirection.X) + Math.PI;
                    incrementalAngle = Math.Atan(Math.Round(Math.Sin(angleInRadians), 6) / Math.Round(Math.Cos(angleInRadians), 6));
                    if (drawDirection.Y == 1)
                    {
                        increment = -1 * (Math.PI / 2);
                    }
                    if (drawDirection.Y == -1)
                    {
                        increment = (Math.PI / 2);
                    }
                    if (drawDirection.X == 1)
                    {
                        increment = (Math.PI);
                    }
                    if (drawDirection.X == -1)
                    {
                        increment = 0;
                    }
                    if (direction == "Left")
                    {
                        incrementalDirectionXYZ = new XYZ(Math.Cos(increment + angleInRadians), Math.Sin(increment + angleInRadians), drawDirection.Z);
                    }
                    else
                    {
                        incrementalDirectionXYZ = new XYZ(Math.Cos(increment - angleInRadians), Math.Sin(increment - angleInRadians), drawDirection.Z);
                    }
                    return new XYZ(sourceLocation.X - offsetLength * incrementalDirectionXYZ.X, sourceLocation.Y - offsetLength * incrementalDirectionXYZ.Y, sourceLocation.Z - offsetLength * incrementalDirectionXYZ.Z);
                // The vertical groups climb at the bend angle along drawDirection's plan heading.
                // The horizontal part is cos(angle) times drawDirection's X and Y, and the
                // vertical part is sin(angle). Example: 30° with (1,0,0) and length 2 gives
                // (+1.732, 0, +1) for Up, and +1.732 in X with −1 in Z for Down. The side in the
                // name does not change the body point, only the tail.
                case "Up - Left":
                case "Up - Right":
                case "Up":
                    double increment2 = Math.Round((Math.Sqrt(1 - Math.Pow((Math.Sin(angleInRadians)), 2))), 6);
                    XYZ directionXYZ = new XYZ(increment2 * drawDirection.X, increment2 * drawDirection.Y, Math.Sin(angleInRadians));
                    return new XYZ(sourceLocation.X + offsetLength * directionXYZ.X, sourceLocation.Y + offsetLength * directionXYZ.Y, sourceLocation.Z + offsetLength * directionXYZ.Z);
                case "Down - Left":
                case "Down - Right":
                case "Down":
                    increment2 = Math.Round((Math.Sqrt(1 - Math.Pow((Math.Sin(angleInRadians)), 2))), 6);
                    directionXYZ = new XYZ(increment2 * drawDirection.X, increment2 * drawDirection.Y, -1 * Math.Sin(angleInRadians));
                    return new XYZ(sourceLocation.X + offsetLength * directionXYZ.X, sourceLocation.Y + offsetLength * directionXYZ.Y, sourceLocation.Z + offsetLength * directionXYZ.Z);
                // An unrecognised direction name returns null.
                default: return null;
            }
        }
        /// <summary>
        /// Chooses the body length. An explicit length wins. By angle, the length is rise/sin or
        /// run/cos; otherwise it is the hypotenuse of rise and run. Examples: 30° with rise 1 gives
        /// 2; rise 3 with run 4 gives 5. Angle mode with neither rise nor run returns 0.
        /// </summary>
        private static double GetOffsetLength(double angleInRadians, bool drawByLength, bool drawByAngle, bool drawByRise, bool drawByRun, double rise, double run, double length)
        {
            if (drawByLength)
            {
                return length;
            }
            else if (drawByAngle)
            {
                if (drawByRise)
                {
                    return rise / Math.Sin(angleInRadians);
                }
                else if (drawByRun)
                {
                    return run / Math.Cos(angleInRadians);
                }
            }
            else if (drawByRise || drawByRun)
            {
                return Math.Sqrt(Math.Pow(rise, 2) + Math.Pow(run, 2));
            }
            return 0;
        }
        /// <summary>
        /// Places the tail end length past the body end. Vertical-first names with a side turn
        /// drawDirection a quarter turn in plan: counter-clockwise for Left, clockwise for Right.
        /// Horizontal-first names with Up or Down go straight up or down. Single-word names
        /// continue along drawDirection. An unknown name returns null.
        /// </summary>
        public static XYZ GetTailEndPoint(string direction, double length, XYZ bodyEndPoint, XYZ drawDirection)
        {
            XYZ tailVector = null;
            switch (direction)
            {
                case "Up - Left":
                case "Down - Left":
                    // Example: drawDirection (1,0,0) with length 3 gives +3 in Y for a Left name
                    // and −3 in Y for a Right name, in both cases adding 3 × drawDirection.Z in
                    // height.
                    tailVector = new XYZ(bodyEndPoint.X + length * drawDirection.Y * -1, bodyEndPoint.Y + length * drawDirection.X, bodyEndPoint.Z + length * drawDirection.Z);
                    break;
                case "Down - Right":
                case "Up - Right":
                    tailVector = new XYZ(bodyEndPoint.X + length * drawDirection.Y, bodyEndPoint.Y + length * drawDirection.X * -1, bodyEndPoint.Z + length * drawDirection.Z);
                    break;
                case "Left - Up":
                case "Right - Up":
                    tailVector = new XYZ(bodyEndPoint.X, bodyEndPoint.Y, bodyEndPoint.Z + length);
                    break;
                case "Left - Down":
                case "Right - Down":
                    tailVector = new XYZ(bodyEndPoint.X, bodyEndPoint.Y, bodyEndPoint.Z - length);
                    break;
                case "Right":
                case "Up":
                case "Left":
                case "Down":
                    tailVector = new XYZ(bodyEndPoint.X + length * drawDirection.X, bodyEndPoint.Y + length * drawDirection.Y, bodyEndPoint.Z + length * drawDirection.Z);
                    break;
            }
            return tailVector;
        }
        /// <summary>
        /// Values in OffsetData are in feet. "Decimal Feet" and "Decimal Inches" print four
        /// decimals using the current culture, and "Feet-Inches Fraction" uses
        /// FormatFeetInchFraction. Example: 0.5 gives "0.5000", "6.0000" or 6" respectively. Any
        /// other setting leaves all three strings empty.
        /// </summary>
        public static void GetFormattedValue(OffsetData offsetData, out string riseValue, out string runValue, out string lengthValue)
        {
            riseValue = string.Empty;
            runValue = string.Empty;
            lengthValue = string.Empty;
            var unit = WorksApplication.SettingsViewModel.GlobalSettings.OffsetValueFormatting;
            switch (unit)
            {
                case "Decimal Feet":
                    riseValue = offsetData.Rise.ToString("F4");
                    runValue = offsetData.Run.ToString("F4");
                    lengthValue = offsetData.Length.ToString("F4");
                    break;
                case "Decimal Inches":
                    riseValue = (offsetData.Rise * 12).ToString("F4");
                    runValue = (offsetData.Run * 12).ToString("F4");
                    lengthValue = (offsetData.Length * 12).ToString("F4");
                    break;
                case "Feet-Inches Fraction":
                    riseValue = FormatFeetInchFraction(offsetData.Rise);
                    runValue = FormatFeetInchFraction(offsetData.Run);
                    lengthValue = FormatFeetInchFraction(offsetData.Length);
                    break;
            }
        }
        #endregion
        public static double ConvertDegreesToRadians(double degrees)
        {
            return ((degrees * Math.PI) / 180);
        }
        public static double ConvertRadiansToDegrees(double radians)
        {
            return (radians * 180) / Math.PI;
        }
        /// <summary>
        /// Revit's internal length unit is the foot, so 1.5 becomes 18 inches.
        /// </summary>
        public static double ConvertFeetToDecimalInch(double feet)
        {
            return feet * 12;
        }

        /// <summary>
        /// A numerator N over a denominator D, set only through the constructor.
        /// </summary>
        private struct Fraction
        {
            public Fraction(int n, int d) : this()
            {
                N = n;
                D = d;
            }
            public int N { get; private set; }
            public int D { get; private set; }
        }


        /// <summary>
        /// Format a decimal Feet value to a string in whole Feet, whole Inches plus fraction of Inches, e.g.,
        /// <paramref name="dFeet"/> = 4.604166666666667d results in the string: 4' 5-1/2"
        /// </summary>
        /// <returns>  FormatFeetInchFraction</returns>
        /// <param Name="dFeet">Feet value</param>
        /// <param Name="iDenominatorPrecision">The denominator of the fraction.  This value can be 2, 4, 8, 16 (default), 32, or 64.  Any other value specified will default to 16.</param>
        public static string FormatFeetInchFraction(
            double dFeet,
            int iDenominatorPrecision = 16)
        {
            // check for an allowable denominator for the fraction 
            switch (iDenominatorPrecision)
            {
                // Only power-of-two denominators are accepted, so the reduction loop in Reduce can
                // bring any result to lowest terms.
                case 2:
                case 4:
                case 8:
                case 16:
                case 32:
                case 64:
                    // accept the value
                    break;
                default:
                    // use the default value
                    iDenominatorPrecision = 16;
                    break;
            }

            // set a sign flag
            int iSign = Math.Sign(dFeet);

            // convert to a positive value if negative
            if (iSign == -1)
            {
                // The sign is stripped for the arithmetic and restored as a leading "-". Example:
                // -0.5 becomes -6". A value of exactly 0 produces an empty string, and NaN makes
                // Math.Sign throw ArithmeticException.
                dFeet = Math.Abs(dFeet);
            }

            // the whole number of feet -> take only the integer part
            int iFt = (int)dFeet;

            // convert the fractional part to total inch
            double dTotalInches = (dFeet - iFt) * 12;

            // the whole number of inches
            int iInch = (int)dTotalInches;

            // the remaining fraction of an inch
            Fraction remainingInchFrac = RealToFraction(
              dTotalInches - iInch,
              iDenominatorPrecision);

            // assemble the string to return
            string sFtInchFrac = string.Empty;

            // add the sign if a negative value formatting with Feet...
            if (-1 == iSign)
            {
                sFtInchFrac += "-";
            }

            // if the fraction part is a "whole number" then increment the inches value
            if ((1 == remainingInchFrac.N) && (1 == remainingInchFrac.D))
            {
                // A fraction that rounded up to a whole inch carries into the inches, and 12
                // inches carry into the feet. Example: 0.999 ft is 11.988 in, and 0.988 rounds to
                // 16/16 = 1/1, giving 12 in and so "1'".
                iInch++;

                if (12 == iInch)
                {
                    // increment the feet
                    iFt++;
                    iInch = 0;
                }
            }

            if (0 != iFt)
            {
                // Whole feet are written only when non-zero, so 0.5 ft prints as 6" with no feet
                // part.
                sFtInchFrac += iFt + "'";
            }

            if (iInch > 0)
            {
                // add a leading blank space after feet, if feet supplied
                if (!string.IsNullOrEmpty(sFtInchFrac))
                {
                    sFtInchFrac += " ";
                }

                sFtInchFrac += iInch;
            }

            // the fraction of inches
            if ((remainingInchFrac.N > 0) &&
              (remainingInchFrac.D > 0) &&
              (remainingInchFrac.N != remainingInchFrac.D))
            {
                // formatting with Feet...
                if (!string.IsNullOrEmpty(sFtInchFrac))
                {
                    // With feet present and zero inches, the fraction follows a space rather than
                    // a hyphen. Example: 2.0416667 ft prints as 2' 1/2".
                    if (iInch > 0)
                    {
                        // add a hyphen prior to fractional inches
                        sFtInchFrac += "-";
                    }
                    else
                    {
                        // add leading blank if inches isn't positive
                        sFtInchFrac += " ";
                    }
                }

                sFtInchFrac +=
                  remainingInchFrac.N + "/" +
                  remainingInchFrac.D + "\"";
            }
            else if (iInch > 0)
            {
                sFtInchFrac += "\"";
            }

            // The inch mark is appended only when inches or a fraction were written, so a whole
            // number of feet ends with ' alone.
            return sFtInchFrac;
        }


        /// <summary>
        /// This function turns the value after the decimal point into a fraction with the supplied
        /// denominator precision (2, 4, 8, 16, 32, or 64 [default is 16]).
        /// </summary>
        /// <returns>A Fraction reduced to lowest terms</returns>
        /// <param Name="value">A double value assumed to be in the inclusive range [0..1].  Values outside the range will result in an exception.</param>
        /// <param Name="iDenominatorPrecision">The denominator of the fraction.  This value can be 2, 4, 8, 16 (default), 32, or 64.  All other values will generate an exception.</param>
        private static Fraction RealToFraction(
            double value,
            int iDenominatorPrecision)
        {
            // preconditions
            // this method is expecting a valid value between 0.0...1.0
            switch (iDenominatorPrecision)
            {
                // Rounds value to the nearest 1/precision, with an exact half step rounding up,
                // and returns the result reduced. Values outside 0 to 1 throw, and so does an
                // unlisted precision, via the final throw.
                case 2:
                case 4:
                case 8:
                case 16:
                case 32:
                case 64:
                    if ((value < 0.0d) || (value > 1.0d))
                    {
                        throw new System.ArgumentOutOfRangeException("value", "value must be between 0 and 1");
                    }
                    else
                    {
                        // the first numerator value is 1,
                        // so only half of the 'shortest' stick is needed.
                        double dShortStick = 1.0d /
                          (iDenominatorPrecision * 2);

                        // Trace at 16ths, where the short stick is 1/32 = 0.03125. For 0.3,
                        // ceil(4.8) = 5, and 5/16 − 0.03125 = 0.28125 is not above 0.3, so the
                        // result is 5/16. For 0.27, the same 0.28125 is above it, so the result
                        // drops to 4/16.
                        int iNumerator = 1;

                        // the denominator is the denominatorPrecision
                        int iDenominator = iDenominatorPrecision;

                        // any value less than the "shortest stick" means the
                        // fraction is truly 0 zero
                        if (value < dShortStick)
                        {
                            iNumerator = 0;
                        }
                        // any value greater than the (1 minus shortest stick) means the
                        // fraction is truly 1
                        else if (value >= (1.0d - dShortStick))
                        {
                            iNumerator = iDenominatorPrecision;
                        }
                        else
                        {
                            // calculate the numerator
                            iNumerator =
                              (int)System.Math.Ceiling(value * iDenominatorPrecision);

                            // check for "round down"
                            if (((double)iNumerator / (double)iDenominator) - dShortStick > value)
                            {
                                // Subtracting half a step checks whether the rounded-up value is
                                // more than half a step above the input. For an exact midpoint
                                // such as 0.28125 the test fails, so ties round up.
                                iNumerator--;
                            }
                        }

                        // 0/16 comes back unchanged and 16/16 comes back as 1/1.
                        // FormatFeetInchFraction reads 1/1 as a carry into the inches.
                        return Reduce(new Fraction(iNumerator, iDenominator));
                    }
            }

            // FormatFeetInchFraction replaces unlisted precisions with 16 first, so only direct
            // callers reach this throw.
            throw new System.ArgumentOutOfRangeException("iDenominatorPrecision", "Must be a recognized value in this list:  2, 4, 8, 16, 32, 64.");
        }


        /// <summary>
        /// Helper function to reduce a fraction value to its lowest terms.
        /// </summary>
        /// <returns></returns>
        /// <param Name="fraction">Fraction struct to be reduced</param>
        private static Fraction Reduce(
          Fraction fraction)
        {
            // Halves numerator and denominator while both are even. With power-of-two denominators
            // this reaches lowest terms: 12/16 → 6/8 → 3/4. A zero numerator stops the loop at
            // once.
            while ((fraction.N > 0) && (0 == fraction.N % 2) && (fraction.D > 0) && (0 == fraction.D % 2))
            {
                fraction = new Fraction(
                  fraction.N / 2,
                  fraction.D / 2);
            }

            return fraction;
        }

    }
}
