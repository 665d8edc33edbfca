using System;

namespace Calrerel.Stratus.Works.Revit.Interfaces
{
    /// <summary>
    /// A profile row in the profiles list; WireWorksProfileViewModel implements it.
    /// </summary>
    public interface IFeatureProfileViewModel
    {
        event EventHandler<IFeatureProfileViewModel> NameChanged;

        string Name { get; set; }
        string TempName { get; set; }
        bool IsEditable { get; set; }
        bool IsRenameEnabled { get; set; }
        bool IsInActive { get; set; }
        bool IsSelected { get; set; }
        bool IsDefault { get; set; }
    }
}
