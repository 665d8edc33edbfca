using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB.ExtensibleStorage;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage.Interfaces;

namespace Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage
{
    /// <summary>
    /// Copies the [Field] properties of an IRevitEntity into an Entity of its schema and back.
    /// Simple values, IList&lt;T&gt; and IDictionary&lt;TKey, TValue&gt; are supported, with nested
    /// IRevitEntity types stored as sub-entities. Values are set without units. Null property
    /// values are not written, and unset fields read back as the storage default.
    /// </summary>
    public class EntityConverter : IEntityConverter
    {
        private static readonly MethodInfo EntitySet = typeof(Entity).GetMethods()
            .First(m => m.Name == "Set" && m.IsGenericMethodDefinition && m.GetParameters().Length == 2 && m.GetParameters()[0].ParameterType == typeof(Field));
        private static readonly MethodInfo EntityGet = typeof(Entity).GetMethods()
            .First(m => m.Name == "Get" && m.IsGenericMethodDefinition && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(Field));
        private static readonly MethodInfo SetListWrapper = typeof(EntityExtension).GetMethods()
            .First(m => m.Name == "SetWrapper" && m.GetGenericArguments().Length == 1 && m.GetParameters().Length == 3);
        private static readonly MethodInfo SetMapWrapper = typeof(EntityExtension).GetMethods()
            .First(m => m.Name == "SetWrapper" && m.GetGenericArguments().Length == 2 && m.GetParameters().Length == 3);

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
                object value = propertyInfo.GetValue(revitEntity);
                if (value == null)
                {
                    continue;
                }

                Field field = schema.GetField(propertyInfo.Name);
                Type propertyType = propertyInfo.PropertyType;

                if (propertyType.IsGenericType && propertyType.GetGenericArguments().Length == 1)
                {
                    Type itemType = propertyType.GetGenericArguments()[0];
                    if (IsRevitEntity(itemType))
                    {
                        value = ((IEnumerable)value).Cast<IRevitEntity>().Select(e => Convert(e)).ToList();
                        itemType = typeof(Entity);
                    }
                    SetListWrapper.MakeGenericMethod(itemType).Invoke(null, new[] { entity, field, value });
                }
                else if (propertyType.IsGenericType)
                {
                    Type keyType = propertyType.GetGenericArguments()[0];
                    Type valueType = propertyType.GetGenericArguments()[1];
                    if (IsRevitEntity(valueType))
                    {
                        IDictionary map = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(keyType, typeof(Entity)));
                        foreach (DictionaryEntry pair in (IDictionary)value)
                        {
                            map.Add(pair.Key, Convert((IRevitEntity)pair.Value));
                        }
                        value = map;
                        valueType = typeof(Entity);
                    }
                    SetMapWrapper.MakeGenericMethod(keyType, valueType).Invoke(null, new[] { entity, field, value });
                }
                else if (IsRevitEntity(propertyType))
                {
                    entity.Set(field, Convert((IRevitEntity)value));
                }
                else
                {
                    EntitySet.MakeGenericMethod(propertyType).Invoke(entity, new[] { field, value });
                }
            }

            return entity;
        }

        public TRevitEntity Convert<TRevitEntity>(Entity entity) where TRevitEntity : class, IRevitEntity
        {
            return (TRevitEntity)Convert(typeof(TRevitEntity), entity);
        }

        /// <summary>
        /// An invalid (never set) sub-entity becomes null.
        /// </summary>
        private object Convert(Type type, Entity entity)
        {
            if (entity == null || !entity.IsValid())
            {
                return null;
            }

            Schema schema = _schemaCreator.CreateSchema(type);
            object revitEntity = Activator.CreateInstance(type, true);

            foreach (PropertyInfo propertyInfo in SchemaCreator.GetFieldProperties(type))
            {
                Field field = schema.GetField(propertyInfo.Name);
                Type propertyType = propertyInfo.PropertyType;
                object value;

                if (propertyType.IsGenericType && propertyType.GetGenericArguments().Length == 1)
                {
                    Type itemType = propertyType.GetGenericArguments()[0];
                    Type storedType = IsRevitEntity(itemType) ? typeof(Entity) : itemType;
                    IEnumerable stored = (IEnumerable)EntityGet.MakeGenericMethod(typeof(IList<>).MakeGenericType(storedType)).Invoke(entity, new object[] { field });
                    IList list = (IList)Activator.CreateInstance(propertyType.IsInterface ? typeof(List<>).MakeGenericType(itemType) : propertyType);
                    foreach (object item in stored ?? new object[0])
                    {
                        list.Add(storedType == typeof(Entity) ? Convert(itemType, (Entity)item) : item);
                    }
                    value = list;
                }
                else if (propertyType.IsGenericType)
                {
                    Type keyType = propertyType.GetGenericArguments()[0];
                    Type valueType = propertyType.GetGenericArguments()[1];
                    Type storedType = IsRevitEntity(valueType) ? typeof(Entity) : valueType;
                    IEnumerable stored = (IEnumerable)EntityGet.MakeGenericMethod(typeof(IDictionary<,>).MakeGenericType(keyType, storedType)).Invoke(entity, new object[] { field });
                    IDictionary map = (IDictionary)Activator.CreateInstance(propertyType.IsInterface ? typeof(Dictionary<,>).MakeGenericType(keyType, valueType) : propertyType);
                    if (stored != null)
                    {
                        foreach (DictionaryEntry pair in (IDictionary)stored)
                        {
                            map.Add(pair.Key, storedType == typeof(Entity) ? Convert(valueType, (Entity)pair.Value) : pair.Value);
                        }
                    }
                    value = map;
                }
                else if (IsRevitEntity(propertyType))
                {
                    value = Convert(propertyType, entity.Get<Entity>(field));
                }
                else
                {
                    value = EntityGet.MakeGenericMethod(propertyType).Invoke(entity, new object[] { field });
                }

                propertyInfo.SetValue(revitEntity, value);
            }

            return revitEntity;
        }

        private static bool IsRevitEntity(Type type)
        {
            return typeof(IRevitEntity).IsAssignableFrom(type);
        }
    }
}
