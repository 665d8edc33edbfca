// Stand-in for Autodesk Revit's RevitAPI.dll (Autodesk.Revit.DB elements, locations, parameters): a plain stand-in written from the add-in's calls, not the real assembly.
// Public constructors taking a Document (absent from the real API) let a caller build a model; each adds the element to the document.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.Mechanical;

namespace Autodesk.Revit.DB
{
    public class ChangeType
    {
        internal ChangeType() { }
    }

    public class Element : IDisposable
    {
        internal string UniqueIdValue;
        internal readonly List<Parameter> OwnParameters = new List<Parameter>();
        internal readonly Dictionary<Guid, Entity> Entities = new Dictionary<Guid, Entity>();
        private string name = "";
        private ElementId typeId = ElementId.InvalidElementId;

        /// <summary>Creates an element of the given category and adds it to the document.</summary>
        public Element(Document document, BuiltInCategory category = BuiltInCategory.INVALID)
        {
            Document = document;
            if (category != BuiltInCategory.INVALID) Category = document.Settings.Categories.get_Item(category);
            Id = document.Add(this);
            new Parameter(this, BuiltInParameter.ELEM_PARTITION_PARAM, StorageType.Integer).Value = 0;
        }

        public ElementId Id { get; }
        public string UniqueId => UniqueIdValue;
        public Document Document { get; }
        public Category Category { get; }
        public bool IsValidObject { get; internal set; } = true;
        public virtual string Name { get => name; set { string old = name; name = value ?? ""; Document.Record(() => name = old); } }
        public virtual Location Location { get; internal set; }
        public ElementId LevelId { get; set; } = ElementId.InvalidElementId;
        public ElementId AssemblyInstanceId { get; internal set; } = ElementId.InvalidElementId;
        public ElementId GroupId { get; internal set; } = ElementId.InvalidElementId;
        public WorksetId WorksetId => new WorksetId(get_Parameter(BuiltInParameter.ELEM_PARTITION_PARAM)?.AsInteger() ?? 0);
        public bool ViewSpecific => false;

        public ElementId GetTypeId() => typeId;
        internal void ChangeTypeId(ElementId typeId) { ElementId old = this.typeId; this.typeId = typeId; Document.Record(() => this.typeId = old); }

        internal virtual IEnumerable<Connector> OwnConnectors() => Enumerable.Empty<Connector>();
        internal virtual bool DependsOn(Element element) => false;

        #region Parameters
        /// <summary>The element's own parameters plus one for each shared parameter bound to its category.</summary>
        internal IList<Parameter> AllParameters()
        {
            if (Category != null)
                foreach (var binding in Document.ParameterBindings.Bindings)
                    if ((binding.Value is InstanceBinding) != (this is ElementType) && binding.Value.Categories.Contains(Category)
                        && !OwnParameters.Any(p => p.Definition == binding.Key))
                        new Parameter(this, binding.Key);
            return OwnParameters;
        }

        public ParameterSet Parameters => new ParameterSet(AllParameters());
        public IList<Parameter> GetParameters(string name) => AllParameters().Where(p => p.Definition.Name == name).ToList();
        public Parameter LookupParameter(string name) => AllParameters().FirstOrDefault(p => p.Definition.Name == name);
        public Parameter get_Parameter(Guid guid) => AllParameters().FirstOrDefault(p => p.IsShared && p.GUID == guid);
        public Parameter get_Parameter(BuiltInParameter parameterId)
            => AllParameters().FirstOrDefault(p => p.Definition is InternalDefinition d && d.BuiltInParameter == parameterId);

        public static ChangeType GetChangeTypeGeometry() => new ChangeType();
        public static ChangeType GetChangeTypeParameter(Parameter parameter) => new ChangeType();
        #endregion

        #region Extensible storage
        public Entity GetEntity(Schema schema) => Entities.TryGetValue(schema.GUID, out Entity e) ? new Entity(e) : new Entity();

