using Calrerel.Stratus.Works.Revit.Data.DTO;

namespace Calrerel.Stratus.Works.Revit.Interfaces
{
    /// <summary>
    /// A named settings profile; WireWorksProfile implements it.
    /// </summary>
    public interface IWireWorksProfile
    {
        bool IsDefault { get; set; }
        bool IsInActive { get; set; }
        bool IsSelected { get; set; }
        string Name { get; set; }
        SettingsDataDto SettingsDataDto { get; set; }
    }
}
