/*
 * Shows a dialog where the user picks which panel inserts, panel schedules and switchboard
 * schedules to export, and the target folder. The constructor wraps the three collections and the
 * folder in an ExportScheduleVM. That view model becomes the data context of the window and of
 * each grid, and each grid is fed its matching option collection. The caller reads the choices
 * back through Model after the dialog closes.
 */
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.Schedules.Panel;
using System.Collections.ObjectModel;
using System.Windows;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views;

/// <summary>
/// Interaction logic for ExportSchedule.xaml
/// </summary>
public partial class ExportSchedule
{
    #region Private Fields

    private ViewModels.ExportScheduleVM model;

    #endregion Private Fields

    #region Public Properties

    public ViewModels.ExportScheduleVM Model
    {
        get
        {
            // The constructor already sets the field, so this falls back to DataContext only while
            // the field is null; a data context of another type gives null.
            if (model == null)
            {
                model = DataContext as ViewModels.ExportScheduleVM;
            }

            return model;
        }
    }

    #endregion Public Properties

    #region Public Constructors

    public ExportSchedule(ObservableCollection<Insert> panelInserts,
                          ObservableCollection<Schedule> panelSchedules,
                          ObservableCollection<Insert> switchboardSchedules,
                          string folder)
    {
        InitializeComponent();
        model = new ViewModels.ExportScheduleVM(panelInserts, panelSchedules, switchboardSchedules, folder);

        DataContext = model;
        DataGridPanelInserts.DataContext = model;
        DataGridPanelInserts.ItemsSource = model.PanelInsertOptions;
        DataGridPanelSchedules.DataContext = model;
        DataGridPanelSchedules.ItemsSource = model.PanelScheduleOptions;
        DataGridSwitchboardSchedules.DataContext = model;
        DataGridSwitchboardSchedules.ItemsSource = model.SwitchboardScheduleOptions;
    }

    #endregion Public Constructors

    #region Private Methods

    /// <summary>
    /// In a window opened with ShowDialog, setting DialogResult closes it and becomes the return
    /// value of ShowDialog.
    /// </summary>
    private void ButtonOKClick(object sender, RoutedEventArgs e) => DialogResult = true;

    private void ButtonCancelClick(object sender, RoutedEventArgs e) => DialogResult = false;

    private void ChooseFoder_Click(object sender, RoutedEventArgs e)
    {
        var dialog = new System.Windows.Forms.FolderBrowserDialog();

        if (dialog.ShowDialog().Equals(System.Windows.Forms.DialogResult.OK))
        {
            // Only an OK result changes the folder; cancelling the browser keeps the previous
            // value.
            Model.Folder = dialog.SelectedPath;
        }
    }

    #endregion Private Methods
}
