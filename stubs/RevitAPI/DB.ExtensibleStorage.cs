// Stand-in for Autodesk Revit's RevitAPI.dll (Autodesk.Revit.DB.ExtensibleStorage): a plain stand-in written from the add-in's calls, not the real assembly.
// Schema.Lookup is a session registry; an Entity holds field values; Element.GetEntity/SetEntity/DeleteEntity store copies per element.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB.ExtensibleStorage
{
    public enum AccessLevel { Public = 1, Vendor = 2 }

    internal enum ContainerKind { Simple, Array, Map }

    public class Field
    {
        internal Field(FieldBuilder b, Schema schema)
        {
            FieldName = b.Name; Kind = b.Kind; ValueType = b.ValueType; KeyType = b.KeyType; SubSchemaGUID = b.SubSchemaGuid; Schema = schema;
        }
        internal string FieldName { get; }
        internal Type ValueType { get; }
        internal Type KeyType { get; }
        internal Guid SubSchemaGUID { get; }
        internal Schema Schema { get; }
        internal ContainerKind Kind { get; }
    }

    public class FieldBuilder
    {
        internal FieldBuilder(string name, ContainerKind kind, Type keyType, Type valueType) { Name = name; Kind = kind; KeyType = keyType; ValueType = valueType; }
        internal string Name { get; }
        internal ContainerKind Kind { get; }
        internal Type KeyType { get; }
        internal Type ValueType { get; }
        internal Guid SubSchemaGuid { get; private set; }

        /// <summary>
        /// The documentation text is ignored and nothing keeps it, whereas Revit stores it on the
        /// field.
        /// </summary>
        public FieldBuilder SetDocumentation(string documentation) { return this; }
        public FieldBuilder SetSubSchemaGUID(Guid guid)
        {
            if (ValueType != typeof(Entity)) throw new InvalidOperationException("Only Entity fields have a sub-schema.");
            SubSchemaGuid = guid;
            return this;
        }
        public bool NeedsSubSchemaGUID() => ValueType == typeof(Entity) && SubSchemaGuid == Guid.Empty;
    }

    public class SchemaBuilder
    {
        private static readonly HashSet<Type> SimpleTypes = new HashSet<Type>
        {
            typeof(bool), typeof(byte), typeof(short), typeof(int), typeof(float), typeof(double), typeof(ElementId), typeof(Guid),
            typeof(string), typeof(XYZ), typeof(UV), typeof(Entity),
        };
        private readonly Guid guid;
        private readonly List<FieldBuilder> fields = new List<FieldBuilder>();
        private string name, vendorId;
        private AccessLevel read = AccessLevel.Public, write = AccessLevel.Public;

        public SchemaBuilder(Guid guid) { this.guid = guid; }

        /// <summary>
        /// Any name is accepted here, and only Finish rejects an empty one. Revit's SetSchemaName
        /// throws for a name that fails its acceptable-name rule, and Revit checks field names the
        /// same way.
        /// </summary>
        public SchemaBuilder SetSchemaName(string schemaName) { name = schemaName; return this; }
        public SchemaBuilder SetVendorId(string vendorId) { this.vendorId = vendorId; return this; }
        public SchemaBuilder SetReadAccessLevel(AccessLevel readAccessLevel) { read = readAccessLevel; return this; }
        public SchemaBuilder SetWriteAccessLevel(AccessLevel writeAccessLevel) { write = writeAccessLevel; return this; }

        private FieldBuilder Add(string fieldName, ContainerKind kind, Type keyType, Type valueType)
        {
            if (string.IsNullOrEmpty(fieldName) || fields.Any(f => f.Name == fieldName)) throw new ArgumentException("The field name is empty or already used.", nameof(fieldName));
            if (!SimpleTypes.Contains(valueType) || (keyType != null && (keyType == typeof(Entity) || !SimpleTypes.Contains(keyType))))
                throw new ArgumentException($"The type {valueType} cannot be stored.", nameof(valueType));
            var f = new FieldBuilder(fieldName, kind, keyType, valueType);
            fields.Add(f);
            return f;
        }

        public FieldBuilder AddSimpleField(string fieldName, Type fieldType) => Add(fieldName, ContainerKind.Simple, null, fieldType);
        public FieldBuilder AddArrayField(string fieldName, Type fieldType) => Add(fieldName, ContainerKind.Array, null, fieldType);
        public FieldBuilder AddMapField(string fieldName, Type keyType, Type valueType) => Add(fieldName, ContainerKind.Map, keyType, valueType);

        /// <summary>Registers the schema; a GUID already registered with the same fields returns that schema.</summary>
        public Schema Finish()
        {
            if (string.IsNullOrEmpty(name)) throw new InvalidOperationException("The schema has no name.");
            if ((read == AccessLevel.Vendor || write == AccessLevel.Vendor) && string.IsNullOrEmpty(vendorId)) throw new InvalidOperationException("Vendor access needs a vendor id.");
            Schema existing = Schema.Lookup(guid);
            if (existing != null)
            {
                if (existing.ListFields().Select(f => f.FieldName).SequenceEqual(fields.Select(f => f.Name))) return existing;
                throw new InvalidOperationException("A different schema with this GUID exists.");
            }
            var schema = new Schema(guid);
            schema.Fields.AddRange(fields.Select(f => new Field(f, schema)));
            Schema.Registry[guid] = schema;
            return schema;
        }
    }

    public class Schema
    {
        internal static readonly Dictionary<Guid, Schema> Registry = new Dictionary<Guid, Schema>();
        internal readonly List<Field> Fields = new List<Field>();

        internal Schema(Guid guid)
        {
            GUID = guid;
        }

        internal Guid GUID { get; }

        public static Schema Lookup(Guid guid) { lock (Registry) return Registry.TryGetValue(guid, out Schema s) ? s : null; }
        public Field GetField(string fieldName) => Fields.FirstOrDefault(f => f.FieldName == fieldName);
        internal IList<Field> ListFields() => Fields.ToList();
    }

    public class Entity
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        /// <summary>An invalid entity, as returned for an element holding none of the schema.</summary>
        internal Entity() { }
        public Entity(Schema schema) { Schema = schema ?? throw new ArgumentNullException(nameof(schema)); }
        internal Entity(Entity other) { Schema = other.Schema; foreach (var v in other.values) values[v.Key] = v.Value; }

        internal Schema Schema { get; }
        public Guid SchemaGUID => Schema?.GUID ?? Guid.Empty;
        public bool IsValid() => Schema != null;

        private Field Check(Field field)
        {
            if (!IsValid()) throw new InvalidOperationException("The entity is not valid.");
            if (field == null || field.Schema != Schema) throw new ArgumentException("The field is not in the entity's schema.", nameof(field));
            return field;
        }

        private static Type StoredType(Field f)
            => f.Kind == ContainerKind.Simple ? f.ValueType
             : f.Kind == ContainerKind.Array ? typeof(IList<>).MakeGenericType(f.ValueType)
             : typeof(IDictionary<,>).MakeGenericType(f.KeyType, f.ValueType);

        public FieldType Get<FieldType>(string fieldName) => Get<FieldType>(Schema?.GetField(fieldName));

        /// <summary>The stored value, else the type's empty value ("" for text, an empty list or map for containers).</summary>
        public FieldType Get<FieldType>(Field field)
        {
            Check(field);
            if (!typeof(FieldType).IsAssignableFrom(StoredType(field)) && typeof(FieldType) != StoredType(field))
                throw new InvalidOperationException($"The field holds {StoredType(field)}, not {typeof(FieldType)}.");
            if (values.TryGetValue(field.FieldName, out object v)) return (FieldType)v;
            if (typeof(FieldType) == typeof(string)) return (FieldType)(object)"";
            if (field.Kind == ContainerKind.Array) return (FieldType)Activator.CreateInstance(typeof(List<>).MakeGenericType(field.ValueType));
            if (field.Kind == ContainerKind.Map) return (FieldType)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(field.KeyType, field.ValueType));
            return default;
        }

        public void Set<FieldType>(Field field, FieldType value)
        {
            Check(field);
            Type stored = StoredType(field);
            if (!stored.IsAssignableFrom(typeof(FieldType)) && !(value != null && stored.IsInstanceOfType(value)))
                throw new ArgumentException($"The field holds {stored}, not {typeof(FieldType)}.", nameof(value));
            if (value is Entity e && field.SubSchemaGUID != Guid.Empty && e.SchemaGUID != field.SubSchemaGUID)
                throw new ArgumentException("The entity is not of the field's sub-schema.", nameof(value));
            values[field.FieldName] = value;
        }

        /// <summary>Values are kept in the stand-in's internal units as given.</summary>
        public void Set<FieldType>(Field field, FieldType value, ForgeTypeId unitTypeId) => Set(field, value);
    }
}
