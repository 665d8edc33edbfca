// Stand-in for Autodesk Revit's RevitAPI.dll (MEP: connectors, MEP curves, conduits, fittings): a plain stand-in written from the add-in's calls, not the real assembly.
// Connectors connect and disconnect symmetrically; conduits joined through conduit fittings share one ConduitRun.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Electrical;

namespace Autodesk.Revit.DB
{
    public class Connector
    {
        private readonly Func<Transform> frame;
        internal readonly HashSet<Connector> Refs = new HashSet<Connector>();
        private readonly Func<double> radius;

        internal Connector(Element owner, int id, Func<Transform> frame, Func<double> radius, ConnectorDomainType domain)
        {
            Owner = owner; Id = id; this.frame = frame; this.radius = radius; Domain = domain;
        }

        /// <summary>The frame whose origin is <paramref name="origin"/> and whose BasisZ is <paramref name="direction"/>.</summary>
        internal static Transform Frame(XYZ origin, XYZ direction)
        {
            XYZ z = direction.Normalize();
            XYZ x = Math.Abs(z.Z) < 0.9 ? XYZ.BasisZ.CrossProduct(z).Normalize() : XYZ.BasisX.CrossProduct(z).Normalize();
            return new Transform(origin, x, z.CrossProduct(x), z);
        }

        public Element Owner { get; }
        public int Id { get; }
        internal ConnectorDomainType Domain { get; }
        /// <summary>
        /// ConnectorType is fixed at End for every connector in this stub, while Revit also reports
        /// other types, such as Curve or Physical, where a connector is of that kind.
        /// </summary>
        public ConnectorType ConnectorType => ConnectorType.End;
        /// <summary>
        /// Shape is fixed at Round in this stub, while Revit reports Rectangular or Oval for
        /// connectors with those profiles.
        /// </summary>
        public ConnectorProfileType Shape => ConnectorProfileType.Round;
        public Transform CoordinateSystem => frame();
        public XYZ Origin => frame().Origin;
        public double Radius => radius();
        public bool IsValidObject => Owner.IsValidObject;
        public bool IsConnected => Refs.Count > 0;
        public ConnectorSet AllRefs => new ConnectorSet(Refs);

        public bool IsConnectedTo(Connector connector) => Refs.Contains(connector);

        public void ConnectTo(Connector connector)
        {
            if (connector == null || connector == this || connector.Owner == Owner) throw new ArgumentException("The connectors cannot be connected.", nameof(connector));
            if (!Link(connector, true)) return;
            Conduit.UpdateRuns(Owner.Document);
        }

        public void DisconnectFrom(Connector connector)
        {
            if (!Link(connector, false)) throw new ArgumentException("The connectors are not connected.", nameof(connector));
            Conduit.UpdateRuns(Owner.Document);
        }

        /// <summary>Adds or removes the symmetric link; returns false when nothing changed.</summary>
        internal bool Link(Connector other, bool connect)
        {
            if (connect == Refs.Contains(other)) return false;
            if (connect) { Refs.Add(other); other.Refs.Add(this); }
            else { Refs.Remove(other); other.Refs.Remove(this); }
            Owner.Document.Record(() => { if (connect) { Refs.Remove(other); other.Refs.Remove(this); } else { Refs.Add(other); other.Refs.Add(this); } });
            return true;
        }
    }

    public class ConnectorSet : IEnumerable
    {
        private readonly List<Connector> items;
        internal ConnectorSet(IEnumerable<Connector> connectors) { items = connectors.OrderBy(c => c.Owner.Id).ThenBy(c => c.Id).ToList(); }
        public int Size => items.Count;
        public IEnumerator GetEnumerator() => items.GetEnumerator();
        public ConnectorSetIterator ForwardIterator() => new ConnectorSetIterator(items.ToList());
    }

