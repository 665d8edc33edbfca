namespace Calrerel.Stratus.Works.Revit.Interfaces
{
    /// <summary>
    /// Type of the ExternalConverters slot; no member of it is called.
    /// </summary>
    public interface IFeetAndInchesConverter
    {
    }
}
