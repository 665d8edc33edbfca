/*
 * Edits how a feeder schedule spreadsheet is read: the file path, the 1-based header row, and the
 * feeder rules that map to its columns. The constructor copies the incoming schedule's values into
 * bindable properties and loads the column titles and rules. It hooks the header-row handler only
 * after that. OK replaces FeederSchedule with a new object built from the edited values, and
 * Cancel sets it to null. The caller reads FeederSchedule after the window closes to learn which
 * happened.
 */
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Controllers;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views;

/// <summary>
/// Interaction logic for frmFeederScheduleSettings.xaml
/// </summary>
public partial class frmFeederScheduleSettings : Window, IDisposable, INotifyPropertyChanged
{
    /// <summary>
    /// Dispose only sets this flag; nothing else in the window is released.
    /// </summary>
    private bool disposedValue;

    #region Public Events

    public event PropertyChangedEventHandler PropertyChanged;

    #endregion Public Events

    #region Private Methods

    /// <summary>
    /// Each setter below calls this only when the new value differs, so unchanged assignments raise
    /// no event.
    /// </summary>
    private void NotifyPropertyChanged(string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));

    #endregion Private Methods

    #region Public Properties

    /// <summary>
    /// The constructor parameter has the same name, so inside the constructor _feederSchedule means
    /// the argument, not this property.
    /// </summary>
    private FeederSchedule _feederSchedule { get; set; }

    public FeederSchedule FeederSchedule
    {
        get { return _feederSchedule; }
        set
        {
            if (value != _feederSchedule)
            {
                _feederSchedule = value;
                NotifyPropertyChanged(nameof(FeederSchedule));
            }
        }
    }

    /// <summary>
    /// Gets/Sets the Feeder Rules
    /// </summary>
    public ObservableCollection<FeederRule> FeederRules
    {
        get { return _feederRules; }
        set
        {
            if (value != _feederRules)
            {
                _feederRules = value;
                NotifyPropertyChanged(nameof(FeederRules));
            }
        }
    }

    /// <summary>
    /// Starts as an empty collection so PopulateSettings can clear it and refill it in place.
    /// </summary>
    private ObservableCollection<FeederRule> _feederRules { get; set; } = new ObservableCollection<FeederRule>();
    private string _filePath = string.Empty;

    /// <summary>
    /// Gets/Sets the File Path
    /// </summary>
    public string FilePath
    {
        get { return _filePath; }
        set
        {
            if (value != _filePath)
            {
                _filePath = value;
                NotifyPropertyChanged(nameof(FilePath));
            }
        }
    }

    /// <summary>
    /// Kept as a string because it mirrors the combo box text; "1" means the first row of the
    /// sheet.
    /// </summary>
    private string _headerRow { get; set; } = "1";

    public string HeaderRow
    {
        get { return _headerRow; }
        set
        {
            if (value != _headerRow)
            {
                _headerRow = value;
                NotifyPropertyChanged(nameof(HeaderRow));
            }
        }
    }

    /// <summary>
    /// Its first entry is always an empty string, so a rule can be left without a column.
    /// </summary>
    private ObservableCollection<string> _feederScheduleColumns = new ObservableCollection<string>();

    /// <summary>
    /// Gets/Sets the Feeder Schedule Columns
    /// </summary>
    public ObservableCollection<string> FeederScheduleColumns
    {
        get { return _feederScheduleColumns; }
        set
        {
            if (value != _feederScheduleColumns)
            {
                _feederScheduleColumns = value;
                NotifyPropertyChanged(nameof(FeederScheduleColumns));
            }
        }
    }

    #endregion Public Properties

    #region Public Constructors

    public frmFeederScheduleSettings(FeederSchedule _feederSchedule)
    {
        InitializeComponent();

        WindowStartupLocation = WindowStartupLocation.CenterScreen;

        if (_feederSchedule == null)
        {
            FeederSchedule = new FeederSchedule();
        }
        else
        {
            FeederSchedule = _feederSchedule;
        }

        // A null path on the schedule becomes an empty string, so later checks use
        // string.IsNullOrEmpty.
        FilePath = string.IsNullOrEmpty(FeederSchedule.FilePath) ? string.Empty : FeederSchedule.FilePath;
        HeaderRow = FeederSchedule.HeaderRow.ToString();
        if (FeederSchedule.FeederRules == null)
        {
            // A null rule list is replaced so PopulateSettings can pass a list to
            // UpdateFeederRules.
            FeederSchedule.FeederRules = new List<FeederRule>();
        }

        PopulateSettings();

        //Allow the combobox to change the column names only after load
        cmbHeaderRow.SelectionChanged += cmbHeaderRow_SelectionChanged;

        LFTConnect.CheckLicense();
    }

    #endregion Public Constructors

    #region Private Methods

    private void PopulateSettings()
    {
        // With no path there is no sheet to read, so the column list keeps its previous contents.
        if (!string.IsNullOrEmpty(FilePath))
        {
            PopulateFeederHeaders();
        }

        //populate GUI textbox with file path
        txtFeederSchedulePath.Text = FilePath;

        //populate GUI combobox with header row
        cmbHeaderRow.Text = HeaderRow;

        //populate FeederRules
        FeederRules.Clear();
        // FeederSchedule only changes on OK or Cancel, so Refresh rebuilds the rules from the list
        // the window opened with. The collection is cleared first so entries are not duplicated.
        foreach (var frule in ConduitRunDataController.UpdateFeederRules(FeederSchedule.FeederRules))
        {
            FeederRules.Add(frule);
        }
    }

    /// <summary>
    /// populates the feeder schedule columns with the column titles
    /// found in the header row
    /// </summary>
    private void PopulateFeederHeaders()
    {
        FeederScheduleColumns.Clear();
        // This blank entry is added before loading, so it remains even when the file cannot be
        // read.
        FeederScheduleColumns.Add(string.Empty);

        var schedule = Utilities.LoadDataTable(FilePath);
        if (schedule == null)
        {
            return;
        }

        // Converts the 1-based header row to a row index: "1" gives row 0. A non-numeric value
        // makes Convert.ToInt32 throw.
        int HeaderRowNumber = Convert.ToInt32(HeaderRow) - 1;

        for (int i = 0; i < schedule.Columns.Count; i++)
        {
            try
            {
                // If the header row lies past the last row, each read throws and is swallowed,
                // leaving only the blank entry.
                FeederScheduleColumns.Add(schedule.Rows[HeaderRowNumber][i].ToString());
            }
            catch { }
        }
    }

    private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        var cell = sender as System.Windows.Controls.DataGridCell;

        // Clicks in the column shown third are left to the grid's default handling.
        if (cell.Column.DisplayIndex == 2)
        {
            return;
        }

        // A cell not in edit mode is focused and selected on the first click.
        if (!cell.IsEditing)
        {
            if (!cell.IsFocused)
            {
                cell.Focus();
            }

            if (!cell.IsSelected)
            {
                cell.IsSelected = true;
            }
        }
    }

    private void btnCancel_Click(object sender, RoutedEventArgs e)
    {
        // A null FeederSchedule tells the caller the dialog was cancelled.
        FeederSchedule = null;

        Close();
    }

    private void btnOK_Click(object sender, RoutedEventArgs e)
    {
        foreach (var frule in FeederRules)
        {
            // Null columns are saved as empty strings, matching the blank choice in the column
            // list.
            if (frule.FeederScheduleColumn == null)
            {
                frule.FeederScheduleColumn = string.Empty;
            }
        }

        // A new schedule is built instead of changing the one passed in; ToList gives it its own
        // list holding the same rule objects.
        FeederSchedule = new FeederSchedule()
        {
            FilePath = FilePath,
            HeaderRow = Convert.ToInt32(HeaderRow),
            FeederRules = FeederRules.ToList()
        };
        Close();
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

    private void btnBrowseForFeederSchedule_Click(object sender, RoutedEventArgs e)
    {
        try
        {
            //open explorer to select sample schedule
            var dlg = new System.Windows.Forms.OpenFileDialog
            {
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                Filter = "Spreadsheets (*.CSV,*.XLS,*.XLSX)|*.csv;*.xls;*.xlsx|All Files (*.*)|*.*",
                FilterIndex = 1
            };

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (!string.IsNullOrEmpty(dlg.FileName))
                {
                    FilePath = dlg.FileName;
                    txtFeederSchedulePath.Text = FilePath;
                }
            }
        }
        catch (Exception ex)
        {
            // Dialog errors are only logged; the headers below are still reloaded.
            LogManager.Logger.Error(ex, $"Error in frmFeederScheduleSettings-{ex.Message}.");
        }

        // This runs after a cancelled browse too, re-reading the current path.
        PopulateFeederHeaders();
    }

    private void btnDataRefresh_Click(object sender, RoutedEventArgs e)
    {
        //Populate Settings only gathers from the feeder schedule again - it does not save
        PopulateSettings();
    }

    private void cmbHeaderRow_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
    {
        // The cast requires the combo items to be ComboBoxItem elements. The new header row takes
        // effect on the column list only at the next Refresh or Browse.
        System.Windows.Controls.ComboBoxItem item = (System.Windows.Controls.ComboBoxItem)cmbHeaderRow.SelectedItem;
        HeaderRow = item.Content.ToString();
    }

    private void grdDataParameters_CellEditEnding(object sender, System.Windows.Controls.DataGridCellEditEndingEventArgs e)
    {
        if (e.Column == null)
        {
            return;
        }

        if (!e.Row.IsEditing)
        {
            // The item view is redrawn only once the row has left edit mode, so the grid shows the
            // committed values.
            grdDataParameters.Items.Refresh();
        }
    }

    #endregion Private Methods
}
