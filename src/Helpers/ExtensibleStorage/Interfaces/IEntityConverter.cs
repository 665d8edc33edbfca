/*
 * Contract for mapping IRevitEntity objects to Revit extensible-storage Entity records and back
 * into a chosen class.
 */
using Autodesk.Revit.DB.ExtensibleStorage;

namespace Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage.Interfaces
{
    public interface IEntityConverter
    {
        Entity Convert(IRevitEntity revitEntity);
        TRevitEntity Convert<TRevitEntity>(Entity entity) where TRevitEntity : class, IRevitEntity;
    }
}
