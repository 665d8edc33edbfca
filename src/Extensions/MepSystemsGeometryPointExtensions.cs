using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Calrerel.Stratus.Works.Revit.Extensions
{
    /// <summary>
    /// Converts the add-in's Point type into Revit XYZ values.
    /// </summary>
    public static class MepSystemsGeometryPointExtensions
    {
        /// <summary>
        /// Converts Calrerel.Stratus.Works.Revit.Geometry.Point to Revit API XYZ.
        /// </summary>
        /// <returns>Point</returns>
        public static XYZ ToPoint(this Calrerel.Stratus.Works.Revit.Geometry.Point point)
        {
            // A point equal to default maps to XYZ.Zero instead of failing.
            if (point != default)
                return new XYZ(point.X, point.Y, point.Z);

            return XYZ.Zero;
        }

        /// <summary>
        /// Converts List of Calrerel.Stratus.Works.Revit.Geometry.Point to List of Revit API XYZ.
        /// </summary>
        /// <returns>List of Points</returns>
        public static List<XYZ> ToPointList(this List<Calrerel.Stratus.Works.Revit.Geometry.Point> pointList)
        {
            // A null list gives an empty list, never null. Order is kept, one XYZ per point.
            List<XYZ> xyzPointList = new List<XYZ>();

            if (pointList is not null)
            {
                foreach (Calrerel.Stratus.Works.Revit.Geometry.Point point in pointList)
                {
                    xyzPointList.Add(point.ToPoint());
                }
            }

            return xyzPointList;
        }
    }
}
