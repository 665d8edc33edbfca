/*
 * Contract for a point that connectables attach to by tier, flagged when it is a hanger.
 */
using Calrerel.Stratus.Works.Revit.Geometry;

namespace Calrerel.Stratus.Works.Revit.Interfaces
{
    public interface IAttachment
    {
        Point AttachmentPoint { get; }
        bool IsHanger { get; }
        string UniqueId { get; }
        void AddConnectable(IConnectable connectable, int tierId);
    }
}
