/*
 * Holds an export configuration name plus circuit and phase counts, all kept as plain strings with
 * no validation.
 */
namespace Calrerel.Stratus.Works.Revit.Schedules.Panel
{
    public class Schedule
    {
        public Schedule()
        {
        }

        public string ExportConfiguration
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
    }
}
