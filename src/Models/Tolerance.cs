using Autodesk.Revit.DB;
using System;

namespace Calrerel.Stratus.Works.Revit.Models
{
	public class Tolerance
	{
		// Units:  Inches to Feet

		public const double Angle = .01;                            // Angles

		/// <summary>
		/// 1/16 inch is 0.0625 in, which is 0.0625 / 12 = 0.0052083333... ft.
		/// </summary>
		public const double Length = 0.0625 / 12.0;                 // 1/16 Inch in Feet (Used for conduit length and round up)

		public const double Point = 0.0001;                         // Points in 3D space

		public const double Vector = 0.0001;                        // Direction vectors

		public const double Weight = 0.0001;                        // Weight in Pounds

		// Round passednumber up to nearest roundto.
		// For example, if user passes 13 and roundto is 4 then 13 is rounded up to 16.
		public static double RoundUpToNearest(double passednumber, double roundto)
		{
			// A zero step would divide by zero, so the value is returned unchanged.
			if (roundto == 0) {
				return passednumber;
			}

			// Example: 13 / 4 = 3.25, the ceiling is 4, and 4 * 4 = 16. Values already on a
			// multiple stay as they are.
			return Math.Ceiling(passednumber / roundto) * roundto;
		}

		public static bool ArePointsEqual (XYZ a, XYZ b) {
			// A null point is never equal to anything, not even another null.
			if (a == null || b == null) return false;
			return a.DistanceTo (b) <= Point;
		}

		public static bool AreVectorsEqual (XYZ a, XYZ b)
		{
			if (a == null || b == null) return false;
			return a.IsAlmostEqualTo (b, Vector);
		}

		public static bool AreAnglesEqual(double dAngle1, double dAngle2)
		{
			// Strict less-than, so a difference of exactly Angle does not count as equal.
			return Math.Abs(dAngle1 - dAngle2) < Angle;
		}
	}
}
