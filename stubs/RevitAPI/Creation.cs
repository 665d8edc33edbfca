// Stand-in for Autodesk Revit's RevitAPI.dll (Autodesk.Revit.Creation): a plain stand-in written from the add-in's calls, not the real assembly.
// The New* methods make elements, add them to the document and connect fittings to the conduits they join.
using System;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        internal Application() { }
        public CategorySet NewCategorySet() => new CategorySet();
        public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new InstanceBinding(categorySet);
    }

    public class Document
    {
        private readonly DB.Document document;
        internal Document(DB.Document document) { this.document = document; }

        public FamilyInstance NewFamilyInstance(XYZ location, FamilySymbol symbol, Level level, StructuralType structuralType)
        {
            if (symbol == null || symbol.Document != document) throw new ArgumentException("The symbol is not in this document.", nameof(symbol));
            // The structural type is ignored in this stub, while Revit takes it into account when
            // it places the instance.
            return new FamilyInstance(document, symbol, location) { LevelId = level?.Id ?? ElementId.InvalidElementId };
        }

        /// <summary>
        /// Joins two conduits whose centre lines meet with a bend of the conduit's bend radius: both conduits are
        /// trimmed back to the bend's tangent points and connected to it.
        /// </summary>
        public FamilyInstance NewElbowFitting(Connector connector1, Connector connector2)
        {
            MEPCurve m1 = Curve(connector1), m2 = Curve(connector2);
            Line l1 = CentreLine(m1), l2 = CentreLine(m2);
            XYZ d1 = connector1.CoordinateSystem.BasisZ, d2 = connector2.CoordinateSystem.BasisZ;
            double turn = d1.AngleTo(-d2);
            // These checks throw System exceptions in this stub, but Revit throws the types in
            // Autodesk.Revit.Exceptions, so a catch written for one kind will not catch the other.
            if (turn < 1e-6 || turn > Math.PI - 1e-6) throw new InvalidOperationException("The conduits are parallel; no elbow fits.");
            IntersectionResultArray hit;
            Line u1 = Line.CreateUnbound(l1.Origin, l1.Direction), u2 = Line.CreateUnbound(l2.Origin, l2.Direction);
            if (u1.Intersect(u2, out hit) != SetComparisonResult.Overlap) throw new InvalidOperationException("The conduits' centre lines do not meet.");
            XYZ corner = hit[0].XYZPoint;
            double radius = m1 is Conduit c ? c.BendRadius : 6 * m1.Diameter;
            double tangent = radius * Math.Tan(turn / 2);
            XYZ p1 = corner - d1 * tangent, p2 = corner - d2 * tangent;
            Trim(m1, connector1, p1);
            Trim(m2, connector2, p2);
            XYZ bisector = (-d1 - d2).Normalize();
            XYZ mid = corner + bisector * (radius / Math.Cos(turn / 2) - radius);
            FamilyInstance fitting = NewFitting(m1, "Bend", "Conduit Elbow", corner, PartType.Elbow);
            fitting.LocalGeometry.Add(Arc.Create(p1 - corner, p2 - corner, mid - corner));
            new Parameter(fitting, "Angle", StorageType.Double).Value = turn;
            new Parameter(fitting, "Bend Radius", StorageType.Double, SpecTypeId.Length).Value = radius;
            Join(fitting, connector1, p1, -d1, m1.Diameter);
            Join(fitting, connector2, p2, -d2, m2.Diameter);
            return fitting;
        }

        /// <summary>Joins two conduit ends that meet face to face with a union.</summary>
        public FamilyInstance NewUnionFitting(Connector connector1, Connector connector2)
        {
            MEPCurve m1 = Curve(connector1), m2 = Curve(connector2);
            if (!connector1.Origin.IsAlmostEqualTo(connector2.Origin, 1e-6) || !connector1.CoordinateSystem.BasisZ.IsAlmostEqualTo(-connector2.CoordinateSystem.BasisZ, 1e-6))
                throw new InvalidOperationException("The connectors do not meet face to face.");
            FamilyInstance fitting = NewFitting(m1, "Union", "Conduit Union", connector1.Origin, PartType.Union);
            Join(fitting, connector1, connector1.Origin, -connector1.CoordinateSystem.BasisZ, m1.Diameter);
            Join(fitting, connector2, connector2.Origin, -connector2.CoordinateSystem.BasisZ, m2.Diameter);
            return fitting;
        }

        private MEPCurve Curve(Connector connector)
            => connector?.Owner is MEPCurve m && m.Document == document ? m : throw new ArgumentException("The connector is not on a conduit of this document.", nameof(connector));

        private static Line CentreLine(MEPCurve m) => ((LocationCurve)m.Location).Curve as Line ?? throw new InvalidOperationException("The conduit is not straight.");

        private static void Trim(MEPCurve m, Connector end, XYZ newEnd)
        {
            var lc = (LocationCurve)m.Location;
            XYZ other = lc.Curve.GetEndPoint(end.Id == 0 ? 1 : 0);
            if ((newEnd - other).DotProduct(end.CoordinateSystem.BasisZ) < 1e-6) throw new InvalidOperationException("The conduit is too short for the fitting.");
            lc.Curve = end.Id == 0 ? Line.CreateBound(newEnd, other) : Line.CreateBound(other, newEnd);
        }

        /// <summary>The fitting family named on the conduit's type (type parameter <paramref name="typeParameter"/>), else the document's default one.</summary>
        private FamilyInstance NewFitting(MEPCurve m, string typeParameter, string defaultName, XYZ at, PartType partType)
        {
            // When neither the type's parameter nor a symbol with the default name gives a
            // fitting, this stub makes a new family and symbol in the document; Revit does not
            // create fitting families on its own.
            var symbol = document.GetElement(document.GetElement(m.GetTypeId())?.LookupParameter(typeParameter)?.AsElementId()) as FamilySymbol
                         ?? document.Elements.OfType<FamilySymbol>().FirstOrDefault(s => s.IsValidObject && s.Name == defaultName)
                         ?? new FamilySymbol(new Family(document, defaultName, BuiltInCategory.OST_ConduitFitting), defaultName);
            var fitting = new FamilyInstance(document, symbol, at) { LevelId = m.LevelId };
            fitting.MEPModel = new MechanicalFitting(fitting, partType);
            return fitting;
        }

        private static void Join(FamilyInstance fitting, Connector curveEnd, XYZ at, XYZ facing, double diameter)
            => fitting.MEPModel.AddConnector(at, facing, diameter / 2, curveEnd.Domain).ConnectTo(curveEnd);
    }
}
