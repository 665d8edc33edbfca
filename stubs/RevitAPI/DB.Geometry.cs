// Stand-in for Autodesk Revit's RevitAPI.dll (Autodesk.Revit.DB geometry): a plain stand-in written from the add-in's calls, not the real assembly.
// XYZ, UV, Transform, Plane, Line, Arc and BoundingBoxXYZ do real maths; lengths are in feet, angles in radians.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        internal const double Tol = 1e-9;
        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }
        public double X { get; }
        public double Y { get; }
        public double Z { get; }
        public static XYZ Zero => new XYZ(0, 0, 0);
        public static XYZ BasisX => new XYZ(1, 0, 0);
        public static XYZ BasisZ => new XYZ(0, 0, 1);
        internal static XYZ UnitY => new XYZ(0, 1, 0);

        public XYZ Add(XYZ source) => new XYZ(X + source.X, Y + source.Y, Z + source.Z);
        public XYZ Subtract(XYZ source) => new XYZ(X - source.X, Y - source.Y, Z - source.Z);
        public XYZ Multiply(double value) => new XYZ(X * value, Y * value, Z * value);
        internal XYZ Divide(double value) => new XYZ(X / value, Y / value, Z / value);
        public XYZ Negate() => new XYZ(-X, -Y, -Z);
        public double GetLength() => Math.Sqrt(X * X + Y * Y + Z * Z);
        public double DistanceTo(XYZ source) => Subtract(source).GetLength();
        public double DotProduct(XYZ source) => X * source.X + Y * source.Y + Z * source.Z;
        public XYZ CrossProduct(XYZ source) => new XYZ(Y * source.Z - Z * source.Y, Z * source.X - X * source.Z, X * source.Y - Y * source.X);
        public XYZ Normalize() { double l = GetLength(); return l < Tol ? Zero : Divide(l); }
        public bool IsZeroLength() => GetLength() < Tol;
        public bool IsUnitLength() => Math.Abs(GetLength() - 1) < 1e-9;
        public bool IsAlmostEqualTo(XYZ source) => IsAlmostEqualTo(source, 1e-9);
        public bool IsAlmostEqualTo(XYZ source, double tolerance) => DistanceTo(source) <= tolerance;

        /// <summary>Angle in [0, π] between the two vectors.</summary>
        public double AngleTo(XYZ source)
        {
            double l = GetLength() * source.GetLength();
            if (l < Tol) return 0;
            return Math.Acos(Math.Max(-1, Math.Min(1, DotProduct(source) / l)));
        }

        /// <summary>Counter-clockwise angle in [0, 2π) from this vector to <paramref name="right"/>, both projected on the plane of <paramref name="normal"/>.</summary>
        public double AngleOnPlaneTo(XYZ right, XYZ normal)
        {
            XYZ n = normal.Normalize();
            XYZ a = Subtract(n.Multiply(DotProduct(n))), b = right.Subtract(n.Multiply(right.DotProduct(n)));
            double angle = Math.Atan2(n.DotProduct(a.CrossProduct(b)), a.DotProduct(b));
            return angle < 0 ? angle + 2 * Math.PI : angle;
        }

        public static XYZ operator +(XYZ a, XYZ b) => a.Add(b);
        public static XYZ operator -(XYZ a, XYZ b) => a.Subtract(b);
        public static XYZ operator -(XYZ a) => a.Negate();
        public static XYZ operator *(XYZ a, double b) => a.Multiply(b);
        public static XYZ operator *(double a, XYZ b) => b.Multiply(a);
        public static XYZ operator /(XYZ a, double b) => a.Divide(b);
        public override string ToString() => $"({X:0.000000000}, {Y:0.000000000}, {Z:0.000000000})";
    }

    /// <summary>
    /// U and V are internal here, so other code cannot read them, whereas Revit exposes both
    /// publicly.
    /// </summary>
    public class UV
    {
        public UV(double u, double v) { U = u; V = v; }
        internal double U { get; }
        internal double V { get; }
        public double DistanceTo(UV source) => Math.Sqrt((U - source.U) * (U - source.U) + (V - source.V) * (V - source.V));
        public static UV operator +(UV a, UV b) => new UV(a.U + b.U, a.V + b.V);
        public override string ToString() => $"({U:0.000000000}, {V:0.000000000})";
    }

    public class Transform
    {
        internal Transform(XYZ origin, XYZ x, XYZ y, XYZ z) { Origin = origin; BasisX = x; BasisY = y; BasisZ = z; }
        /// <summary>
        /// Identity is internal here, while Revit's Transform.Identity is public.
        /// </summary>
        internal static Transform Identity => new Transform(XYZ.Zero, XYZ.BasisX, XYZ.UnitY, XYZ.BasisZ);
        public XYZ Origin { get; set; }
        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }

        internal XYZ OfVector(XYZ v) => BasisX * v.X + BasisY * v.Y + BasisZ * v.Z;
        public XYZ OfPoint(XYZ point) => Origin + OfVector(point);

        public Transform Inverse
        {
            get
            {
                // Inverse of the 3x3 basis matrix (columns BasisX/Y/Z) by the adjugate.
                XYZ c0 = BasisY.CrossProduct(BasisZ), c1 = BasisZ.CrossProduct(BasisX), c2 = BasisX.CrossProduct(BasisY);
                double det = BasisX.DotProduct(c0);
                XYZ ix = new XYZ(c0.X, c1.X, c2.X) / det, iy = new XYZ(c0.Y, c1.Y, c2.Y) / det, iz = new XYZ(c0.Z, c1.Z, c2.Z) / det;
                var inv = new Transform(XYZ.Zero, ix, iy, iz);
                inv.Origin = -inv.OfVector(Origin);
                return inv;
            }
        }

        public static Transform CreateRotationAtPoint(XYZ axis, double angle, XYZ origin)
        {
            XYZ k = axis.Normalize();
            XYZ Rot(XYZ v) => v * Math.Cos(angle) + k.CrossProduct(v) * Math.Sin(angle) + k * (k.DotProduct(v) * (1 - Math.Cos(angle)));
            XYZ x = Rot(XYZ.BasisX), y = Rot(XYZ.UnitY), z = Rot(XYZ.BasisZ);
            var t = new Transform(XYZ.Zero, x, y, z);
            t.Origin = origin - t.OfVector(origin);
            return t;
        }

        /// <summary>This transform applied after <paramref name="right"/>.</summary>
        internal Transform Multiply(Transform right) => new Transform(OfPoint(right.Origin), OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ));

        internal static Transform CreateTranslation(XYZ v) => new Transform(v, XYZ.BasisX, XYZ.UnitY, XYZ.BasisZ);
    }

    public class Plane
    {
        private Plane(XYZ origin, XYZ x, XYZ y, XYZ normal) { Origin = origin; XVec = x; YVec = y; Normal = normal; }
        public XYZ Origin { get; }
        public XYZ XVec { get; }
        public XYZ YVec { get; }
        public XYZ Normal { get; }

        public static Plane CreateByNormalAndOrigin(XYZ normal, XYZ origin)
        {
            XYZ n = normal.Normalize();
            XYZ x = Math.Abs(n.Z) < 0.9 ? XYZ.BasisZ.CrossProduct(n).Normalize() : XYZ.UnitY.CrossProduct(n).Normalize();
            return new Plane(origin, x, n.CrossProduct(x), n);
        }

        /// <summary>
        /// The two vectors are only normalised, never checked, so non-orthogonal input still gives
        /// a plane; Revit throws when basisX and basisY are not orthogonal.
        /// </summary>
        public static Plane CreateByOriginAndBasis(XYZ origin, XYZ basisX, XYZ basisY)
            => new Plane(origin, basisX.Normalize(), basisY.Normalize(), basisX.CrossProduct(basisY).Normalize());
    }

    public class BoundingBoxXYZ
    {
        /// <summary>
        /// The constructor is internal here, while Revit lets callers create a box through a public
        /// constructor.
        /// </summary>
        internal BoundingBoxXYZ() { Min = XYZ.Zero; Max = XYZ.Zero; }
        public XYZ Min { get; set; }
        public XYZ Max { get; set; }
    }

    public class Outline
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint) { MinimumPoint = minimumPoint; MaximumPoint = maximumPoint; }
        public XYZ MinimumPoint { get; set; }
        public XYZ MaximumPoint { get; set; }
        public void AddPoint(XYZ point)
        {
            MinimumPoint = new XYZ(Math.Min(MinimumPoint.X, point.X), Math.Min(MinimumPoint.Y, point.Y), Math.Min(MinimumPoint.Z, point.Z));
            MaximumPoint = new XYZ(Math.Max(MaximumPoint.X, point.X), Math.Max(MaximumPoint.Y, point.Y), Math.Max(MaximumPoint.Z, point.Z));
        }

        internal bool Intersects(BoundingBoxXYZ box)
            => box != null && box.Min.X <= MaximumPoint.X && box.Max.X >= MinimumPoint.X && box.Min.Y <= MaximumPoint.Y
               && box.Max.Y >= MinimumPoint.Y && box.Min.Z <= MaximumPoint.Z && box.Max.Z >= MinimumPoint.Z;
    }

    public abstract class GeometryObject { }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> objects;
        internal GeometryElement(IEnumerable<GeometryObject> objects) { this.objects = objects.ToList(); }
        public IEnumerator<GeometryObject> GetEnumerator() => objects.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>
    /// GetInstanceGeometry moves only the Curve objects of the symbol geometry by the transform, so
    /// solids and other objects come back in symbol coordinates, whereas Revit transforms all of
    /// the instance geometry.
    /// </summary>
    public class GeometryInstance : GeometryObject
    {
        private readonly GeometryElement symbolGeometry;
        private readonly Transform transform;
        internal GeometryInstance(GeometryElement symbolGeometry, Transform transform) { this.symbolGeometry = symbolGeometry; this.transform = transform; }
        /// <summary>The symbol's curves placed by the instance transform.</summary>
        public GeometryElement GetInstanceGeometry()
            => new GeometryElement(symbolGeometry.Select(g => g is Curve c ? c.CreateTransformed(transform) : g));
    }

    /// <summary>
    /// Holds only the area and volume it was built with and exposes no faces or edges, while
    /// Revit's Solid gives access to both.
    /// </summary>
    public class Solid : GeometryObject
    {
        internal Solid(double surfaceArea, double volume) { SurfaceArea = surfaceArea; Volume = volume; }
        public double SurfaceArea { get; }
        public double Volume { get; }
    }

    public class Edge : GeometryObject
    {
        private readonly Curve curve;
        internal Edge(Curve curve) { this.curve = curve; }
        public IList<XYZ> Tessellate() => curve.Tessellate();
    }

    /// <summary>
    /// Nothing in this class adds to the list, so Size is always 0 and enumeration yields nothing,
    /// unlike Revit, whose edge arrays hold a solid's edges.
    /// </summary>
    public class EdgeArray : IEnumerable
    {
        private readonly List<Edge> edges = new List<Edge>();
        public int Size => edges.Count;
        public IEnumerator GetEnumerator() => edges.GetEnumerator();
    }

    public class Options
    {
        public Options() { }
        public ViewDetailLevel DetailLevel { get; set; }
    }

    public class IntersectionResult
    {
        internal IntersectionResult(XYZ point, double parameter, double distance) { XYZPoint = point; Parameter = parameter; Distance = distance; }
        public XYZ XYZPoint { get; }
        public double Parameter { get; }
        public double Distance { get; }
    }

    public class IntersectionResultArray : IEnumerable
    {
        internal readonly List<IntersectionResult> Items = new List<IntersectionResult>();
        internal IntersectionResultArray() { }
        public IntersectionResult this[int index] => Items[index];
        internal int Size => Items.Count;
        public IEnumerator GetEnumerator() => Items.GetEnumerator();
    }

    /// <summary>A parametric curve: a point of raw parameter t, bounded to [start, end] unless unbound.</summary>
    public abstract class Curve : GeometryObject
    {
        internal double StartParameter, EndParameter;
        internal bool IsBound { get; set; } = true;

        internal abstract XYZ Evaluate(double t);
        internal abstract double ClosestParameter(XYZ p);
        internal abstract Curve CreateTransformed(Transform t);
        internal abstract Curve Copy();
        internal virtual IList<XYZ> Tessellate() => new List<XYZ> { GetEndPoint(0), GetEndPoint(1) };

        public XYZ GetEndPoint(int index)
        {
            if (!IsBound) throw new InvalidOperationException("The curve is unbound.");
            return Evaluate(index == 0 ? StartParameter : EndParameter);
        }

        public abstract double Length { get; }
        public void MakeUnbound() { IsBound = false; }
        public double ComputeRawParameter(double normalizedParameter) => StartParameter + normalizedParameter * (EndParameter - StartParameter);

        public IntersectionResult Project(XYZ point)
        {
            double t = ClosestParameter(point);
            if (IsBound) t = Math.Max(StartParameter, Math.Min(EndParameter, t));
            XYZ q = Evaluate(t);
            return new IntersectionResult(q, t, q.DistanceTo(point));
        }

        public SetComparisonResult Intersect(Curve curve) => Intersect(curve, out _);

        public SetComparisonResult Intersect(Curve curve, out IntersectionResultArray resultArray)
        {
            resultArray = null;
            if (this is Line a && curve is Line b) return Line.IntersectLines(a, b, ref resultArray);
            // Arcs: intersect their tessellated chords.
            var results = new IntersectionResultArray();
            // Each point found lies on a chord, off the true arc by up to the chord's sagitta
            // (about 0.00095 for a radius of 1 and a 5° step). Only Disjoint or Overlap can
            // result, while Revit intersects the exact curves and can also report Subset, Superset
            // or Equal.
            foreach (Line s1 in Segments())
                foreach (Line s2 in curve.Segments())
                {
                    IntersectionResultArray r = null;
                    if (Line.IntersectLines(s1, s2, ref r) == SetComparisonResult.Overlap && r != null
                        && !results.Items.Any(x => x.XYZPoint.IsAlmostEqualTo(r[0].XYZPoint, 1e-6)))
                    {
                        XYZ p = r[0].XYZPoint;
                        results.Items.Add(new IntersectionResult(p, ClosestParameter(p), 0));
                    }
                }
            if (results.Size == 0) return SetComparisonResult.Disjoint;
            resultArray = results;
            return SetComparisonResult.Overlap;
        }

        private IEnumerable<Line> Segments()
        {
            if (this is Line l) { yield return l; yield break; }
            IList<XYZ> pts = Tessellate();
            for (int i = 1; i < pts.Count; i++) yield return Line.Segment(pts[i - 1], pts[i]);
        }
    }

    public class Line : Curve
    {
        private Line(XYZ origin, XYZ direction, double length, bool bound)
        {
            Origin = origin; Direction = direction.Normalize(); StartParameter = 0; EndParameter = length; IsBound = bound;
        }

        public XYZ Origin { get; }
        public XYZ Direction { get; }
        public override double Length => IsBound ? EndParameter - StartParameter : double.PositiveInfinity;

        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2)
        {
            double length = endpoint1.DistanceTo(endpoint2);
            if (length < 0.00256026455729167) throw new ArgumentException("Curve length is too small for Revit's tolerance.");
            return new Line(endpoint1, endpoint2 - endpoint1, length, true);
        }

        internal static Line Segment(XYZ a, XYZ b) => new Line(a, b - a, a.DistanceTo(b), true);

        public static Line CreateUnbound(XYZ origin, XYZ direction) => new Line(origin, direction, 1, false);

        internal override XYZ Evaluate(double t) => Origin + Direction * t;
        internal override double ClosestParameter(XYZ p) => (p - Origin).DotProduct(Direction);
        /// <summary>
        /// The direction is normalised again and the parameter range kept, so a scaling transform
        /// leaves the line's length unchanged, while Revit scales the line with the transform.
        /// </summary>
        internal override Curve CreateTransformed(Transform t)
            => new Line(t.OfPoint(Origin), t.OfVector(Direction), EndParameter, IsBound) { StartParameter = StartParameter };
        internal override Curve Copy() => new Line(Origin, Direction, EndParameter, IsBound) { StartParameter = StartParameter };

        private bool Contains(double t) => !IsBound || (t >= StartParameter - 1e-9 && t <= EndParameter + 1e-9);

        internal static SetComparisonResult IntersectLines(Line a, Line b, ref IntersectionResultArray resultArray)
        {
            const double tol = 1e-6;
            XYZ w = a.Origin - b.Origin;
            XYZ cross = a.Direction.CrossProduct(b.Direction);
            if (cross.GetLength() < 1e-9)
            {
                // Parallel: collinear or disjoint.
                if ((w - b.Direction * w.DotProduct(b.Direction)).GetLength() > tol) return SetComparisonResult.Disjoint;
                if (!a.IsBound && !b.IsBound) return SetComparisonResult.Equal;
                if (!a.IsBound) return SetComparisonResult.Superset;
                if (!b.IsBound) return SetComparisonResult.Subset;
                double s0 = b.ClosestParameter(a.GetEndPoint(0)), s1 = b.ClosestParameter(a.GetEndPoint(1));
                double lo = Math.Min(s0, s1), hi = Math.Max(s0, s1);
                if (hi < b.StartParameter - tol || lo > b.EndParameter + tol) return SetComparisonResult.Disjoint;
                if (Math.Abs(lo - b.StartParameter) < tol && Math.Abs(hi - b.EndParameter) < tol) return SetComparisonResult.Equal;
                if (lo >= b.StartParameter - tol && hi <= b.EndParameter + tol) return SetComparisonResult.Subset;
                if (lo <= b.StartParameter + tol && hi >= b.EndParameter - tol) return SetComparisonResult.Superset;
                return SetComparisonResult.Overlap;
            }
            // Closest points of the two infinite lines.
            double d1 = a.Direction.DotProduct(b.Direction), e = a.Direction.DotProduct(w), f = b.Direction.DotProduct(w);
            double denom = 1 - d1 * d1;
            double ta = (d1 * f - e) / denom, tb = (f - d1 * e) / denom;
            XYZ pa = a.Evaluate(ta), pb = b.Evaluate(tb);
            if (pa.DistanceTo(pb) > tol || !a.Contains(ta) || !b.Contains(tb)) return SetComparisonResult.Disjoint;
            resultArray = new IntersectionResultArray();
            resultArray.Items.Add(new IntersectionResult(pa, ta, 0));
            return SetComparisonResult.Overlap;
        }
    }

    public class Arc : Curve
    {
        private readonly XYZ xDir, yDir;

        private Arc(XYZ center, double radius, XYZ xDir, XYZ yDir, double endAngle)
        {
            Center = center; Radius = radius; this.xDir = xDir; this.yDir = yDir; StartParameter = 0; EndParameter = endAngle;
        }

        internal XYZ Center { get; }
        internal double Radius { get; }
        public XYZ Normal => xDir.CrossProduct(yDir).Normalize();
        public override double Length => Radius * (EndParameter - StartParameter);

        /// <summary>The circular arc from end0 through pointOnArc to end1.</summary>
        public static Arc Create(XYZ end0, XYZ end1, XYZ pointOnArc)
        {
            XYZ a = pointOnArc - end0, b = end1 - end0;
            XYZ n = a.CrossProduct(b);
            if (n.GetLength() < 1e-9) throw new ArgumentException("The points are collinear.");
            // Circumcentre of the triangle end0, pointOnArc, end1.
            XYZ center = end0 + (b.CrossProduct(n) * a.DotProduct(a) + n.CrossProduct(a) * b.DotProduct(b)) / (2 * n.DotProduct(n));
            XYZ normal = n.Normalize();
            XYZ x = (end0 - center).Normalize();
            XYZ y = normal.CrossProduct(x);
            var arc = new Arc(center, end0.DistanceTo(center), x, y, 0);
            arc.EndParameter = arc.Angle(end1);
            if (arc.EndParameter < 1e-12) arc.EndParameter = 2 * Math.PI;
            return arc;
        }

        private double Angle(XYZ p)
        {
            XYZ v = p - Center;
            double t = Math.Atan2(v.DotProduct(yDir), v.DotProduct(xDir));
            return t < 0 ? t + 2 * Math.PI : t;
        }

        internal override XYZ Evaluate(double t) => Center + xDir * (Radius * Math.Cos(t)) + yDir * (Radius * Math.Sin(t));

        internal override double ClosestParameter(XYZ p)
        {
            double t = Angle(p);
            if (!IsBound || t <= EndParameter) return t;
            // Outside the sweep: the nearer end.
            return Evaluate(StartParameter).DistanceTo(p) <= Evaluate(EndParameter).DistanceTo(p) ? StartParameter : EndParameter;
        }

        /// <summary>
        /// The radius is copied as is, so a scaling transform does not change it here, while
        /// Revit's transformed arc is scaled along with its centre.
        /// </summary>
        internal override Curve CreateTransformed(Transform t)
            => new Arc(t.OfPoint(Center), Radius, t.OfVector(xDir), t.OfVector(yDir), EndParameter) { StartParameter = StartParameter };
        internal override Curve Copy() => new Arc(Center, Radius, xDir, yDir, EndParameter) { StartParameter = StartParameter, IsBound = IsBound };

        internal override IList<XYZ> Tessellate()
        {
            // Samples the sweep in equal steps of at most π/36, with at least two segments: a half
            // circle of π gives 36 segments and 37 points. Revit chooses its own tessellation
            // density.
            int n = Math.Max(2, (int)Math.Ceiling((EndParameter - StartParameter) / (Math.PI / 36)));
            return Enumerable.Range(0, n + 1).Select(i => Evaluate(StartParameter + (EndParameter - StartParameter) * i / n)).ToList();
        }
    }
}
