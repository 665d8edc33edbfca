/*
 * Contract for adding one schema field to a SchemaBuilder from a reflected property.
 */
using System.Reflection;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage.Interfaces
{
    public interface IFieldFactory
    {
        FieldBuilder CreateField(SchemaBuilder schemaBuilder, PropertyInfo propertyInfo);
    }
}
