/*
 * Wraps a Revit Element that has connectors and builds its centerline geometry from the element's
 * End connectors. GetCenterLineCurves chooses a builder by FittingType: one line for straight
 * pieces, line–arc–line for bends, and connector-to-intersection segments for tees and crosses.
 * ProjectToCenterlinePlane and GetPercentageOfCenterLineLengthAtPoint rebuild those curves on
 * every call. When ConnectionStartPoint is set, it decides which end the curves start from.
 * Attachments live both in the in-memory list and in the element's extensible storage, and the add
 * and remove methods update both; the previous location and the above-hanger flags live only in
 * that storage.
 */
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Geometry;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Interfaces;
using Calrerel.Stratus.Works.Revit.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Calrerel.Stratus.Works.Revit.Base
{
    /// <summary>
    /// Derived classes supply the connector manager, dimensions, bend data, system type and
    /// connection updates; this base turns them into geometry and handles storage.
    /// </summary>
    public abstract class ConnectableBase : IConnectable, IComparable<IConnectable>
    {
        /// <summary>
        /// Read by GetCenterLineCurves for Bend, Elbow and HorizontalBend fittings; a value outside
        /// 0 (inclusive) to π (exclusive) makes CalculateBendCenterlineCurves return no curves.
        /// </summary>
        public abstract double BendAngle { get; }
        /// <summary>
        /// A value of zero or less makes the bend centerline two straight lines meeting at the
        /// connector axes' intersection, with no arc.
        /// </summary>
        public abstract double BendRadius { get; }
        /// <summary>
        /// Updates the in-memory list first and then the element's storage, so the two stay in
        /// step; Attachments has no initializer, so a derived class must assign it before this is
        /// called.
        /// </summary>
        public void AddAttachment(IAttachment attachment)
        {
            Attachments.Add(attachment);
            ConnectableExtensibleStorage.AddAttachment(Element, attachment);
        }

        public List<IAttachment> Attachments
        {
            get;
            protected set;
        }

        /// <summary>
        /// Builds a new ElementLocation from the element on every read, so it reflects the
        /// element's present state rather than a cached one.
        /// </summary>
        public ElementLocation CurrentLocation
        {
            get { return new ElementLocation(Element); }
        }

        /// <summary>
        /// Orders connectables by the string comparison of their UniqueId values.
        /// </summary>
        public int CompareTo(IConnectable other)
        {
            return UniqueId.CompareTo(other.UniqueId);
        }

        public XYZ ConnectionEndPoint
        {
            get;
            set;
        }

        /// <summary>
        /// When set, GetCenterLineCurves and CalculateBendCenterlineCurves start their curves at
        /// the connector closer to this point; when null, they keep the connector manager's order.
        /// </summary>
        public XYZ ConnectionStartPoint
        {
            get;
            set;
        }

        /// <summary>
        /// Created once and returned by reference from Connections, so callers add to and remove
        /// from this same list.
        /// </summary>
        private List<Connection> connectionList = new List<Connection>();

        public List<Connection> Connections
        {
            get { return connectionList; }
        }

        public string Description
        {
            get;
            protected set;
        }

        public IDictCollection DictCollection
        {
            get;
            protected set;
        }

        public Element Element
        {
            get;
            protected set;
        }

        public string FamilyName
        {
            get;
            protected set;
        }

        public FittingType FittingType
        {
            get;
            protected set;
        }

        /// <summary>
        /// Returns an empty list when there is no connector manager or the FittingType has no
        /// matching builder; only End connectors are used, so curve and other connector types never
        /// shape the centerline.
        /// </summary>
        public List<Curve> GetCenterLineCurves()
        {
            List<Curve> centerLineCurves = new List<Curve>();
            var connectorManager = GetConnectorManager();
            if (null != connectorManager)
            {
                List<Connector> endConnectors = new List<Connector>();
                foreach (Connector connector in connectorManager.Connectors)
                {
                    // use only the end type connectors
                    if (connector.ConnectorType == Autodesk.Revit.DB.ConnectorType.End)
                    {
                        endConnectors.Add(connector);
                    }
                }

                switch (this.FittingType)
                {
                    case FittingType.Unknown:
                    case FittingType.VerticalInsideBend:
                    case FittingType.VerticalOutsideBend:
                    default:
                        break;
                    case FittingType.Straight:
                    case FittingType.Transition:
                    case FittingType.Union:
                        // A straight piece needs exactly two End connectors that are further apart
                        // than the 1/32 inch tolerance; otherwise no line is produced.
                        if (endConnectors.Count == 2 &&
                            null != endConnectors[0].Origin && null != endConnectors[1].Origin &&
                            endConnectors[0].Origin.DistanceTo(endConnectors[1].Origin) > 0.0026041666666666665)
                        {
                            // Flips the line so it starts at the connector nearer
                            // ConnectionStartPoint; if the start point is null or equally distant,
                            // the line runs from connector 0 to connector 1.
                            if (ConnectionStartPoint != null && endConnectors[0].Origin.DistanceTo(ConnectionStartPoint) > endConnectors[1].Origin.DistanceTo(ConnectionStartPoint))
                            {
                                AddLineToCurvesIfValid(endConnectors[1].Origin, endConnectors[0].Origin, centerLineCurves);
                            }
                            else
                            {
                                AddLineToCurvesIfValid(endConnectors[0].Origin, endConnectors[1].Origin, centerLineCurves);
                            }
                        }
                        break;
                    case FittingType.Bend:
                    case FittingType.Elbow:
                    case FittingType.HorizontalBend:
                        // Bends need exactly two End connectors; the arc size comes from the
                        // derived BendRadius and BendAngle.
                        if (endConnectors.Count == 2)
                        {
                            centerLineCurves.AddRange(CalculateBendCenterlineCurves(endConnectors[0], endConnectors[1], BendRadius, BendAngle));
                        }
                        break;
                    case FittingType.Tee:
                    case FittingType.Cross:
                        // Three or four End connectors are treated as branches that meet where the
                        // connector axes cross.
                        if (endConnectors.Count == 3 || endConnectors.Count == 4)
                        {
                            centerLineCurves.AddRange((CalculateCenterlineCurvesForBranchConnectors(endConnectors)));
                        }
                        break;
                }
            }
            return centerLineCurves;
        }

        /// <summary>
        /// Reads the model bounding box (no view) and copies its corners into the project's own
        /// Point type.
        /// </summary>
        public Extents GetExtents()
        {
            Extents extents = new Extents();
            BoundingBoxXYZ boundingBox = this.Element.get_BoundingBox(null);
            extents.Minimum = new Point(boundingBox.Min.X, boundingBox.Min.Y, boundingBox.Min.Z);
            extents.Maximum = new Point(boundingBox.Max.X, boundingBox.Max.Y, boundingBox.Max.Z);
            return extents;
        }

        /// <summary>
        /// Measures the point's position along the whole centerline as a fraction from 0 to 1.
        /// Curves are walked in order, adding full lengths until one lies within 0.001 of the
        /// point, and then only the part of that curve up to the point is added. A point near none
        /// of the curves gives 0.0.
        /// </summary>
        public double GetPercentageOfCenterLineLengthAtPoint(XYZ point)
        {
            double percentOfTotalLength = 0.0;
            // Moves the point onto the centerline's plane first, so an offset from the curve (for
            // example, a point on the element's surface) does not fail the 0.001 distance test.
            point = ProjectToCenterlinePlane(point);
            bool pointFound = false;
            var centerCurves = GetCenterLineCurves();
            var totalLength = centerCurves.Sum(x => x.Length);

            foreach (var curve in centerCurves)
            {
                IntersectionResult result = curve.Project(point);
                if (result.Distance < 0.001) //point found
                {
                    pointFound = true;

                    // Scales the curve length by the projected raw parameter over the raw
                    // parameter at the curve's end. Example: curves of length 2 and 3, with the
                    // point halfway along the second, give 2 + 1.5 = 3.5, and 3.5 / 5 = 0.7.
                    var subsectionLength = (curve.Length * result.Parameter) / curve.ComputeRawParameter(1);
                    percentOfTotalLength += subsectionLength;
                    break;
                }
                else
                {
                    percentOfTotalLength += curve.Length;
                }
            }

            if (pointFound)
            {
                return percentOfTotalLength / totalLength;
            }
            return 0.0;
        }

        public bool GetIsAboveHangerAttachment(HangerAttachment hangerAttachment)
        {
            return ConnectableExtensibleStorage.GetIsAboveHangerAttachment(Element, hangerAttachment);
        }

        /// <summary>
        /// Matches a connection in either direction (this–value or value–this), using == on the
        /// connection's endpoints.
        /// </summary>
        public bool IsConnected(IConnectable value)
        {
            foreach (var connection in this.Connections)
            {
                if ((connection.Connectable1 == this && connection.Connectable2 == value) ||
                    (connection.Connectable1 == value && connection.Connectable2 == this))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Checks in order: the "Fabrication Service" value for fabrication parts, then "System
        /// Type", then "Electrical" for conduits and conduit-fitting family instances, else an
        /// empty string. A fabrication part with no service parameter still falls through to the
        /// System Type check.
        /// </summary>
        public static string GetServiceNameOfElement(Element element)
        {
            if (element == null)
            {
                return string.Empty;
            }
            if (element is FabricationPart)
            {
                Parameter servicePar = ParameterHelper.LookupParameter(element, "Fabrication Service", false);
                if (servicePar != null)
                {
                    return servicePar.AsValueString();
                }
            }
            Parameter systemTypePar = ParameterHelper.LookupParameter(element, "System Type", false);
            if (systemTypePar != null)
            {
                return systemTypePar.AsValueString();
            }
            // Conduit has no System Type parameter to read, so it is named by element class or by
            // the conduit-fitting category instead.
            if (element is Autodesk.Revit.DB.Electrical.Conduit || (element is FamilyInstance && element.Category != null && element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting))
            {
                return "Electrical";
            }
            return string.Empty;
        }

        public string GetServiceName()
        {
            return GetServiceNameOfElement(this.Element);
        }

        /// <summary>
        /// Supplies the connectors GetCenterLineCurves works from; returning null makes the
        /// centerline empty.
        /// </summary>
        internal abstract ConnectorManager GetConnectorManager();

        public abstract List<Point> GetConnectionPoints();

        public abstract string GetSectionType();

        public abstract double Height
        {
            get;
        }

        /// <summary>
        /// Only Conduit and Pipe system types are checked; the test is a case-insensitive search
        /// for "fire" in the service name, the Service Type name or the System Type name.
        /// </summary>
        public bool IsFireProtectionSystem()
        {
            var returnValue = false;

            if (Element != null)
            {
                if (this.SystemType == SystemType.Conduit || this.SystemType == SystemType.Pipe)
                {
                    var serviceName = GetServiceName();
                    ParameterHelper.LookupParameterValueAsElementIdName(Element, "Service Type", false, out string serviceTypeFullPath);
                    ParameterHelper.LookupParameterValueAsElementIdName(Element, "System Type", false, out string systemTypeFullPath);
                    // && binds tighter than ||, so each IsNullOrEmpty check guards only its own
                    // Contains call, and any one of the three matches is enough.
                    if (!string.IsNullOrEmpty(serviceName) && serviceName.ToLower().Contains("fire") ||
                    !string.IsNullOrEmpty(serviceTypeFullPath) && serviceTypeFullPath.ToLower().Contains("fire") ||
                    !string.IsNullOrEmpty(systemTypeFullPath) && systemTypeFullPath.ToLower().Contains("fire"))
                    {
                        returnValue = true;
                    }
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Always false for connectables.
        /// </summary>
        public bool IsHanger
        {
            get { return false; }
        }

        public bool IsTap
        {
            get;
            protected set;
        }

        public abstract double Length
        {
            get;
        }

        public abstract double Offset
        {
            get;
        }

        /// <summary>
        /// Not held in memory: every get reads from, and every set writes to, the element's
        /// extensible storage.
        /// </summary>
        public ElementLocation PreviousLocation
        {
            get { return ConnectableExtensibleStorage.GetPreviousLocation(Element); }
            set { ConnectableExtensibleStorage.SetPreviousLocation(Element, value); }
        }

        /// <summary>
        /// Drops a point onto the plane the centerline lies in. An arc uses its own plane; a
        /// non-vertical line uses the plane through it and the horizontal perpendicular; two or
        /// more curves use the plane through the first two. A vertical single line, a first segment
        /// along +Z, or no curves returns the point unchanged.
        /// </summary>
        public XYZ ProjectToCenterlinePlane(XYZ point)
        {
            var cCurves = GetCenterLineCurves();

            if (cCurves.Count == 1) //take into account vertical bend, horizontal bend, straight, and fabrication part
            {
                var startPt = cCurves[0].GetEndPoint(0);

                //Circular Arc
                if (cCurves[0] is Arc)
                {
                    var plane = Plane.CreateByNormalAndOrigin((cCurves[0] as Arc).Normal, startPt);
                    return OrthoProjectOntoPlane(plane, point);
                }
                else //straight
                {
                    //check for double vertical - point vs z-axis - only need to test one point, since on same line
                    var dirVec = (cCurves[0].GetEndPoint(1) - cCurves[0].GetEndPoint(0)).Normalize();

                    // The 1/32 inch tolerance applies to the unit direction vector. Both +Z and
                    // -Z are tested, so a vertical straight in either direction gets no plane.
                    if (!dirVec.IsAlmostEqualTo(XYZ.BasisZ, 0.0026041666666666665) &&
                        !dirVec.IsAlmostEqualTo(XYZ.BasisZ.Negate(), 0.0026041666666666665))
                    {
                        // For a level line along X at z = 10, cross is X × Z = −Y, so the plane is
                        // horizontal at z = 10 and point (5, 3, 12) becomes (5, 3, 10).
                        var cross = dirVec.CrossProduct(XYZ.BasisZ).Normalize();
                        var plane = Plane.CreateByOriginAndBasis(startPt, dirVec, cross);
                        return OrthoProjectOntoPlane(plane, point);
                    }
                }
            }
            else if (cCurves.Count > 1) //take into account vertical bend, horizontal bend, straight, and fabrication part
            {
                //must be on a vertical plane
                var startPt = cCurves[0].GetEndPoint(0);
                // The plane is spanned by the first segment's direction and the direction from its
                // start to a far end of the second curve.
                var dirVec = (cCurves[0].GetEndPoint(1) - startPt).Normalize();

                if (!dirVec.IsAlmostEqualTo(XYZ.BasisZ, 0.0026041666666666665))
                {
                    var secondDirVec = (cCurves[1].GetEndPoint(1) - startPt).Normalize();

                    // If the second curve ends where the first ends, its end 1 would lie on the
                    // first segment's line and the cross product would vanish, so its other end is
                    // used instead.
                    if (cCurves[1].GetEndPoint(1).IsAlmostEqualTo(cCurves[0].GetEndPoint(1)))
                    {
                        secondDirVec = (cCurves[1].GetEndPoint(0) - startPt).Normalize();
                    }
                    var plane = Plane.CreateByNormalAndOrigin(dirVec.CrossProduct(secondDirVec).Normalize(), startPt);

                    return OrthoProjectOntoPlane(plane, point);
                }
            }
            return point;
        }

        public void SetIsAboveHangerAttachment(HangerAttachment hangerAttachment, bool isAboveHangerAttachment)
        {
            ConnectableExtensibleStorage.SetIsAboveHangerAttachment(Element, hangerAttachment, isAboveHangerAttachment);
        }

        /// <summary>
        /// Estimates length from connector origins only, including Curve connectors as well as End
        /// connectors. Element types other than MEPCurve, FamilyInstance with an MEP model, or
        /// FabricationPart, and element shapes with 0 or more than 4 points, give 0.
        /// </summary>
        protected double CalculateCenterlineLengthUsingConnectionPoints()
        {
            double returnValue = 0.0;

            // get the connections from the element to find the centerline and length of element
            ConnectorManager connectorManager = null;

            if (Element is MEPCurve)
            {
                connectorManager = (Element as MEPCurve).ConnectorManager;
            }
            else if (Element is FamilyInstance)
            {
                var fInstance = Element as FamilyInstance;
                if (fInstance.MEPModel != null)
                {
                    connectorManager = fInstance.MEPModel.ConnectorManager;
                }
            }
            else if (Element is FabricationPart)
            {
                var fabricationPart = Element as FabricationPart;
                connectorManager = fabricationPart.ConnectorManager;
            }

            if (null != connectorManager)
            {
                var endPoints = new List<Point>();
                foreach (Connector connector in connectorManager.Connectors)
                {
                    if (connector.ConnectorType == Autodesk.Revit.DB.ConnectorType.End ||
                        connector.ConnectorType == Autodesk.Revit.DB.ConnectorType.Curve)
                    {
                        endPoints.Add(new Point(connector.Origin.X, connector.Origin.Y, connector.Origin.Z));
                    }
                }

                switch (endPoints.Count)
                {
                    // A single open end gets a fixed length per system type: 0.25 for cable tray
                    // and duct, the trade size for conduit and pipe, and 0 for any other type.
                    case 1:
                        // should never be only 1 because it must have a free end, therefore to get the length divide
                        // elements extents by half.  This point is a terminal or end cap.
                        switch (this.SystemType)
                        {
                            case SystemType.CableTray:
                                returnValue = 0.25;
                                break;
                            case SystemType.Conduit:
                                returnValue = this.TradeSize;
                                break;
                            case SystemType.Duct:
                                returnValue = 0.25;
                                break;
                            case SystemType.Pipe:
                                returnValue = this.TradeSize;
                                break;
                        } 
                        break;
                    case 2:
                        // this is has 2 end points/ends
                        returnValue = (endPoints[1] - endPoints[0]).Length;
                        break;
                    // Treats point 0 or point 1 as the hub and keeps the smaller sum of distances
                    // to the others. Example: points at x = 0, 2 and 3 give case1 = 2 + 3 = 5 and
                    // case2 = 2 + 1 = 3, so 3 is returned.
                    case 3:
                        // this has 3 end points/ends
                        var case1 = (endPoints[1] - endPoints[0]).Length + (endPoints[2] - endPoints[0]).Length;

                        var case2 = (endPoints[0] - endPoints[1]).Length + (endPoints[2] - endPoints[1]).Length;

                        if (case1 < case2)
                        {
                            returnValue = case1;
                        }
                        else
                        {
                            returnValue = case2;
                        }
                        break;
                    // Sums each of the three ways to pair four points and keeps the largest.
                    // Example: a cross with points (−1,0,0), (1,0,0), (0,−1,0) and (0,1,0) gives
                    // case3 = 2 + 2 = 4 and case4 = case5 ≈ 2.83, so 4. Ties for the top value
                    // fall to case5.
                    case 4:
                        // this has 4 end points/ends, therefore find the longest straight line
                        var case3 = (endPoints[1] - endPoints[0]).Length + (endPoints[3] - endPoints[2]).Length;

                        var case4 = (endPoints[2] - endPoints[0]).Length + (endPoints[3] - endPoints[1]).Length;

                        var case5 = (endPoints[3] - endPoints[0]).Length + (endPoints[2] - endPoints[1]).Length;


                        if (case3 > case4 && case3 > case5)
                        {
                            returnValue = case3;
                        }
                        else if (case4 > case3 && case4 > case5)
                        {
                            returnValue = case4;
                        }
                        else
                        {
                            returnValue = case5;
                        }
                        break;
                    default:
                        returnValue = 0;
                        break;
                }
            }
            return returnValue;
        }

        public Dictionary<string, object> ParameterDict { get; protected set; }

        /// <summary>
        /// When asked to, each attachment is cast to HangerAttachment and told to drop this
        /// connectable, with false so it does not remove itself from this side; the list and the
        /// storage are then cleared.
        /// </summary>
        public void RemoveAllAttachments(bool isRemoveConnectableFromAttachments)
        {
            if (isRemoveConnectableFromAttachments)
            {
                foreach (IAttachment attachment in Attachments)
                {
                    ((HangerAttachment)attachment).RemoveConnectable(this.UniqueId, false);
                }
            }
            Attachments.Clear();
            ConnectableExtensibleStorage.RemoveAllAttachments(Element);
        }

        /// <summary>
        /// An unknown id leaves everything unchanged. Otherwise, the attachment is removed from the
        /// list and from storage, and only hanger attachments are told to drop this connectable.
        /// </summary>
        public void RemoveAttachment(string attachmentUniqueId, bool isRemoveConnectableFromAttachment)
        {
            var attachment = Attachments.FirstOrDefault(a => a.UniqueId == attachmentUniqueId);

            if (attachment == null)
            {
                return;
            }

            if (isRemoveConnectableFromAttachment)
            {
                if (attachment is HangerAttachment hangerAttachment)
                {
                    hangerAttachment.RemoveConnectable(this.UniqueId, isRemoveAttachmentFromConnectable: false);
                }
            }

            Attachments.Remove(attachment);
            ConnectableExtensibleStorage.RemoveAttachment(Element, attachmentUniqueId);
        }

        public abstract SystemType SystemType
        {
            get;
        }

        public abstract double TradeSize
        {
            get;
        }

        public string UniqueId
        {
            get;
            protected set;
        }

        public abstract void UpdateConnections(Dictionary<string, ConnectableBase> connectables);

        public abstract double Width
        {
            get;
        }

        public abstract double WrapThickness
        {
            get;
        }

        /// <summary>
        /// Builds the bend centerline from each connector along its axis to the point where the two
        /// axes cross, replacing the corner with a tangent arc when the radius is positive. Curves
        /// start at the connector nearer ConnectionStartPoint.
        /// </summary>
        private IEnumerable<Curve> CalculateBendCenterlineCurves(Connector connector1, Connector connector2, double bendRadius, double bendAngle)
        {
            List<Curve> curves = new List<Curve>();

            if (connector1 != null && connector2 != null &&
                bendAngle >= 0.0 && bendAngle < Math.PI)
            {
                // create infinite lines from the 2 connector points to find the intersecting point
                var line1 = Line.CreateUnbound(connector1.Origin, -connector1.CoordinateSystem.BasisZ);
                var line2 = Line.CreateUnbound(connector2.Origin, -connector2.CoordinateSystem.BasisZ);
                IntersectionResultArray results;
                var result = line1.Intersect(line2, out results);

                // Any result other than Overlap means the two axes do not cross at a single point,
                // so no centerline can be built.
                if (result != SetComparisonResult.Overlap)
                {
                    return curves;
                }

                var intersectPtResult = this.GetFirstIntersectionResult(results);
                if (intersectPtResult is null)
                {
                    return curves;
                }

                var isReversed = this.ConnectionStartPoint != null &&
                    connector1.Origin.DistanceTo(this.ConnectionStartPoint) > connector2.Origin.DistanceTo(this.ConnectionStartPoint);

                var intersectPt = intersectPtResult.XYZPoint;

                if (bendRadius > 0.0)
                {
                    var totalDistance = 0.0;
                    // Each tangent point sits R·tan(θ/2) from the axes' crossing, along each
                    // connector's Z axis. Example: with R = 1 and θ = 90°, each tangent point is 1
                    // from the crossing.
                    var tempPoint1 = intersectPt + (connector1.CoordinateSystem.BasisZ * bendRadius * Math.Abs(Math.Tan(((bendAngle > Math.PI) ? Math.PI - bendAngle : bendAngle) / 2.0)));
                    var tempPoint2 = intersectPt + (connector2.CoordinateSystem.BasisZ * bendRadius * Math.Abs(Math.Tan(((bendAngle > Math.PI) ? Math.PI - bendAngle : bendAngle) / 2.0)));
                    var interpointVec = ((tempPoint1 + tempPoint2) / 2.0 - intersectPt).Normalize();
                    // The arc's middle lies on the bisector at R / cos(θ/2) − R from the crossing;
                    // for R = 1 and θ = 90° that is 1.414 − 1 ≈ 0.414, which gives Arc.Create a
                    // third point.
                    totalDistance = (bendRadius / Math.Abs(Math.Cos(((bendAngle > Math.PI) ? Math.PI - bendAngle : bendAngle) / 2.0))) - (bendRadius * 1.0);
                    var midPoint = intersectPt + (totalDistance * interpointVec);

                    if (!isReversed)
                    {
                        //Connection1  
                        AddLineToCurvesIfValid(connector1.Origin, tempPoint1, curves);
                        //Arc
                        AddArcToCurvesIfValid(tempPoint1, tempPoint2, midPoint, curves);
                        //Connection2
                        AddLineToCurvesIfValid(tempPoint2, connector2.Origin, curves);

                    }
                    else
                    {
                        //Connection1  
                        AddLineToCurvesIfValid(connector2.Origin, tempPoint2, curves);
                        //Arc
                        AddArcToCurvesIfValid(tempPoint2, tempPoint1, midPoint, curves);

                        //Connection2
                        AddLineToCurvesIfValid(tempPoint1, connector1.Origin, curves);

                    }
                }
                else
                {
                    // With no radius the bend is a sharp corner: two lines joined at the crossing
                    // point.
                    if (!isReversed)
                    {
                        AddLineToCurvesIfValid(connector1.Origin, intersectPt, curves);
                        AddLineToCurvesIfValid(intersectPt, connector2.Origin, curves);

                    }
                    else
                    {
                        AddLineToCurvesIfValid(connector2.Origin, intersectPt, curves);
                        AddLineToCurvesIfValid(intersectPt, connector1.Origin, curves);
                    }
                }
            }
            return curves;
        }

        /// <summary>
        /// A null from the helper leaves the list unchanged, so callers may get fewer curves but
        /// never a null entry.
        /// </summary>
        private void AddLineToCurvesIfValid(XYZ startPt, XYZ endPt, List<Curve> curves)
        {
            var line1 = Calrerel.Stratus.Works.Revit.Helpers.GeometryHelper.CreateLineBounded(startPt, endPt, true);
            if (line1 != null)
            {
                curves.Add(line1);
            }
        }

        private void AddArcToCurvesIfValid(XYZ startPt, XYZ endPt, XYZ ptOnArc, List<Curve> curves)
        {
            try
            {
                // Tiny arcs are skipped. Arc.Create rejects coincident or collinear points, so
                // those arcs are dropped and the bend keeps only its straight segments.
                if (startPt.DistanceTo(ptOnArc) + ptOnArc.DistanceTo(endPt) > 0.0026041666666666665)
                {
                    var arc1 = Arc.Create(startPt, endPt, ptOnArc);
                    curves.Add(arc1);
                }
            }
            catch (Exception)
            {
                // do not add the arc if it does not pass the Arc requirements
            }
        }

        /// <summary>
        /// Same as AddLineToCurvesIfValid but fills a List&lt;Line&gt;, which the branch builder
        /// deduplicates.
        /// </summary>
        private void AddLineToLinesIfValid(XYZ startPt, XYZ endPt, List<Line> lines)
        {
            var line1 = Calrerel.Stratus.Works.Revit.Helpers.GeometryHelper.CreateLineBounded(startPt, endPt, true);
            if (line1 != null)
            {
                lines.Add(line1);
            }
        }

        /// <summary>
        /// Tries every ordered pair of connectors; for each pair whose axes cross at a point, adds
        /// a segment from each connector to the crossing. Each segment runs from a connector toward
        /// the crossing, so the pairs (a, b) and (b, a) produce the same, identically oriented
        /// segments, and the endpoint check below drops the repeats.
        /// </summary>
        private IEnumerable<Curve> CalculateCenterlineCurvesForBranchConnectors(List<Connector> endConnectors)
        {
            var curves = new List<Curve>();

            foreach (var connector1 in endConnectors)
            {
                foreach (var connector2 in endConnectors)
                {
                    var line1 = Line.CreateUnbound(connector1.Origin, -connector1.CoordinateSystem.BasisZ);
                    var line2 = Line.CreateUnbound(connector2.Origin, -connector2.CoordinateSystem.BasisZ);
                    IntersectionResultArray results;
                    var result = line1.Intersect(line2, out results);

                    if (result == SetComparisonResult.Overlap)
                    {
                        var intersectPtResult = this.GetFirstIntersectionResult(results);
                        if (!(intersectPtResult is null))
                        {
                            var intersectPt = intersectPtResult.XYZPoint;

                            var subLines = new List<Line>();
                            AddLineToLinesIfValid(connector1.Origin, intersectPt, subLines);
                            AddLineToLinesIfValid(connector2.Origin, intersectPt, subLines);

                            // remove any duplicated lines
                            foreach (var line in subLines)
                            {
                                var keepLine = true;
                                foreach (var curve in curves)
                                {
                                    // Matches endpoints in the same order only, so a segment is
                                    // dropped only when an equal segment with the same orientation
                                    // was already added.
                                    if (line.GetEndPoint(0).IsAlmostEqualTo(curve.GetEndPoint(0)) && line.GetEndPoint(1).IsAlmostEqualTo(curve.GetEndPoint(1)))
                                    {
                                        keepLine = false;
                                        break;
                                    }
                                }

                                if (keepLine)
                                {
                                    curves.Add(line);
                                }
                            }
                        }
                    }
                }
            }

            return curves;
        }
        /// <summary>
        /// Returns null for an empty result array; callers treat null as no crossing.
        /// </summary>
        private IntersectionResult GetFirstIntersectionResult(IntersectionResultArray resultArray)
        {
            return resultArray
                .Cast<IntersectionResult>()
                .FirstOrDefault();
        }

        /// <summary>
        /// Removes the point's offset along the plane normal: p − (n·(p − o))n. Example: a
        /// horizontal plane at z = 10 with n = (0,0,−1) moves (5,3,12) to (5,3,10).
        /// </summary>
        private XYZ OrthoProjectOntoPlane(Plane plane, XYZ point)
        {
            XYZ projection_vec = point - plane.Normal.DotProduct(point - plane.Origin) * plane.Normal;
            return projection_vec;
        }
    }
}
