/*
 * Edits the WorksApplication.SettingsViewModel settings for a Revit document. The constructor
 * binds grids and combo boxes to the view model's collections, loads the document's parameters,
 * and fills the bend and data tables through ReadSettings. On load, the settings retrieved from
 * the active document are kept, and closing without OK or an import restart puts them back. OK
 * saves the feeder configurations and local settings, checks the numeric text settings, copies the
 * combo selections and writes the data to the document. Feeder schedule configurations pass
 * through ImportConfiguratorVm, which DefineImportConfigurationModel builds,
 * EditFeederConfigurationButton_Click loads and SaveFeederConfigurations stores back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Navigation;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Calrerel.Electrical.WPF.Styles.MVVM;
using Calrerel.Electrical.WPF.Styles.WindowControl.Calrerel;
using Calrerel.Stratus.Works;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.DocumentManager;
using Calrerel.Stratus.Works.Revit.ExternalCommands;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Help;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Logging;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.Schedules.Feeder;
using Calrerel.Stratus.Works.Revit.UserInterface.ViewModels;
using Microsoft.Win32;
using Newtonsoft.Json;
using MessageBox = System.Windows.MessageBox;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
    public partial class SetupDialog : CalrerelWindow
    {
        /// <summary>
        /// Revit document given to the constructor. GetConduitTypes reads conduit types and size
        /// settings from it, and ButtonOKClick and the settings import write the settings data into
        /// it through DocumentDataManager.
        /// </summary>
        private Document _document = null;
        /// <summary>
        /// Set to true by ButtonOKClick only after every numeric check has passed, just before the
        /// data is saved to the document. Callers read it through ClickedOK.
        /// </summary>
        private bool _bClickedOK = false;
        /// <summary>
        /// Set by SaveFeederConfigurations whenever at least one feeder configuration exists. As a
        /// result, the reimport notice in ButtonOKClick appears on any OK while configurations
        /// exist, whether or not one was edited.
        /// </summary>
        private bool bModifiedFeederConfiguration = false;
        public bool ClickedOK { get { return this._bClickedOK; } }
        /// <summary>
        /// Working list for the data parameter grid. ReadSettings refills it from
        /// GlobalSettings.DataParameters, the add, delete and move buttons edit it, and
        /// SaveSettings assigns it back to GlobalSettings.DataParameters. The settings import
        /// replaces it with the imported collection.
        /// </summary>
        ObservableCollection<DataParameter> _dataParameters = new ObservableCollection<DataParameter>();
        /// <summary>
        /// Row last acted on by the data parameter up and down buttons; the add and delete buttons
        /// reset it to null.
        /// </summary>
        private DataParameter selectedRow;
        /// <summary>
        /// Settings retrieved from the active document when the window loads. SetupDialog_OnClosed
        /// makes them the current GlobalSettings again unless the dialog was closed by OK or for an
        /// import restart, which discards edits made directly to the live settings.
        /// </summary>
        public GlobalSettings OriginalGlobalSettings { get; set; }
        /// <summary>
        /// Set by ButtonOKClick just before it closes the window, so SetupDialog_OnClosed keeps the
        /// edited settings; OnClosed resets it to false.
        /// </summary>
        public bool IsClosedByOkayButton { get; set; }

        private ObservableCollection<BendOffset> _bendOffsets { get; set; } = new ObservableCollection<BendOffset>();

        /// <summary>
        /// Source of the bend table. ReadSettings replaces it with a new collection built from
        /// GlobalSettings.BendOffsets, grid edits change the BendOffset items inside it, and
        /// SaveSettings writes the list back as GlobalSettings.BendOffsets. Replacing the
        /// collection raises PropertyChanged.
        /// </summary>
        public ObservableCollection<BendOffset> BendOffsets
        {
            get { return _bendOffsets; }
            set
            {
                _bendOffsets = value;
                NotifyPropertyChanged("BendOffsets");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no argument, CallerMemberName supplies the calling member's name; the BendOffsets
        /// setter passes its name explicitly.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Does not call InitializeComponent, so the named controls are not created and the
        /// handlers below cannot work on an instance built this way; the document constructor is
        /// the one that builds the window.
        /// </summary>
        public SetupDialog()
        {
        }

        /// <summary>
        /// Binds the controls to the shared settings view model, loads the document's parameters,
        /// then fills the remaining controls. ReadSettings and SetParameterPaths run after
        /// LoadAvailableParametersFromRevitDocument because they read AvailableParameters.
        /// </summary>
        public SetupDialog(Document document)
        {
            InitializeComponent();
            _document = document;
            // The window's bindings resolve against the shared SettingsViewModel. Each grid below
            // is also given it explicitly, together with its ItemsSource, so code that later
            // replaces one of these collections must reassign that grid's ItemsSource, as the add
            // and remove helpers do.
            DataContext = WorksApplication.SettingsViewModel;

            DataGridAvailableParameters.DataContext = WorksApplication.SettingsViewModel;
            DataGridAvailableParameters.ItemsSource = WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParameters;
            DataGridAvailableParametersSchematic.DataContext = WorksApplication.SettingsViewModel;
            DataGridAvailableParametersSchematic.ItemsSource = WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic;
            DataGridSelectedParametersPanel.DataContext = WorksApplication.SettingsViewModel;
            DataGridSelectedParametersPanel.ItemsSource = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersPanel;
            DataGridSelectedParametersFrom.DataContext = WorksApplication.SettingsViewModel;
            DataGridSelectedParametersFrom.ItemsSource = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersFrom;
            DataGridSelectedParametersTo.DataContext = WorksApplication.SettingsViewModel;
            DataGridSelectedParametersTo.ItemsSource = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersTo;
            DataGridSelectedParametersRunId.DataContext = WorksApplication.SettingsViewModel;
            DataGridSelectedParametersRunId.ItemsSource = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersRunId;

            DefaultOffsetAngleComboBox.DataContext = WorksApplication.SettingsViewModel;
            DefaultOffsetAngleComboBox.ItemsSource = WorksApplication.SettingsViewModel.GlobalSettings.StandardOffsetAndKickAngles;
            // When a default offset angle is stored, the matching combo item is looked up with
            // FindBendAngleData and selected, instead of assigning the stored object to
            // SelectedItem.
            if (WorksApplication.SettingsViewModel.GlobalSettings.DefaultOffsetAngleData != null)
            {
                DefaultOffsetAngleComboBox.SelectedItem = DefaultOffsetAngleComboBox.Items.FindBendAngleData(WorksApplication.SettingsViewModel.GlobalSettings.DefaultOffsetAngleData);
            }

            ConfigurationCombobox.DataContext = WorksApplication.SettingsViewModel.GlobalSettings;
            // A null list is replaced with an empty one so the Count test below and the later Add
            // calls in the new and duplicate configuration handlers have a collection to work on.
            if (WorksApplication.SettingsViewModel.GlobalSettings.FeederConfigurations == null)
            {
                WorksApplication.SettingsViewModel.GlobalSettings.FeederConfigurations = new ObservableCollection<ExcelImportConfiguration>();
            }

            // With no feeder configurations, the configuration controls are disabled and the
            // worksheet and mapping areas collapsed. NewConfigurationButton_Click re-enables the
            // combo and file button and shows the worksheet area again.
            if (WorksApplication.SettingsViewModel.GlobalSettings.FeederConfigurations.Count == 0)
            {
                ConfigurationCombobox.IsEnabled = false;
                ChooseFileButton.IsEnabled = false;
                RenameConfigurationButton.IsEnabled = false;
                DuplicateConfigurationButton.IsEnabled = false;
                DeleteFeederConfigurationButton.IsEnabled = false;
                WorksheetSettingsGrid.Visibility = Visibility.Collapsed;
                MappingDataGrid.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Only the combo and the file button are switched on here; the rename, duplicate
                // and delete buttons keep whatever state the markup gives them.
                ConfigurationCombobox.IsEnabled = true;
                ChooseFileButton.IsEnabled = true;
            }

            // Fills the available parameter lists from this document. This must come before
            // ReadSettings and SetParameterPaths, which build the sheet path list from
            // AvailableParameters.
            WorksApplication.SettingsViewModel.RevitDependentSettings.LoadAvailableParametersFromRevitDocument(document);

            // These strings are the values ButtonOKClick stores in OffsetValueFormatting, so saved
            // settings hold one of these exact texts.
            ValueFormattingComboBox.ItemsSource = new List<string> { "Decimal Feet", "Decimal Inches", "Feet-Inches Fraction" };
            VerticalOrientationComboBox.ItemsSource = new List<string> { "Top", "Bottom", "Auto" };

            ConduitTypeComboBox.DataContext = WorksApplication.SettingsViewModel;
            // Spacing matrices are generated from the document's conduit types only when none
            // exist yet; otherwise the existing matrices are kept until the refresh button calls
            // GetConduitTypes.
            if (WorksApplication.SettingsViewModel.GlobalSettings.SpacingSettings == null)
            {
                GetConduitTypes();
            }

            // ReadSettings already ends with SetParameterPaths, so the sheet path list is built
            // twice during construction.
            ReadSettings();
            SetParameterPaths();

            // The first help menu item opens the help page in the default browser through
            // Process.Start.
            HelpMenuItems[0].Command = new RelayCommand(() =>
            {
                Process.Start("https://help.example/wiki/spaces/WIR/overview");
            });

            // Opens on the tab index stored in the settings.
            tabPages.SelectedIndex = WorksApplication.SettingsViewModel.GlobalSettings.SettingsTabIndex;
        }

        /// <summary>
        /// Builds a fresh ImportConfiguratorVM and stores it on GlobalSettings, replacing any
        /// previous one. It receives the distinct names of AvailableParameters in first-seen order
        /// (for example A, B, A gives A, B) and the names in the From, To and RunId selections.
        /// Callers then run EditFeederConfigurationButton_Click to load a configuration into it.
        /// </summary>
        private void DefineImportConfigurationModel()
        {
            var availableExcelImportConfigurationParameterNames = new List<string>();
            foreach (var p in WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParameters)
            {
                AddUniqueParameter(availableExcelImportConfigurationParameterNames, p);
            }

            WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm = new ImportConfiguratorVM(
                availableExcelImportConfigurationParameterNames,
                ConvertSelectedParametersToStringLists(WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersFrom),
                ConvertSelectedParametersToStringLists(WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersTo),
                ConvertSelectedParametersToStringLists(WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersRunId), LogManager.Logger)
            {
                IsViewLoaded = true
            };
        }

        /// <summary>
        /// Loads the selected feeder configuration into ImportConfiguratorVm, which must be
        /// non-null: the name, template path, worksheet map and the names of the other
        /// configurations. Returns at once when nothing is selected, and also when the template
        /// file is missing and the user declines to look for it.
        /// </summary>
        private void EditFeederConfigurationButton_Click()
        {
            if (WorksApplication.SettingsViewModel.GlobalSettings.SelectedFeederConfiguration == null) return;
            WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm.SetConfigurationName(WorksApplication.SettingsViewModel.GlobalSettings.SelectedFeederConfiguration.Name);
            WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm.ExcelFilePath = WorksApplication.SettingsViewModel.GlobalSettings.SelectedFeederConfiguration.ExcelTemplateFilePath;
            // A missing template offers a file picker. Choosing a file stores the new path on the
            // configuration, while cancelling the picker continues below with the missing path.
            if (!File.Exists(WorksApplication.SettingsViewModel.GlobalSettings.SelectedFeederConfiguration.ExcelTemplateFilePath))
            {
                if (MessageBox.Show(
                    "The Excel template file specified in the configuration cannot be found.  Would you like to try and locate the template?", ApplicationData.APPNAME, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    var dlg = new OpenFileDialog
                    {
                        Title = "Select Feeder Schedule Workbook",
                        Filter = "Excel Worksheets|*.xlsx|All Files|*.*",
                        FilterIndex = 0,
                        FileName = WorksApplication.SettingsViewModel.GlobalSettings.SelectedFeederConfiguration.ExcelTemplateFilePath
                    };

                    var result = dlg.ShowDialog();
                    if (result == true)
                    {
                        try
                        {
                            // Only this property assignment is guarded; the file itself is not
                            // opened here.
                            WorksApplication.SettingsViewModel.GlobalSettings.SelectedFeederConfiguration.ExcelTemplateFilePath = dlg.FileName;
                        }
                        catch (Exception error)
                        {
                            LogManager.Logger.Error(error, "Error reading file " + dlg.FileName);
                            MessageBox.Show(string.Format("Error reading file {0}: {1}", dlg.FileName, error.Message), Title);
                        }
                    }
                }
                else
                {
                    return;
                }
            }

            try
            {
                // Set again because the picker above may have changed the configuration's path.
                WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm.ExcelFilePath = WorksApplication.SettingsViewModel.GlobalSettings.SelectedFeederConfiguration.ExcelTemplateFilePath;

                // A configuration without a worksheet map leaves the model's current map in place.
                if (WorksApplication.SettingsViewModel.GlobalSettings.SelectedFeederConfiguration.WorksheetMap != null)
                {
                    WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm.LoadWorksheetMap(WorksApplication.SettingsViewModel.GlobalSettings.SelectedFeederConfiguration.WorksheetMap);
                }
            }
            catch (Exception error)
            {
                LogManager.Logger.Error(error, "Error loading configuration");
                MessageBox.Show("Error loading configuration" + WorksApplication.SettingsViewModel.GlobalSettings.SelectedFeederConfiguration.Name + Environment.NewLine + error.Message);
            }

            // Names of the other configurations, for example A and C when A, B and C exist and B
            // is loaded; any configuration whose name equals the loaded one is left out.
            // IsConfigurationNameValid is then re-raised so bindings re-read it against the new
            // list.
            WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm.OtherConfigurationNames =
                WorksApplication.SettingsViewModel.GlobalSettings.FeederConfigurations
                    .Where(x => x.Name != WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm.ConfigurationName)
                    .Select(x => x.Name).ToArray();

            WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm.RaisePropertyChanged("IsConfigurationNameValid");
        }

        /// <summary>
        /// Writes the configurator state back to the selected configuration. With at least one
        /// configuration, ImportConfiguratorVm and SelectedFeederConfiguration must be non-null;
        /// with none, the configurator is dropped.
        /// </summary>
        private void SaveFeederConfigurations()
        {
            if (WorksApplication.SettingsViewModel.GlobalSettings.FeederConfigurations.Count > 0)
            {
                bModifiedFeederConfiguration = true;

                // The map is built before the flags are cleared, and IsDefault is reset on every
                // configuration, the selected one included.
                var map = WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm.BuildWorksheetMap();
                foreach (var ws in WorksApplication.SettingsViewModel.GlobalSettings.FeederConfigurations)
                    ws.IsDefault = false;
                WorksApplication.SettingsViewModel.GlobalSettings.SelectedFeederConfiguration.WorksheetMap = map;
                // Parameters used by the map are added to the cleanup selection, and the schematic
                // project is then told to update its active configuration.
                AddMappedParametersToSelectedParameters(map);
                WorksApplication.SchematicControl.Project.UpdateActiveConfiguration();
            }
            else
            {
                WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm = null;
            }
        }

        /// <summary>
        /// Copies the rows selected in a source grid into one of the selected-parameter
        /// collections. The key picks the source grid, target collection, target grid and duplicate
        /// test: Conduit and Cleanup use SetupParameterCollectionContains, while Panel, From, To
        /// and RunId use the name-matching test. Any other key does nothing.
        /// </summary>
        private void ButtonAddSelectedParameterToCollection(string sCollectionName)
        {
            DataGrid dataGrid = null;
            ObservableCollection<SetupParameter> parameterCollection = null;
            DataGrid selectedParameterGrid = null;
            Boolean checkTypeParameter = false;
            if (sCollectionName == "Conduit")
            {
                dataGrid = grdParameters;
                parameterCollection = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersConduit;
                selectedParameterGrid = DataGridSelectedParametersConduit;
                checkTypeParameter = false;
            }
            else if (sCollectionName == "Cleanup")
            {
                dataGrid = DataGridAvailableParameters;
                parameterCollection = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParameters;
                selectedParameterGrid = DataGridSelectedParameters;
                checkTypeParameter = false;
            }
            else if (sCollectionName == "Panel")
            {
                dataGrid = DataGridAvailableParametersSchematic;
                parameterCollection = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersPanel;
                selectedParameterGrid = DataGridSelectedParametersPanel;
                checkTypeParameter = true;
            }
            else if (sCollectionName == "From")
            {
                dataGrid = DataGridAvailableParametersSchematic;
                parameterCollection = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersFrom;
                selectedParameterGrid = DataGridSelectedParametersFrom;
                checkTypeParameter = true;
            }
            else if (sCollectionName == "To")
            {
                dataGrid = DataGridAvailableParametersSchematic;
                parameterCollection = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersTo;
                selectedParameterGrid = DataGridSelectedParametersTo;
                checkTypeParameter = true;
            }
            else if (sCollectionName == "RunId")
            {
                dataGrid = DataGridAvailableParametersSchematic;
                parameterCollection = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersRunId;
                selectedParameterGrid = DataGridSelectedParametersRunId;
                checkTypeParameter = true;
            }
            else
            {
                return;
            }

            // SelectedItems is copied first so the loop below adds from a fixed list.
            var selectedRows = new List<SetupParameter>();
            foreach (SetupParameter p in dataGrid.SelectedItems)
            {
                selectedRows.Add(p);
            }

            foreach (var sp in selectedRows)
            {
                // For the schematic lists, a row is added only when no entry with a matching name
                // is already present.
                if (checkTypeParameter)
                {
                    if (!WorksApplication.SettingsViewModel.RevitDependentSettings.SetupParameterCollectionContainsNameMatching(parameterCollection, sp))
                        parameterCollection.Add(sp);
                    continue;
                }

                if (!WorksApplication.SettingsViewModel.RevitDependentSettings.SetupParameterCollectionContains(parameterCollection, sp))
                    parameterCollection.Add(sp);
            }

            selectedParameterGrid.DataContext = WorksApplication.SettingsViewModel;


            // Cleanup replaces GlobalSettings.SelectedParameters with a new collection sorted by
            // Name (for example Zeta, Alpha plus Mid gives Alpha, Mid, Zeta), so the grid must be
            // pointed at the new collection. The other keys reassign the same collection.
            if (sCollectionName == "Conduit")
            {
                selectedParameterGrid.ItemsSource = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersConduit;
            }
            else if (sCollectionName == "Cleanup")
            {
                WorksApplication.SettingsViewModel.GlobalSettings.SelectedParameters = new ObservableCollection<SetupParameter>(parameterCollection.OrderBy(x => x.Name));
                selectedParameterGrid.ItemsSource = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParameters;
            }
            else if (sCollectionName == "Panel")
            {
                selectedParameterGrid.ItemsSource = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersPanel;
            }
            else if (sCollectionName == "From")
            {
                selectedParameterGrid.ItemsSource = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersFrom;
            }
            else if (sCollectionName == "To")
            {
                selectedParameterGrid.ItemsSource = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersTo;
            }
            else if (sCollectionName == "RunId")
            {
                selectedParameterGrid.ItemsSource = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersRunId;
            }
        }


        /// <summary>
        /// Removes the rows selected in a target grid from its collection, using the same keys and
        /// duplicate tests as the add helper. Schematic lists remove by matching name; Conduit and
        /// Cleanup remove the selected object when the collection contains it. Any other key does
        /// nothing.
        /// </summary>
        private void ButtonRemoveSelectedParameterFromCollection(string sCollectionName)
        {
            ObservableCollection<SetupParameter> parameterCollection = null;
            DataGrid selectedParameterGrid = null;
            Boolean checkTypeParameter = false;

            if (sCollectionName == "Conduit")
            {
                parameterCollection = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersConduit;
                selectedParameterGrid = DataGridSelectedParametersConduit;
                checkTypeParameter = false;
            }
            else if (sCollectionName == "Cleanup")
            {
                parameterCollection = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParameters;
                selectedParameterGrid = DataGridSelectedParameters;
                checkTypeParameter = false;
            }
            else if (sCollectionName == "Panel")
            {
                parameterCollection = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersPanel;
                selectedParameterGrid = DataGridSelectedParametersPanel;
                checkTypeParameter = true;
            }
            else if (sCollectionName == "From")
            {
                parameterCollection = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersFrom;
                selectedParameterGrid = DataGridSelectedParametersFrom;
                checkTypeParameter = true;
            }
            else if (sCollectionName == "To")
            {
                parameterCollection = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersTo;
                selectedParameterGrid = DataGridSelectedParametersTo;
                checkTypeParameter = true;
            }
            else if (sCollectionName == "RunId")
            {
                parameterCollection = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersRunId;
                selectedParameterGrid = DataGridSelectedParametersRunId;
                checkTypeParameter = true;
            }
            else
            {
                return;
            }

            // The selected rows are copied before removal because removing items from the bound
            // collection changes the grid's selection.
            var selectedRows = new List<SetupParameter>();
            foreach (SetupParameter p in selectedParameterGrid.SelectedItems)
            {
                selectedRows.Add(p);
            }

            foreach (var sp in selectedRows)
            {
                if (checkTypeParameter)
                {
                    if (WorksApplication.SettingsViewModel.RevitDependentSettings.SetupParameterCollectionContainsNameMatching(parameterCollection, sp))
                        WorksApplication.SettingsViewModel.RevitDependentSettings.SetupParameterCollectionRemoveNameMatching(parameterCollection, sp);
                    continue;
                }

                if (WorksApplication.SettingsViewModel.RevitDependentSettings.SetupParameterCollectionContains(parameterCollection, sp))
                    parameterCollection.Remove(sp);
            }

            // The grid is rebound to the same collection that was just edited.
            selectedParameterGrid.DataContext = WorksApplication.SettingsViewModel;
            selectedParameterGrid.ItemsSource = parameterCollection;
        }


        /// <summary>
        /// The click handlers below only pass a key. Each key string must match the literals tested
        /// in the add, remove and move helpers, or the helper returns without doing anything.
        /// </summary>
        private void ButtonAddClick(object sender, RoutedEventArgs e)
        {
            ButtonAddSelectedParameterToCollection("Cleanup");
        }

        private void ButtonRemoveClick(object sender, RoutedEventArgs e)
        {
            ButtonRemoveSelectedParameterFromCollection("Cleanup");
        }

        private void ButtonAddClickPanel(object sender, RoutedEventArgs e)
        {
            ButtonAddSelectedParameterToCollection("Panel");
        }
        private void ButtonRemoveClickPanel(object sender, RoutedEventArgs e)
        {
            ButtonRemoveSelectedParameterFromCollection("Panel");
        }

        private void ButtonAddClickFrom(object sender, RoutedEventArgs e)
        {
            ButtonAddSelectedParameterToCollection("From");
        }
        private void ButtonRemoveClickFrom(object sender, RoutedEventArgs e)
        {
            ButtonRemoveSelectedParameterFromCollection("From");
        }

        private void ButtonAddClickTo(object sender, RoutedEventArgs e)
        {
            ButtonAddSelectedParameterToCollection("To");
        }
        private void ButtonRemoveClickTo(object sender, RoutedEventArgs e)
        {
            ButtonRemoveSelectedParameterFromCollection("To");
        }

        private void ButtonRemoveClickRunId(object sender, RoutedEventArgs e)
        {
            ButtonRemoveSelectedParameterFromCollection("RunId");
        }

        private void ButtonAddClickRunId(object sender, RoutedEventArgs e)
        {
            ButtonAddSelectedParameterToCollection("RunId");
        }

        /// <summary>
        /// Moves the single selected row of a schematic list up by one. The row's position is found
        /// by its Name (first match), it is swapped with the row above, and it is reselected. For
        /// example, A, B, C with C selected becomes A, C, B with index 1 selected. Multiple
        /// selections, the top row and keys other than Panel, From, To and RunId leave the list
        /// unchanged.
        /// </summary>
        private void ButtonMoveSelectedParameterUpInCollection(string sCollectionName)
        {
            DataGrid selectedParameterGrid = null;
            ObservableCollection<SetupParameter> selectedSettingsCollection = null;

            if (sCollectionName == "Panel")
            {
                selectedSettingsCollection = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersPanel;
                selectedParameterGrid = DataGridSelectedParametersPanel;
            }
            else if (sCollectionName == "From")
            {
                selectedSettingsCollection = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersFrom;
                selectedParameterGrid = DataGridSelectedParametersFrom;
            }
            else if (sCollectionName == "To")
            {
                selectedSettingsCollection = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersTo;
                selectedParameterGrid = DataGridSelectedParametersTo;
            }
            else if (sCollectionName == "RunId")
            {
                selectedSettingsCollection = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersRunId;
                selectedParameterGrid = DataGridSelectedParametersRunId;
            }
            else
            {
                return;
            }

            var selectedRows = new List<SetupParameter>();
            foreach (SetupParameter p in selectedParameterGrid.SelectedItems)
            {
                selectedRows.Add(p);
            }

            int desiredSelectedIndex = -1;

            if (selectedRows.Count == 1)
            {
                int srcindex = -1;
                for (var i = 0; i < selectedSettingsCollection.Count; i++)
                {
                    if (selectedSettingsCollection[i].Name == selectedRows[0].Name)
                    {
                        srcindex = i;
                        desiredSelectedIndex = i;
                        break;
                    }
                }

                // srcindex greater than zero excludes both a row that was not found (-1) and the
                // first row, which has nothing above it.
                if (srcindex > 0)
                {
                    var temp = selectedSettingsCollection[srcindex - 1];
                    selectedSettingsCollection[srcindex - 1] = selectedRows[0];
                    selectedSettingsCollection[srcindex] = temp;
                    desiredSelectedIndex--;
                }
            }

            // Rebinding to the same collection and then reselecting the moved row keeps the
            // highlight on it for repeated clicks.
            selectedParameterGrid.DataContext = WorksApplication.SettingsViewModel;

            if (sCollectionName == "Panel")
            {
                selectedParameterGrid.ItemsSource = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersPanel;
            }
            else if (sCollectionName == "From")
            {
                selectedParameterGrid.ItemsSource = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersFrom;
            }
            else if (sCollectionName == "To")
            {
                selectedParameterGrid.ItemsSource = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersTo;
            }
            else if (sCollectionName == "RunId")
            {
                selectedParameterGrid.ItemsSource = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersRunId;
            }

            if (desiredSelectedIndex > -1) selectedParameterGrid.SelectedIndex = desiredSelectedIndex;
        }

        /// <summary>
        /// Mirror of the up move: the single selected row is swapped with the one below. For
        /// example, A, B, C with A selected becomes B, A, C with index 1 selected; the last row and
        /// multiple selections are left as they are.
        /// </summary>
        private void ButtonMoveSelectedParameterDownInCollection(string sCollectionName)
        {
            DataGrid selectedParameterGrid = null;
            ObservableCollection<SetupParameter> selectedSettingsCollection = null;

            if (sCollectionName == "Panel")
            {
                selectedSettingsCollection = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersPanel;
                selectedParameterGrid = DataGridSelectedParametersPanel;
            }
            else if (sCollectionName == "From")
            {
                selectedSettingsCollection = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersFrom;
                selectedParameterGrid = DataGridSelectedParametersFrom;
            }
            else if (sCollectionName == "To")
            {
                selectedSettingsCollection = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersTo;
                selectedParameterGrid = DataGridSelectedParametersTo;
            }
            else if (sCollectionName == "RunId")
            {
                selectedSettingsCollection = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersRunId;
                selectedParameterGrid = DataGridSelectedParametersRunId;
            }
            else
            {
                return;
            }

            var selectedRows = new List<SetupParameter>();
            foreach (SetupParameter p in selectedParameterGrid.SelectedItems)
            {
                selectedRows.Add(p);
            }

            int desiredSelectedIndex = -1;

            if (selectedRows.Count == 1)
            {
                int srcindex = -1;
                for (var i = 0; i < selectedSettingsCollection.Count; i++)
                {
                    if (selectedSettingsCollection[i].Name == selectedRows[0].Name)
                    {
                        srcindex = i;
                        desiredSelectedIndex = i;
                        break;
                    }
                }

                // Excludes a row that was not found and the last row, whose index is Count - 1.
                if (srcindex > -1 && srcindex < selectedSettingsCollection.Count - 1)
                {
                    var temp = selectedSettingsCollection[srcindex + 1];
                    selectedSettingsCollection[srcindex + 1] = selectedRows[0];
                    selectedSettingsCollection[srcindex] = temp;
                    desiredSelectedIndex++;
                }
            }

            selectedParameterGrid.DataContext = WorksApplication.SettingsViewModel;

            if (sCollectionName == "Panel")
            {
                selectedParameterGrid.ItemsSource = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersPanel;
            }
            else if (sCollectionName == "From")
            {
                selectedParameterGrid.ItemsSource = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersFrom;
            }
            else if (sCollectionName == "To")
            {
                selectedParameterGrid.ItemsSource = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersTo;
            }
            else if (sCollectionName == "RunId")
            {
                selectedParameterGrid.ItemsSource = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersRunId;
            }

            if (desiredSelectedIndex > -1) selectedParameterGrid.SelectedIndex = desiredSelectedIndex;
        }


        /// <summary>
        /// The up and down buttons of each schematic list delegate to the move helpers with their
        /// key.
        /// </summary>
        private void ButtonClickPanelUp(object sender, RoutedEventArgs e)
        {
            ButtonMoveSelectedParameterUpInCollection("Panel");
        }

        private void ButtonClickPanelDown(object sender, RoutedEventArgs e)
        {
            ButtonMoveSelectedParameterDownInCollection("Panel");
        }

        private void ButtonClickFromUp(object sender, RoutedEventArgs e)
        {
            ButtonMoveSelectedParameterUpInCollection("From");
        }

        private void ButtonClickFromDown(object sender, RoutedEventArgs e)
        {
            ButtonMoveSelectedParameterDownInCollection("From");
        }

        private void ButtonClickToUp(object sender, RoutedEventArgs e)
        {
            ButtonMoveSelectedParameterUpInCollection("To");
        }

        private void ButtonClickToDown(object sender, RoutedEventArgs e)
        {
            ButtonMoveSelectedParameterDownInCollection("To");
        }

        private void ButtonClickRunIdUp(object sender, RoutedEventArgs e)
        {
            ButtonMoveSelectedParameterUpInCollection("RunId");
        }

        private void ButtonClickRunIdDown(object sender, RoutedEventArgs e)
        {
            ButtonMoveSelectedParameterDownInCollection("RunId");
        }

        /// <summary>
        /// Tries to create the wire database folder first so the folder browser can start in it; a
        /// failure only shows a warning and the browser still opens. The stored path changes only
        /// when the user confirms a folder.
        /// </summary>
        private void ButtonClickWireDatabasePath(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Directory.Exists(WorksApplication.SettingsViewModel.GlobalSettings.WireDatabasePath)) Directory.CreateDirectory(WorksApplication.SettingsViewModel.GlobalSettings.WireDatabasePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was a problem creating the wire database folder " + WorksApplication.SettingsViewModel.GlobalSettings.WireDatabasePath + "\n\n" + ex.ToString(), ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            var dlg = new System.Windows.Forms.FolderBrowserDialog
            {
                SelectedPath = WorksApplication.SettingsViewModel.GlobalSettings.WireDatabasePath,
                Description = "Select a folder for wire database spreadsheet files."
            };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK) WorksApplication.SettingsViewModel.GlobalSettings.WireDatabasePath = dlg.SelectedPath;
        }

        /// <summary>
        /// Creates a new wire database workbook at a chosen path, first keeping any existing file
        /// there as a backup. For Wire Database.xlsx, an older Wire Database.xlsx.BACKUP is
        /// deleted, the current file is copied to that name and then deleted, and
        /// WireDatabase.CreateNewWireDatabaseFile writes the new file. Any failure in these steps
        /// is reported in one error box, and files already moved stay as they are.
        /// </summary>
        private void ButtonClickNewWireDatabaseFile(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!Directory.Exists(WorksApplication.SettingsViewModel.GlobalSettings.WireDatabasePath)) Directory.CreateDirectory(WorksApplication.SettingsViewModel.GlobalSettings.WireDatabasePath);
            }
            catch (Exception ex)
            {
                MessageBox.Show("There was a problem creating the wire database folder " + WorksApplication.SettingsViewModel.GlobalSettings.WireDatabasePath + "\n\n" + ex.ToString(), ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            var dlg = new System.Windows.Forms.SaveFileDialog
            {
                Filter = "Excel Files (*.xlsx)|*.xlsx",
                FilterIndex = 1,
                Title = "Specify a name for the new wire database.",
                FileName = "Wire Database.xlsx",
                InitialDirectory = WorksApplication.SettingsViewModel.GlobalSettings.WireDatabasePath
            };
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    if (File.Exists(dlg.FileName))
                    {
                        if (File.Exists(dlg.FileName + ".BACKUP")) File.Delete(dlg.FileName + ".BACKUP");
                        File.Copy(dlg.FileName, dlg.FileName + ".BACKUP");
                        File.Delete(dlg.FileName);
                    }

                    WireDatabase.CreateNewWireDatabaseFile(dlg.FileName);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("There was a problem writing to the wire database file " + dlg.FileName + "\n\n" + ex.ToString(), ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Saves the feeder configurations and settings first, then runs the range checks. A failed
        /// check shows a message and returns with the window still open, but those saves have
        /// already happened. When every check passes, the combo selections are copied, the data is
        /// written to the document and the window closes as accepted.
        /// </summary>
        private void ButtonOKClick(object sender, RoutedEventArgs e)
        {
            SaveFeederConfigurations();
            SaveSettings();
            WorksApplication.DockableElectricalSchematic.CheckConfigurationState();


            // Each check rejects empty text, text that double.TryParse cannot read in the current
            // culture, and values outside an inclusive range. For example, 0 and 100 pass here
            // while 150 or -1 fail.
            if (string.IsNullOrEmpty(WorksApplication.SettingsViewModel.GlobalSettings.ConduitExtendToPanelTolerance)
                || !double.TryParse(WorksApplication.SettingsViewModel.GlobalSettings.ConduitExtendToPanelTolerance, out var extendToPanelTol)
                || extendToPanelTol < 0
                || extendToPanelTol > 100)
            {
                MessageBox.Show("The Electrical Schematic Conduit Extend To Panel Tolerance must be between 0 and 100.", ApplicationData.APPNAME);

                return;
            }

            if (string.IsNullOrEmpty(WorksApplication.SettingsViewModel.GlobalSettings.ConduitRadiusToPanelTolerance)
                || !double.TryParse(WorksApplication.SettingsViewModel.GlobalSettings.ConduitRadiusToPanelTolerance, out var radiusToPanelTol)
                || radiusToPanelTol < 0
                || radiusToPanelTol > 100)
            {
                MessageBox.Show("The Electrical Schematic Conduit Radius To Panel Tolerance must be between 0 and 100.", ApplicationData.APPNAME);

                return;
            }

            if (string.IsNullOrEmpty(WorksApplication.SettingsViewModel.GlobalSettings.ConduitExtendToRoomTolerance)
                || !double.TryParse(WorksApplication.SettingsViewModel.GlobalSettings.ConduitExtendToRoomTolerance, out var extendToRoomTol)
                || extendToRoomTol < 0
                || extendToRoomTol > 1000)
            {
                MessageBox.Show("The Electrical Schematic Conduit Extend To Room Tolerance must be between 0 and 1000.", ApplicationData.APPNAME);

                return;
            }

            if (string.IsNullOrEmpty(WorksApplication.SettingsViewModel.GlobalSettings.ConduitRadiusToRoomTolerance)
                || !double.TryParse(WorksApplication.SettingsViewModel.GlobalSettings.ConduitRadiusToRoomTolerance, out var radiusToRoomTol)
                || radiusToRoomTol < 0
                || radiusToRoomTol > 1000)
            {
                MessageBox.Show("The Electrical Schematic Conduit Radius To Room Tolerance must be between 0 and 1000.", ApplicationData.APPNAME);

                return;
            }

            // The safety factor and allowable fill start at 1, so 0.5 fails while 1 passes.
            if (string.IsNullOrEmpty(WorksApplication.SettingsViewModel.GlobalSettings.SafetyFactor)
                || !double.TryParse(WorksApplication.SettingsViewModel.GlobalSettings.SafetyFactor, out var factor)
                || factor < 1
                || factor > 100)
            {
                MessageBox.Show("The Pull Calculator Safety Factor must be between 1 and 100.", ApplicationData.APPNAME);

                return;
            }

            if (string.IsNullOrEmpty(WorksApplication.SettingsViewModel.GlobalSettings.AllowableFill)
                || !double.TryParse(WorksApplication.SettingsViewModel.GlobalSettings.AllowableFill, out var allowableFill)
                || allowableFill < 1
                || allowableFill > 100)
            {
                MessageBox.Show("The Pull Calculator Allowable Fill must be between 1 and 100.", ApplicationData.APPNAME);

                return;
            }

            // The jam ratios are checked in two steps. Here both must be present and numeric; the
            // next block then requires each to be within 1 to 5 and low not above high, so low 3
            // with high 2.5 fails while 2 and 2 passes.
            if (string.IsNullOrEmpty(WorksApplication.SettingsViewModel.GlobalSettings.JamRatioLow)
                || !double.TryParse(WorksApplication.SettingsViewModel.GlobalSettings.JamRatioLow, out var low)
                || string.IsNullOrEmpty(WorksApplication.SettingsViewModel.GlobalSettings.JamRatioHigh)
                || !double.TryParse(WorksApplication.SettingsViewModel.GlobalSettings.JamRatioHigh, out var high))
            {
                MessageBox.Show("The Pull Calculator Jam Ratios must be between 1 and 5.", ApplicationData.APPNAME);

                return;
            }

            if (low < 1
                || low > 5
                || high < 1
                || high > 5
                || low > high)
            {
                MessageBox.Show("The Pull Calculator Jam Ratios must be between 1 and 5 and the Jam Ratio Low cannot be greater than the Jam Ratio High.", ApplicationData.APPNAME);

                return;
            }

            if (string.IsNullOrEmpty(WorksApplication.SettingsViewModel.GlobalSettings.CoefficientOfFriction)
                || !double.TryParse(WorksApplication.SettingsViewModel.GlobalSettings.CoefficientOfFriction, out var friction)
                || friction < 0
                || friction > 1)
            {
                MessageBox.Show("The Pull Calculator Coefficient of Friction must be between 0 and 1.", ApplicationData.APPNAME);

                return;
            }

            if (string.IsNullOrEmpty(WorksApplication.SettingsViewModel.GlobalSettings.ReelResistanceMultiplier)
                || !double.TryParse(WorksApplication.SettingsViewModel.GlobalSettings.ReelResistanceMultiplier, out var reel)
                || reel < 0
                || reel > 100)
            {
                MessageBox.Show("The Pull Calculator Reel Resistance Multiplier must be between 0 and 100.", ApplicationData.APPNAME);

                return;
            }

            // The upper limit is 720, so a total bend angle of 360 passes and 800 fails.
            if (string.IsNullOrEmpty(WorksApplication.SettingsViewModel.GlobalSettings.MaximumTotalBendAngle)
                || !double.TryParse(WorksApplication.SettingsViewModel.GlobalSettings.MaximumTotalBendAngle, out var max)
                || max < 1
                || max > 720)
            {
                MessageBox.Show("The Pull Calculator Maximum Total Bend Angle must be between 1 and 720.", ApplicationData.APPNAME);

                return;
            }


            // Combo selections are copied only when something is selected; an empty combo leaves
            // the previous setting unchanged.
            if (ValueFormattingComboBox.SelectedItem != null)
            {
                WorksApplication.SettingsViewModel.GlobalSettings.OffsetValueFormatting = ValueFormattingComboBox.SelectedItem.ToString();
            }

            if (OffsetParameterComboBox.SelectedItem != null)
            {
                // The as cast stores null if the selected item is not a SetupParameter.
                WorksApplication.SettingsViewModel.GlobalSettings.OffsetIdParameter = OffsetParameterComboBox.SelectedItem as SetupParameter;
            }
            if (RiseParameterComboBox.SelectedItem != null)
            {
                WorksApplication.SettingsViewModel.GlobalSettings.OffsetRiseParameter = RiseParameterComboBox.SelectedItem as SetupParameter;
            }
            if (RunParameterComboBox.SelectedItem != null)
            {
                WorksApplication.SettingsViewModel.GlobalSettings.OffsetRunParameter = RunParameterComboBox.SelectedItem as SetupParameter;
            }
            if (LengthParameterComboBox.SelectedItem != null)
            {
                WorksApplication.SettingsViewModel.GlobalSettings.OffsetLengthParameter = LengthParameterComboBox.SelectedItem as SetupParameter;
            }

            if (RotationAngleParameterComboBox.SelectedItem != null)
            {
                WorksApplication.SettingsViewModel.GlobalSettings.OffsetRotationalAngleParameter = RotationAngleParameterComboBox.SelectedItem as SetupParameter;
            }

            if (BendSummaryParameterComboBox.SelectedItem != null)
            {
                WorksApplication.SettingsViewModel.GlobalSettings.OffsetBendSummaryParameter = BendSummaryParameterComboBox.SelectedItem as SetupParameter;
            }

            if (JunctionNameParameterComboBox.SelectedItem != null)
            {
                WorksApplication.SettingsViewModel.GlobalSettings.JunctionNameParameter = JunctionNameParameterComboBox.SelectedItem as SetupParameter;
            }


            // Reached only when every check above has passed.
            _bClickedOK = true;

            if (bModifiedFeederConfiguration)
            {
                MessageBox.Show("If the feeder schedule configuration was modified, you must reimport the feeder schedule spreadsheet.", ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Information);
            }

            // Writes the settings data into the document this dialog was opened for.
            DocumentDataManager.Instance.SaveDataToDocument(_document);

            // Flags the close as accepted and drops the snapshot, so SetupDialog_OnClosed keeps
            // the edited settings instead of restoring the ones retrieved on load.
            IsClosedByOkayButton = true;
            OriginalGlobalSettings = null;

            Close();
        }

        /// <summary>
        /// Closing here leaves IsClosedByOkayButton false, so SetupDialog_OnClosed restores the
        /// settings retrieved on load.
        /// </summary>
        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void ButtonHelpClick(object sender, RoutedEventArgs e)
        {
            Help.Help.OpenHelpInBrowser();
        }

        /// <summary>
        /// For each mapped parameter name, adds the AvailableParameters entry with that name to
        /// GlobalSettings.SelectedParameters when no selected parameter already has the name. Names
        /// missing from AvailableParameters are skipped, and the object added is the available
        /// instance.
        /// </summary>
        private void AddMappedParametersToSelectedParameters(WorksheetMap worksheetMap)
        {
            // Add mapped parameters to the selectedparameters collection if not already there.
            foreach (string parameterName in worksheetMap.GetAllMappedParameterNames())
            {

                SetupParameter availableParameter = WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParameters.FirstOrDefault(x => x.Name == parameterName);
                SetupParameter selectedParameter = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParameters.FirstOrDefault(x => x.Name == parameterName);
                if (availableParameter != null && selectedParameter == null)
                {
                    WorksApplication.SettingsViewModel.GlobalSettings.SelectedParameters.Add(availableParameter);
                }
            }
        }

        /// <summary>
        /// Skips null parameters and names already present, keeping first-seen order. List.Contains
        /// is a linear search, so building a list this way is quadratic in its length.
        /// </summary>
        private static void AddUniqueParameter(List<string> parameterNames, SetupParameter p)
        {
            if (p == null) return;
            if (!parameterNames.Contains(p.Name))
                parameterNames.Add(p.Name);
        }

        /// <summary>
        /// After confirmation, asks the license manager to deactivate the license. Success closes
        /// the window through the normal close path, which restores the settings retrieved on load
        /// because OK was not used. Failure shows the returned error text and keeps the window
        /// open.
        /// </summary>
        private void ButtonDeactivateLicenseClick(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to deactivate the software license on this computer?", ApplicationData.APPNAME, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                if (WorksApplication.LicenseManager.DeactivateLicense(out var error))
                {
                    MessageBox.Show("The license was successfully deactivated.", ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Information);
                    Close();
                }
                else
                {
                    MessageBox.Show("There was a problem deactivating the license.  Please make sure you have an internet connection and try again.  If the issue persists, contact Contoso for assistance.\nError: " + error, ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Returns the parameter names in collection order with duplicates kept; an empty
        /// collection gives an empty list.
        /// </summary>
        private List<string> ConvertSelectedParametersToStringLists(ObservableCollection<SetupParameter> collection)
        {
            var list = new List<string>();
            for (var i = 0; i < collection.Count; i++)
            {
                var p = collection[i];
                list.Add(p.Name);
            }

            return list;
        }

        /// <summary>
        /// The two cleanup radio buttons are kept opposite: the other button gets the reverse of
        /// the sender's state. IsChecked.Value throws if the sender's state is null.
        /// </summary>
        private void CleanupByViewRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if ((sender as RadioButton).IsChecked.Value)
                cleanupByProjectRadioButton.IsChecked = false;
            else
                cleanupByProjectRadioButton.IsChecked = true;
        }

        private void CleanupByProjectRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if ((sender as RadioButton).IsChecked.Value)
                cleanupByViewRadioButton.IsChecked = false;
            else
                cleanupByViewRadioButton.IsChecked = true;
        }

        /// <summary>
        /// Points the spacing settings at a chosen .spacing file and loads its matrices and
        /// selected conduit type. The file name is stored before loading, so if
        /// ConduitSpacingHelper.LoadSpacingSettingsVM throws, the new name is kept while
        /// SpacingSettings and SelectedConduitType keep their old values; the error is logged and
        /// shown.
        /// </summary>
        private void BrowseMatrixFileButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new OpenFileDialog
            {
                Title = "Select Spacing Matrix File",
                FileName = WorksApplication.SettingsViewModel.GlobalSettings.SpacingMatrixFileName,
                Filter = "Spacing Matrix Files (*.spacing)|*.spacing",
            };

            if (dlg.ShowDialog() == true)
            {
                try
                {
                    WorksApplication.SettingsViewModel.GlobalSettings.SpacingMatrixFileName = dlg.FileName;
                    WorksApplication.SettingsViewModel.GlobalSettings.SpacingSettings = ConduitSpacingHelper.LoadSpacingSettingsVM(dlg.FileName, out var selectedConduitType);
                    WorksApplication.SettingsViewModel.GlobalSettings.SelectedConduitType = selectedConduitType;
                }
                catch (Exception error)
                {
                    LogManager.Logger.ErrorFormat(error, "Error reading file {0}", dlg.FileName);
                    MessageBox.Show(string.Format("Error reading file {0}: {1}", dlg.FileName, error.Message), Title);
                }
            }
        }

        /// <summary>
        /// Copies the current spacing matrix file to a chosen path. File.Copy with two arguments
        /// does not overwrite, so an existing target file raises an error that is logged and shown.
        /// </summary>
        private void CloneMatrixFileButton_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new SaveFileDialog
            {
                Title = "Select Spacing Matrix Cloned File Location",
                FileName = WorksApplication.SettingsViewModel.GlobalSettings.SpacingMatrixFileName,
                Filter = "Spacing Matrix Files (*.spacing)|*.spacing",
            };

            if (dlg.ShowDialog() == true)
            {
                try
                {
                    File.Copy(WorksApplication.SettingsViewModel.GlobalSettings.SpacingMatrixFileName, dlg.FileName);
                }
                catch (Exception error)
                {
                    LogManager.Logger.ErrorFormat(error, "Error reading file {0}", dlg.FileName);
                    MessageBox.Show(string.Format("Error reading file {0}: {1}", dlg.FileName, error.Message), Title);
                }
            }
        }

        /// <summary>
        /// The grid's SelectedIndex is used directly as the index into StandardOffsetAndKickAngles,
        /// so it matches only while the grid lists that collection in its own order. -1 (no
        /// selection) and out-of-range indexes are ignored.
        /// </summary>
        private void DeleteStandardOffsetAngle_Click(object sender, RoutedEventArgs e)
        {
            int selectedRow = DataGridStandardOffsetAndKickAngles.SelectedIndex;

            if (selectedRow != -1 && selectedRow < WorksApplication.SettingsViewModel.GlobalSettings.StandardOffsetAndKickAngles.Count)
            {
                WorksApplication.SettingsViewModel.GlobalSettings.StandardOffsetAndKickAngles.RemoveAt(selectedRow);
            }
        }

        private void RefreshConduitTypes_Click(object sender, RoutedEventArgs e)
        {
            GetConduitTypes();
        }
        /// <summary>
        /// Builds or extends a spacing matrix for each matching conduit type. Only types whose
        /// FamilyName is "Conduit without Fittings" are used, and each type's Standard parameter
        /// gives an element id whose Name selects a size list from the document's conduit size
        /// settings. New types get one row per size, and existing types get rows only for sizes not
        /// already present. Default rows use a horizontal spacing of diameter times 12 and a
        /// vertical spacing of 12, so a diameter of 0.25 gets horizontal spacing 3.
        /// </summary>
        private void GetConduitTypes()
        {
            var conduitTypes = _document.GetElements(typeof(ConduitType), null, true).Where(x => ((ConduitType)x).FamilyName == "Conduit without Fittings").ToList();
            ConduitSizeSettings currentConduitSizes = ConduitSizeSettings.GetConduitSizeSettings(_document);

            foreach (var conduitType in conduitTypes)
            {
                ParameterHelper.LookupParameterValue(conduitType, "Standard", out var standardId);
                // Convert.ToInt32 turns the looked-up value into the integer id of the standard
                // element.
                Element standard = _document.GetElement(new ElementId(Convert.ToInt32(standardId)));
                // The dictionary is created on first use, so with no matching conduit types
                // SpacingSettings keeps whatever value it had.
                if (WorksApplication.SettingsViewModel.GlobalSettings.SpacingSettings == null) WorksApplication.SettingsViewModel.GlobalSettings.SpacingSettings = new Dictionary<string, SpacingMatrixVM>();
                if (!WorksApplication.SettingsViewModel.GlobalSettings.SpacingSettings.ContainsKey(conduitType.Name))
                {
                    var spacingMatrixVM = new SpacingMatrixVM
                    {
                        ConduitType = conduitType.Name,
                    };
                    // A new type is stored only when its standard has a size list; otherwise it is
                    // skipped, and a later refresh tries again.
                    var spacingDataVMs = currentConduitSizes.FirstOrDefault(x => x.Key == standard.Name).Value;

                    //add all conduit sizes for this standard.
                    if (spacingDataVMs != null)
                    {
                        foreach (var size in spacingDataVMs)
                        {
                            var spacingData = new SpacingDataVM
                            {
                                DiameterDouble = size.NominalDiameter,
                                MinimumHorizontalSpacing = size.NominalDiameter * 12,
                                MinimumVerticalSpacing = 12
                            };
                            spacingMatrixVM.SpacingData.Add(spacingData);
                        }

                        WorksApplication.SettingsViewModel.GlobalSettings.SpacingSettings.Add(conduitType.Name, spacingMatrixVM);
                    }
                }
                else
                {
                    var spacingMatrixVM = WorksApplication.SettingsViewModel.GlobalSettings.SpacingSettings[conduitType.Name];
                    //check if there are new conduit sizes that need to be added.
                    var currentSizes = currentConduitSizes.FirstOrDefault(x => x.Key == standard.Name).Value;
                    if (currentSizes != null)
                    foreach (var conduitSize in currentSizes)
                    {
                        // Diameters are compared after rounding to 7 decimals so tiny
                        // floating-point differences do not add a duplicate row; 0.08333333 and
                        // 0.083333334 both round to 0.0833333.
                        if (spacingMatrixVM.SpacingData.FirstOrDefault(x => Math.Round(x.DiameterDouble, 7) == Math.Round(conduitSize.NominalDiameter, 7)) != null) continue;
                        var spacingData = new SpacingDataVM
                        {
                            DiameterDouble = conduitSize.NominalDiameter,
                            MinimumHorizontalSpacing = conduitSize.NominalDiameter * 12,
                            MinimumVerticalSpacing = 12
                        };

                        spacingMatrixVM.SpacingData.Add(spacingData);
                    }
                }
            }
            // The combo is refreshed by hand because a Dictionary does not notify bindings when
            // entries are added.
            ConduitTypeComboBox.Items.Refresh();
        }

        /// <summary>
        /// Shows the spacing rows of the chosen conduit type in SpacingMatrixDataGrid when that
        /// type has a matrix. With ApplyConuitTypeSpacingToAllTypes set, the chosen type is also
        /// recorded as DefaultSpacingConuitType. A null selection or an unknown type changes
        /// nothing.
        /// </summary>
        private void ConduitTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedConduitName = ConduitTypeComboBox.SelectedValue?.ToString();
            var configurationData = WorksApplication.SettingsViewModel.GlobalSettings.SpacingSettings;
            if (selectedConduitName != null && WorksApplication.SettingsViewModel.GlobalSettings.SpacingSettings.ContainsKey(selectedConduitName) && configurationData != null)
            {
                if (WorksApplication.SettingsViewModel.GlobalSettings.ApplyConuitTypeSpacingToAllTypes)
                {
                    WorksApplication.SettingsViewModel.GlobalSettings.DefaultSpacingConuitType = selectedConduitName;
                }
                SpacingMatrixDataGrid.ItemsSource = configurationData[selectedConduitName].SpacingData;
            }
        }

        /// <summary>
        /// Lists each conduit family type that has at least one present bend offset, once each and
        /// sorted: present offsets of types B, A and B give A, B. The stored type is then selected
        /// when there is one, otherwise the first item.
        /// </summary>
        private void PopulateConduitTypes()
        {
            cmbConduitType.Items.Clear();

            foreach (var offset in WorksApplication.SettingsViewModel.GlobalSettings.BendOffsets.Where(x => x.Present).GroupBy(x => x.FamilyType).Select(grp => grp.First()).OrderBy(x => x.FamilyType))
            {
                cmbConduitType.Items.Add(offset.FamilyType);
            }

            if (cmbConduitType.Items.Count > 0)
            {
                cmbConduitType.SelectedItem = WorksApplication.SettingsViewModel.GlobalSettings.SelectedBendOptionsConduitType ?? cmbConduitType.Items[0];
            }
        }

        /// <summary>
        /// Bend values are held in feet. Imperial shows inches as fractions at the chosen rounding,
        /// and Metric shows rounded millimetres. For example, an offset of 0.03125 becomes 0.375
        /// inches, or 0.03125 × 12 × 25.4 = 9.525, shown as 10mm. Any other ProjStandard value
        /// leaves the display strings unchanged.
        /// </summary>
        private void UpdateBendOffsets()
        {
            foreach (var offset in WorksApplication.SettingsViewModel.GlobalSettings.BendOffsets)
            {
                if (WorksApplication.SettingsViewModel.GlobalSettings.ProjStandard == "Imperial")
                {
                    offset.ConduitSizeDisplay = Utilities.ConvertToFraction((offset.ConduitSize * 12).ToString(), WorksApplication.SettingsViewModel.GlobalSettings.Rounding);
                    offset.OffsetDisplay = Utilities.ConvertToFraction((offset.Offset * 12).ToString(), WorksApplication.SettingsViewModel.GlobalSettings.Rounding);
                    offset.MinLengthDisplay = Utilities.ConvertToFraction((offset.MinLength * 12).ToString(), WorksApplication.SettingsViewModel.GlobalSettings.Rounding);
                }

                if (WorksApplication.SettingsViewModel.GlobalSettings.ProjStandard == "Metric")
                {
                    string metric = Math.Round((offset.ConduitSize * 12 * 25.4)).ToString();
                    offset.ConduitSizeDisplay = metric + "mm";
                    metric = Math.Round((offset.Offset * 12 * 25.4)).ToString();
                    offset.OffsetDisplay = metric + "mm";
                    metric = Math.Round((offset.MinLength * 12 * 25.4)).ToString();
                    offset.MinLengthDisplay = metric + "mm";
                }
            }
        }

        /// <summary>
        /// On mouse down, a cell that is not being edited is focused and selected so the click
        /// lands on that cell; a cell in edit mode is left alone so the click reaches its editor.
        /// </summary>
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            if (cell.IsEditing) return;
            if (!cell.IsFocused) cell.Focus();
            if (!cell.IsSelected) cell.IsSelected = true;
        }

        /// <summary>
        /// Copies the dialog state into GlobalSettings and calls LocalSettings.Save. The default
        /// offset angle is taken from the combo only when none is stored.
        /// </summary>
        private void SaveSettings()
        {
            if (WorksApplication.SettingsViewModel.GlobalSettings.DefaultOffsetAngleData == null && DefaultOffsetAngleComboBox.SelectedItem != null)
            {
                WorksApplication.SettingsViewModel.GlobalSettings.DefaultOffsetAngleData = DefaultOffsetAngleComboBox.SelectedItem as BendAngleData;
            }

            WorksApplication.SettingsViewModel.GlobalSettings.DataParameters = _dataParameters;

            WorksApplication.SettingsViewModel.GlobalSettings.BendOffsets = BendOffsets.ToList();

            WorksApplication.SettingsViewModel.GlobalSettings.DockScale = (Convert.ToDouble(cmbScale.Text.Replace("%", "")) / 100);
            WorksApplication.SettingsViewModel.GlobalSettings.Rounding = GetRoundingDecimal(cmbRounding.Text);
            WorksApplication.SettingsViewModel.GlobalSettings.OverwriteBendSheets = chkOverWriteBendSheets.IsChecked.GetValueOrDefault();
            WorksApplication.SettingsViewModel.GlobalSettings.RelativeRotations = chkRelativeRotations.IsChecked.GetValueOrDefault();
            WorksApplication.SettingsViewModel.LocalSettings.Save();
        }

        /// <summary>
        /// Maps the rounding combo text, written with two apostrophes, to an inch step; for
        /// example, 1/16'' gives 0.0625. Any other text falls back to 0.125.
        /// </summary>
        private decimal GetRoundingDecimal(string rounding)
        {
            if (rounding == "1/4''") return (decimal)0.25;
            if (rounding == "1/8''") return (decimal)0.125;
            if (rounding == "1/16''") return (decimal)0.0625;
            if (rounding == "1/32''") return (decimal)0.03125;
            return (decimal)0.125;
        }

        /// <summary>
        /// Inverse of GetRoundingDecimal; values other than the four steps display as 1/8''.
        /// </summary>
        private string GetRoundingString(decimal rounding)
        {
            if (rounding == (decimal)0.25) return "1/4''";
            if (rounding == (decimal)0.125) return "1/8''";
            if (rounding == (decimal)0.0625) return "1/16''";
            if (rounding == (decimal)0.03125) return "1/32''";
            return "1/8''";
        }

        /// <summary>
        /// Loads GlobalSettings into the window's own controls. The data parameter list is refilled
        /// with the same objects, the bend table is rebuilt and filtered by conduit type, the
        /// display strings are recomputed, and the rounding, check boxes and scale are set.
        /// </summary>
        public void ReadSettings()
        {
            _dataParameters.Clear();
            foreach (DataParameter dp in WorksApplication.SettingsViewModel.GlobalSettings.DataParameters)
            {
                _dataParameters.Add(dp);
            }
            grdDataParameters.ItemsSource = _dataParameters;


            BendOffsets = new ObservableCollection<BendOffset>(WorksApplication.SettingsViewModel.GlobalSettings.BendOffsets);
            grdBendTable.ItemsSource = BendOffsets;

            // The filter is evaluated at once. While no conduit type is selected,
            // BendOffset_Filter hides every row; PopulateConduitTypes then selects one.
            grdBendTable.Items.Filter = BendOffset_Filter;

            PopulateConduitTypes();
            // The display strings are computed after the table is rebound, from the numeric values
            // in feet.
            UpdateBendOffsets();

            cmbRounding.Text = GetRoundingString(WorksApplication.SettingsViewModel.GlobalSettings.Rounding);
            chkOverWriteBendSheets.IsChecked = WorksApplication.SettingsViewModel.GlobalSettings.OverwriteBendSheets;
            chkRelativeRotations.IsChecked = WorksApplication.SettingsViewModel.GlobalSettings.RelativeRotations;
            // The scale is formatted with the invariant culture, so 1.125 shows as 112.5% and 0.85
            // as 85%.
            cmbScale.Text = (WorksApplication.SettingsViewModel.GlobalSettings.DockScale * 100).ToString("0.#", CultureInfo.InvariantCulture) + "%";

            SetParameterPaths();
        }

        /// <summary>
        /// Sets the disposed flag on the first call, and later calls do nothing. No resources are
        /// released here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!this.disposedValue)
            {
                this.disposedValue = true;
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        bool disposedValue = false; // To detect redundant calls

        /// <summary>
        /// Opens the clicked link through the shell and marks the event handled so the window
        /// itself does not navigate.
        /// </summary>
        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        /// <summary>
        /// Removes the row whose delete button was clicked, found through the button's DataContext,
        /// and refreshes the grid.
        /// </summary>
        private void btnDeleteDataParameter_Click(object sender, RoutedEventArgs e)
        {
            var row = (sender as FrameworkElement).DataContext as DataParameter;
            this._dataParameters.Remove(row);
            this.selectedRow = null;
            this.grdDataParameters.Items.Refresh();
        }
        /// <summary>
        /// Adds a data parameter when the value box is not empty and no existing entry has the same
        /// Value (case-sensitive); the column header may be empty. A duplicate is ignored without a
        /// message, and the text boxes keep their contents.
        /// </summary>
        private void btnAddDataParameter_Click(object sender, RoutedEventArgs e)
        {
            if (this.txtDataParameter.Text.Length > 0)
            {
                if (this._dataParameters.Where(x => x.Value == this.txtDataParameter.Text).Count() == 0)
                {
                    this._dataParameters.Add(new DataParameter() { Value = this.txtDataParameter.Text, ColumnHeader = this.txtColumnName.Text });
                    this.txtDataParameter.Text = string.Empty;
                    this.txtColumnName.Text = string.Empty;
                    this.selectedRow = null;
                }
            }
        }
        /// <summary>
        /// Takes the row of the first selected cell and swaps it with the one above; for example,
        /// X, Y, Z with Y selected becomes Y, X, Z. The top row stays where it is.
        /// </summary>
        private void btnDataUp_Click(object sender, RoutedEventArgs e)
        {
            if (grdDataParameters.SelectedCells.Count == 0) return;
            this.selectedRow = (DataParameter)grdDataParameters.SelectedCells[0].Item;
            if (this.selectedRow == null) return;
            var index = this._dataParameters.IndexOf(this.selectedRow);
            if (index > 0)
                this._dataParameters.Move(index, index - 1);
        }
        /// <summary>
        /// Moves the row of the first selected cell down one place; the last row and rows not in
        /// the list stay where they are.
        /// </summary>
        private void btnDataDown_Click(object sender, RoutedEventArgs e)
        {
            if (grdDataParameters.SelectedCells.Count == 0) return;
            this.selectedRow = (DataParameter)grdDataParameters.SelectedCells[0].Item;
            if (this.selectedRow == null) return;
            var index = this._dataParameters.IndexOf(this.selectedRow);
            if (index != -1 && index < (this._dataParameters.Count - 1))
                this._dataParameters.Move(index, index + 1);
        }
        /// <summary>
        /// Turns a typed offset or minimum length into feet. Columns are identified by display
        /// position: 2 for offset and 3 for minimum length. The characters m, double quote and
        /// apostrophe are stripped, fractions and spaces are refused, and the sign is split off
        /// before parsing. Imperial input is inches divided by 12; metric input is millimetres
        /// divided by 25.4 and then 12. For example, imperial -1.25 stores about -0.1041667, and
        /// metric 40 stores about 0.131234 with the text 40mm.
        /// </summary>
        private void grdBendTable_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            TextBox t = e.EditingElement as TextBox;
            BendOffset offset = e.EditingElement.DataContext as BendOffset;

            string newValue = t.Text.ToString().Replace("m", "").Replace("\"", "").Replace("'", "");

            // Empty input becomes 0, which also keeps the Substring(0, 1) sign check below from
            // failing on an empty string.
            if (String.IsNullOrEmpty(newValue)) newValue = "0";

            int colIndex = -1;
            colIndex = e.Column.DisplayIndex;

            // The checks use DisplayIndex, so reordering the grid's columns changes which column
            // these tests apply to.
            if (colIndex == 2)
            {
                if (newValue.Contains("/") || newValue.Contains(" "))
                {
                    if (WorksApplication.SettingsViewModel.GlobalSettings.ProjStandard == "Imperial")
                    {
                        MessageBox.Show("Enter offset values in a decimal format.  Ex: 0.375\" or -1.25\"", ApplicationData.APPNAME);
                    }
                    else
                    {
                        MessageBox.Show("Enter offset values in a decimal format.  Ex: 20mm or -40mm", ApplicationData.APPNAME);
                    }
                    return;
                }
            }

            if (colIndex == 3)
            {
                if (newValue.Contains("/") || newValue.Contains(" "))
                {
                    if (WorksApplication.SettingsViewModel.GlobalSettings.ProjStandard == "Imperial")
                    {
                        MessageBox.Show("Enter length values in a decimal format.  Ex: 0.375\" or 1.25\"", ApplicationData.APPNAME);
                    }
                    else
                    {
                        MessageBox.Show("Enter length values in a decimal format.  Ex: 20mm or 40mm", ApplicationData.APPNAME);

                    }
                    return;
                }
            }

            // The sign is restored only for the offset column, so -2 typed as a minimum length is
            // stored as a positive value.
            bool isNegative = false;
            if ((newValue.Substring(0, 1) == "-"))
            {
                isNegative = true;
                newValue = newValue.Substring(1, newValue.Length - 1);
            }

            // Text that still does not parse leaves the stored value unchanged and the edited text
            // as typed.
            if (!double.TryParse(newValue, out double newValueDouble)) return;

            if (WorksApplication.SettingsViewModel.GlobalSettings.ProjStandard == "Imperial")
            {
                newValue = Utilities.ConvertToFraction(newValue, WorksApplication.SettingsViewModel.GlobalSettings.Rounding);
                newValueDouble = (newValueDouble / 12);
            }
            else
            {
                // The metric text keeps the first run of digits followed by mm, so 40 shows as
                // 40mm.
                newValue = Regex.Match(newValue, @"\d+").Value + "mm";
                newValueDouble = (newValueDouble / 25.4) / 12;
            }

            if (isNegative && colIndex == 2)
            {
                newValue = "-" + newValue;
                newValueDouble = -newValueDouble;
            }

            t.Text = newValue;

            if (colIndex == 2)
            {
                offset.Offset = newValueDouble;
            }

            if (colIndex == 3)
            {
                offset.MinLength = newValueDouble;
            }
        }

        /// <summary>
        /// Editing the first column clears Identifier on every other data parameter, so at most the
        /// edited row keeps it. The grid is refreshed once the row has left edit mode.
        /// </summary>
        private void grdDataParameters_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            if (e.Column == null) return;
            if (e.Column.DisplayIndex == 0)
            {
                DataParameter r = e.Row.Item as DataParameter;

                foreach (DataParameter d in this._dataParameters)
                {
                    if (d != r) d.Identifier = false;
                }
            }

            if (!e.Row.IsEditing) grdDataParameters.Items.Refresh();
        }

        /// <summary>
        /// Re-runs BendOffset_Filter so the bend table shows the new type, then stores the choice
        /// as SelectedBendOptionsConduitType, which PopulateConduitTypes selects on the next load.
        /// </summary>
        private void cmbConduitType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (grdBendTable.ItemsSource != null) CollectionViewSource.GetDefaultView(grdBendTable.ItemsSource).Refresh();

            if (cmbConduitType.Items.Count > 0)
            {
                WorksApplication.SettingsViewModel.GlobalSettings.SelectedBendOptionsConduitType = cmbConduitType.SelectedItem?.ToString();
            }
        }

        /// <summary>
        /// Shows a bend offset only when its FamilyType equals the selected conduit type text. With
        /// no selection, or an item that is not a BendOffset, it returns false.
        /// </summary>
        private bool BendOffset_Filter(object sender)
        {
            var offset = sender as BendOffset;

            if (cmbConduitType.SelectedItem == null) return false;
            var conduitType = cmbConduitType.SelectedItem.ToString();
            return offset?.FamilyType == conduitType;
        }

        private void btnDataPath_Click(object sender, RoutedEventArgs e)
        {
            var frmStringValue = new frmStringValue("Data Path Parameter",
              "The path of the bend files can be written to a parameter on the conduit run and elements.  Enter the name of the parameter.", "sheetpath");
            frmStringValue.Owner = this;
            frmStringValue.ShowDialog();
        }

        /// <summary>
        /// Zips the application's version directory to the path from the save dialog and reports
        /// the result. Any exception, including one from an existing file at that path, is shown as
        /// a settings error.
        /// </summary>
        private void btnDiagnosticsPackage_Click(object sender, RoutedEventArgs e)
        {
            var saveFileDialog1 = new SaveFileDialog
            {
                Filter = "Zip Files (*.zip)|*.zip",
                FilterIndex = 1,
                FileName = "Conduit Studio Diagnostics Package",
                RestoreDirectory = true
            };

            saveFileDialog1.ShowDialog();

            if (saveFileDialog1.FileName == "") return;
            var outputFilePath = saveFileDialog1.FileName;

            try
            {
                LogManager.Logger.Info("Releasing file for diagnostics package.");
                System.IO.Compression.ZipFile.CreateFromDirectory(LocalFilePaths.VERSIONDIRECTORY, outputFilePath);
                LogManager.Logger.Info("Diagnostics Package Created: " + outputFilePath);
                MessageBox.Show("Diagnostics Package Created: " + outputFilePath);
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Settings Error: " + ex.Message, ApplicationData.APPNAME);
            }
        }

        /// <summary>
        /// Variant of the deactivate handler that does nothing unless the application is licensed
        /// and uses a fixed caption for its confirmation and success boxes.
        /// </summary>
        private void btnDeactivateLicense_Click(object sender, RoutedEventArgs e)
        {
            if (!WorksApplication.LicenseManager.ApplicationIsLicensed) return;
            if (MessageBox.Show("Are you sure you want to deactivate the software license on this computer?", "Conduit Studio", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes) return;

            if (WorksApplication.LicenseManager.DeactivateLicense(out var error))
            {
                MessageBox.Show("The license was successfully deactivated.", "Conduit Studio", MessageBoxButton.OK, MessageBoxImage.Information);
                Close();
            }
            else
            {
                MessageBox.Show("There was a problem deactivating the license.  Please make sure you have an internet connection and try again.  If the issue persists, contact Contoso for assistance.\nError: " + error, ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// When a mapping row's target changes, preselects a parameter for the required labels Run
        /// ID*, Equipment Origin* and Equipment Destination* so required fields left unmapped still
        /// get one. The ParameterComboBox is found by a depth-first search of the whole DataGrid,
        /// which takes the first combo with that name.
        /// </summary>
        private void MappingTargetComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var cb = sender as ComboBox;
            var cell = FindVisualParent<DataGridCell>(cb);
            if (cell == null) return;
            var dc = cell.DataContext as Mapping;
            if (dc == null) return;

            var mappingLabel = dc.MappingLabel;

            // Find the parameter combo box corresponding to the target control
            var dg = FindVisualParent<DataGrid>(cb);
            var pcb = FindVisualChildWithName<ComboBox>(dg, "ParameterComboBox");
            if (pcb == null) return;

            if (WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm != null)
            {
                // Select a parameter by default for required selections so if they forget to map, parameters will be correct
                switch (mappingLabel)
                {
                    // Takes the first RunId name that also appears in ParameterNames, skipping
                    // names missing from it. If that name is not in the combo, or the combo
                    // already has a non-empty selection, nothing is chosen. For RunId names P1, P2
                    // where only P2 is known, P2 is selected when the combo holds it and is empty.
                    case "Run ID*":
                        if (WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm.SelectedParametersRunId.Count > 0)
                        {
                            foreach (var setupParameter in WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm.SelectedParametersRunId)
                            {
                                var parameterName = WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm.ParameterNames.FirstOrDefault(x => x == setupParameter);
                                if (string.IsNullOrEmpty(parameterName)) continue;
                                if (!pcb.Items.Contains(parameterName) ||
                                    (pcb.SelectedItem != null && !string.IsNullOrEmpty(pcb.SelectedItem.ToString()))) break;
                                pcb.SelectedItem = parameterName;
                                break;
                            }
                        }

                        break;
                    // Same selection rule as the Run ID case, using the From list.
                    case "Equipment Origin*":
                        if (WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm.SelectedParametersFrom.Count > 0)
                        {
                            foreach (var setupParameter in WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm.SelectedParametersFrom)
                            {
                                var parameterName = WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm.ParameterNames.FirstOrDefault(x => x == setupParameter);
                                if (string.IsNullOrEmpty(parameterName)) continue;
                                if (!pcb.Items.Contains(parameterName) ||
                                    (pcb.SelectedItem != null && !string.IsNullOrEmpty(pcb.SelectedItem.ToString()))) break;
                                pcb.SelectedItem = parameterName;
                                break;
                            }
                        }
                        break;
                    // Same selection rule as the Run ID case, using the To list.
                    case "Equipment Destination*":
                        if (WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm.SelectedParametersTo.Count > 0)
                        {
                            foreach (var setupParameter in WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm.SelectedParametersTo)
                            {
                                var parameterName = WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm.ParameterNames.FirstOrDefault(x => x == setupParameter);
                                if (string.IsNullOrEmpty(parameterName)) continue;
                                if (!pcb.Items.Contains(parameterName) ||
                                    (pcb.SelectedItem != null && !string.IsNullOrEmpty(pcb.SelectedItem.ToString()))) break;
                                pcb.SelectedItem = parameterName;
                                break;
                            }
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Walks up the visual tree starting at obj itself and returns the first element of type T,
        /// or null after the root.
        /// </summary>
        T FindVisualParent<T>(DependencyObject obj) where T : DependencyObject
        {
            while (obj != null)
            {
                if (obj is T)
                    return obj as T;

                obj = VisualTreeHelper.GetParent(obj);
            }
            return default(T);
        }
        /// <summary>
        /// Depth-first, pre-order search of obj's descendants (obj itself is not tested) for the
        /// first T whose FrameworkElement Name equals name; returns null when none is found.
        /// </summary>
        T FindVisualChildWithName<T>(DependencyObject obj, string name) where T : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);

                if (child is T)
                {
                    if ((child as FrameworkElement)?.Name == name)
                    {
                        return (T)child;
                    }
                }

                var childItem = FindVisualChildWithName<T>(child, name);
                if (childItem != null) return childItem;
            }
            return default(T);
        }

        /// <summary>
        /// Lists the distinct available parameter names for the sheet path combo, in first-seen
        /// order, and selects the stored SheetMapPath.
        /// </summary>
        private void SetParameterPaths()
        {
            var parameters = new List<string>();
            foreach (var p in WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParameters)
            {
                AddUniqueParameter(parameters, p);
            }

            parameterPathCmb.ItemsSource = parameters;

            parameterPathCmb.SelectedItem = WorksApplication.SettingsViewModel.GlobalSettings.SheetMapPath;
        }

        /// <summary>
        /// Writes the chosen name back to SheetMapPath.
        /// </summary>
        private void parameterPathCmb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            WorksApplication.SettingsViewModel.GlobalSettings.SheetMapPath = parameterPathCmb.SelectedItem.ToString();
        }

        /// <summary>
        /// A change that only removes a selection, such as setting SelectedValue to null, loads
        /// nothing. Otherwise the configurator model is built on first use before the configuration
        /// is loaded into it.
        /// </summary>
        private void ConfigurationCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.AddedItems.Count > 0)
            {
                if (WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm == null) DefineImportConfigurationModel();
                EditFeederConfigurationButton_Click();
            }
        }

        private void ButtonAddConduitClick(object sender, RoutedEventArgs e)
        {
            ButtonAddSelectedParameterToCollection("Conduit");
        }

        private void ButtonRemoveConduitClick(object sender, RoutedEventArgs e)
        {
            ButtonRemoveSelectedParameterFromCollection("Conduit");
        }

        /// <summary>
        /// When a template path is already stored, the configuration is loaded first, then a new
        /// workbook is picked. SelectedFeederConfiguration must not be null here.
        /// </summary>
        private void ChooseFileButton_Click(object sender, RoutedEventArgs e)
        {
            if (WorksApplication.SettingsViewModel.GlobalSettings.SelectedFeederConfiguration.ExcelTemplateFilePath != null) EditFeederConfigurationButton_Click();
            SelectExcelFile();
        }
        /// <summary>
        /// Returns the picked workbook path, or an empty string when the picker is cancelled.
        /// </summary>
        private static string GetExcelFile()
        {
            var dlg = new OpenFileDialog
            {
                Title = "Select Feeder Schedule Workbook",
                Filter = "Excel Worksheets|*.xlsx|All Files|*.*",
                FilterIndex = 0,
            };

            var result = dlg.ShowDialog();
            if (result == true) return dlg.FileName;
            return string.Empty;
        }

        /// <summary>
        /// Stores the picked workbook on the configurator and the selected configuration, rebuilds
        /// the configurator and loads the configuration into it. A cancelled picker changes
        /// nothing, and errors are shown with the file name.
        /// </summary>
        private void SelectExcelFile()
        {
            var dlg = new OpenFileDialog
            {
                Title = "Select Feeder Schedule Workbook",
                Filter = "Excel Worksheets|*.xlsx|All Files|*.*",
                FilterIndex = 0,
            };

            var result = dlg.ShowDialog();
            if (result != true) return;

            try
            {
                WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm.ExcelFilePath = dlg.FileName;
                WorksApplication.SettingsViewModel.GlobalSettings.SelectedFeederConfiguration.ExcelTemplateFilePath = dlg.FileName;
                DefineImportConfigurationModel();
                EditFeederConfigurationButton_Click();
            }
            catch (Exception error)
            {
                MessageBox.Show(string.Format("Error reading file {0}: {1}", dlg.FileName, error.Message), Title);
            }
        }

        /// <summary>
        /// Creates a configuration after the name dialog is accepted. It asks for a template
        /// workbook (an empty path if cancelled), builds the configurator, adds and selects the
        /// configuration, and enables the configuration controls. The rename, duplicate and delete
        /// buttons are not switched on here.
        /// </summary>
        private void NewConfigurationButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new FeederConfigurationNameDialog();
            var result = dialog.ShowDialog();
            if (!result.GetValueOrDefault()) return;
            var excelImportConfiguration = new ExcelImportConfiguration(dialog.txtFeederConfigurationName.Text);
            string excelFile = GetExcelFile();
            excelImportConfiguration.ExcelTemplateFilePath = excelFile;
            DefineImportConfigurationModel();
            WorksApplication.SettingsViewModel.GlobalSettings.FeederConfigurations.Add(excelImportConfiguration);
            WorksApplication.SettingsViewModel.GlobalSettings.SelectedFeederConfiguration = excelImportConfiguration;
            ConfigurationCombobox.IsEnabled = true;
            ChooseFileButton.IsEnabled = true;
            WorksheetSettingsGrid.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Renames the selected configuration when the name dialog is accepted; no name check is
        /// made here.
        /// </summary>
        private void RenameConfigurationButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new FeederConfigurationNameDialog { Rename = true };
            var result = dialog.ShowDialog();
            if (result.GetValueOrDefault())
            {
                WorksApplication.SettingsViewModel.GlobalSettings.SelectedFeederConfiguration.Name = dialog.txtFeederConfigurationName.Text;
            }
        }

        /// <summary>
        /// Adds the result of Duplicate on the selected configuration and selects the copy.
        /// </summary>
        private void DuplicateConfigurationButton_Click(object sender, RoutedEventArgs e)
        {
            var duplicateConfiguration = WorksApplication.SettingsViewModel.GlobalSettings.SelectedFeederConfiguration.Duplicate();

            WorksApplication.SettingsViewModel.GlobalSettings.FeederConfigurations.Add(duplicateConfiguration);
            WorksApplication.SettingsViewModel.GlobalSettings.SelectedFeederConfiguration = duplicateConfiguration;
        }

        /// <summary>
        /// Removes the configuration shown in the combo. The combo selection is cleared first and
        /// the configurator dropped. If others remain, the first one is selected and loaded, which
        /// needs ImportConfiguratorVm to be non-null by then. When none remain, the selections and
        /// the schematic project's configuration are cleared and the configuration controls
        /// disabled and hidden.
        /// </summary>
        private void DeleteFeederConfigurationButton_Click(object sender, RoutedEventArgs e)
        {
            var currentConfiguration = ConfigurationCombobox.SelectedValue as ExcelImportConfiguration;
            if (currentConfiguration != null)
            {
                ConfigurationCombobox.SelectedValue = null;
                WorksApplication.SettingsViewModel.GlobalSettings.FeederConfigurations.Remove(currentConfiguration);
                WorksApplication.SettingsViewModel.GlobalSettings.ImportConfiguratorVm = null;
                if (WorksApplication.SettingsViewModel.GlobalSettings.FeederConfigurations.Count > 0)
                {
                    WorksApplication.SettingsViewModel.GlobalSettings.SelectedFeederConfiguration = WorksApplication.SettingsViewModel.GlobalSettings.FeederConfigurations[0];
                    ChooseFileButton.IsEnabled = true;
                    ConfigurationCombobox.IsEnabled = true;
                    EditFeederConfigurationButton_Click();
                }
                else
                {
                    WorksApplication.SettingsViewModel.GlobalSettings.SelectedFeederConfiguration = null;
                    WorksApplication.SettingsViewModel.GlobalSettings.ActiveSchematicFeederConfiguration = null;
                    WorksApplication.SchematicControl.Project.SetConfiguration(null);
                    ChooseFileButton.IsEnabled = false;
                    ConfigurationCombobox.IsEnabled = false;
                    WorksheetSettingsGrid.Visibility = Visibility.Collapsed;
                    MappingDataGrid.Visibility = Visibility.Collapsed;
                    ExcelFileNameLabel.Text = "";
                }
            }
        }

        /// <summary>
        /// The mapping grid becomes visible once a worksheet is chosen; clearing the worksheet does
        /// not hide it again.
        /// </summary>
        private void CurrentWorksheetNameCombobox_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (CurrentWorksheetNameCombobox.SelectedIndex != -1)
            {
                MappingDataGrid.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Replaces the current settings with a JSON file; an empty file name or an empty file ends
        /// the import. After deserializing, the cleanup, offset and schematic parameter choices are
        /// matched by name to this document's parameters, and the settings are saved and written to
        /// the document. The window then closes with RestartDialog set, so SetupDialog_OnClosed
        /// opens a fresh dialog.
        /// </summary>
        private void ImportSettingsButton_OnClick(object sender, RoutedEventArgs e)
        {
            var opnFileDialog = new System.Windows.Forms.OpenFileDialog();
            opnFileDialog.Filter = "JSON Files|*.json";
            opnFileDialog.ShowDialog();
            if (opnFileDialog.FileName == "") return;
            var json = System.IO.File.ReadAllText(opnFileDialog.FileName);
            if (string.IsNullOrEmpty(json)) return;

            // Deserialize
            var importedSettings = JsonConvert.DeserializeObject<GlobalSettings>(json);

            // The imported object becomes the live settings; from here on GlobalSettings refers to
            // it.
            WorksApplication.SettingsViewModel.GlobalSettings = importedSettings;
            _dataParameters = WorksApplication.SettingsViewModel.GlobalSettings.DataParameters;

            // Get a list of the current global settings selected parameters and clear the collection
            List<SetupParameter> selectedParameters = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParameters.ToList();
            WorksApplication.SettingsViewModel.GlobalSettings.SelectedParameters.Clear();

            // Loop through the list and add any parameters that exist in both the current global settings selected parameters and available Revit parameters
            if (selectedParameters.Count > 0)
            {
                foreach (var parameter in selectedParameters)
                {
                    var availableParameter = WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParameters.FirstOrDefault(x => x.Name == parameter.Name);
                    if (availableParameter != null)
                        WorksApplication.SettingsViewModel.GlobalSettings.SelectedParameters.Add(availableParameter);
                }
            }

            // Defaults
            if (WorksApplication.SettingsViewModel.GlobalSettings.OffsetIdParameter != null)
            {
                // FindByName picks the combo item with the same parameter name, so the combo
                // selects this document's instance.
                OffsetParameterComboBox.SelectedValue = OffsetParameterComboBox.Items.FindByName(WorksApplication.SettingsViewModel.GlobalSettings.OffsetIdParameter.Name);
            }

            if (WorksApplication.SettingsViewModel.GlobalSettings.OffsetRiseParameter != null)
            {
                RiseParameterComboBox.SelectedValue = RiseParameterComboBox.Items.FindByName(WorksApplication.SettingsViewModel.GlobalSettings.OffsetRiseParameter.Name);
            }

            if (WorksApplication.SettingsViewModel.GlobalSettings.OffsetRunParameter != null)
            {
                RunParameterComboBox.SelectedValue = RunParameterComboBox.Items.FindByName(WorksApplication.SettingsViewModel.GlobalSettings.OffsetRunParameter.Name);
            }

            if (WorksApplication.SettingsViewModel.GlobalSettings.OffsetLengthParameter != null)
            {
                LengthParameterComboBox.SelectedValue = LengthParameterComboBox.Items.FindByName(WorksApplication.SettingsViewModel.GlobalSettings.OffsetLengthParameter.Name);
            }

            if (WorksApplication.SettingsViewModel.GlobalSettings.OffsetRotationalAngleParameter != null)
            {
                RotationAngleParameterComboBox.SelectedValue = RotationAngleParameterComboBox.Items.FindByName(WorksApplication.SettingsViewModel.GlobalSettings.OffsetRotationalAngleParameter.Name);
            }


            if (WorksApplication.SettingsViewModel.GlobalSettings.OffsetBendSummaryParameter != null)
            {
                BendSummaryParameterComboBox.SelectedValue = BendSummaryParameterComboBox.Items.FindByName(WorksApplication.SettingsViewModel.GlobalSettings.OffsetBendSummaryParameter.Name);
            }

            if (WorksApplication.SettingsViewModel.GlobalSettings.JunctionNameParameter != null)
            {
                JunctionNameParameterComboBox.SelectedValue = JunctionNameParameterComboBox.Items.FindByName(WorksApplication.SettingsViewModel.GlobalSettings.JunctionNameParameter.Name);
            }
            // The schematic selections are matched against AvailableParametersSchematic the same
            // way as the cleanup list.
            var refreshedAvailableParameters = WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic;
            RefreshParameterCollection(WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersPanel, refreshedAvailableParameters);
            RefreshParameterCollection(WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersFrom, refreshedAvailableParameters);
            RefreshParameterCollection(WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersTo, refreshedAvailableParameters);
            RefreshParameterCollection(WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersRunId, refreshedAvailableParameters);
            MessageBox.Show("Successfully imported settings. Restarting the settings dialog.");
            RestartDialog = true;
            // SaveSettings copies the dialog's current bend table, data parameters, scale,
            // rounding and check boxes into the imported settings before they are saved.
            SaveSettings();
            DocumentDataManager.Instance.SaveDataToDocument(_document);
            Close();
        }

        /// <summary>
        /// Replaces each entry with the same-named object from availableParameters, keeping the
        /// order and dropping names that are not available. Null or empty collections are left
        /// alone.
        /// </summary>
        private void RefreshParameterCollection(ObservableCollection<SetupParameter> collection,
            ObservableCollection<SetupParameter> availableParameters)
        {
            if (collection == null || collection.Count <= 0) return;
            var tempCollection = collection.ToList();
            collection.Clear();
            foreach (var parameter in tempCollection
                         .Select(parameter => availableParameters
                             .FirstOrDefault(x => x.Name == parameter.Name))
                         .Where(availableParameter => availableParameter != null))
            {
                collection.Add(parameter);
            }
        }

        /// <summary>
        /// Writes the whole GlobalSettings as JSON to a chosen folder, named after the active
        /// document: Tower.rvt gives Tower-settings.json, and an empty PathName gives
        /// -settings.json. An existing file with that name is overwritten, and a cancelled folder
        /// choice writes nothing.
        /// </summary>
        private void ExportSettingsButton_OnClick(object sender, RoutedEventArgs e)
        {
            var json = JsonConvert.SerializeObject(WorksApplication.SettingsViewModel.GlobalSettings);
            var folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            var folderName = string.Empty;
            if (!string.IsNullOrEmpty(json))
            {
                if (folderBrowserDialog.ShowDialog().Equals(System.Windows.Forms.DialogResult.OK))
                {
                    folderName = folderBrowserDialog.SelectedPath;
                }

                if (string.IsNullOrEmpty(folderName)) return;

                var documentName = Path.GetFileNameWithoutExtension(WorksApplication.ActiveRevitDocument.PathName);
                var fileInfo = new FileInfo(Path.Combine(folderName, documentName + "-settings.json"));
                System.IO.File.WriteAllText(fileInfo.FullName, json);
            }
        }

        /// <summary>
        /// Set by the settings import so SetupDialog_OnClosed reopens the dialog instead of
        /// restoring the loaded settings; cleared at the end of OnClosed.
        /// </summary>
        private bool RestartDialog { get; set; }

        /// <summary>
        /// Unless the close came from OK or an import restart, the settings retrieved on load
        /// replace the live settings, undoing edits made in the dialog. Both flags are then reset,
        /// and an import restart runs CommandSetup to open a new dialog on the imported settings.
        /// </summary>
        private void SetupDialog_OnClosed(object sender, EventArgs e)
        {
            if (!IsClosedByOkayButton && !RestartDialog)
            {
                WorksApplication.SettingsViewModel.GlobalSettings = OriginalGlobalSettings;
                OriginalGlobalSettings = null;
            }

            IsClosedByOkayButton = false;

            if (RestartDialog)
            {
                var commandSetup = new CommandSetup();
                commandSetup.ManualExecute();
            }

            RestartDialog = false;
        }

        /// <summary>
        /// Keeps the settings retrieved from the active Revit document as the state
        /// SetupDialog_OnClosed restores when the dialog is closed without OK.
        /// </summary>
        private void SetupDialog_OnLoaded(object sender, RoutedEventArgs e)
        {
            OriginalGlobalSettings = GlobalSettings.Retrieve(WorksApplication.ActiveRevitDocument);
        }
    }
}
