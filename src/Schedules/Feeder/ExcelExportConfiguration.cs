namespace Calrerel.Stratus.Works.Revit.Schedules.Feeder
{
    /// <summary>
    /// Options for writing Revit results back into a feeder schedule workbook (ExcelExporter).
    /// Each option only writes where its column is mapped. Not the panel schedule class of the
    /// same name in Schedules.Panel.
    /// </summary>
    public class ExcelExportConfiguration
    {
        /// <summary>
        /// Appends rows for feeders that exist only in the Revit project.
        /// </summary>
        public bool AppendNewRevitOnlyRows { get; set; } = true;

        public bool SetTotalConduitBendAngles { get; set; } = true;

        public bool SetTotalConduitLength { get; set; } = true;

        public bool SetTotalWireLength { get; set; } = true;

        /// <summary>
        /// Writes the wire database, quantity, size, type and insulation of each wire group.
        /// </summary>
        public bool SetWirePullData { get; set; } = true;
    }
}
