/*
 * Records an attachment as a kind plus an element UniqueId and rebuilds it from a document later.
 * Only HangerAttachment instances map to Hanger and anything else is Unsupported. GetAttachment
 * returns null for Unsupported.
 */
using Calrerel.Stratus.Works.Revit.Interfaces;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class AttachmentInfo
    {
        public AttachmentInfo()
        {
            AttachmentType = Type.Unsupported;
            IsConnectableAboveAttachment = true;
            UniqueId = string.Empty;
        }
        /// <summary>
        /// The attachment must not be null: the type test just fails on null, but reading UniqueId
        /// afterwards throws.
        /// </summary>
        public AttachmentInfo(IAttachment attachment)
        {
            AttachmentType = Type.Unsupported;
            if (attachment is HangerAttachment)
            {
                AttachmentType = Type.Hanger;
            }
            IsConnectableAboveAttachment = true;
            UniqueId = attachment.UniqueId;
        }
        /// <summary>
        /// Resolves UniqueId in the given document and hands the element, which is null when no
        /// element has that id, to HangerAttachment.GetHangerAttachment.
        /// </summary>
        public IAttachment GetAttachment(Autodesk.Revit.DB.Document document, IDictCollection dictCollection, ISystemMappingManager systemMappingManager, IFabricationPartHelper fabricationPartHelper, IProjectSettings projectSettings)
        {
            IAttachment attachment = null;
            if (AttachmentType == Type.Hanger)
            {
                attachment = HangerAttachment.GetHangerAttachment(document.GetElement(UniqueId), dictCollection, systemMappingManager, fabricationPartHelper, projectSettings);
            }
            return attachment;
        }
        public Type AttachmentType { get; set; }
        public bool IsConnectableAboveAttachment { get; set; }
        public string UniqueId { get; set; }
        public enum Type
        {
            Hanger,
            Unsupported
        }
    }
}
