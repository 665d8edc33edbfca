/*
 * Builds Revit extensible-storage field definitions from reflected properties. FieldFactory
 * chooses a creator from the property type. Non-generic types go to SimpleFieldCreator. Generic
 * types that implement IList<T> go to ArrayFieldCreator, and those that implement
 * IDictionary<TKey,TValue> go to MapFieldCreator. Any other generic type raises
 * NotSupportedException. Each creator adds the field to the supplied SchemaBuilder. When the
 * stored type implements IRevitEntity, the field is stored as a nested Entity and its sub-schema
 * GUID is taken from the SchemaAttribute on that type.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using Autodesk.Revit.DB.ExtensibleStorage;
using Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage.Attributes;

namespace Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage.Interfaces
{
    class FieldFactory : IFieldFactory
    {
        public FieldBuilder CreateField(SchemaBuilder schemaBuilder, PropertyInfo propertyInfo)
        {
            IFieldFactory creator = null;
            var propertyType = propertyInfo.PropertyType;
            // Only generic types are checked for collection interfaces; a non-generic type, even a
            // collection, goes to SimpleFieldCreator.
            if (propertyType.IsGenericType)
            {
                // Interfaces are checked in the order GetInterfaces returns them, and the first
                // IList<> or IDictionary<,> match wins.
                foreach (var @interface in propertyType.GetInterfaces())
                {
                    if (@interface.IsGenericType &&
                        @interface.GetGenericTypeDefinition() == typeof(IList<>))
                    {
                        creator = new ArrayFieldCreator();
                        break;
                    }
                    else if (@interface.IsGenericType &&
                        @interface.GetGenericTypeDefinition() == typeof(IDictionary<,>))
                    {
                        creator = new MapFieldCreator();
                        break;
                    }
                }
                if (creator == null)
                {
                    var message = new StringBuilder();
                    message.AppendLine(string.Format("Type {0} does not supported.", propertyType));
                    message.AppendLine("Only IList<T> and IDictionary<TKey, TValue> generic types are supproted");
                    throw new NotSupportedException(message.ToString());
                }
            }
            else
            {
                creator = new SimpleFieldCreator();
            }

            // FieldFactory adds nothing to the schema itself; the chosen creator builds and
            // returns the field.
            return creator.CreateField(schemaBuilder, propertyInfo);
        }
    }

    class SimpleFieldCreator : IFieldFactory
    {
        public FieldBuilder CreateField(SchemaBuilder schemaBuilder, PropertyInfo propertyInfo)
        {
            FieldBuilder fieldBuilder;
            // IRevitEntity is found by interface name. A property of such a type is stored as an
            // Entity, and its type must have a SchemaAttribute that supplies the sub-schema GUID.
            if (propertyInfo.PropertyType.GetInterface("IRevitEntity") != null)
            {
                var attributeExtractor = new AttributeExtractor<SchemaAttribute>();
                fieldBuilder = schemaBuilder.AddSimpleField(propertyInfo.Name, typeof(Entity));
                var attribute = attributeExtractor.GetAttribute(propertyInfo.PropertyType);
                fieldBuilder.SetSubSchemaGUID(attribute.GUID);
            }
            else
            {
                fieldBuilder = schemaBuilder.AddSimpleField(propertyInfo.Name, propertyInfo.PropertyType);
            }
            return fieldBuilder;
        }
    }

    class ArrayFieldCreator : IFieldFactory
    {
        public FieldBuilder CreateField(SchemaBuilder schemaBuilder, PropertyInfo propertyInfo)
        {
            FieldBuilder fieldBuilder;
            // The element type is the first generic argument; for example, List<int> gives int.
            // The IRevitEntity test is applied to that element type, not to the list.
            var innerType = propertyInfo.PropertyType.GetGenericArguments()[0];
            if (innerType.GetInterface("IRevitEntity") != null)
            {
                fieldBuilder = schemaBuilder.AddArrayField(propertyInfo.Name, typeof(Entity));
                var attributeExtractor = new AttributeExtractor<SchemaAttribute>();
                var attribute = attributeExtractor.GetAttribute(innerType);
                fieldBuilder.SetSubSchemaGUID(attribute.GUID);
            }
            else
            {
                fieldBuilder = schemaBuilder.AddArrayField(propertyInfo.Name, innerType);
            }
            return fieldBuilder;
        }
    }

    class MapFieldCreator : IFieldFactory
    {
        public FieldBuilder CreateField(SchemaBuilder schemaBuilder, PropertyInfo propertyInfo)
        {
            FieldBuilder fieldBuilder;
            // For Dictionary<string,double>, keyType is string and valueType is double. Only the
            // value type can become a nested Entity; the key type is passed through as is.
            var keyType = propertyInfo.PropertyType.GetGenericArguments()[0];
            var valueType = propertyInfo.PropertyType.GetGenericArguments()[1];

            if (valueType.GetInterface("IRevitEntity") != null)
            {
                fieldBuilder = schemaBuilder.AddMapField(propertyInfo.Name, keyType, typeof(Entity));
                var attributeExtractor = new AttributeExtractor<SchemaAttribute>();
                var attribute = attributeExtractor.GetAttribute(valueType);
                fieldBuilder.SetSubSchemaGUID(attribute.GUID);
            }
            else
            {
                fieldBuilder = schemaBuilder.AddMapField(propertyInfo.Name, keyType, valueType);
            }
            fieldBuilder.NeedsSubSchemaGUID();
            return fieldBuilder;
        }
    }

}
