/*
 * Asks the user for a feeder configuration name, either a default for a new one or the selected
 * configuration's name when renaming. As the text changes, it is checked against the names from
 * the global settings. A clash turns the box red and disables OK.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views;

/// <summary>
/// Interaction logic for FeederConfigurationNameDialog.xaml
/// </summary>
public partial class FeederConfigurationNameDialog : Window
{
    #region Public Properties

    public bool Rename { get; set; }

    #endregion Public Properties

    #region Public Constructors

    public FeederConfigurationNameDialog()
    {
        // The window is its own data context, set before InitializeComponent so the XAML bindings
        // resolve against it, such as the Rename property.
        DataContext = this;
        InitializeComponent();
    }

    #endregion Public Constructors

    #region Private Methods

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }

    private void txtFeederConfigurationName_TextChanged(object sender, TextChangedEventArgs e)
    {
        var names = WorksApplication.SettingsViewModel.GlobalSettings.GetFeederConfigurationNames();
        var txtBox = sender as TextBox;
        // The text is lowercased before the lookup, so "ABC" counts as taken only if the list
        // holds "abc".
        if (names.Contains(txtBox.Text.ToLower()))
        {
            txtBox.Background = Brushes.Red;
            btnOK.IsEnabled = false;
        }
        else
        {
            txtBox.Background = Brushes.White;
            btnOK.IsEnabled = true;
        }
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
        // Rename is read when the window loads, so the caller must set it before showing the
        // dialog.
        if (Rename)
        {
            // Setting Text raises TextChanged, so the prefilled name is validated at once.
            txtFeederConfigurationName.Text = WorksApplication.SettingsViewModel.GlobalSettings.SelectedFeederConfiguration.Name;
        }
        else
        {
            txtFeederConfigurationName.Text = "Feeder Configuration";
        }
    }

    #endregion Private Methods
}
