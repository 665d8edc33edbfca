namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
    /// <summary>
    /// The choice made in ProfileImportPromptWindow.
    /// </summary>
    public enum ImportOption
    {
        Override,
        Append,
        Cancel
    }
}