    public class ConnectorSetIterator : IEnumerator
    {
        private readonly List<Connector> items;
        private int index = -1;
        internal ConnectorSetIterator(List<Connector> items) { this.items = items; }
        public bool MoveNext() => ++index < items.Count;
        public void Reset() => index = -1;
        public object Current => items[index];
    }

    public class ConnectorManager
    {
        internal readonly List<Connector> List = new List<Connector>();
        internal ConnectorManager(Element owner) { Owner = owner; }
        public Element Owner { get; }
        public ConnectorSet Connectors => new ConnectorSet(List);
        public ConnectorSet UnusedConnectors => new ConnectorSet(List.Where(c => !c.IsConnected));
    }

    public class MEPModel
    {
        internal MEPModel(FamilyInstance owner) { ConnectorManager = new ConnectorManager(owner); }
        public ConnectorManager ConnectorManager { get; }

        /// <summary>Adds a connector at a world point facing outward along <paramref name="direction"/>; it moves with the instance.</summary>
        internal Connector AddConnector(XYZ origin, XYZ direction, double radius, ConnectorDomainType domain)
        {
            var owner = (FamilyInstance)ConnectorManager.Owner;
            Transform local = owner.Placement.Inverse.Multiply(Connector.Frame(origin, direction));
            var c = new Connector(owner, ConnectorManager.List.Count + 1, () => owner.Placement.Multiply(local), () => radius, domain);
            ConnectorManager.List.Add(c);
            return c;
        }

        internal void CopyConnectorsFrom(MEPModel other)
        {
            foreach (Connector c in other.ConnectorManager.List) AddConnector(c.Origin, c.CoordinateSystem.BasisZ, c.Radius, c.Domain);
        }
    }

    /// <summary>A straight or curved run of duct, pipe, conduit or tray along its LocationCurve, with a connector at each end.</summary>
    public class MEPCurve : Element
    {
        private double diameter;

        internal MEPCurve(Document document, BuiltInCategory category, Curve curve, ConnectorDomainType domain) : base(document, category)
        {
            Location = new LocationCurve(this, curve);
            ConnectorManager = new ConnectorManager(this);
            for (int end = 0; end < 2; end++)
            {
                int e = end;
                ConnectorManager.List.Add(new Connector(this, end, () => EndFrame(e), () => Diameter / 2, domain));
            }
        }

        private Transform EndFrame(int end)
        {
            Curve c = ((LocationCurve)Location).Curve;
            XYZ p = c.GetEndPoint(end);
            XYZ tangent = c is Line l ? l.Direction : (c.Evaluate(end == 0 ? c.StartParameter + 1e-6 : c.EndParameter) - c.Evaluate(end == 0 ? c.StartParameter : c.EndParameter - 1e-6)).Normalize();
            return Connector.Frame(p, end == 0 ? -tangent : tangent);
        }

        public ConnectorManager ConnectorManager { get; }
        public double Diameter { get => diameter; set { double old = diameter; diameter = value; Document.Record(() => diameter = old); } }

        /// <summary>Height of the curve's start above its level.</summary>
        public double LevelOffset
        {
            get => ((LocationCurve)Location).Curve.GetEndPoint(0).Z - ((Document.GetElement(LevelId) as Level)?.ProjectElevation ?? 0);
            set => Location.Move(new XYZ(0, 0, value - LevelOffset));
        }

        internal override IEnumerable<Connector> OwnConnectors() => ConnectorManager.List;

        internal override IEnumerable<GeometryObject> Geometry()
        {
            double r = Diameter / 2, length = ((LocationCurve)Location).Curve.Length;
            yield return new Solid(2 * Math.PI * r * length + 2 * Math.PI * r * r, Math.PI * r * r * length);
        }
    }

    public class FabricationDimensionDefinition
    {
        internal FabricationDimensionDefinition(string name) { Name = name; }
        public string Name { get; }
    }

    /// <summary>A fabrication part: a straight, tap or hanger whose dimensions are named values.</summary>
    public class FabricationPart : Element
    {
        internal readonly Dictionary<FabricationDimensionDefinition, double> Dimensions = new Dictionary<FabricationDimensionDefinition, double>();
        private readonly string kind;

