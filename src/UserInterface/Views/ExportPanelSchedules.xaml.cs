/*
 * Dialog where the user chooses, for each panel, whether to export it and which export
 * configuration to use. The constructor builds one PanelExportData row per panel name, defaults
 * each row to the first panel insert with enough circuits, and binds the rows to the grid.
 * Changing a row's export type refilters its options from the insert, schedule or switchboard
 * collections by circuit count, equipment type and phase count. When nothing fits, a message is
 * shown and the combo box reverts to its previous choice. The export button closes the dialog with
 * a true result, after which the caller reads exportData and Folder.
 */
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Schedules.Panel;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
    public partial class ExportPanelSchedules : Window
    {
        /// <summary>
        /// Keyed by panel name; Key is the equipment type compared with "PanelBoard" and
        /// "Switchboard", and Value is "circuits:phases", so "42:3" means 42 circuits and 3 phases.
        /// </summary>
        private Dictionary<string, KeyValuePair<string, string>> panelData { get; set; }
        private List<string> ExportTypeOptions { get; set; }
        private IEnumerable<string> panelNames { get; set; }
        private IEnumerable<string> panelConfigurationNames { get; set; }
        private ObservableCollection<Insert> panelInserts { get; set; }
        private ObservableCollection<Schedule> panelSchedules { get; set; }
        private ObservableCollection<Insert> switchboardSchedules { get; set; }
        public List<PanelExportData> exportData { get; set; }
        private string folder { get; set; }

        public string Folder
        {
            get => folder;
            set
            {
                // Only a changed path rewrites the folder label.
                if (!folder.Equals(value))
                {
                    folder = value;
                    folderLocation.Content = folder;
                }
            }
        }

        public ExportPanelSchedules(Dictionary<string, KeyValuePair<string, string>> panelData,
            IEnumerable<string> panelConfigurationNames,
            ObservableCollection<Insert> panelInserts,
            ObservableCollection<Schedule> panelSchedules,
            ObservableCollection<Insert> switchboardSchedules,
            string folder)
        {
            this.InitializeComponent();
            this.panelData = panelData;
            this.panelNames = panelData.Keys.ToList();
            this.panelConfigurationNames = panelConfigurationNames;
            this.panelInserts = panelInserts;
            this.panelSchedules = panelSchedules;
            this.switchboardSchedules = switchboardSchedules;
            this.folder = folder;
            this.folderLocation.Content = folder;

            this.ExportTypeOptions = new List<string>() { "Panel Insert", "Panel Schedule", "Switchboard Schedule" };

            this.exportData = new List<PanelExportData>();
            foreach (var panelName in panelNames)
            {
                // If the circuit part does not parse, circuitCount stays 0 and every insert
                // qualifies.
                int.TryParse(panelData[panelName].Value.Split(':')[0], out int circuitCount);

                PanelExportData data = new PanelExportData()
                {
                    Export = true,
                    PanelName = panelName,
                    PanelConfigurationName = panelInserts.Where(x => int.Parse(x.NumberOfCircuits) >= circuitCount).FirstOrDefault()?.ExportConfiguration,
                    ConfigurationOptions = new ObservableCollection<string>(panelInserts.Where(x => int.Parse(x.NumberOfCircuits) >= circuitCount).ToDictionary(x => x.ExportConfiguration, x => x.NumberOfCircuits).Keys),
                    PanelConfigurationType = this.ExportTypeOptions[0],
                    PanelInserts = panelInserts,
                    PanelSchedules = panelSchedules,
                    SwitchboardSchedules = switchboardSchedules,
                    ExportTypeOptions = this.ExportTypeOptions
                };

                this.exportData.Add(data);
            }

            // The grid is only bound when there is at least one panel.
            if (this.exportData.Count > 0)
            {
                this.selectedPanelDataGrid.DataContext = this.exportData[0];
                this.selectedPanelDataGrid.ItemsSource = this.exportData;
            }
        }

        private void EditButton_Click(object sender, RoutedEventArgs e)
        {
            new ExportSchedule(panelInserts, panelSchedules, switchboardSchedules, folder).ShowDialog();
        }

        private void exportButton_Click(object sender, RoutedEventArgs e)
        {
            // Export closes the window with a true result; the caller reads exportData afterwards.
            DialogResult = true;
        }

        private void folderButton_Click(object sender, RoutedEventArgs e)
        {
            WinForms.FolderBrowserDialog selectFolder = new WinForms.FolderBrowserDialog();
            if (selectFolder.ShowDialog().Equals(WinForms.DialogResult.OK))
            {
                // Set through the Folder property so the label is refreshed as well.
                this.Folder = selectFolder.SelectedPath;
            }
        }

        private void exportConfigurationTypeComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Refiltering applies to the grid's selected row; with no selection (-1), only the
            // layout refresh runs.
            int selectedIndex = selectedPanelDataGrid.SelectedIndex;
            ComboBox comboBox = sender as ComboBox;
            if (selectedIndex != -1)
            {
                PanelExportData rowData = selectedPanelDataGrid.Items[selectedIndex] as PanelExportData;
                string mainDisplayType = (panelData[rowData.PanelName]).Key;
                int.TryParse((panelData[rowData.PanelName]).Value.Split(':')[0], out int circuitCount);
                // Needs a colon in Value, as in "42:3"; without one, indexing [1] throws.
                int.TryParse((panelData[rowData.PanelName]).Value.Split(':')[1], out int phaseCount);

                IEnumerable<Insert> options;
                switch (comboBox.SelectedValue as string)
                {
                    case "Panel Insert":
                        // Inserts are filtered by circuit count alone, whatever the equipment type
                        // or phase count.
                        options = panelInserts.Where(x => int.Parse(x.NumberOfCircuits) >= circuitCount);
                        if (options.Count() > 0)
                        {
                            rowData.ConfigurationOptions = new ObservableCollection<string>(options.ToDictionary(x => x.ExportConfiguration, x => x.NumberOfCircuits).Keys);
                            rowData.PanelConfigurationName = options.FirstOrDefault().ExportConfiguration;
                        }
                        else
                        {
                            MessageBox.Show($"There were no compatible panel schedules found.\nPlease visit your export settings to define a compatible schedule", ApplicationData.APPNAME);
                            // Restores the previously selected type; setting SelectedIndex raises
                            // this handler again with that old value. It needs a previous
                            // selection in RemovedItems.
                            comboBox.SelectedIndex = comboBox.Items.IndexOf(e.RemovedItems[0]);
                        }
                        break;
                    case "Panel Schedule":
                        // Schedules need at least as many circuits and exactly the same phase
                        // count, so a 30-circuit 3-phase panel accepts a 42-circuit 3-phase
                        // schedule but not a 42-circuit 1-phase one.
                        if (mainDisplayType == "PanelBoard")
                        {
                            var filteredSchedules = panelSchedules.Where(x => int.Parse(x.NumberOfCircuits) >= circuitCount && int.Parse(x.NumberOfPhases) == phaseCount);
                            if (filteredSchedules.Count() > 0)
                            {
                                rowData.ConfigurationOptions = new ObservableCollection<string>(filteredSchedules.ToDictionary(x => x.ExportConfiguration, x => x.NumberOfCircuits).Keys);
                                rowData.PanelConfigurationName = panelSchedules.Where(x => int.Parse(x.NumberOfCircuits) >= circuitCount && int.Parse(x.NumberOfPhases) == phaseCount).FirstOrDefault().ExportConfiguration;
                            }
                            else
                            {
                                MessageBox.Show($"There were no compatible panel schedules found.\nPlease visit your export settings to define a compatible schedule", ApplicationData.APPNAME);
                                comboBox.SelectedIndex = comboBox.Items.IndexOf(e.RemovedItems[0]);
                            }
                        }
                        else
                        {
                            MessageBox.Show($"Panel schedules are only compatible with Panel Boards.\n The selected equipment type is: " + mainDisplayType, ApplicationData.APPNAME);
                            comboBox.SelectedIndex = comboBox.Items.IndexOf(e.RemovedItems[0]);
                        }
                        break;
                    case "Switchboard Schedule":
                        // Switchboard schedules are filtered by circuit count only, and only for
                        // Switchboard equipment.
                        if (mainDisplayType == "Switchboard")
                        {
                            options = switchboardSchedules.Where(x => int.Parse(x.NumberOfCircuits) >= circuitCount);
                            if (options.Count() > 0)
                            {
                                rowData.ConfigurationOptions = new ObservableCollection<string>(options.ToDictionary(x => x.ExportConfiguration, x => x.NumberOfCircuits).Keys);
                                rowData.PanelConfigurationName = switchboardSchedules.Where(x => int.Parse(x.NumberOfCircuits) >= circuitCount).FirstOrDefault().ExportConfiguration;
                            }
                            else
                            {
                                MessageBox.Show($"There were no compatible panel schedules found.\nPlease visit your export settings to define a compatible schedule", ApplicationData.APPNAME);
                                comboBox.SelectedIndex = comboBox.Items.IndexOf(e.RemovedItems[0]);
                            }
                        }
                        else
                        {
                            MessageBox.Show($"Switchboard schedules are only compatible with Switchboard Boards.\n The selected equipment type is: " + mainDisplayType, ApplicationData.APPNAME);
                            comboBox.SelectedIndex = comboBox.Items.IndexOf(e.RemovedItems[0]);
                        }
                        break;
                    default:
                        break;  
                }
            }

            // Forces the grid to re-measure and redraw after a row's options or selection change.
            this.selectedPanelDataGrid.UpdateLayout();
        }
    }
}
