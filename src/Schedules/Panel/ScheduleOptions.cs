/*
 * Holds the available export configuration names, the selected name, and circuit and phase counts
 * as text. ExportConfigurations stays null until assigned, and nothing ties the selection to that
 * list.
 */
using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.Schedules.Panel
{
    public class ScheduleOptions
    {
        public ScheduleOptions()
        {
        }

        public IList<string> ExportConfigurations
        {
            get;
            set;
        }

        public string NumberOfCircuits
        {
            get;
            set;
        }

        public string NumberOfPhases
        {
            get;
            set;
        }

        public string SelectedExportConfiguration
        {
            get;
            set;
        }
    }
}
