/*
 * Holds one ExcelName and Name pair; ExportDefinitions keeps a list of these in its JSON file.
 */
namespace Calrerel.Stratus.Works.Revit.Excel
{
    public class ExportDefinition
    {
        /// <summary>
        /// Leaves both names null until set.
        /// </summary>
        public ExportDefinition()
        {
        }

        public ExportDefinition( string excelName, string name )
        {
            ExcelName = excelName;
            Name = name;
        }

        public string ExcelName { get; set; }
        public string Name { get; set; }
    }
}
