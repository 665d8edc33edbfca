using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Calrerel.Stratus.Works.Revit.Logging;
using Calrerel.Stratus.Works.Revit.Schedules.Panel;

namespace Calrerel.Stratus.Works.Revit.UserInterface.ViewModels
{
    /// <summary>
    /// Holds the name, file and field mappings for one export configuration;
    /// OtherConfigurationNames must hold every other saved name for the uniqueness check.
    /// </summary>
    public class ExportConfiguratorVM
        : INotifyPropertyChanged
    {
        #region Constants.

        private const string DELIMITER = "^^^";

        #endregion

        #region Fields.

        private ILogger logger;
        private string configurationName;
        private string excelFilePath;

        #endregion

        #region Properties.

        /// <summary>
        /// Indicate whether the configurator view containing this view model is loaded in the UI.
        /// </summary>
        public bool IsViewLoaded { get; set; }

        /// <summary>
        /// Get/set a list of configuration names that does not contain the name used in this view model (used for validation).
        /// </summary>
        public IEnumerable<string> OtherConfigurationNames { get; set; }

        /// <summary>
        /// Get/set the field mappings for Circuit fields.
        /// </summary>
        public IEnumerable<string> CircuitParameters { get; set; }

        /// <summary>
        /// Get/set the field mappings for Panel fields.
        /// </summary>
        public IEnumerable<string> PanelParameters { get; set; }

        /// <summary>
        /// Get/set the mappings specified by the user for export.
        /// </summary>
        public ObservableCollection<FieldMapping> CircuitMappings { get; set; }

        /// <summary>
        /// Get/set the mappings specified by the user for export.
        /// </summary>
        public ObservableCollection<FieldMapping> PanelMappings { get; set; }

        /// <summary>
        /// Get/set the configuration name.
        /// </summary>
        public string ConfigurationName
        {
            // Invalid names still go through; validity only drives IsConfigurationNameValid and
            // IsSaveEnabled.
            get { return configurationName; }
            set
            {
                // Setting the same value raises no notification.
                if (configurationName != value)
                {
                    configurationName = value;
                    // The two derived flags depend on the name, so they are raised too and
                    // bindings on them refresh.
                    OnPropertyChanged(nameof(ConfigurationName));
                    OnPropertyChanged(nameof(IsConfigurationNameValid));
                    OnPropertyChanged(nameof(IsSaveEnabled));
                }
            }
        }

        /// <summary>
        /// Get/set the Excel file path.
        /// </summary>
        public string ExcelFilePath
        {
            get { return excelFilePath; }
            set
            {
                // ExcelFileNameOnly and HasExcelFile derive from the path, so each change raises
                // both as well.
                if (excelFilePath != value)
                {
                    excelFilePath = value;
                    OnPropertyChanged(nameof(ExcelFileNameOnly));
                    OnPropertyChanged(nameof(ExcelFilePath));
                    OnPropertyChanged(nameof(HasExcelFile));
                }
            }
        }

        /// <summary>
        /// Get just the name of the Excel file from the file path.
        /// </summary>
        public string ExcelFileNameOnly
        {
            get
            {
                if (!string.IsNullOrEmpty(excelFilePath))
                {
                    FileInfo fileInfo = new FileInfo(excelFilePath);
                    // A path to a file that does not exist gives an empty name, while HasExcelFile
                    // can still be true.
                    if (fileInfo.Exists)
                    {
                        return fileInfo.Name;
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Indicate whether an Excel file path is specified.
        /// </summary>
        public bool HasExcelFile
        {
            get
            {
                // Only checks for non-empty text, not that the file exists.
                if (!string.IsNullOrEmpty(excelFilePath))
                    return true;

                return false;
            }
        }

        /// <summary>
        /// Indicate whether the configuration name is valid.
        /// </summary>
        public bool IsConfigurationNameValid
        {
            get
            {
                // Contains is case-sensitive for List<string>, so "Panel" and "panel" count as
                // distinct. A null OtherConfigurationNames throws here.
                return !string.IsNullOrWhiteSpace(ConfigurationName)
                    && !OtherConfigurationNames.Contains(ConfigurationName);
            }
        }

        /// <summary>
        /// Indicate whether the save operation is enabled.
        /// </summary>
        public bool IsSaveEnabled
        {
            get
            {
                // The name is the only save condition; mappings and Excel path are not checked.
                if (!IsConfigurationNameValid)
                    return false;

                return true;
            }
        }

        #endregion

        #region Constructors.

        /// <summary>
        /// Constructor using a list of configuration names.
        /// </summary>
        public ExportConfiguratorVM(IEnumerable<string> circuitParameters, IEnumerable<string> panelParameters, 
            ObservableCollection<FieldMapping> circuitMappings, ObservableCollection<FieldMapping> panelMappings, ILogger logger)
        {
            this.logger = logger;
            // Starts empty so the validity check has a list before the caller sets the real names.
            OtherConfigurationNames = new List<string>();

            CircuitParameters = circuitParameters;
            PanelParameters = panelParameters;
            CircuitMappings = circuitMappings;
            PanelMappings = panelMappings;
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null && !string.IsNullOrEmpty(propertyName))
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
