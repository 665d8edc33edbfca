using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.Extensions
{
    public static class JtEdgeArrayExtensionMethods
    {
        /// <summary>
        /// Return a face boundary EdgeArray's edges as
        /// a list of XYZ coordinates.
        /// </summary>
        public static List<XYZ> GetPolygon(
          this EdgeArray ea)
        {
            int n = ea.Size;
            var pts = new List<XYZ>(n);

            // Each edge's tessellation starts at the previous edge's end point, so that point is
            // removed before appending.
            foreach (Edge e in ea)
            {
                IList<XYZ> tess = e.Tessellate();

                // Remove duplicate coinciding with 
                // previous edge end point:

                n = pts.Count;

                if (0 < n)
                {
                    pts.RemoveAt(n - 1);
                }

                pts.AddRange(tess);
            }

            // Remove final copy of duplicated start/end points:

            n = pts.Count;
            // On a closed loop the last point repeats the first. Example: a triangle of three
            // two-point edges gives 2, 3, then 4 points, trimmed to 3. An empty array throws here.
            pts.RemoveAt(n - 1);
            return pts;
        }
    }
}
