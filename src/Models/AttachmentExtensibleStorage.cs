/*
 * Keeps per-element attachment data in a Revit extensible storage entity as one JSON string, and
 * exposes static read and update operations on it. Each public method calls Retrieve to load a
 * fresh copy, then reads or changes one part; updates then call Store to write the whole record
 * back. Nothing is cached between calls, so changing a returned collection does not persist.
 * Retrieve also repairs the record by pruning connectables whose elements are gone and filling a
 * missing previous location, so even a read can write to the element. Writes only take effect
 * while the document is modifiable, which in Revit means inside an open transaction.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Calrerel.Stratus.Works.Revit.Interfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Calrerel.Stratus.Works.Revit.Models
{
    /// <summary>
    /// Only members marked JsonProperty are serialized, so readFailed and the static schema
    /// settings never reach the stored JSON.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class AttachmentExtensibleStorage
    {
        /// <summary>
        /// Duplicates are detected by UniqueId alone, so adding a connectable that is already
        /// present keeps its original tier and skips the Store call.
        /// </summary>
        public static void AddConnectable(Element element, IConnectable connectable, int tierId)
        {
            AttachmentExtensibleStorage attachmentExtensibleStorage = Retrieve(element);
            if (!attachmentExtensibleStorage.Connectables.Where(c => c.UniqueId == connectable.UniqueId).Any())
            {
                attachmentExtensibleStorage.Connectables.Add(new ConnectableInfo(connectable, tierId));
                attachmentExtensibleStorage.Store(element);
            }
        }
        /// <summary>
        /// Appends to the stored list without checking for ids already present, so calling it twice
        /// with the same elements stores each id twice.
        /// </summary>
        public static void AddCutoffElevationElements(Element attachmentElement, List<Element> cutoffElevationElements)
        {
            AttachmentExtensibleStorage attachmentExtensibleStorage = Retrieve(attachmentElement);
            foreach (Element cutoffElevationElement in cutoffElevationElements)
            {
                // A null element becomes an empty id instead of being skipped, keeping one stored
                // entry per input item; the getters later leave out ids that resolve to no
                // element.
                string uniqueId = string.Empty;
                if (cutoffElevationElement != null)
                {
                    uniqueId = cutoffElevationElement.UniqueId;
                }
                attachmentExtensibleStorage.CutoffElevationElementUniqueIds.Add(uniqueId);
            }
            attachmentExtensibleStorage.Store(attachmentElement);

        }
        /// <summary>
        /// Same append-and-store pattern as AddCutoffElevationElements, applied to the longitudinal
        /// id list.
        /// </summary>
        public static void AddLongitudinalSeismicSupportElements(Element attachmentElement, List<Element> longitudinalSeismicSupportElements)
        {
            AttachmentExtensibleStorage attachmentExtensibleStorage = Retrieve(attachmentElement);
            foreach (Element longitudinalSeismicSupportElement in longitudinalSeismicSupportElements)
            {
                string uniqueId = string.Empty;
                if (longitudinalSeismicSupportElement != null)
                {
                    uniqueId = longitudinalSeismicSupportElement.UniqueId;
                }
                attachmentExtensibleStorage.LongitudinalSeismicSupportElementUniqueIds.Add(uniqueId);
            }
            attachmentExtensibleStorage.Store(attachmentElement);
        }
        /// <summary>
        /// Same append-and-store pattern as AddCutoffElevationElements, applied to the splayed id
        /// list.
        /// </summary>
        public static void AddSplayedSeismicSupportElements(Element attachmentElement, List<Element> splayedSeismicSupportElements)
        {
            AttachmentExtensibleStorage attachmentExtensibleStorage = Retrieve(attachmentElement);
            foreach (Element splayedSeismicSupportElement in splayedSeismicSupportElements)
            {
                string uniqueId = string.Empty;
                if (splayedSeismicSupportElement != null)
                {
                    uniqueId = splayedSeismicSupportElement.UniqueId;
                }
                attachmentExtensibleStorage.SplayedSeismicSupportElementUniqueIds.Add(uniqueId);
            }
            attachmentExtensibleStorage.Store(attachmentElement);

        }
        /// <summary>
        /// Same append-and-store pattern as AddCutoffElevationElements, applied to the transverse
        /// id list.
        /// </summary>
        public static void AddTransverseSeismicSupportElements(Element attachmentElement, List<Element> transverseSeismicSupportElements)
        {
            AttachmentExtensibleStorage attachmentExtensibleStorage = Retrieve(attachmentElement);
            foreach (Element transverseSeismicSupportElement in transverseSeismicSupportElements)
            {
                string uniqueId = string.Empty;
                if (transverseSeismicSupportElement != null)
                {
                    uniqueId = transverseSeismicSupportElement.UniqueId;
                }
                attachmentExtensibleStorage.TransverseSeismicSupportElementUniqueIds.Add(uniqueId);
            }
            attachmentExtensibleStorage.Store(attachmentElement);
        }
        /// <summary>
        /// Groups connectables by tier in the order each tier first appears. For example, stored
        /// tiers 2, 1, 2 give keys 2 then 1, and key 2 holds both of its connectables in stored
        /// order. Each entry is rebuilt in the element's document through
        /// ConnectableInfo.GetConnectable, using the passed collaborators.
        /// </summary>
        public static Dictionary<int, List<IConnectable>> GetAllConnectables(Element element, IDictCollection dictCollection, ISystemMappingManager systemMappingManager, IFabricationPartHelper fabricationPartHelper, IProjectSettings projectSettings)
        {
            Dictionary<int, List<IConnectable>> connectableLists = new Dictionary<int, List<IConnectable>>();
            AttachmentExtensibleStorage attachmentExtensibleStorage = Retrieve(element);
            // Retrieve has already dropped connectables whose elements are gone from the document,
            // so every id here was found at load time.
            foreach (var tierId in attachmentExtensibleStorage.Connectables.Select(c => c.TierId).Distinct())
            {
                List<IConnectable> connectables = new List<IConnectable>();
                foreach (ConnectableInfo connectableInfo in attachmentExtensibleStorage.Connectables.Where(c => c.TierId == tierId))
                {
                    connectables.Add(connectableInfo.GetConnectable(element.Document, dictCollection, systemMappingManager, fabricationPartHelper, projectSettings));
                }
                connectableLists.Add(tierId, connectables);
            }
            return connectableLists;
        }
        /// <summary>
        /// Ids that no longer resolve in the given document are left out of the result but stay
        /// stored until RemoveAllCutoffElevationElements clears them.
        /// </summary>
        public static List<Element> GetAllCutoffElevationElements(Document document, Element attachmentElement)
        {
            List<Element> elements = new List<Element>();
            AttachmentExtensibleStorage attachmentExtensibleStorage = Retrieve(attachmentElement);
            foreach (string uniqueId in attachmentExtensibleStorage.CutoffElevationElementUniqueIds)
            {
                Element element = document.GetElement(uniqueId);
                if (element != null)
                {
                    elements.Add(element);
                }
            }
            return elements;
        }
        /// <summary>
        /// Same lookup as GetAllCutoffElevationElements, over the longitudinal id list.
        /// </summary>
        public static List<Element> GetAllLongitudinalSeismicSupports(Document document, Element attachmentElement)
        {
            List<Element> elements = new List<Element>();
            AttachmentExtensibleStorage attachmentExtensibleStorage = Retrieve(attachmentElement);
            foreach (string uniqueId in attachmentExtensibleStorage.LongitudinalSeismicSupportElementUniqueIds)
            {
                Element element = document.GetElement(uniqueId);
                if (element != null)
                {
                    elements.Add(element);
                }
            }
            return elements;
        }
        /// <summary>
        /// Returns the dictionary of a freshly loaded copy, so editing it changes nothing stored
        /// until it is passed back through SetAllPointLoads.
        /// </summary>
        public static Dictionary<int, List<PointLoad>> GetAllPointLoads(Element element)
        {
            return Retrieve(element).PointLoadsByTierDict;
        }
        /// <summary>
        /// Same lookup as GetAllCutoffElevationElements, over the splayed id list.
        /// </summary>
        public static List<Element> GetAllSplayedSeismicSupports(Document document, Element attachmentElement)
        {
            List<Element> elements = new List<Element>();
            AttachmentExtensibleStorage attachmentExtensibleStorage = Retrieve(attachmentElement);
            foreach (string uniqueId in attachmentExtensibleStorage.SplayedSeismicSupportElementUniqueIds)
            {
                Element element = document.GetElement(uniqueId);
                if (element != null)
                {
                    elements.Add(element);
                }
            }
            return elements;
        }
        /// <summary>
        /// Same lookup as GetAllCutoffElevationElements, over the transverse id list.
        /// </summary>
        public static List<Element> GetAllTransverseSeismicSupports(Document document, Element attachmentElement)
        {
            List<Element> elements = new List<Element>();
            AttachmentExtensibleStorage attachmentExtensibleStorage = Retrieve(attachmentElement);
            foreach (string uniqueId in attachmentExtensibleStorage.TransverseSeismicSupportElementUniqueIds)
            {
                Element element = document.GetElement(uniqueId);
                if (element != null)
                {
                    elements.Add(element);
                }
            }
            return elements;
        }
        /// <summary>
        /// Non-null after a successful load, because Retrieve fills a missing location from the
        /// element; after a failed read it returns null.
        /// </summary>
        public static ElementLocation GetPreviousLocation(Element element)
        {
            return Retrieve(element).PreviousLocation;
        }
        /// <summary>
        /// Clears connectables of every tier in one write.
        /// </summary>
        public static void RemoveAllConnectables(Element element)
        {
            AttachmentExtensibleStorage attachmentExtensibleStorage = Retrieve(element);
            attachmentExtensibleStorage.Connectables.Clear();
            attachmentExtensibleStorage.Store(element);
        }
        public static void RemoveAllCutoffElevationElements(Element element)
        {
            AttachmentExtensibleStorage attachmentExtensibleStorage = Retrieve(element);
            attachmentExtensibleStorage.CutoffElevationElementUniqueIds.Clear();
            attachmentExtensibleStorage.Store(element);
        }
        /// <summary>
        /// Removes only the first connectable with this id, and writes only when one was found.
        /// </summary>
        public static void RemoveConnectable(Element element, string uniqueId)
        {
            AttachmentExtensibleStorage attachmentExtensibleStorage = Retrieve(element);
            ConnectableInfo connectableInfo = attachmentExtensibleStorage.Connectables.Where(c => c.UniqueId == uniqueId).FirstOrDefault();
            if (connectableInfo != null)
            {
                attachmentExtensibleStorage.Connectables.Remove(connectableInfo);
                attachmentExtensibleStorage.Store(element);
            }
        }
        /// <summary>
        /// List.Remove drops just the first matching id, and the record is written even when
        /// nothing matched.
        /// </summary>
        public static void RemoveLongitudinalSeismicSupport(Element element, string uniqueId)
        {
            AttachmentExtensibleStorage attachmentExtensibleStorage = Retrieve(element);
            attachmentExtensibleStorage.LongitudinalSeismicSupportElementUniqueIds.Remove(uniqueId);
            attachmentExtensibleStorage.Store(element);
        }
        /// <summary>
        /// Same as RemoveLongitudinalSeismicSupport, for the splayed list.
        /// </summary>
        public static void RemoveSplayedSeismicSupport(Element element, string uniqueId)
        {
            AttachmentExtensibleStorage attachmentExtensibleStorage = Retrieve(element);
            attachmentExtensibleStorage.SplayedSeismicSupportElementUniqueIds.Remove(uniqueId);
            attachmentExtensibleStorage.Store(element);
        }
        /// <summary>
        /// Same as RemoveLongitudinalSeismicSupport, for the transverse list.
        /// </summary>
        public static void RemoveTransverseSeismicSupport(Element element, string uniqueId)
        {
            AttachmentExtensibleStorage attachmentExtensibleStorage = Retrieve(element);
            attachmentExtensibleStorage.TransverseSeismicSupportElementUniqueIds.Remove(uniqueId);
            attachmentExtensibleStorage.Store(element);
        }
        /// <summary>
        /// Replaces the whole tier-to-loads dictionary with the caller's instance, so any tier
        /// missing from it is gone after the write.
        /// </summary>
        public static void SetAllPointLoads(Element element, Dictionary<int, List<PointLoad>> hangerLoadsByTierDict)
        {
            AttachmentExtensibleStorage attachmentExtensibleStorage = Retrieve(element);
            attachmentExtensibleStorage.PointLoadsByTierDict = hangerLoadsByTierDict;
            attachmentExtensibleStorage.Store(element);
        }
        /// <summary>
        /// Overwrites the stored location; passing null means the next Retrieve refills it from the
        /// element's current location.
        /// </summary>
        public static void SetPreviousLocation(Element element, ElementLocation location)
        {
            AttachmentExtensibleStorage attachmentExtensibleStorage = Retrieve(element);
            attachmentExtensibleStorage.PreviousLocation = location;
            attachmentExtensibleStorage.Store(element);
        }
        /// <summary>
        /// Starts every collection empty so that a record with no stored entity, or a failed read,
        /// can be used without null checks; PreviousLocation stays null. Json.NET falls back to
        /// this non-public constructor when deserializing, so members absent from the stored JSON
        /// stay empty rather than null.
        /// </summary>
        private AttachmentExtensibleStorage()
        {
            Connectables = new List<ConnectableInfo>();
            CutoffElevationElementUniqueIds = new List<string>();
            LongitudinalSeismicSupportElementUniqueIds = new List<string>();
            PointLoadsByTierDict = new Dictionary<int, List<PointLoad>>();
            SplayedSeismicSupportElementUniqueIds = new List<string>();
            TransverseSeismicSupportElementUniqueIds = new List<string>();
        }
        /// <summary>
        /// Each entry pairs an element UniqueId with a tier id; AddConnectable keeps the ids
        /// unique.
        /// </summary>
        [JsonProperty]
        private List<ConnectableInfo> Connectables { get; set; }
        [JsonProperty]
        private List<string> CutoffElevationElementUniqueIds { get; set; }
        [JsonProperty]
        private List<string> LongitudinalSeismicSupportElementUniqueIds { get; set; }
        /// <summary>
        /// Keyed by tier id.
        /// </summary>
        [JsonProperty]
        private Dictionary<int, List<PointLoad>> PointLoadsByTierDict { get; set; }
        [JsonProperty]
        private ElementLocation PreviousLocation { get; set; }
        /// <summary>
        /// Any exception while reading, parsing, validating or repairing is swallowed. The result
        /// is then an empty record flagged readFailed, whose Store calls do nothing, so unreadable
        /// data is never overwritten with an empty record.
        /// </summary>
        private static AttachmentExtensibleStorage Retrieve(Element element)
        {
            try
            {
                AttachmentExtensibleStorage attachmentExtensibleStorage = new AttachmentExtensibleStorage();
                Entity ent = element.GetEntity(Schema);
                // Only an entity carrying this schema's id is read. Without one, the empty record
                // from the constructor is used, and the repair below gives it a location and
                // writes a fresh entity.
                if (ent != null && ent.SchemaGUID == schemaID)
                {
                    JsonSerializerSettings settings = new JsonSerializerSettings
                    {
                        TypeNameHandling = TypeNameHandling.Auto
                    };
                    string json = ent.Get<string>(fieldName);
                    // The JSON is checked before deserializing because TypeNameHandling.Auto lets
                    // "$type" entries choose concrete types; any name outside this assembly aborts
                    // the read through the catch below. A top-level value that is not an object or
                    // array skips the check and goes straight to deserialization.
                    JContainer container = JToken.Parse(json) as JContainer;
                    if (container != null && !HasOnlyOwnTypeNames(container))
                    {
                        throw new JsonSerializationException("Unexpected type name in stored data.");
                    }
                    attachmentExtensibleStorage = JsonConvert.DeserializeObject<AttachmentExtensibleStorage>(json, settings);
                }
                //store to remove lost connectables and to set a missing previous location
                bool mustStore = false;
                // Missing connectables are collected first and removed afterwards, because
                // removing from Connectables while enumerating it would throw.
                List<ConnectableInfo> connectablesToRemove = new List<ConnectableInfo>();
                foreach (ConnectableInfo connectableInfo in attachmentExtensibleStorage.Connectables)
                {
                    if (element.Document.GetElement(connectableInfo.UniqueId) == null)
                    {
                        connectablesToRemove.Add(connectableInfo);
                    }
                }
                if (connectablesToRemove.Count > 0)
                {
                    foreach (ConnectableInfo connectableInfo in connectablesToRemove)
                    {
                        attachmentExtensibleStorage.Connectables.Remove(connectableInfo);
                    }
                    mustStore = true;
                }
                if (attachmentExtensibleStorage.PreviousLocation == null)
                {
                    attachmentExtensibleStorage.PreviousLocation = new ElementLocation(element);
                    mustStore = true;
                }
                // Store runs only when something changed, and it does nothing outside a modifiable
                // document. Outside a transaction the repair therefore applies to the returned
                // copy only and is repeated on the next load.
                if (mustStore)
                {
                    attachmentExtensibleStorage.Store(element);
                }
                return attachmentExtensibleStorage;
            }
            catch (Exception) { }
            return new AttachmentExtensibleStorage { readFailed = true };
        }
        /// <summary>
        /// Walks every "$type" property anywhere in the tree. Each must be a string naming a type
        /// that resolves inside this assembly. The assembly resolver returns this assembly only
        /// when the name matches ignoring case, and the type resolver searches nothing else. So
        /// "Some.Type, OtherAssembly", or a name with no assembly part, resolves to null and fails
        /// the check. With no "$type" at all it returns true.
        /// </summary>
        private static bool HasOnlyOwnTypeNames(JContainer container)
        {
            Assembly ownAssembly = typeof(AttachmentExtensibleStorage).Assembly;
            string ownAssemblyName = ownAssembly.GetName().Name;
            foreach (JProperty property in container.Descendants().OfType<JProperty>().Where(p => p.Name == "$type"))
            {
                // A non-string value, such as an object or number, cannot be a type name and is
                // rejected outright.
                if (property.Value.Type != JTokenType.String)
                {
                    return false;
                }
                Type type = Type.GetType(
                    (string)property.Value,
                    assemblyName => string.Equals(assemblyName.Name, ownAssemblyName, StringComparison.OrdinalIgnoreCase) ? ownAssembly : null,
                    (assembly, typeName, ignoreCase) => assembly == ownAssembly ? assembly.GetType(typeName, false, ignoreCase) : null,
                    false);
                if (type == null)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Looked up by GUID first so a schema already registered in the session is reused; it is
        /// built only when missing. Revit fixes a schema's definition once it is created, so the
        /// field name, field type and access levels must stay the same for this GUID.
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
                    SchemaBuilder schemaBuilder = new SchemaBuilder(schemaID);
                    // Vendor access limits reads and writes to add-ins registered with the
                    // matching vendor id.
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
        [JsonProperty]
        private List<string> SplayedSeismicSupportElementUniqueIds { get; set; }
        /// <summary>
        /// Does nothing when the document is not modifiable or the record came from a failed read,
        /// and swallows every exception, so a failed write goes unreported. It replaces the whole
        /// entity.
        /// </summary>
        private void Store(Element element)
        {
            try
            {
                if (element.Document.IsModifiable && !readFailed)
                {
                    Entity ent = new Entity(Schema);
                    Field field = Schema.GetField(fieldName);
                    JsonSerializerSettings settings = new JsonSerializerSettings
                    {
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                        TypeNameHandling = TypeNameHandling.Auto
                    };
                    ent.Set(field, SerializeToJson(settings));
                    element.SetEntity(ent);
                }
            }
            catch (Exception) { }
        }
        /// <summary>
        /// Serializes only the JsonProperty members of this instance.
        /// </summary>
        private string SerializeToJson(JsonSerializerSettings jsonSerializerSettings)
        {
            return JsonConvert.SerializeObject(this, jsonSerializerSettings);
        }
        [JsonProperty]
        private List<string> TransverseSeismicSupportElementUniqueIds { get; set; }
        /// <summary>
        /// Name of the single string field in the schema; Retrieve and Store both read and write
        /// through it.
        /// </summary>
        private static readonly string fieldName = "JSON";
        // Set on a record returned after a failed read so it never overwrites the saved data.
        private bool readFailed;
        /// <summary>
        /// Per-process cache filled by the Schema getter.
        /// </summary>
        private static Schema schema = null;
        private static readonly string schemaDescription = "JSON BRATERIO Attachment Extensible Storage";
        /// <summary>
        /// Keys both the schema lookup and the check in Retrieve; with a different value, entities
        /// written under this one would no longer be found.
        /// </summary>
        private static readonly Guid schemaID = new Guid("B1BC693E-7D03-49E6-A91F-BD8C45F7ADC7");
        private static readonly string vendorID = "CALREREL";
        private static readonly string schemaName = "BRATERIOAttachmentExtensibleStorages";
    }
}
