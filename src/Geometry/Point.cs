using System;

namespace Calrerel.Stratus.Works.Revit.Geometry
{
    /// <summary>
    /// A point or vector in model coordinates, free of the Revit API so it can be serialized.
    /// </summary>
    [Serializable]
    public class Point
    {
        public double X { get; set; }

        public double Y { get; set; }

        public double Z { get; set; }

        public Point()
        {
        }

        public Point(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Distance from the origin, i.e. the length of this point taken as a vector.
        /// </summary>
        public double Length
        {
            get { return Math.Sqrt(X * X + Y * Y + Z * Z); }
        }

        public double DistanceTo(Point point)
        {
            return (this - point).Length;
        }

        public static Point operator -(Point a, Point b)
        {
            return new Point(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        }

        public override string ToString()
        {
            return $"({X}, {Y}, {Z})";
        }
    }
}
