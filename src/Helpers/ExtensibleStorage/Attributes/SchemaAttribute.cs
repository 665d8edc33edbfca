using System;

namespace Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage.Attributes
{
    /// <summary>
    /// Marks a class as an extensible-storage schema. The GUID identifies the schema in every
    /// model, so it must never change once data has been saved.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class SchemaAttribute : Attribute
    {
        public SchemaAttribute(string guid, string name)
        {
            GUID = new Guid(guid);
            SchemaName = name;
        }

        public Guid GUID { get; }

        public string SchemaName { get; }

        public string Documentation { get; set; }
    }
}
