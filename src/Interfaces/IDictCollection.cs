using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.Interfaces
{
    /// <summary>
    /// Caches of connectables and attachments already built, keyed by UniqueId.
    /// </summary>
    public interface IDictCollection
    {
        Dictionary<string, IConnectable> ConnectableDict { get; }

        Dictionary<string, IAttachment> AttachmentDict { get; }
    }
}
