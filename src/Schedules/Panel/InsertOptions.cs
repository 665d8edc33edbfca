/*
 * Holds the export configuration names to choose from, the chosen name and a circuit count as
 * text. ExportConfigurations stays null until assigned, and the selection is never checked against
 * it.
 */
using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.Schedules.Panel
{
    public class InsertOptions
    {
        public InsertOptions()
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

        public string SelectedExportConfiguration
        {
            get;
            set;
        }
    }
}