        public void SetEntity(Entity entity)
        {
            if (entity == null || !entity.IsValid()) throw new ArgumentException("The entity is not valid.", nameof(entity));
            Guid guid = entity.SchemaGUID;
            Entities.TryGetValue(guid, out Entity old);
            Entities[guid] = new Entity(entity);
            Document.Record(() => { if (old == null) Entities.Remove(guid); else Entities[guid] = old; });
        }

        public bool DeleteEntity(Schema schema)
        {
            if (!Entities.TryGetValue(schema.GUID, out Entity old)) return false;
            Entities.Remove(schema.GUID);
            Document.Record(() => Entities[schema.GUID] = old);
            return true;
        }
        #endregion

        #region Geometry
        /// <summary>The box around the element's location and connectors, widened by its radius.</summary>
        public BoundingBoxXYZ get_BoundingBox(View view)
        {
            var points = new List<XYZ>();
            if (Location is LocationCurve lc) points.AddRange(lc.Curve.Tessellate());
            else if (Location is LocationPoint lp) points.Add(lp.Point);
            points.AddRange(OwnConnectors().Select(c => c.Origin));
            if (points.Count == 0) return null;
            double r = this is MEPCurve m ? m.Diameter / 2 : 0;
            return new BoundingBoxXYZ
            {
                Min = new XYZ(points.Min(p => p.X) - r, points.Min(p => p.Y) - r, points.Min(p => p.Z) - r),
                Max = new XYZ(points.Max(p => p.X) + r, points.Max(p => p.Y) + r, points.Max(p => p.Z) + r),
            };
        }

        public GeometryElement get_Geometry(Options options) => new GeometryElement(Geometry());
        internal virtual IEnumerable<GeometryObject> Geometry() => Enumerable.Empty<GeometryObject>();
        #endregion

        public void Dispose() { }
    }

    public class ElementType : Element
    {
        internal ElementType(Document document, string name, BuiltInCategory category = BuiltInCategory.INVALID) : base(document, category)
        {
            Name = name;
            new Parameter(this, BuiltInParameter.ALL_MODEL_TYPE_COMMENTS, StorageType.String);
        }

        public virtual string FamilyName => "";

        /// <summary>A copy of this type, with its parameter values, under a new name.</summary>
        public ElementType Duplicate(string name)
        {
            if (Document.Elements.OfType<ElementType>().Any(t => t.GetType() == GetType() && t.FamilyName == FamilyName && t.Name == name))
                throw new ArgumentException("The name is already in use.", nameof(name));
            ElementType copy = CreateCopy(name);
            foreach (Parameter p in OwnParameters)
            {
                Parameter target = copy.OwnParameters.FirstOrDefault(q => q.Definition == p.Definition) ?? new Parameter(copy, p.Definition, p.StorageType);
                target.Value = p.Value;
            }
            return copy;
        }

        internal virtual ElementType CreateCopy(string name) => new ElementType(Document, name, BuiltInCategory.INVALID);
    }

    public class Level : Element
    {
        public Level(Document document, string name, double elevation) : base(document) { Name = name; ProjectElevation = elevation; }
        public double ProjectElevation { get; }
    }

    public class View : Element
    {
        internal View(Document document, string name, ViewType viewType) : base(document) { Name = name; ViewType = viewType; }
        public ViewType ViewType { get; }
        public Level GenLevel { get; set; }
    }

