/*
 * Code-behind for a window that edits an export configuration held by an ExportConfiguratorVM
 * taken from its DataContext. On load it marks the view model as loaded and binds the circuit and
 * panel mapping grids to its collections. Choosing a workbook stores its path on the view model
 * and moves focus to the configuration name box. Any exception raised while setting the path is
 * shown in a message box. The close button returns a true dialog result only when the view model
 * allows saving.
 */
using Microsoft.Win32;
using System.Windows;
using Calrerel.Stratus.Works.Revit.UserInterface.ViewModels;
using Calrerel.Electrical.WPF.Styles.WindowControl.Calrerel;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
    
    public partial class ExportConfigurator : CalrerelWindow
    {
        private ExportConfiguratorVM model;
        /// <summary>
        /// Resolved from DataContext on first use and cached, so DataContext must already hold an
        /// ExportConfiguratorVM when the window loads.
        /// </summary>
        private ExportConfiguratorVM Model
        {
            get
            {
                if (model == null)
                {
                    model = this.DataContext as ExportConfiguratorVM;
                }
                return model;
            }
        }
        public ExportConfigurator()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Model.IsViewLoaded = true;
            this.DataGridCircuitMapping.ItemsSource = Model.CircuitMappings;
            this.DataGridPanelMapping.ItemsSource = Model.PanelMappings;
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            if (Model.IsSaveEnabled)
            {
                this.DialogResult = true;
            }
        }

        private void ChooseFileButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog()
            {
                Title = "Select Panel Schedule Workbook",
                Filter = "Excel Worksheets|*.xlsx|All Files|*.*",
                FilterIndex = 0,
            };

            if (dialog.ShowDialog().GetValueOrDefault())
            {
                try
                {
                    Model.ExcelFilePath = dialog.FileName;
                    this.ConfigurationNameTextBox.Focus();
                }
                catch (System.Exception ex)
                {
                    MessageBox.Show($"Error reading file {dialog.FileName}: {ex.Message}", this.Title);
                }
            }
        }
    }
}
