/*
 * Extension method that returns the point of one list lying nearest to any point of a second list,
 * found by measuring the distance of every pair. Both lists must be non-null and non-empty, or an
 * argument exception is thrown.
 */
using System;
using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.Geometry
{
    public static class GeometryExtensions
    {
        public static Point NearestPoint(this List<Point> thisPointCollection, List<Point> pointCollection)
        {
            if (thisPointCollection == null)
            {
                throw new ArgumentNullException(nameof(thisPointCollection));
            }

            if (thisPointCollection.Count == 0)
            {
                throw new ArgumentException(nameof(thisPointCollection) + " contains no points");
            }

            if (pointCollection == null)
            {
                throw new ArgumentNullException(nameof(pointCollection));
            }

            if (pointCollection.Count == 0)
            {
                throw new ArgumentException(nameof(pointCollection) + " contains no points");
            }

            // The starting distance is a large number so that the first pair normally replaces it.
            // If no pair is closer than it, the first point of thisPointCollection is returned.
            var length = 1000000000000.0;
            var point = thisPointCollection[0];
            foreach (var thisPoint in thisPointCollection)
            {
                foreach (var pointComparer in pointCollection)
                {
                    var vector = thisPoint - pointComparer;
                    // The strict less-than keeps the earliest pair when distances tie. Example:
                    // this = {(0,0,0),(5,0,0)}, other = {(4,0,0)}: the distances are 4 and then 1,
                    // so (5,0,0) is returned.
                    if (!(vector.Length < length))
                    {
                        continue;
                    }

                    point = thisPoint;
                    length = vector.Length;
                }
            }

            return point;
        }
    }
}