    public class View3D : View
    {
        internal View3D(Document document, string name) : base(document, name, ViewType.ThreeD) { }
        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            if (!(document.GetElement(viewFamilyTypeId) is ViewFamilyType t) || t.ViewFamily != ViewFamily.ThreeDimensional)
                throw new ArgumentException("The view family type is not a 3D view type.", nameof(viewFamilyTypeId));
            var view = new View3D(document, "{3D}");
            view.ChangeTypeId(viewFamilyTypeId);
            return view;
        }
    }

    public class ViewSchedule : View
    {
        internal ViewSchedule(Document document, string name) : base(document, name, ViewType.Schedule) { }
    }

    public class ViewFamilyType : ElementType
    {
        internal ViewFamilyType(Document document, string name, ViewFamily viewFamily) : base(document, name) { ViewFamily = viewFamily; }
        public ViewFamily ViewFamily { get; }
    }

    public class ProjectInfo : Element
    {
        internal ProjectInfo(Document document) : base(document) { Name = "Project Information"; }
        public string Number { get; set; } = "";
    }

    public class Family : Element
    {
        public Family(Document document, string name, BuiltInCategory category) : base(document) { Name = name; FamilyCategory = document.Settings.Categories.get_Item(category); }
        public Category FamilyCategory { get; }
        public ISet<ElementId> GetFamilySymbolIds()
            => new HashSet<ElementId>(Document.Elements.OfType<FamilySymbol>().Where(s => s.Family == this && s.IsValidObject).Select(s => s.Id));
    }

    public class FamilySymbol : ElementType
    {
        public FamilySymbol(Family family, string name) : base(family.Document, name, (BuiltInCategory)family.FamilyCategory.Id.IntegerValue) { Family = family; }
        public Family Family { get; }
        public override string FamilyName => Family.Name;
        public bool IsActive { get; private set; }
        public void Activate() => IsActive = true;
        internal override ElementType CreateCopy(string name) => new FamilySymbol(Family, name);
        internal override bool DependsOn(Element element) => element == Family;
    }

    public class FamilyParameter
    {
        private readonly Parameter parameter;
        internal FamilyParameter(Parameter parameter) { this.parameter = parameter; }
        private Parameter getParameter() => parameter;
    }

    public abstract class Instance : Element
    {
        internal Transform Placement = Transform.Identity;
        internal Instance(Document document, BuiltInCategory category) : base(document, category) { Location = new LocationPoint(this); }
        public Transform GetTransform() => Placement;
        public Transform GetTotalTransform() => Placement;
    }

    public class FamilyInstance : Instance
    {
        internal readonly List<GeometryObject> LocalGeometry = new List<GeometryObject>();

        /// <summary>Use Creation.Document.NewFamilyInstance.</summary>
        internal FamilyInstance(Document document, FamilySymbol symbol, XYZ location)
            : base(document, (BuiltInCategory)symbol.Family.FamilyCategory.Id.IntegerValue)
        {
            Symbol = symbol;
            Name = symbol.Name;
            ChangeTypeId(symbol.Id);
            Placement = Transform.CreateTranslation(location);
            MEPModel = new MEPModel(this);
        }

        public FamilySymbol Symbol { get; }
        public MEPModel MEPModel { get; internal set; }
        public Element Host { get; set; }
        public Element SuperComponent { get; set; }
        public Room Room { get; set; }
        public Space Space { get; set; }
        public XYZ FacingOrientation => Placement.BasisY;
        internal override IEnumerable<Connector> OwnConnectors() => MEPModel.ConnectorManager.List;
        internal override bool DependsOn(Element element) => element == Symbol;
        internal override IEnumerable<GeometryObject> Geometry() { yield return new GeometryInstance(new GeometryElement(LocalGeometry), Placement); }
    }

    public class RevitLinkInstance : Instance
    {
        private readonly Document linkDocument;
        internal RevitLinkInstance(Document document, Document linkDocument) : base(document, BuiltInCategory.OST_RvtLinks) { this.linkDocument = linkDocument; Name = linkDocument.Title; }
        public Document GetLinkDocument() => linkDocument;
    }

    public class AssemblyInstance : Element
    {
        private readonly List<ElementId> memberIds;
        internal AssemblyInstance(Document document, string name, ICollection<ElementId> memberIds) : base(document, BuiltInCategory.OST_Assemblies)
        {
            Name = name;
            this.memberIds = memberIds.ToList();
            foreach (ElementId id in memberIds) if (document.GetElement(id) is Element e) e.AssemblyInstanceId = Id;
        }
        public ICollection<ElementId> GetMemberIds() => memberIds.ToList();
    }

    public class SpatialElement : Element
    {
        internal SpatialElement(Document document, BuiltInCategory category, string name, string number) : base(document, category) { Name = name; Number = number; }
        public string Number { get; set; }
    }

    #region Locations
    public abstract class Location
    {
        internal readonly Element Owner;
        internal Location(Element owner) { Owner = owner; }
        internal abstract void Apply(Transform transform);

        public bool Move(XYZ translation) { Apply(Transform.CreateTranslation(translation)); return true; }
        public bool Rotate(Line axis, double angle) { Apply(Transform.CreateRotationAtPoint(axis.Direction, angle, axis.Origin)); return true; }
    }

    public class LocationPoint : Location
    {
        internal LocationPoint(Element owner) : base(owner) { }
        private Instance Instance => (Instance)Owner;

        public XYZ Point
        {
            get => Instance.Placement.Origin;
            set => Move(value - Point);
        }

        internal override void Apply(Transform t)
        {
            Transform old = Instance.Placement;
            Instance.Placement = t.Multiply(old);
            Owner.Document.Record(() => Instance.Placement = old);
        }
    }

    public class LocationCurve : Location
    {
        private Curve curve;
        internal LocationCurve(Element owner, Curve curve) : base(owner) { this.curve = curve; }

        /// <summary>The element's path; connectors at its ends follow it.</summary>
        public Curve Curve
        {
            get => curve;
            set
            {
                if (value == null || !value.IsBound) throw new ArgumentException("The curve must be bound.", nameof(value));
                Curve old = curve;
                curve = value.Copy();
                Owner.Document.Record(() => curve = old);
            }
        }

        internal override void Apply(Transform t) => Curve = curve.CreateTransformed(t);
    }
    #endregion

    #region Parameters
    public abstract class Definition
    {
        internal Definition(string name, ForgeTypeId dataType) { Name = name; DataType = dataType ?? new ForgeTypeId(); }
        public string Name { get; }
        internal ForgeTypeId DataType { get; }
        public ForgeTypeId GetDataType() => DataType;
    }

    public class InternalDefinition : Definition
    {
        private static int nextId = 500000;
        private static readonly Dictionary<Guid, InternalDefinition> Shared = new Dictionary<Guid, InternalDefinition>();

        internal InternalDefinition(string name, ForgeTypeId dataType, BuiltInParameter builtIn = BuiltInParameter.INVALID, Guid sharedGuid = default) : base(name, dataType)
        {
            BuiltInParameter = builtIn;
            SharedGuid = sharedGuid;
            Id = new ElementId(builtIn != BuiltInParameter.INVALID ? (int)builtIn : System.Threading.Interlocked.Increment(ref nextId));
        }

        internal BuiltInParameter BuiltInParameter { get; }
        public ElementId Id { get; }
        internal Guid SharedGuid { get; }

        /// <summary>The project's definition of a shared parameter: one per GUID.</summary>
        internal static InternalDefinition Of(Definition definition)
        {
            if (!(definition is ExternalDefinition e)) return (InternalDefinition)definition;
            lock (Shared)
            {
                if (!Shared.TryGetValue(e.GUID, out InternalDefinition d)) Shared[e.GUID] = d = new InternalDefinition(e.Name, e.GetDataType(), BuiltInParameter.INVALID, e.GUID);
                return d;
            }
        }
    }

    public class ExternalDefinition : Definition
    {
        internal ExternalDefinition(ExternalDefinitionCreationOptions options) : base(options.Name, options.Type)
        {
            GUID = options.GUID == Guid.Empty ? Guid.NewGuid() : options.GUID;
        }
        internal Guid GUID { get; }
    }

    public class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ForgeTypeId dataType) { Name = name; Type = dataType; }
        internal string Name { get; }
        internal ForgeTypeId Type { get; }
        public Guid GUID { get; set; }
        public string Description { get; set; }
        public bool UserModifiable { get; set; } = true;
        public bool Visible { get; set; } = true;
    }

    /// <summary>A value held by one element under one definition.</summary>
    public class Parameter
    {
        private static readonly Dictionary<BuiltInParameter, (string Name, ForgeTypeId Type)> BuiltInNames = new Dictionary<BuiltInParameter, (string, ForgeTypeId)>
        {
            [BuiltInParameter.ALL_MODEL_TYPE_COMMENTS] = ("Type Comments", SpecTypeId.String.Text),
            [BuiltInParameter.ELEM_PARTITION_PARAM] = ("Workset", SpecTypeId.Number),
            [BuiltInParameter.RBS_OFFSET_PARAM] = ("Middle Elevation", SpecTypeId.Length),
            [BuiltInParameter.CONDUIT_STANDARD_TYPE_PARAM] = ("Standard", SpecTypeId.Number),
            [BuiltInParameter.RBS_CALCULATED_SIZE] = ("Size", SpecTypeId.String.Text),
        };
        private static readonly Dictionary<string, InternalDefinition> ProjectDefinitions = new Dictionary<string, InternalDefinition>();

        private object value;
        internal Func<object> Getter;
        internal Action<object> Setter;
        internal Func<string> ValueString;

        /// <summary>Adds a project (non-shared) parameter of the given name and storage to the element.</summary>
        public Parameter(Element element, string name, StorageType storageType, ForgeTypeId dataType = null)
            : this(element, ProjectDefinition(name, dataType ?? DefaultType(storageType)), storageType) { }

        /// <summary>Adds a parameter of the definition to the element (shared when the definition is external).</summary>
        internal Parameter(Element element, Definition definition) : this(element, InternalDefinition.Of(definition), StorageFor(definition.GetDataType())) { }

        internal Parameter(Element element, BuiltInParameter builtIn, StorageType storageType)
            : this(element, new InternalDefinition(BuiltInNames[builtIn].Name, BuiltInNames[builtIn].Type, builtIn), storageType) { }

        internal Parameter(Element element, Definition definition, StorageType storageType)
        {
            Element = element; Definition = definition; StorageType = storageType;
            element.OwnParameters.Add(this);
        }

        private static InternalDefinition ProjectDefinition(string name, ForgeTypeId type)
        {
            lock (ProjectDefinitions)
            {
                if (!ProjectDefinitions.TryGetValue(name + "|" + type.TypeId, out InternalDefinition d))
                    ProjectDefinitions[name + "|" + type.TypeId] = d = new InternalDefinition(name, type);
                return d;
            }
        }

        private static ForgeTypeId DefaultType(StorageType storageType)
            => storageType == StorageType.String ? SpecTypeId.String.Text : storageType == StorageType.Integer ? SpecTypeId.Boolean.YesNo : SpecTypeId.Number;

        private static StorageType StorageFor(ForgeTypeId type)
            => type == SpecTypeId.String.Text ? StorageType.String : type == SpecTypeId.Boolean.YesNo ? StorageType.Integer : StorageType.Double;

        internal Element Element { get; }
        public Definition Definition { get; }
        public StorageType StorageType { get; }
        public bool IsReadOnly { get; set; }
        public bool IsShared => ((InternalDefinition)Definition).SharedGuid != Guid.Empty;
        public Guid GUID => IsShared ? ((InternalDefinition)Definition).SharedGuid : throw new InvalidOperationException("The parameter is not a shared parameter.");
        public ElementId Id => ((InternalDefinition)Definition).Id;
        public bool HasValue => Value != null;

        internal object Value
        {
            get => Getter != null ? Getter() : value;
            set
            {
                if (Setter != null) { Setter(value); return; }
                object old = this.value;
                this.value = value;
                Element.Document.Record(() => this.value = old);
            }
        }

        public double AsDouble() => Value is double d ? d : 0;
        public int AsInteger() => Value is int i ? i : 0;
        public string AsString() => StorageType == StorageType.String ? Value as string : null;
        public ElementId AsElementId() => Value as ElementId ?? ElementId.InvalidElementId;

        public string AsValueString()
        {
            if (ValueString != null) return ValueString();
            if (!HasValue) return null;
            switch (StorageType)
            {
                case StorageType.Double: return UnitFormatUtils.Format(null, Definition.GetDataType(), AsDouble(), false);
                case StorageType.Integer: return Definition.GetDataType() == SpecTypeId.Boolean.YesNo ? (AsInteger() != 0 ? "Yes" : "No") : AsInteger().ToString();
                case StorageType.ElementId: return Element.Document.GetElement(AsElementId())?.Name ?? "";
                default: return AsString();
            }
        }

        private bool SetValue(object v, StorageType expected)
        {
            if (IsReadOnly || StorageType != expected) return false;
            Value = v;
            return true;
        }

        public bool Set(double value) => SetValue(value, StorageType.Double);
        public bool Set(int value) => SetValue(value, StorageType.Integer);
        public bool Set(string value) => SetValue(value, StorageType.String);
        public bool Set(ElementId value) => SetValue(value, StorageType.ElementId);
    }

    public class ParameterSet : IEnumerable
    {
        private readonly List<Parameter> items;
        internal ParameterSet(IEnumerable<Parameter> parameters) { items = parameters.ToList(); }
        public int Size => items.Count;
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public class ElementSet
    {
        internal ElementSet() { }
    }

    public class CategorySet : IEnumerable
    {
        private readonly List<Category> items = new List<Category>();
        internal CategorySet() { }
        public bool Insert(Category item) { if (item == null || Contains(item)) return false; items.Add(item); return true; }
        public bool Contains(Category item) => item != null && items.Any(c => c.Id == item.Id);
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    public abstract class Binding { }

    public class ElementBinding : Binding
    {
        internal ElementBinding(CategorySet categories) { Categories = categories; }
        public CategorySet Categories { get; set; }
    }

    public class InstanceBinding : ElementBinding
    {
        internal InstanceBinding(CategorySet categories) : base(categories) { }
    }

    public class BindingMap
    {
        internal readonly List<KeyValuePair<Definition, ElementBinding>> Bindings = new List<KeyValuePair<Definition, ElementBinding>>();
        internal BindingMap() { }
        private int IndexOf(Definition key) => key == null ? -1 : Bindings.FindIndex(b => b.Key == InternalDefinition.Of(key));

        public bool Insert(Definition key, Binding item, BuiltInParameterGroup parameterGroup)
        {
            if (key == null || !(item is ElementBinding eb) || IndexOf(key) >= 0) return false;
            Bindings.Add(new KeyValuePair<Definition, ElementBinding>(InternalDefinition.Of(key), eb));
            return true;
        }

        public bool ReInsert(Definition key, Binding item)
        {
            int i = IndexOf(key);
            if (i < 0 || !(item is ElementBinding eb)) return false;
            Bindings[i] = new KeyValuePair<Definition, ElementBinding>(Bindings[i].Key, eb);
            return true;
        }

        public bool Remove(Definition key)
        {
            int i = IndexOf(key);
            if (i < 0) return false;
            Bindings.RemoveAt(i);
            return true;
        }

        public DefinitionBindingMapIterator ForwardIterator() => new DefinitionBindingMapIterator(Bindings.ToList());
    }

    public class DefinitionBindingMapIterator : IEnumerator
    {
        private readonly List<KeyValuePair<Definition, ElementBinding>> items;
        private int index = -1;
        internal DefinitionBindingMapIterator(List<KeyValuePair<Definition, ElementBinding>> items) { this.items = items; }
        public bool MoveNext() => ++index < items.Count;
        public void Reset() => index = -1;
        public Definition Key => items[index].Key;
        public object Current => items[index].Value;
    }

    /// <summary>A shared parameter file: groups of external definitions, kept in memory per file name.</summary>
    public class DefinitionFile
    {
        internal DefinitionFile() { }
        public DefinitionGroups Groups { get; } = new DefinitionGroups();
    }

    public class DefinitionGroups
    {
        private readonly List<DefinitionGroup> groups = new List<DefinitionGroup>();
        internal DefinitionGroups() { }
        internal DefinitionGroup get_Item(string name) => groups.FirstOrDefault(g => g.Name == name);
        public DefinitionGroup Create(string name)
        {
            if (get_Item(name) != null) throw new ArgumentException("The group already exists.", nameof(name));
            var g = new DefinitionGroup(name);
            groups.Add(g);
            return g;
        }
    }

    public class DefinitionGroup
    {
        internal DefinitionGroup(string name) { Name = name; }
        internal string Name { get; }
        public Definitions Definitions { get; } = new Definitions();
    }

    public class Definitions
    {
        private readonly List<Definition> items = new List<Definition>();
        internal Definitions() { }
        internal Definition get_Item(string name) => items.FirstOrDefault(d => d.Name == name);
        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (get_Item(options.Name) != null) throw new ArgumentException("A definition of that name exists.", nameof(options));
            var d = new ExternalDefinition(options);
            items.Add(d);
            return d;
        }
    }
    #endregion

    public static class ElementTransformUtils
    {
        /// <summary>Copies a conduit or family instance (parameters and storage included), moved by the translation.</summary>
        public static ICollection<ElementId> CopyElement(Document document, ElementId elementToCopy, XYZ translation)
        {
            Element source = document.GetElement(elementToCopy) ?? throw new ArgumentException("No such element.", nameof(elementToCopy));
            Element copy;
            if (source is Electrical.Conduit c)
            {
                var lc = (LocationCurve)c.Location;
                var nc = Electrical.Conduit.Create(document, c.GetTypeId(), lc.Curve.GetEndPoint(0), lc.Curve.GetEndPoint(1), c.LevelId);
                nc.Diameter = c.Diameter;
                copy = nc;
            }
            else if (source is FamilyInstance fi)
            {
                var nf = document.Create.NewFamilyInstance(XYZ.Zero, fi.Symbol, null, Structure.StructuralType.NonStructural);
                nf.Placement = fi.Placement;
                nf.LocalGeometry.AddRange(fi.LocalGeometry);
                nf.MEPModel.CopyConnectorsFrom(fi.MEPModel);
                copy = nf;
            }
            else throw new ArgumentException("The element cannot be copied.", nameof(elementToCopy));
            foreach (Parameter p in source.OwnParameters.Where(p => p.Getter == null))
            {
                Parameter target = copy.OwnParameters.FirstOrDefault(q => q.Definition == p.Definition) ?? new Parameter(copy, p.Definition, p.StorageType);
                if (target.Getter == null) target.Value = p.Value;
            }
            foreach (var e in source.Entities) copy.Entities[e.Key] = new Entity(e.Value);
            copy.Location.Move(translation);
            return new List<ElementId> { copy.Id };
        }
    }

    public class Rectangle
    {
        public Rectangle(int left, int top, int right, int bottom) { }
    }
}

namespace Autodesk.Revit.DB.Architecture
{
    public class Room : SpatialElement
    {
        private readonly Outline extent;
        /// <summary>A room occupying the box between the two corners.</summary>
        internal Room(Document document, string name, string number, XYZ min, XYZ max) : base(document, BuiltInCategory.OST_Rooms, name, number) { extent = new Outline(min, max); }
        public bool IsPointInRoom(XYZ point) => point.X >= extent.MinimumPoint.X && point.X <= extent.MaximumPoint.X && point.Y >= extent.MinimumPoint.Y
                                                && point.Y <= extent.MaximumPoint.Y && point.Z >= extent.MinimumPoint.Z && point.Z <= extent.MaximumPoint.Z;
    }
}

namespace Autodesk.Revit.DB.Mechanical
{
    public class Space : SpatialElement
    {
        internal Space(Document document, string name, string number) : base(document, BuiltInCategory.INVALID, name, number) { }
    }
}
