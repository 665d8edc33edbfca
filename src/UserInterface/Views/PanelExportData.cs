/*
 * Row model for one panel in the export grid. Export, PanelConfigurationName,
 * PanelConfigurationType and ConfigurationOptions raise PropertyChanged when set. The grid
 * therefore picks up changes made in code, such as the option list and default name replaced when
 * the export type changes. The other properties are plain and give no notification. Each row also
 * carries the shared insert, schedule and switchboard collections and the list of export types.
 */
using Calrerel.Stratus.Works.Revit.Schedules.Panel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
    public class PanelExportData : INotifyPropertyChanged
    {
        private bool export { get; set; }
        public bool Export
        {
            get => export;
            set
            {
                export = value;
                OnPropertyChanged(nameof(Export));
            }
        }

        public string PanelName { get; set; }

        private string panelConfigurationName { get; set; }
        public string PanelConfigurationName
        {
            get => panelConfigurationName;
            set
            {
                panelConfigurationName = value;
                OnPropertyChanged(nameof(PanelConfigurationName));
            }
        }

        private string panelConfigurationType { get; set; }
        public string PanelConfigurationType
        {
            get => panelConfigurationType;
            set
            {
                panelConfigurationType = value;
                OnPropertyChanged(nameof(PanelConfigurationType));
            }
        }

        public Insert Insert { get; set; }
        public Schedule PanelSchedule { get; set; }
        public Insert SwitchboardSchedule { get; set; }

        private ObservableCollection<string> configurationOptions { get; set; }
        public ObservableCollection<string> ConfigurationOptions
        {
            get => configurationOptions;
            // Replacing the collection notifies the grid here; adding or removing items in the
            // current collection is reported by ObservableCollection itself.
            set
            {
                configurationOptions = value;
                OnPropertyChanged(nameof(ConfigurationOptions));
            }
        }

        public ObservableCollection<Insert> PanelInserts { get; set; }
        public ObservableCollection<Schedule> PanelSchedules { get; set; }
        public ObservableCollection<Insert> SwitchboardSchedules { get; set; }
        public List<string> ExportTypeOptions { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Fires on every set, even when the value is unchanged, and is skipped when there are no
        /// subscribers or the name is empty.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null && !string.IsNullOrEmpty(propertyName))
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
