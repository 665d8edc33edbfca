using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views;

/// <summary>
/// Interaction logic for frmAutoNumber.xaml
/// </summary>
public partial class frmAutoNumber : IDisposable
{
    private bool disposedValue;

    /// <summary>
    /// Initializes a new instance of the <see cref="frmAutoNumber"/> class.
    /// </summary>
    public frmAutoNumber(bool fromRibbon)
    {
        InitializeComponent();

        // Parameters must be populated first, because that step creates AutoNumberOptions when it
        // is null and PopulateSettings reads it without a null check.
        PopulateParameters();
        PopulateSettings();

        //Determine if Auto-Run panel is displayed based on whether it is called from Ribbon or from Window
        //The Auto Run Only when Assigning UID is applicable only when it's called from Ribbons
        if (!fromRibbon)
        {
            chkAutoNumberRun.Visibility = Visibility.Collapsed;
        }
        else
        {
            chkAutoNumberRun.Visibility = Visibility.Visible;
        }

        //To make the window size its height to the content
        SizeToContent = SizeToContent.Height;

        // The license check runs after the controls are filled, so the form is fully populated
        // whatever the check does.
        LFTConnect.CheckLicense();
    }

    /// <summary>
    /// Populates the parameters values.
    /// </summary>
    private void PopulateParameters()
    {
        // Settings may never have been saved, so a default options object is created here and
        // reused by PopulateSettings.
        if (WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions == null)
        {
            WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions = new AutoNumber();
        }

        string Default = WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.TargetParameter;
        List<string> items = new();

        //getting list of the parameters values from the global settings
        foreach (DataParameter dataparam in WorksApplication.SettingsViewModel.GlobalSettings.DataParameters)
        {
            items.Add(dataparam.Value);
        }

        // Values are sorted so the combo box lists parameters alphabetically, whatever the
        // settings order.
        items.Sort();

        cmbTargetParameter.ItemsSource = items;

        // A saved target parameter that no longer exists among the data parameters is replaced by
        // the first entry, or by an empty text when there are none.
        if (items.Contains(Default))
        {
            cmbTargetParameter.Text = Default;
        }
        else
        {
            // select the first parameter
            if (cmbTargetParameter.Items.Count > 0)
            {
                cmbTargetParameter.SelectedIndex = 0;
                cmbTargetParameter.Text = cmbTargetParameter.SelectedItem.ToString();
            }
            else
            {
                cmbTargetParameter.Text = string.Empty;
            }
        }
    }

    /// <summary>
    /// To populate the setting values to the GUI
    /// </summary>
    private void PopulateSettings()
    {
        //populating the prefix and startingnumber to the GUI
        txtPrefix.Text = WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.Prefix;

        //populating the startingnumbervalue.
        if (WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.KeepLastUsedNumber)
        {
            // With KeepLastUsedNumber set, numbering continues from the stored number; otherwise
            // it restarts at 001.
            txtStartingNumber.Text = WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.StartingNumber;
        }
        else
        {
            txtStartingNumber.Text = "001";
        }

        //populating the autonumberrun value to be checked to the GUI
        chkAutoNumberRun.IsChecked = WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.AutoNumberRun;

        //populating the KeepLastUsedNumber Value
        chkKeepLastUsedNumber.IsChecked = WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.KeepLastUsedNumber;

        //checking for null values to store empty strings only
        if (string.IsNullOrEmpty(WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.Prefix))
        {
            txtPrefix.Text = "";
        }

        // An empty stored number also falls back to 001, even when KeepLastUsedNumber is set.
        if (string.IsNullOrEmpty(WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.StartingNumber))
        {
            txtStartingNumber.Text = "001";
        }
    }

    protected virtual void Dispose(bool disposing)
    {
        if (!disposedValue)
        {
            disposedValue = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Nothing is saved while the prefix has invalid characters; the dialog stays open with the
    /// warning shown.
    /// </summary>
    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
        string prefix = txtPrefix.Text;

        //The Prefix option is setup to check only for invalid filename characters because it's going to be tagged as a prefix to a filename
        var r = new Regex("[\\\\/:*?\"<>|]");
        // Removing the forbidden characters and comparing with the original detects whether any
        // were present.
        var newValue = r.Replace(prefix, "");

        //Checks for invalid filename characters for prefix textbox
        if (prefix != newValue)
        {
            lblPrefix.Content = "Contains Invalid Characters.  Do not use \\ / : * ? \" < > |";
            lblPrefix.Visibility = Visibility.Visible;
            return;
        }

        lblPrefix.Content = "";
        lblPrefix.Visibility = Visibility.Collapsed;

        //Saves the settings from the GUI to the settings object, then saves the local settings
        WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.Prefix = txtPrefix.Text;
        WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.StartingNumber = txtStartingNumber.Text;
        WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.TargetParameter = cmbTargetParameter.Text;
        // IsChecked is read with .Value, which assumes both checkboxes are two-state and never
        // null.
        WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.AutoNumberRun = chkAutoNumberRun.IsChecked.Value;
        WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.KeepLastUsedNumber = chkKeepLastUsedNumber.IsChecked.Value;
        // Flags the change so Revit-dependent settings know auto-numbering options were edited;
        // local settings are saved only after all fields are copied.
        WorksApplication.SettingsViewModel.RevitDependentSettings.HasAutoNumberSettingsChanged = true;
        WorksApplication.SettingsViewModel.LocalSettings.Save();

        DialogResult = true;
        Close();
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = false;
        Close();
    }
}
