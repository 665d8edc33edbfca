/*
 * Persists per-element connectable data in Revit extensible storage as one JSON string field
 * holding the attachment list and the element's previous location. Each public static method first
 * calls Retrieve. Retrieve deserializes the entity, drops attachments whose element no longer
 * exists in the document and fills in a missing previous location from the element. It writes back
 * if either of those changed. Mutating methods then edit the loaded object and call Store, which
 * serializes it into a new entity on the element; writes happen only while the document is
 * modifiable, so changes need an open transaction to persist.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Calrerel.Stratus.Works.Revit.Interfaces;
using Newtonsoft.Json;
using Calrerel.Stratus.Works.Revit.Application;

namespace Calrerel.Stratus.Works.Revit.Models
{
  /// <summary>
  /// OptIn means only members marked JsonProperty are written, so isReadFailed is never stored and
  /// every successful read starts with it false.
  /// </summary>
  [JsonObject(MemberSerialization.OptIn)]
  internal class ConnectableExtensibleStorage
  {
    #region Properties

    [JsonProperty]
    private List<AttachmentInfo> Attachments { get; set; }

    [JsonProperty]
    private ElementLocation PreviousLocation { get; set; }

    /// <summary>
    /// Set only on the object Retrieve returns after an exception; Store then refuses to write, so
    /// a failed read cannot overwrite the element's saved data with an empty object.
    /// </summary>
    private bool isReadFailed;

    #endregion

    #region Constants

    private static readonly string fieldName = "JSON";
    /// <summary>
    /// Shared by all instances once the Schema property has looked it up or built it.
    /// </summary>
    private static Schema schema = null;
    private static readonly string schemaDescription = "JSON BRATERIO Connectable Extensible Storage";
    private static readonly Guid schemaID = new Guid("DDBB37C5-621E-40E9-B3A9-78135E87EAD9");
    private static readonly string vendorID = "CALREREL";
    private static readonly string schemaName = "BRATERIOConnectableExtensibleStorage";


    #endregion

    #region Constructors
    /// <summary>
    /// Private, so instances come only from Retrieve or deserialization; starts with an empty
    /// attachment list and no previous location.
    /// </summary>
    private ConnectableExtensibleStorage()
    {
      this.Attachments = new List<AttachmentInfo>();
    }
    #endregion

    #region Add Functions
    /// <summary>
    /// An attachment whose UniqueId is already recorded is ignored, and Store runs only when a
    /// record is actually added.
    /// </summary>
    public static void AddAttachment(Element element, IAttachment attachment)
    {
      ConnectableExtensibleStorage connectableExtensibleStorage = ConnectableExtensibleStorage.Retrieve(element);

      if (!connectableExtensibleStorage.Attachments.Where(a => a.UniqueId == attachment.UniqueId).Any())
      {
        connectableExtensibleStorage.Attachments.Add(new AttachmentInfo(attachment));
        connectableExtensibleStorage.Store(element);
      }
    }
    #endregion

    #region Get Functions
    /// <summary>
    /// Each stored record is turned back into a live attachment through the supplied collaborators;
    /// stale records were already pruned by Retrieve, and the result is empty when nothing is
    /// stored.
    /// </summary>
    public static List<IAttachment> GetAllAttachments(Element element, IDictCollection dictCollection, ISystemMappingManager systemMappingManager, IFabricationPartHelper fabricationPartHelper, IProjectSettings projectSettings)
    {
      List<IAttachment> attachments = new List<IAttachment>();

      foreach (AttachmentInfo attachmentInfo in ConnectableExtensibleStorage.Retrieve(element).Attachments)
      {
        attachments.Add(attachmentInfo.GetAttachment(element.Document, dictCollection, systemMappingManager, fabricationPartHelper, projectSettings));
      }

      return attachments;
    }

    /// <summary>
    /// Returns true when no stored record matches the hanger's UniqueId.
    /// </summary>
    public static bool GetIsAboveHangerAttachment(Element element, HangerAttachment hangerAttachment)
    {
      bool isAbove = true;
      AttachmentInfo attachmentInfo = ConnectableExtensibleStorage.Retrieve(element).Attachments.Find(a => a.UniqueId.Equals(hangerAttachment.UniqueId));
      if (attachmentInfo != null)
      {
        isAbove = attachmentInfo.IsConnectableAboveAttachment;
      }

      return isAbove;
    }

    /// <summary>
    /// After a successful read this is never null, because Retrieve fills it from the element's
    /// current location; after a failed read it is null.
    /// </summary>
    public static ElementLocation GetPreviousLocation(Element element)
    {
      ConnectableExtensibleStorage connectableExtensibleStorage = ConnectableExtensibleStorage.Retrieve(element);

      return connectableExtensibleStorage.PreviousLocation;
    }
    #endregion

    #region Remove Functions
    public static void RemoveAllAttachments(Element element)
    {
      ConnectableExtensibleStorage connectableExtensibleStorage = ConnectableExtensibleStorage.Retrieve(element);

      connectableExtensibleStorage.Attachments.Clear();
      connectableExtensibleStorage.Store(element);
    }

    public static void RemoveAttachment(Element element, string uniqueId)
    {
      ConnectableExtensibleStorage connectableExtensibleStorage = ConnectableExtensibleStorage.Retrieve(element);

      AttachmentInfo itemToRemove = connectableExtensibleStorage.Attachments.Where(a => a.UniqueId == uniqueId).FirstOrDefault();
      if (itemToRemove != null)
      {
        connectableExtensibleStorage.Attachments.Remove(itemToRemove);
        connectableExtensibleStorage.Store(element);
      }
    }
    #endregion

    #region Set Functions
    /// <summary>
    /// Sets the flag on the record matching the hanger element's UniqueId, or adds a record for the
    /// hanger and sets the flag on that; either branch stores the result.
    /// </summary>
    public static void SetIsAboveHangerAttachment(Element element, HangerAttachment hangerAttachment, bool isAboveHangerAttachment)
    {
      ConnectableExtensibleStorage connectableExtensibleStorage = ConnectableExtensibleStorage.Retrieve(element);
      AttachmentInfo attachmentInfo = connectableExtensibleStorage.Attachments.Find(a => a.UniqueId.Equals(hangerAttachment.Element.UniqueId));
      if (attachmentInfo != null)
      {
        attachmentInfo.IsConnectableAboveAttachment = isAboveHangerAttachment;
        connectableExtensibleStorage.Store(element);
      }
      else
      {
        connectableExtensibleStorage.Attachments.Add(new AttachmentInfo(hangerAttachment));
        attachmentInfo = connectableExtensibleStorage.Attachments.Find(a => a.UniqueId.Equals(hangerAttachment.Element.UniqueId));
        if (attachmentInfo != null)
        {
          attachmentInfo.IsConnectableAboveAttachment = isAboveHangerAttachment;
          connectableExtensibleStorage.Store(element);
        }
      }

    }

    public static void SetPreviousLocation(Element element, ElementLocation location)
    {
      ConnectableExtensibleStorage connectableExtensibleStorage = ConnectableExtensibleStorage.Retrieve(element);

      connectableExtensibleStorage.PreviousLocation = location;
      connectableExtensibleStorage.Store(element);
    }
    #endregion

    #region Helper Functions
    /// <summary>
    /// Even a read can write: pruning or defaulting marks the object modified and calls Store,
    /// which takes effect only in a modifiable document.
    /// </summary>
    private static ConnectableExtensibleStorage Retrieve(Element element)
    {
      try
      {
        ConnectableExtensibleStorage connectableExtensibleStorage = new ConnectableExtensibleStorage();

        Entity entity = element.GetEntity(ConnectableExtensibleStorage.Schema);
        // The schema GUID check ensures only an entity of this schema is deserialized; otherwise
        // the empty instance is used.
        if (entity != null && entity.SchemaGUID == ConnectableExtensibleStorage.schemaID)
        {
          JsonSerializerSettings settings = new JsonSerializerSettings()
          {
            TypeNameHandling = TypeNameHandling.None
          };
          connectableExtensibleStorage = JsonConvert.DeserializeObject<ConnectableExtensibleStorage>(entity.Get<string>(ConnectableExtensibleStorage.fieldName), settings);
        }

        bool isModified = false;

        // Stale records are gathered first and removed afterwards, because removing from a List
        // while enumerating it with foreach throws.
        List<AttachmentInfo> attachmentsToRemove = new List<AttachmentInfo>();
        foreach (AttachmentInfo attachmentInfo in connectableExtensibleStorage.Attachments)
        {
          // A record is stale when its UniqueId no longer resolves to an element in the same
          // document.
          if (element.Document.GetElement(attachmentInfo.UniqueId) == null)
          {
            attachmentsToRemove.Add(attachmentInfo);
          }
        }
        if (attachmentsToRemove.Count > 0)
        {
          foreach (AttachmentInfo attachmentInfo in attachmentsToRemove)
          {
            connectableExtensibleStorage.Attachments.Remove(attachmentInfo);
          }
          isModified = true;
        }

        if (connectableExtensibleStorage.PreviousLocation == null)
        {
          connectableExtensibleStorage.PreviousLocation = new ElementLocation(element);
          isModified = true;
        }

        if (isModified) connectableExtensibleStorage.Store(element);

        return connectableExtensibleStorage;
      }
      catch (Exception exception)
      {
        LogManager.Logger.Error(exception, "Error retrieving extensible storage.");
      }

      // Reached only after an exception; the isReadFailed flag blocks any later Store on this
      // object.
      return new ConnectableExtensibleStorage() { isReadFailed = true };
    }

    /// <summary>
    /// Looks up an already registered schema by GUID first, and builds one only if none exists,
    /// with vendor-level read and write access and a single string field, so the GUID is never
    /// registered twice.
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

          schemaBuilder.SetReadAccessLevel(AccessLevel.Vendor);
          schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);

          schemaBuilder.SetVendorId(vendorID);
          schemaBuilder.SetSchemaName(schemaName);

          schemaBuilder.AddSimpleField(fieldName, typeof(string)).SetDocumentation(schemaDescription);

          schema = schemaBuilder.Finish();
        }

        return schema;
      }
    }

    private void Store(Element element)
    {
      try
      {
        // Skipped outside a transaction or after a failed read; any exception during serialization
        // or SetEntity is caught, and the element keeps its earlier entity.
        if (element.Document.IsModifiable && !this.isReadFailed)
        {
          Entity entity = new Entity(ConnectableExtensibleStorage.Schema);
          Field field = ConnectableExtensibleStorage.Schema.GetField(ConnectableExtensibleStorage.fieldName);
          JsonSerializerSettings settings = new JsonSerializerSettings()
          {
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            TypeNameHandling = TypeNameHandling.Auto
          };
          // TypeNameHandling.Auto writes type names only where a value's runtime type differs from
          // its declared type.
          string input = JsonConvert.SerializeObject(this, settings);
          entity.Set<string>(field, input);

          element.SetEntity(entity);
        }
      }
      catch (Exception)
      {
      }
    }
    #endregion




  }
}
