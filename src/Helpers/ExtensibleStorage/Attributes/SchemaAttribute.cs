using System;
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage.Attributes
{
    /// <summary>
    /// Marks a class as an extensible-storage schema. The GUID identifies the schema in every
    /// model, so it must never change once data has been saved.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class SchemaAttribute : Attribute
    {
        /// <summary>
        /// Read and write access default to Public, under the add-in's vendor id.
        /// </summary>
        public SchemaAttribute(string guid, string name)
        {
            GUID = new Guid(guid);
            SchemaName = name;
            ReadAccessLevel = AccessLevel.Public;
            WriteAccessLevel = AccessLevel.Public;
            VendorId = "CALREREL";
        }

        public Guid GUID { get; }

        public string SchemaName { get; }

        public string Documentation { get; set; }

        public AccessLevel ReadAccessLevel { get; set; }

        public AccessLevel WriteAccessLevel { get; set; }

        public string VendorId { get; set; }
    }
}