        /// <summary><paramref name="kind"/> is "Straight", "Tap" or "Hanger".</summary>
        internal FabricationPart(Document document, BuiltInCategory category, ConnectorDomainType domainType, string kind, double weight) : base(document, category)
        {
            DomainType = domainType; this.kind = kind; Weight = weight;
            ConnectorManager = new ConnectorManager(this);
        }

        public ConnectorManager ConnectorManager { get; }
        public ConnectorDomainType DomainType { get; }
        public double Weight { get; }
        public bool IsAStraight() => kind == "Straight";
        public bool IsATap() => kind == "Tap";
        public bool IsAHanger() => kind == "Hanger";
        public IList<FabricationDimensionDefinition> GetDimensions() => Dimensions.Keys.ToList();
        public double GetDimensionValue(FabricationDimensionDefinition dim) => Dimensions.TryGetValue(dim, out double v) ? v : 0;
        internal override IEnumerable<Connector> OwnConnectors() => ConnectorManager.List;
    }
}

namespace Autodesk.Revit.DB.Electrical
{
    public class Conduit : MEPCurve
    {
        private ElementId runId = ElementId.InvalidElementId;

        private Conduit(Document document, Curve curve) : base(document, BuiltInCategory.OST_Conduit, curve, ConnectorDomainType.CableTrayConduit)
        {
            new Parameter(this, "Diameter(Trade Size)", StorageType.Double, SpecTypeId.Length) { Getter = () => Diameter, Setter = v => Diameter = (double)v };
            new Parameter(this, "Length", StorageType.Double, SpecTypeId.Length) { Getter = () => ((LocationCurve)Location).Curve.Length, IsReadOnly = true };
            new Parameter(this, BuiltInParameter.RBS_OFFSET_PARAM, StorageType.Double) { Getter = () => LevelOffset, Setter = v => LevelOffset = (double)v };
            new Parameter(this, BuiltInParameter.RBS_CALCULATED_SIZE, StorageType.String) { Getter = () => UnitFormatUtils.Format(null, SpecTypeId.Length, Diameter, false).Replace("0' - ", "") + "ø", IsReadOnly = true };
        }

        public ElementId RunId => runId;

        /// <summary>A conduit of the type between the points on the level; its diameter is its standard's smallest size (else 1/2").</summary>
        public static Conduit Create(Document document, ElementId conduitType, XYZ startPoint, XYZ endPoint, ElementId levelId)
        {
            if (!(document.GetElement(conduitType) is ConduitType type)) throw new ArgumentException("The conduit type is not valid.", nameof(conduitType));
            var conduit = new Conduit(document, Line.CreateBound(startPoint, endPoint)) { LevelId = levelId };
            conduit.ChangeTypeId(conduitType);
            conduit.Name = type.Name;
            conduit.Diameter = ConduitSizeSettings.GetConduitSizeSettings(document).SizesOf(type.Standard).Select(s => s.NominalDiameter).DefaultIfEmpty(0.5 / 12).Min();
            UpdateRuns(document);
            return conduit;
        }

        /// <summary>The bend radius of this conduit's size in its standard, else six diameters.</summary>
        internal double BendRadius
            => ConduitSizeSettings.GetConduitSizeSettings(Document).SizesOf((Document.GetElement(GetTypeId()) as ConduitType)?.Standard)
                   .Where(s => Math.Abs(s.NominalDiameter - Diameter) < 1e-9).Select(s => s.BendRadius).DefaultIfEmpty(6 * Diameter).First();

