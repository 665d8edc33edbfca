/*
 * Stores, reads and removes extensible storage data on Revit elements for objects that implement
 * IRevitEntity, and adds two element helpers. Writing converts the object to an Entity through an
 * EntityConverter built on a SchemaCreator. Reading and deleting find the schema by the GUID on
 * the type's SchemaAttribute and stop early when Schema.Lookup finds none. GetLocation turns any
 * failure into null, and SuperComponentRootId walks a nested family chain to its top.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage;
using Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage.Attributes;
using Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage.Interfaces;
using System;


namespace Calrerel.Stratus.Works.Revit.Extensions
{
    public static class ElementExtensions
    {
        public static void SetEntity(this Element element, IRevitEntity revitEntity)
        {
            var entityConverter = new EntityConverter(new SchemaCreator());
            var entity = entityConverter.Convert(revitEntity);
            element.SetEntity(entity);
        }

        public static TRevitEntity GetEntity<TRevitEntity>(this Element element) where TRevitEntity : class, IRevitEntity
        {
            var objType = typeof(TRevitEntity);

            var _attributeExtractor = new AttributeExtractor<SchemaAttribute>();

            // Schema.Lookup returns null when no schema with this GUID is loaded, so no entity of
            // this type can be present and null is returned.
            var schema = Schema.Lookup(_attributeExtractor.GetAttribute(objType).GUID);

            if (schema is null)
            {
                return null;
            }

            var entity = element.GetEntity(schema);

            // Revit returns an invalid Entity rather than failing when the element holds no data
            // for the schema, so both that case and null map to null.
            if (entity is null || !entity.IsValid())
            {
                return null;
            }

            var entityConverter = new EntityConverter(new SchemaCreator());

            return entityConverter.Convert<TRevitEntity>(entity);
        }

        public static bool DeleteEntity<TRevitEntity>(this Element element) where TRevitEntity : class, IRevitEntity
        {
            var objType = typeof(TRevitEntity);

            var _attributeExtractor = new AttributeExtractor<SchemaAttribute>();

            var schema = Schema.Lookup(_attributeExtractor.GetAttribute(objType).GUID);

            if (schema is null)
            {
                return false;
            }

            return element.DeleteEntity(schema);
        }

        public static Autodesk.Revit.DB.Location GetLocation(this Element e)
        {
            Autodesk.Revit.DB.Location loc = null;

            try
            {
                loc = e.Location;
            }
            catch (Exception)
            {
                loc = null;
            }

            return loc;
        }

        public static ElementId SuperComponentRootId(this Element e)
        {
            // Types provided by the API that are not inherited from the FamilyInstance.
            // This cast will fail and the method will return -1 for these types.
            FamilyInstance fi = e as FamilyInstance;
            if ((null != fi) && (null != fi.SuperComponent))
            {
                ElementId id = ElementId.InvalidElementId;
                Element x = fi.SuperComponent;
                // Climbs one nesting level per pass: for an instance nested in B, which is nested
                // in C, id ends as C's id. A parent that is not a FamilyInstance ends the climb
                // with its own id.
                while (null != x)
                {
                    id = x.Id;
                    fi = x as FamilyInstance;
                    if (null == fi)
                    {
                        break;
                    }
                    x = fi.SuperComponent;
                }
                return id;
            }
            return ElementId.InvalidElementId;
        }
    }
}
