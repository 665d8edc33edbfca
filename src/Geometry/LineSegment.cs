/*
 * Serializable pair of start and end Points. It reports the segment's length and the distance from
 * a point to the infinite line through the two ends.
 */
using System;

namespace Calrerel.Stratus.Works.Revit.Geometry
{
    [Serializable]
    public class LineSegment
    {
        public Point StartPoint { get; set; }

        public Point EndPoint { get; set; }

        public LineSegment()
        {
        }

        public LineSegment(Point startPoint, Point endPoint)
        {
            StartPoint = startPoint;

            EndPoint = endPoint;
        }

        public double Length
        {
            get { return (EndPoint - StartPoint).Length; }
        }

        public double GetPerpendicularDistance(Point point)
        {
            // A zero-length segment has no direction, so the distance to the start point is
            // returned instead of dividing by zero.
            if (Length == 0)
            {
                return (StartPoint - point).Length;
            }

            // dot is the point's projection parameter along the line. It is not clamped to [0,1],
            // so a point beyond either end is measured to the extended line. Example: start
            // (0,0,0), end (2,0,0), point (3,1,0): dot = 6/4 = 1.5, the foot is (3,0,0) and the
            // distance is 1.
            var dot = ((point.X - StartPoint.X) * (EndPoint.X - StartPoint.X) + (point.Y - StartPoint.Y) * (EndPoint.Y - StartPoint.Y) + (point.Z - StartPoint.Z) * (EndPoint.Z - StartPoint.Z)) / (Length * Length);
            var result = new Point
            {
                X = (StartPoint.X + dot * (EndPoint.X - StartPoint.X)),
                Y = (StartPoint.Y + dot * (EndPoint.Y - StartPoint.Y)),
                Z = (StartPoint.Z + dot * (EndPoint.Z - StartPoint.Z))
            };

            return (point - result).Length;
        }

        public override string ToString()
        {
            return $"{StartPoint}-{EndPoint}";
        }
    }
}
