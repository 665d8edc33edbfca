using System.Windows.Input;

namespace Calrerel.Stratus.Works.Revit.Interfaces
{
    /// <summary>
    /// What ProfilesControl asks of its DataContext.
    /// </summary>
    public interface IProfileCollection
    {
        bool TryValidateNewProfileName();

        ICommand NewProfileCommand { get; }

        ICommand ConfirmRenameProfileCommand { get; }

        ICommand ProfileLostFocusCommand { get; }
    }
}
