using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Stratus.Works.Revit.Extensions
{
    public static class JtBoundingBoxXyzExtensionMethods
    {
        /// <summary>
        /// Clear the bounding box by setting its 
        /// limits to extreme positive and negative values.
        /// </summary>
        public static void Clear( this BoundingBoxXYZ bb )
        {
            // Min becomes +MaxValue on every axis and Max becomes -MaxValue. The first
            // ExpandToContain therefore replaces both. Example: after Clear, expanding by (1,2,3)
            // gives Min = Max = (1,2,3).
            double min = double.MaxValue;
            bb.Min = new XYZ( min, min, min );
            bb.Max = -bb.Min;
        }

        /// <summary>
        /// Expand to contain a given point.
        /// </summary>
        public static void ExpandToContain(
          this BoundingBoxXYZ bb,
          XYZ p)
        {
            bb.Min = new XYZ(
              Math.Min(bb.Min.X, p.X),
              Math.Min(bb.Min.Y, p.Y),
              Math.Min(bb.Min.Z, p.Z));

            bb.Max = new XYZ(
              Math.Max(bb.Max.X, p.X),
              Math.Max(bb.Max.Y, p.Y),
              Math.Max(bb.Max.Z, p.Z));
        }

        /// <summary>
        /// Expand to contain a given list of points.
        /// </summary>
        public static void ExpandToContain(
          this BoundingBoxXYZ bb,
          IEnumerable<XYZ> pts)
        {
            // Expanding by the per-axis minimum corner and maximum corner gives the same box as
            // adding each point. Empty pts throws from Min, and pts is enumerated six times.
            bb.ExpandToContain(new XYZ(
              pts.Min(p => p.X),
              pts.Min(p => p.Y),
              pts.Min(p => p.Z)));

            bb.ExpandToContain(new XYZ(
              pts.Max(p => p.X),
              pts.Max(p => p.Y),
              pts.Max(p => p.Z)));
        }

        /// <summary>
        /// Expand to contain a given bounding box.
        /// </summary>
        public static void ExpandToContain(
          this BoundingBoxXYZ bb,
          BoundingBoxXYZ other)
        {
            // We only need the Min and Max points 
            // to test the bounding box:

            bb.ExpandToContain(other.Min);
            bb.ExpandToContain(other.Max);
        }
    }
}
