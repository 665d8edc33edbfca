/*
 * Holds an export configuration name and a circuit count, both as plain strings with no
 * validation.
 */
namespace Calrerel.Stratus.Works.Revit.Schedules.Panel
{
    public class Insert
    {
        public Insert()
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
    }
}