        /// <summary>Gives every set of conduits joined directly or through conduit fittings one ConduitRun, and removes runs left empty.</summary>
        internal static void UpdateRuns(Document document)
        {
            var conduits = document.Elements.OfType<Conduit>().Where(c => c.IsValidObject).ToList();
            var seen = new HashSet<Element>();
            var taken = new HashSet<ElementId>();
            foreach (Conduit start in conduits)
            {
                if (seen.Contains(start)) continue;
                var group = new List<Conduit>();
                var stack = new Stack<Element>();
                stack.Push(start); seen.Add(start);
                while (stack.Count > 0)
                {
                    Element e = stack.Pop();
                    if (e is Conduit c) group.Add(c);
                    foreach (Connector con in e.OwnConnectors())
                        foreach (Connector other in con.Refs)
                            if ((other.Owner is Conduit || other.Owner.Category?.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting) && seen.Add(other.Owner))
                                stack.Push(other.Owner);
                }
                ConduitRun run = group.Select(c => document.GetElement(c.runId) as ConduitRun).Where(r => r != null && r.IsValidObject && !taken.Contains(r.Id))
                                      .OrderBy(r => r.Id.IntegerValue).FirstOrDefault() ?? new ConduitRun(document);
                taken.Add(run.Id);
                foreach (Conduit c in group.Where(c => c.runId != run.Id))
                {
                    ElementId old = c.runId;
                    c.runId = run.Id;
                    document.Record(() => c.runId = old);
                }
            }
            var used = new HashSet<ElementId>(conduits.Select(c => c.runId));
            foreach (ConduitRun orphan in document.Elements.OfType<ConduitRun>().Where(r => r.IsValidObject && !used.Contains(r.Id)).ToList())
                document.Delete(orphan.Id);
        }
    }

    public class ConduitRun : Element
    {
        internal ConduitRun(Document document) : base(document, BuiltInCategory.OST_ConduitRun) { Name = "Conduit Run"; }

        /// <summary>The length of the run's conduits plus the centre-line length of the fittings between them.</summary>
        public double Length
        {
            get
            {
                var conduits = Document.Elements.OfType<Conduit>().Where(c => c.IsValidObject && c.RunId == Id).ToList();
                var fittings = conduits.SelectMany(c => c.OwnConnectors()).SelectMany(c => c.Refs).Select(c => c.Owner).OfType<FamilyInstance>().Distinct();
                return conduits.Sum(c => ((LocationCurve)c.Location).Curve.Length)
                       + fittings.Sum(f => f.LocalGeometry.OfType<Curve>().Sum(g => g.Length));
            }
        }
    }

    public class ConduitType : ElementType
    {
        /// <summary>A conduit type of the named standard (the standard's size list is in ConduitSizeSettings).</summary>
        public ConduitType(Document document, string name, string standard, bool withFittings = true) : base(document, name, BuiltInCategory.OST_Conduit)
        {
            Standard = standard;
            IsWithFitting = withFittings;
            Element standardElement = ConduitSizeSettings.GetConduitSizeSettings(document).StandardElement(standard);
            new Parameter(this, BuiltInParameter.CONDUIT_STANDARD_TYPE_PARAM, StorageType.Integer) { ValueString = () => standard }.Value = standardElement.Id.IntegerValue;
        }

        internal string Standard { get; }
        public bool IsWithFitting { get; }
        public override string FamilyName => IsWithFitting ? "Conduit with Fittings" : "Conduit without Fittings";
        internal override ElementType CreateCopy(string name) => new ConduitType(Document, name, Standard, IsWithFitting);
    }

    public class ConduitSize
    {
        /// <summary>
        /// The inner and outer diameters and the two usage flags are ignored here, and BendRadius
        /// is internal, whereas Revit's ConduitSize keeps all of them as public readable
        /// properties.
        /// </summary>
        public ConduitSize(double nominalDiameter, double innerDiameter, double outerDiameter, double bendRadius, bool usedInSizeLists, bool usedInSizing)
        {
            NominalDiameter = nominalDiameter; BendRadius = bendRadius;
        }
        public double NominalDiameter { get; }
        internal double BendRadius { get; }
    }

