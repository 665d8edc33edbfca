using System;
using System.Collections.Generic;
using System.Windows;
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Extensions;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    public static class GeometryHelper
    {
        /// <summary>
        /// Revit lengths are in feet, so one thirty-second of an inch is 1/(32*12) = 1/384 ft,
        /// about 0.0026042.
        /// </summary>
        private const double LengthTolerance = 0.0026041666666667; //one thirty-second of an inch
        private static bool bHaveShownError = false;

        /// <summary>
        /// Inclusive on every face, so a point lying on the boundary counts as inside. Min and Max
        /// are compared as stored and the box's Transform is not applied, so pt must be in the same
        /// coordinates.
        /// </summary>
        public static bool BoundingBoxContainsPoint(BoundingBoxXYZ bbox, XYZ pt)
        {
            if (bbox.Min.X <= pt.X && bbox.Min.Y <= pt.Y && bbox.Min.Z <= pt.Z &&
               bbox.Max.X >= pt.X && bbox.Max.Y >= pt.Y && bbox.Max.Z >= pt.Z)
                return true;

            return false;
        }

        /// <summary>
        /// A LocationCurve takes precedence over instance geometry. The refs are set only when true
        /// is returned; on false they keep their incoming values.
        /// </summary>
        public static bool GetStartAndEndPoints(Element element, ref XYZ startPoint, ref XYZ endPoint)
        {
            Curve curve = null;

            var location = element.GetLocation();
            if (location is LocationCurve)
            {
                curve = (location as LocationCurve).Curve;
            }
            //for elements that have a 'host' being a curve based direction
            //i.e. generic modle lines, on a rectanglar detail line,
            //no top and bottom
            else if (element is FamilyInstance)
            {
                // The default Options are used here, unlike the Fine detail level used for area
                // and volume.
                foreach (GeometryObject instGeoObj in (element as FamilyInstance).get_Geometry(new Options()))
                {
                    if (instGeoObj is GeometryInstance)
                    {
                        var insGeoElem = (instGeoObj as GeometryInstance).GetInstanceGeometry();
                        if (insGeoElem != null)
                        {
                            var lines = new List<Line>();
                            var arcs = new List<Arc>();
                            foreach (GeometryObject insGeoObj in insGeoElem)
                            {
                                if (insGeoObj is Line)
                                {
                                    lines.Add(insGeoObj as Line);
                                }
                                else if (insGeoObj is Arc)
                                {
                                    arcs.Add(insGeoObj as Arc);
                                }
                            }
                            // The start comes from the first line's start and the end from the
                            // second line's end, in the order the geometry enumerates them.
                            if (lines.Count == 2 && arcs.Count == 1)
                            {
                                startPoint = lines[0].GetEndPoint(0);
                                endPoint = lines[1].GetEndPoint(1);
                                return true;
                            }
                            else if (lines.Count == 0 && arcs.Count == 1)
                            {
                                startPoint = (arcs[0] as Arc).GetEndPoint(0);
                                endPoint = (arcs[0] as Arc).GetEndPoint(1);
                                return true;
                            }
                            else if (lines.Count >= 1 && arcs.Count == 0)
                            {
                                startPoint = (lines[0] as Line).GetEndPoint(0);
                                endPoint = (lines[0] as Line).GetEndPoint(1);
                                return true;
                            }
                            else
                            {
                                if (!bHaveShownError)
                                {
                                    bHaveShownError = true;
                                }
                            }
                        }
                    }
                }
            }
            // Reached for curve-located elements, or when no instance geometry matched one of the
            // line/arc patterns above.
            if (curve != null)
            {
                startPoint = curve.GetEndPoint(0);
                endPoint = curve.GetEndPoint(1);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the surface area of a familyInstance element.
        /// The surface area is just the sum of the surface area of the individual solids the object is made up of and does not perform elimination of
        /// surfaces that are coincident/overlapping.
        /// </summary>
        /// <param name="element">The element to measure.</param>
        /// <returns>The surface area of the element, measured in Square Feet.</returns>
        public static double GetSurfaceArea(Element element)
        {
            // Fine detail level, so the measured solids are the fine representation, which can
            // differ from coarser views.
            Options options = new Options()
            {
                DetailLevel = ViewDetailLevel.Fine,
            };

            return GetSurfaceArea(element.get_Geometry(options));
        }

        /// <summary>
        /// Returns the volume of a familyInstance element.
        /// The volume is just the sum of the volumes of the individual solids the object is made up of but does not perform elimination of
        /// volumes that are  coincident/overlapping.
        /// </summary>
        /// <param name="element">The element to measure.</param>
        /// <returns>The volume of the element, measured in Cubic Feet.</returns>
        public static double GetVolume(Element element)
        {
            Options options = new Options()
            {
                DetailLevel = ViewDetailLevel.Fine,
            };

            return GetVolume(element.get_Geometry(options));
        }

        /// <summary>
        /// Recursive: solids are summed, nested instance geometry is descended into, and every
        /// other object type is ignored. Geometry with no solids gives 0.
        /// </summary>
        private static double GetSurfaceArea(GeometryElement geometryElement)
        {
            double area = 0;

            foreach (GeometryObject geometryObject in geometryElement)
            {
                if (geometryObject is Solid)
                {
                    area += ((Solid)geometryObject).SurfaceArea;
                }
                else if (geometryObject is GeometryInstance)
                {
                    area += GetSurfaceArea(((GeometryInstance)geometryObject).GetInstanceGeometry());
                }
            }

            return area;
        }

        /// <summary>
        /// Same traversal as GetSurfaceArea, summing Volume instead.
        /// </summary>
        private static double GetVolume(GeometryElement geometryElement)
        {
            double volume = 0;

            foreach (GeometryObject geometryObject in geometryElement)
            {
                if (geometryObject is Solid)
                {
                    volume += ((Solid)geometryObject).Volume;
                }
                else if (geometryObject is GeometryInstance)
                {
                    volume += GetVolume(((GeometryInstance)geometryObject).GetInstanceGeometry());
                }
            }

            return volume;
        }

        /// <summary>
        /// This is an extension on XYZ. It returns a real line only when the points are farther
        /// apart than LengthTolerance.
        /// </summary>
        public static Line CreateLineBounded(this XYZ startPt, XYZ endPt, bool returnNullIfLengthLessThanTolerance = false)
        {
            // Strict greater-than: a distance exactly equal to LengthTolerance takes the fallback
            // below.
            if (startPt.DistanceTo(endPt) > LengthTolerance) //create line or arc
            {
                try
                {
                    return Line.CreateBound(startPt, endPt);
                }
                catch (Exception)
                {  //sometimes it says the distance is more than tolerance by rounding error. just resort to return a tiny line.
                }
            }
            if (returnNullIfLengthLessThanTolerance)
                return null;
            // The fallback ignores endPt and always points along +Z, with length LengthTolerance
            // (1/384 ft).
            return Line.CreateBound(startPt, startPt + XYZ.BasisZ * LengthTolerance); 
        }
    }
}
