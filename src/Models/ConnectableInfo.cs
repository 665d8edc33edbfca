/*
 * Records what kind of connectable an element is, together with its tier and UniqueId, and
 * rebuilds the live connectable from that record. The constructor maps the runtime class to the
 * Type enum. GetConnectable switches on that enum to reuse the entry for the UniqueId in
 * dictCollection.ConnectableDict, creating the connectable first when no entry exists.
 */
using System;
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Interfaces;
using Newtonsoft.Json;

namespace Calrerel.Stratus.Works.Revit.Models
{
  internal class ConnectableInfo
  {
    /// <summary>
    /// The parameterless form yields an Unsupported record with tier 1 and an empty UniqueId, for
    /// which GetConnectable returns null.
    /// </summary>
    public ConnectableInfo()
    {
      this.ConnectableType = Type.Unsupported;
      this.TierId = 1;
      this.UniqueId = string.Empty;
    }

    public ConnectableInfo(IConnectable connectable, int tierId)
    {
      // Any class other than the four checked stays Unsupported.
      this.ConnectableType = Type.Unsupported;
      if (connectable is CableTrayConnectable)
      {
        this.ConnectableType = Type.CableTray;
      }
      else if (connectable is ConduitConnectable)
      {
        this.ConnectableType = Type.Conduit;
      }
      else if (connectable is DuctConnectable)
      {
        this.ConnectableType = Type.Duct;
      }
      else if (connectable is PipeConnectable)
      {
        this.ConnectableType = Type.Pipe;
      }
      this.TierId = tierId;
      this.UniqueId = connectable.UniqueId;
    }

    public IConnectable GetConnectable(Document document, IDictCollection dictCollection, ISystemMappingManager systemMappingManager, IFabricationPartHelper fabricationPartHelper, IProjectSettings projectSettings)
    {
      IConnectable connectable = null;
      switch (this.ConnectableType)
      {
        case Type.CableTray:
          if (!dictCollection.ConnectableDict.ContainsKey(UniqueId))
          {
            // The new object is not kept; the lookup below expects its construction to have added
            // it to ConnectableDict under this UniqueId. The conduit branch passes an extra true
            // argument.
            new CableTrayConnectable(document.GetElement(this.UniqueId), dictCollection, systemMappingManager, fabricationPartHelper, projectSettings);
          }
          connectable = dictCollection.ConnectableDict[this.UniqueId];
          break;
        case Type.Conduit:
          if (!dictCollection.ConnectableDict.ContainsKey(UniqueId))
          {
            new ConduitConnectable(document.GetElement(this.UniqueId), dictCollection, systemMappingManager, fabricationPartHelper, projectSettings, true);
          }
          connectable = dictCollection.ConnectableDict[this.UniqueId];
          break;
        case Type.Duct:
          if (!dictCollection.ConnectableDict.ContainsKey(UniqueId))
          {
            new DuctConnectable(document.GetElement(this.UniqueId), dictCollection, systemMappingManager, fabricationPartHelper, projectSettings);
          }
          connectable = dictCollection.ConnectableDict[this.UniqueId];
          break;
        case Type.Pipe:
          if (!dictCollection.ConnectableDict.ContainsKey(UniqueId))
          {
            new PipeConnectable(document.GetElement(this.UniqueId), dictCollection, systemMappingManager, fabricationPartHelper, projectSettings);
          }
          connectable = dictCollection.ConnectableDict[this.UniqueId];
          break;
        // Unsupported and any unlisted value leave the result null.
        case Type.Unsupported:
          break;
        default:
          break;
      }

      return connectable;
    }

    public Type ConnectableType { get; set; }

    public int TierId { get; set; }

    public string UniqueId { get; set; }

    public enum Type
    {
      CableTray = 0,
      Conduit = 1,
      Duct = 2,
      Pipe = 3,
      Unsupported = 4
    }
  }
}