    public class ConduitSizes : IEnumerable<ConduitSize>
    {
        internal readonly List<ConduitSize> Items = new List<ConduitSize>();
        internal ConduitSizes() { }
        public IEnumerator<ConduitSize> GetEnumerator() => Items.OrderBy(s => s.NominalDiameter).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    /// <summary>The document's conduit standards, each with its list of sizes.</summary>
    public class ConduitSizeSettings : Element, IEnumerable<KeyValuePair<string, ConduitSizes>>
    {
        private readonly Dictionary<string, ConduitSizes> standards = new Dictionary<string, ConduitSizes>();
        private readonly Dictionary<string, Element> standardElements = new Dictionary<string, Element>();
        private ConduitSizeSettings(Document document) : base(document) { Name = "Conduit Size Settings"; }

        public static ConduitSizeSettings GetConduitSizeSettings(Document document)
            => document.Elements.OfType<ConduitSizeSettings>().FirstOrDefault() ?? new ConduitSizeSettings(document);

        internal Element StandardElement(string standard)
        {
            if (!standardElements.TryGetValue(standard, out Element e)) standardElements[standard] = e = new Element(Document) { Name = standard };
            return e;
        }

        internal IEnumerable<ConduitSize> SizesOf(string standard) => standard != null && standards.TryGetValue(standard, out ConduitSizes s) ? s : Enumerable.Empty<ConduitSize>();

        /// <summary>Adds the size to the standard, creating the standard when new.</summary>
        public bool AddSize(string conduitStandard, ConduitSize conduitSize)
        {
            if (!standards.TryGetValue(conduitStandard, out ConduitSizes sizes)) { standards[conduitStandard] = sizes = new ConduitSizes(); StandardElement(conduitStandard); }
            if (sizes.Items.Any(s => Math.Abs(s.NominalDiameter - conduitSize.NominalDiameter) < 1e-9)) return false;
            sizes.Items.Add(conduitSize);
            return true;
        }

        public IEnumerator<KeyValuePair<string, ConduitSizes>> GetEnumerator() => standards.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class CableTray : MEPCurve
    {
        /// <summary>
        /// The cable tray is created with BuiltInCategory.INVALID in this stub, unlike Revit, where
        /// cable trays belong to OST_CableTray.
        /// </summary>
        internal CableTray(Document document, XYZ startPoint, XYZ endPoint) : base(document, BuiltInCategory.INVALID, Line.CreateBound(startPoint, endPoint), ConnectorDomainType.CableTrayConduit) { }
    }

    public class ElectricalSystem : Element
    {
        internal ElectricalSystem(Document document, string name) : base(document) { Name = name; }
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Duct : MEPCurve
    {
        /// <summary>
        /// The duct is created with BuiltInCategory.INVALID in this stub, unlike Revit, where ducts
        /// belong to OST_DuctCurves.
        /// </summary>
        internal Duct(Document document, XYZ startPoint, XYZ endPoint) : base(document, BuiltInCategory.INVALID, Line.CreateBound(startPoint, endPoint), ConnectorDomainType.Hvac) { }
    }

    public class MechanicalFitting : MEPModel
    {
        internal MechanicalFitting(FamilyInstance owner, PartType partType) : base(owner) { PartType = partType; }
        public PartType PartType { get; }
    }
}

namespace Autodesk.Revit.DB.Plumbing
{
    public class Pipe : MEPCurve
    {
        /// <summary>
        /// The pipe is created with BuiltInCategory.INVALID in this stub, unlike Revit, where pipes
        /// belong to OST_PipeCurves.
        /// </summary>
        internal Pipe(Document document, XYZ startPoint, XYZ endPoint) : base(document, BuiltInCategory.INVALID, Line.CreateBound(startPoint, endPoint), ConnectorDomainType.Piping) { }
    }

    public class FlexPipe : MEPCurve
    {
        internal FlexPipe(Document document, XYZ startPoint, XYZ endPoint) : base(document, BuiltInCategory.OST_FlexPipeCurves, Line.CreateBound(startPoint, endPoint), ConnectorDomainType.Piping) { }
    }
}
