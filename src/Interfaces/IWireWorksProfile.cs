namespace Calrerel.Stratus.Works.Revit.Interfaces
{
    /// <summary>
    /// A named settings profile; WireWorksProfile implements it.
    /// </summary>
    public interface IWireWorksProfile
    {
        bool IsInActive { get; set; }
        bool IsSelected { get; set; }
        string Name { get; set; }
    }
}
