using Autodesk.Revit.DB;

namespace Calrerel.Stratus.Works.Revit.Extensions
{
    /// <summary>
    /// Example for all three: origin (0,0,0), normal Z, XVec X, YVec Y, p (1,2,5). Distance is 5,
    /// projection is (1,2,0), and the UV is (1,2).
    /// </summary>
    public static class JtPlaneExtensionMethods
    {
        /// <summary>
        /// Provide the signed distance of the given point to this plane.
        /// </summary>
        public static double SignedDistanceTo( this Plane plane, XYZ p )
        {
            // This direction vector points from
            // the plane origin to the given point:

            XYZ v = p - plane.Origin;

            // Project the direction vector onto the 
            // plane normal, obtaining the signed distance.

            return plane.Normal.DotProduct( v );
        }

        /// <summary>
        /// Project a given 3D point onto this plane.
        /// </summary>
        public static XYZ ProjectOnto( this Plane plane, XYZ p )
        {
            // Positive on the side the normal points to, so subtracting moves p back onto the
            // plane.
            double distance = plane.SignedDistanceTo( p );

            // Subtract the normal component of the input 
            // point, i.e. add the inverted normal projection.

            return p - distance * plane.Normal;
        }

        /// <summary>
        /// Provide the 2D parameter coordinates of a 
        /// given 3D point on this plane.
        /// </summary>
        public static UV ProjectInto( this Plane plane, XYZ p )
        {
            // UV is measured from the plane origin along XVec and YVec.
            XYZ q = plane.ProjectOnto( p );

            XYZ o = plane.Origin;

            XYZ v = q - o;

            double x = v.DotProduct( plane.XVec );
            double y = v.DotProduct( plane.YVec );

            return new UV( x, y );
        }
    }
}
