using System;
using System.Reflection;
using Autodesk.Revit.DB.ExtensibleStorage;
using Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage.Attributes;
using Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage.Interfaces;

namespace Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage
{
    /// <summary>
    /// Builds a schema from a type's SchemaAttribute and its [Field] properties. A schema already
    /// registered in the session under the same GUID is returned as it is, because Revit does not
    /// allow a GUID to be built twice.
    /// </summary>
    public class SchemaCreator : ISchemaCreator
    {
        private readonly AttributeExtractor<SchemaAttribute> _schemaAttributeExtractor = new AttributeExtractor<SchemaAttribute>();
        private readonly IFieldFactory _fieldFactory = new FieldFactory();

        public Schema CreateSchema(Type type)
        {
            SchemaAttribute schemaAttribute = _schemaAttributeExtractor.GetAttribute(type);

            Schema schema = Schema.Lookup(schemaAttribute.GUID);
            if (schema != null)
            {
                return schema;
            }

            SchemaBuilder schemaBuilder = new SchemaBuilder(schemaAttribute.GUID);
            schemaBuilder.SetSchemaName(schemaAttribute.SchemaName);
            schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
            schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
            schemaBuilder.SetVendorId("CALREREL");

            foreach (PropertyInfo propertyInfo in GetFieldProperties(type))
            {
                FieldAttribute fieldAttribute = (FieldAttribute)propertyInfo.GetCustomAttributes(typeof(FieldAttribute), true)[0];
                FieldBuilder fieldBuilder = _fieldFactory.CreateField(schemaBuilder, propertyInfo);
                if (!string.IsNullOrEmpty(fieldAttribute.Documentation))
                {
                    fieldBuilder.SetDocumentation(fieldAttribute.Documentation);
                }
            }

            return schemaBuilder.Finish();
        }

        /// <summary>
        /// The instance properties, public or not, that carry a FieldAttribute. The field name is
        /// the property name.
        /// </summary>
        internal static PropertyInfo[] GetFieldProperties(Type type)
        {
            return Array.FindAll(type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic),
                p => p.GetCustomAttributes(typeof(FieldAttribute), true).Length > 0);
        }
    }
}
