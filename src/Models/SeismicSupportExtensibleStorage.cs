/*
 * Keeps two links for a seismic support element, its hanger and its cutoff elevation element, as
 * UniqueId strings in a JSON record. The record sits in one string field of a vendor-access Revit
 * extensible storage entity. Each setter reads the current record through Retrieve, changes one
 * link and writes the whole record back with Store, so the other link survives. Getters resolve
 * the saved UniqueId through Document.GetElement. The schema is looked up or built on first use
 * and cached statically.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Newtonsoft.Json;
using System;

namespace Calrerel.Stratus.Works.Revit.Models
{
    [JsonObject(MemberSerialization.OptIn)]
    public class SeismicSupportExtensibleStorage
    {
        /// <summary>
        /// Name of the single string field; the schema builder, Store and Retrieve all use it, so
        /// it must stay the same for saved data to be read.
        /// </summary>
        private static readonly string fieldName = "JSON";

        private static Schema schema = null;

        // Set on a record returned after a failed read so it never overwrites the saved data.
        private bool readFailed;

        private static readonly string schemaDescription = "JSON BRATERIO Seismic Support Extensible Storage";

        /// <summary>
        /// Saved entities are found only under this GUID, and Retrieve also checks the read entity
        /// against it.
        /// </summary>
        private static readonly Guid schemaID = new Guid("C9BECF3B-B7F9-451A-83C7-821DED6E4416");

        private static readonly string vendorID = "CALREREL";

        private static readonly string schemaName = "BRATERIOSeismicSupportExtensibleStorage";

        public static Element GetCutoffElevationElement(Document document, Element seismicSupportElement)
        {
            SeismicSupportExtensibleStorage storage = Retrieve(seismicSupportElement);
            return document.GetElement(storage.CutoffElevationElementUniqueId);
        }

        public static Element GetHangerElement(Document document, Element seismicSupportElement)
        {
            SeismicSupportExtensibleStorage storage = Retrieve(seismicSupportElement);
            return document.GetElement(storage.HangerElementUniqueId);
        }

        /// <summary>
        /// Clears only the hanger link; the cutoff link is kept because the full record is read
        /// first.
        /// </summary>
        public static void RemoveHanger(Element seismicSupportElement)
        {
            SeismicSupportExtensibleStorage storage = Retrieve(seismicSupportElement);
            storage.HangerElementUniqueId = string.Empty;
            storage.Store(seismicSupportElement);
        }

        /// <summary>
        /// A null element saves an empty string; SetHangerElement does the same.
        /// </summary>
        public static void SetCutoffElevationElement(Element seismicSupportElement, Element cutoffElevationElement)
        {
            SeismicSupportExtensibleStorage storage = Retrieve(seismicSupportElement);
            string value = string.Empty;
            if (cutoffElevationElement != null)
            {
                value = cutoffElevationElement.UniqueId;
            }
            storage.CutoffElevationElementUniqueId = value;
            storage.Store(seismicSupportElement);
        }

        public static void SetHangerElement(Element seismicSupportElement, Element hangerElement)
        {
            SeismicSupportExtensibleStorage storage = Retrieve(seismicSupportElement);
            string value = string.Empty;
            if (hangerElement != null)
            {
                value = hangerElement.UniqueId;
            }
            storage.HangerElementUniqueId = value;
            storage.Store(seismicSupportElement);
        }

        private SeismicSupportExtensibleStorage()
        {
            CutoffElevationElementUniqueId = string.Empty;
            HangerElementUniqueId = string.Empty;
        }

        /// <summary>
        /// With opt-in serialization only these two properties go into the JSON; readFailed is
        /// never written.
        /// </summary>
        [JsonProperty]
        private string CutoffElevationElementUniqueId { get; set; }

        [JsonProperty]
        private string HangerElementUniqueId { get; set; }

        /// <summary>
        /// Any read or parse failure yields an empty record with both links empty, so a corrupt
        /// entry reads as unlinked; that record is never stored over the saved one.
        /// </summary>
        private static SeismicSupportExtensibleStorage Retrieve(Element element)
        {
            try
            {
                Entity entityMarking = element.GetEntity(Schema);
                if (entityMarking != null &&
                            entityMarking.SchemaGUID == schemaID)
                {
                    JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings()
                    {
                        TypeNameHandling = TypeNameHandling.None
                    };
                    // TypeNameHandling.None means type names in the JSON are not acted on.
                    return JsonConvert.DeserializeObject<SeismicSupportExtensibleStorage>(entityMarking.Get<string>(fieldName), jsonSerializerSettings);
                }
            }
            catch (Exception)
            {
                return new SeismicSupportExtensibleStorage { readFailed = true };
            }
            return new SeismicSupportExtensibleStorage();
        }

        /// <summary>
        /// Lookup finds a schema already registered in the Revit session; only when none exists is
        /// one built, with vendor-only read and write access and the one string field.
        /// </summary>
        private static Schema Schema
        {
            get
            {
                if (schema == null)
                {
                    schema = Autodesk.Revit.DB.ExtensibleStorage.Schema.Lookup(schemaID);
                }
                if (schema == null)
                {

                    SchemaBuilder builder = new SchemaBuilder(schemaID);
                    builder.SetReadAccessLevel(AccessLevel.Vendor);
                    builder.SetWriteAccessLevel(AccessLevel.Vendor);
                    builder.SetVendorId(vendorID);
                    builder.SetSchemaName(schemaName);
                    builder.AddSimpleField(fieldName, typeof(string)).SetDocumentation(schemaDescription);
                    schema = builder.Finish();
                }
                return schema;
            }
        }

        /// <summary>
        /// Writes nothing when the document is not modifiable or the record came from a failed
        /// read. Any exception is swallowed, so a failed write leaves the previous entity in place
        /// and the caller gets no signal.
        /// </summary>
        private void Store(Element element)
        {
            try
            {
                if (element.Document.IsModifiable && !readFailed)
                {
                    Entity entityMarking = new Entity(Schema);
                    Field fieldMarking = Schema.GetField(fieldName);
                    JsonSerializerSettings jsonSerializerSettings = new JsonSerializerSettings()
                    {
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                        TypeNameHandling = TypeNameHandling.None
                    };
                    string json = JsonConvert.SerializeObject(this, jsonSerializerSettings);
                    entityMarking.Set<string>(fieldMarking, json);
                    element.SetEntity(entityMarking);
                }
            }
            catch (Exception)
            {

            }
        }
    }
}
