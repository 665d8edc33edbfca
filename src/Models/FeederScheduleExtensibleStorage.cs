using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Newtonsoft.Json;
using System;

namespace Calrerel.Stratus.Works.Revit.Models
{
    /// <summary>
    /// Keeps the feeder schedule attached to a model as one JSON string in a single
    /// extensible-storage field on the project information element.
    /// </summary>
    public static class FeederScheduleExtensibleStorage
    {
        private static readonly string fieldName = "JSON";

        private static Schema schema = null;

        private static readonly string schemaDescription = "JSON Stratus Works Feeder Schedule Extensible Storage";

        private static readonly Guid schemaID = new Guid("6D1F4B27-95C3-4E8A-B0D2-3A7C9E15F460");

        private static readonly string vendorID = "CALREREL";

        private static readonly string schemaName = "StratusWorksFeederScheduleExtensibleStorage";

        /// <summary>
        /// Returns null when no feeder schedule is attached.
        /// </summary>
        public static FeederSchedule GetFeederSchedule(Document document)
        {
            Entity ent = document.ProjectInformation.GetEntity(Schema);
            if (!ent.IsValid())
            {
                return null;
            }

            return JsonConvert.DeserializeObject<FeederSchedule>(ent.Get<string>(fieldName));
        }

        /// <summary>
        /// A null schedule detaches the stored one. The callers run outside a transaction, so one
        /// is opened here when the document is not already modifiable.
        /// </summary>
        public static void SaveFeederSchedule(Document document, FeederSchedule feederSchedule)
        {
            ProjectInfo projectInfo = document.ProjectInformation;
            Transaction transaction = document.IsModifiable ? null : new Transaction(document, "Save Feeder Schedule");
            try
            {
                transaction?.Start();
                if (feederSchedule == null)
                {
                    projectInfo.DeleteEntity(Schema);
                }
                else
                {
                    Entity ent = new Entity(Schema);
                    ent.Set(Schema.GetField(fieldName), JsonConvert.SerializeObject(feederSchedule));
                    projectInfo.SetEntity(ent);
                }
                transaction?.Commit();
            }
            finally
            {
                transaction?.Dispose();
            }
        }

        /// <summary>
        /// Built once and cached. The GUID, name, vendor and field must stay the same or schedules
        /// already saved in models can no longer be read.
        /// </summary>
        private static Schema Schema
        {
            get
            {
                if (schema == null)
                {
                    schema = Schema.Lookup(schemaID);
                }
                if (schema == null)
                {
                    SchemaBuilder schemaBuilder = new SchemaBuilder(schemaID);
                    schemaBuilder.SetReadAccessLevel(AccessLevel.Vendor);
                    schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
                    schemaBuilder.SetVendorId(vendorID);
                    schemaBuilder.SetSchemaName(schemaName);
                    FieldBuilder fieldBuilder = schemaBuilder.AddSimpleField(fieldName, typeof(string));
                    fieldBuilder.SetDocumentation(schemaDescription);
                    schema = schemaBuilder.Finish();
                }
                return schema;
            }
        }
    }
}
