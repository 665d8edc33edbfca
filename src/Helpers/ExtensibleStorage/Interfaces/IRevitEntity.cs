namespace Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage.Interfaces
{
    /// <summary>
    /// Marks a class that is stored as an extensible-storage entity. FieldFactory finds it by name.
    /// </summary>
    public interface IRevitEntity
    {
    }
}
