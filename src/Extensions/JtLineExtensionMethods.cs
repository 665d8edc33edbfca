/*
 * Tests whether a point lies on a line's bounded segment between its two end points, using
 * distances alone.
 */
using Autodesk.Revit.DB;

namespace Calrerel.Stratus.Works.Revit.Extensions
{
    public static class JtLineExtensionMethods
    {
        /// <summary>
        /// Determine whether this line contains the given 
        /// XYZ point.
        /// </summary>
        public static bool Contains(
          this Line line,
          XYZ p,
          double tolerance = 1.0e-9 )
        {
            XYZ p0 = line.GetEndPoint( 0 );
            XYZ p1 = line.GetEndPoint( 1 );

            double lineLength = p0.DistanceTo( p1 );
            double p0p = p0.DistanceTo( p );
            double pp1 = p.DistanceTo( p1 );
            // On the segment the two distances sum exactly to the length. For (0,0,0)-(10,0,0) and
            // p=(5,1,0), the test is 10.198-10=0.198, times 10 is 1.98, so the result is false.
            double test = p0p + pp1 - lineLength;

            bool isOnTheLine = test * lineLength < tolerance;

            return isOnTheLine;
        }
    }
}
