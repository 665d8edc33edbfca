/*
 * Maps an IRevitEntity to and from a Revit storage Entity by reflection. Both directions first get
 * the type's schema from the injected ISchemaCreator, then pair each [Field] property found by
 * SchemaCreator.GetFieldProperties with the schema field of the same name.
 */
using System;
using System.Reflection;
using Autodesk.Revit.DB.ExtensibleStorage;
using Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage.Interfaces;

namespace Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage
{
    /// <summary>
    /// Copies the [Field] string properties of an IRevitEntity into an Entity of its schema and
    /// back. Null property values are not written, and unset fields read back as the storage
    /// default.
    /// </summary>
    public class EntityConverter : IEntityConverter
    {
        private readonly ISchemaCreator _schemaCreator;

        public EntityConverter(ISchemaCreator schemaCreator)
        {
            _schemaCreator = schemaCreator;
        }

        public Entity Convert(IRevitEntity revitEntity)
        {
            Schema schema = _schemaCreator.CreateSchema(revitEntity.GetType());
            Entity entity = new Entity(schema);

            foreach (PropertyInfo propertyInfo in SchemaCreator.GetFieldProperties(revitEntity.GetType()))
            {
                // The pattern match fails for null as well as for non-string values, so both are
                // skipped.
                if (propertyInfo.GetValue(revitEntity) is string value)
                {
                    entity.Set(schema.GetField(propertyInfo.Name), value);
                }
            }

            return entity;
        }

        public TRevitEntity Convert<TRevitEntity>(Entity entity) where TRevitEntity : class, IRevitEntity
        {
            Schema schema = _schemaCreator.CreateSchema(typeof(TRevitEntity));
            // Passing true lets a non-public parameterless constructor be used.
            TRevitEntity revitEntity = (TRevitEntity)Activator.CreateInstance(typeof(TRevitEntity), true);

            foreach (PropertyInfo propertyInfo in SchemaCreator.GetFieldProperties(typeof(TRevitEntity)))
            {
                // Every [Field] property is assigned, so any value the new instance started with
                // is replaced.
                propertyInfo.SetValue(revitEntity, entity.Get<string>(schema.GetField(propertyInfo.Name)));
            }

            return revitEntity;
        }
    }
}
