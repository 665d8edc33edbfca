/*
 * Builds grouped export choices for panel inserts, panel schedules and switchboard schedules, plus
 * a folder path and a choice of which of the three to create. The constructor turns each incoming
 * collection into option objects, one per circuit count (or per circuit and phase pair for panel
 * schedules), each listing the export configurations for that key with the first one preselected.
 * The three Create flags share one private enum field, so exactly one of them reads true at a
 * time. Folder and the flags report changes through PropertyChanged for data binding.
 */
using Calrerel.Stratus.Works.Revit.Schedules.Panel;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace Calrerel.Stratus.Works.Revit.UserInterface.ViewModels
{
    public class ExportScheduleVM : INotifyPropertyChanged
    {
        private string folder;
        /// <summary>
        /// Raises a change notification only when the new path differs from the stored one, so
        /// assigning the same string does nothing.
        /// </summary>
        public string Folder
        {
            get { return folder; }
            set
            {
                if(folder!=value)
                {
                    folder = value;
                    OnPropertyChanged("Folder");
                }
            }
        }

        public ExportScheduleVM(ObservableCollection<Insert> panelInserts, 
            ObservableCollection<Schedule> panelSchedules, 
            ObservableCollection<Insert> switchboardSchedules,
            string folder)
        {
            // Goes through the property, but no handler can be attached yet inside the
            // constructor, so no event fires here.
            Folder = folder;

            //Creating List of panel insert options
            List<InsertOptions> panelInsertOptions = new List<InsertOptions>();
            // OrderBy is stable and ascending, so options come out in ascending circuit order with
            // configurations in input order per count; for example inserts (42,"A"), (24,"B"),
            // (42,"C") give 24:{B} then 42:{A,C}.
            foreach (var panelInsert in panelInserts.OrderBy(i => i.NumberOfCircuits))
            {
                //if the list doesn't have a mathcing option of circuits create one
                if (!panelInsertOptions.Any(i => i.NumberOfCircuits.Equals(panelInsert.NumberOfCircuits)))
                {
                    panelInsertOptions.Add(new InsertOptions()
                    {
                        ExportConfigurations = new List<string>(),
                        NumberOfCircuits = panelInsert.NumberOfCircuits
                    });
                }

                //adding this panel insert to the list of configurations for that number of circuits
                var panelInsertOption = panelInsertOptions.FirstOrDefault(i => i.NumberOfCircuits.Equals(panelInsert.NumberOfCircuits));
                if (panelInsertOption != null)
                {
                    panelInsertOption.ExportConfigurations.Add(panelInsert.ExportConfiguration);
                    // Reassigned on every add, but always to index 0, so the preselected
                    // configuration is the first one added for that count ("A" in the example
                    // above).
                    panelInsertOption.SelectedExportConfiguration = panelInsertOption.ExportConfigurations[0];
                }
            }

            PanelInsertOptions = new ObservableCollection<InsertOptions>(panelInsertOptions);

            //Creating list for panel schedule options
            List<ScheduleOptions> panelScheduleOptions = new List<ScheduleOptions>();
            // The second OrderBy re-sorts the whole sequence and is stable, so the effective order
            // is by phase count first and by circuit count within equal phases.
            foreach (var panelSchedule in panelSchedules.OrderBy(s => s.NumberOfCircuits).OrderBy(s=>s.NumberOfPhases))
            {
                //if the list doesn't have a mathcing option of schedule create one
                if (!panelScheduleOptions.Any(s => s.NumberOfCircuits.Equals(panelSchedule.NumberOfCircuits) && s.NumberOfPhases.Equals(panelSchedule.NumberOfPhases)))
                {
                    panelScheduleOptions.Add(new ScheduleOptions()
                    {
                        ExportConfigurations = new List<string>(),
                        NumberOfCircuits = panelSchedule.NumberOfCircuits,
                        NumberOfPhases = panelSchedule.NumberOfPhases
                    });
                }

                //adding this panel schedule to the list of configurations for that number of circuits and phases
                var panelScheduleOption = panelScheduleOptions.FirstOrDefault(s => s.NumberOfCircuits.Equals(panelSchedule.NumberOfCircuits) && s.NumberOfPhases.Equals(panelSchedule.NumberOfPhases));
                if (panelScheduleOption != null)
                {
                    panelScheduleOption.ExportConfigurations.Add(panelSchedule.ExportConfiguration);
                    panelScheduleOption.SelectedExportConfiguration = panelScheduleOption.ExportConfigurations[0];
                }
            }

            PanelScheduleOptions = new ObservableCollection<ScheduleOptions>(panelScheduleOptions);

            //Creating List of switchboard schedule options
            List<InsertOptions> switchboardScheduleOptions = new List<InsertOptions>();
            // Switchboard schedules arrive as Insert objects and are grouped into InsertOptions by
            // circuit count exactly as panel inserts are.
            foreach (var switchboardSchedule in switchboardSchedules.OrderBy(i => i.NumberOfCircuits))
            {
                //if the list doesn't have a mathcing option of circuits create one
                if (!switchboardScheduleOptions.Any(i => i.NumberOfCircuits.Equals(switchboardSchedule.NumberOfCircuits)))
                {
                    switchboardScheduleOptions.Add(new InsertOptions()
                    {
                        ExportConfigurations = new List<string>(),
                        NumberOfCircuits = switchboardSchedule.NumberOfCircuits
                    });
                }

                //adding this switchboard schedule to the list of configurations for that number of circuits
                var switchboardScheduleOption = switchboardScheduleOptions.FirstOrDefault(i => i.NumberOfCircuits.Equals(switchboardSchedule.NumberOfCircuits));
                if (switchboardScheduleOption != null)
                {
                    switchboardScheduleOption.ExportConfigurations.Add(switchboardSchedule.ExportConfiguration);
                    switchboardScheduleOption.SelectedExportConfiguration = switchboardScheduleOption.ExportConfigurations[0];
                }
            }

            SwitchboardScheduleOptions = new ObservableCollection<InsertOptions>(switchboardScheduleOptions);
        }

        /// <summary>
        /// Holds the single current choice; its default is the first enum member, PanelInsert, so
        /// CreatePanelInserts reads true before any setter runs.
        /// </summary>
        private CreateTypes createType;
        public bool CreatePanelInserts
        {
            get => createType.Equals(CreateTypes.PanelInsert);
            // Any assignment selects panel inserts whatever value is passed; all three names are
            // raised so each bound flag rereads and the previous choice shows false.
            set
            {
                createType = CreateTypes.PanelInsert;
                OnPropertyChanged("CreatePanelInserts");
                OnPropertyChanged("CreatePanelSchedules");
                OnPropertyChanged("CreateSwitchboardSchedules");
            }
        }

        public bool CreatePanelSchedules
        {
            get => createType.Equals(CreateTypes.PanelSchedule);
            // Reads true only while panel schedules are the current choice; setting it switches
            // the shared field and refreshes all three flags.
            set
            {
                createType = CreateTypes.PanelSchedule;
                OnPropertyChanged("CreatePanelInserts");
                OnPropertyChanged("CreatePanelSchedules");
                OnPropertyChanged("CreateSwitchboardSchedules");
            }
        }

        public bool CreateSwitchboardSchedules
        {
            // Reads true only while switchboard schedules are the current choice; setting it
            // switches the shared field and refreshes all three flags.
            get => createType.Equals(CreateTypes.SwitchboardSchedule);
            set
            {
                createType = CreateTypes.SwitchboardSchedule;
                OnPropertyChanged("CreatePanelInserts");
                OnPropertyChanged("CreatePanelSchedules");
                OnPropertyChanged("CreateSwitchboardSchedules");
            }
        }

        public ObservableCollection<InsertOptions> PanelInsertOptions { get; private set; }

        public ObservableCollection<ScheduleOptions> PanelScheduleOptions { get; private set; }

        public ObservableCollection<InsertOptions> SwitchboardScheduleOptions { get; private set; }

        /// <summary>
        /// Private to this class; only the three boolean properties expose it.
        /// </summary>
        private enum CreateTypes
        {
            PanelInsert,
            PanelSchedule,
            SwitchboardSchedule
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // Skips raising when nothing is subscribed or the name is null or empty.
            if (PropertyChanged != null && !string.IsNullOrEmpty(propertyName))
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
