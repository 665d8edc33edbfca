/*
 * Vector tests and conversions on Revit XYZ values. IsParallelTo normalizes both vectors and
 * accepts the same or the opposite direction within the tolerance. IsPerpendicularTo compares the
 * raw dot product, so its tolerance scales with both vectors' lengths.
 */
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Geometry;
using System;

namespace Calrerel.Stratus.Works.Revit.Extensions
{
    public static class XYZExtensions
    {
        public static bool IsParallelTo(this XYZ sourceVector, XYZ vector, double tolerance)
        {
            var sourceNormalizedVector = sourceVector.Normalize();
            var normalizedVector = vector.Normalize();

            return (sourceNormalizedVector.IsAlmostEqualTo(normalizedVector, tolerance) ||
                sourceNormalizedVector.IsAlmostEqualTo(-normalizedVector, tolerance));
        }

        public static bool IsPerpendicularTo(this XYZ sourceVector, XYZ vector, double tolerance)
        {
            return Math.Abs(sourceVector.DotProduct(vector)) < tolerance;
        }

        /// <summary>
        /// The result is at right angles to both the source and the normal, so it lies in the
        /// plane; it is not normalized.
        /// </summary>
        public static XYZ PerpVector(this XYZ sourceVector, XYZ planeNormal)
        {
            return sourceVector.CrossProduct(planeNormal);
        }

        public static Calrerel.Stratus.Works.Revit.Geometry.Point ToPoint(this XYZ point)
        {
            return new Calrerel.Stratus.Works.Revit.Geometry.Point(point.X, point.Y, point.Z);
        }
    }
}
