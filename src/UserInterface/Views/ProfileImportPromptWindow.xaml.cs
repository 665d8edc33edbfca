/*
 * Prompt that records a choice of Override, Append or Cancel in ImportOption and closes itself, so
 * the caller can read the choice after the window is gone.
 */
using Calrerel.Electrical.WPF.Styles.WindowControl.Calrerel;
using System.Windows;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
  public partial class ProfileImportPromptWindow : CalrerelWindow
  {
    /// <summary>
    /// Starts as Cancel, so closing the window without pressing any button reads as a cancel.
    /// </summary>
    public ImportOption ImportOption { get; set; } = ImportOption.Cancel;

    public ProfileImportPromptWindow()
    {
      InitializeComponent();
    }

    void Override_Click(object sender, RoutedEventArgs e)
    {
      ImportOption = ImportOption.Override;
      CloseWindow();
    }

    void Append_Click(object sender, RoutedEventArgs e)
    {
      ImportOption = ImportOption.Append;
      CloseWindow();
    }

    void Cancel_Click(object sender, RoutedEventArgs e)
    {
      ImportOption = ImportOption.Cancel;
      CloseWindow();
    }

    void CloseWindow()
    {
      Close();
    }
  }
}
