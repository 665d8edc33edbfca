namespace Calrerel.Stratus.Works.Revit.Schedules.Feeder
{
    using System.Collections.Generic;

    /// <summary>
    /// The default catalogue of feeder schedule mappings, one per WorksheetMap property. Each
    /// MappingProperty is the key ExcelImportConfiguration saves and loads. A label ending in '*'
    /// marks a required mapping; the import configurator matches labels by text.
    /// </summary>
    public class ColumnHeaderMapper
    {
        /// <summary>
        /// A new list of new Mapping rows for every mapper, so edits never leak between mappers.
        /// </summary>
        public IEnumerable<Mapping> ColumnHeaderMap { get; } = new List<Mapping>
        {
            new Mapping("RunIDColumn", "Run ID*", "Unique identifier of the feeder run.", true),
            new Mapping("EquipmentOriginColumn", "Equipment Origin*", "Name of the equipment the feeder starts from.", true),
            new Mapping("OriginLocationColumn", "Origin Location", "Location of the origin equipment.", false),
            new Mapping("EquipmentDestinationColumn", "Equipment Destination*", "Name of the equipment the feeder ends at.", true),
            new Mapping("DestinationLocationColumn", "Destination Location", "Location of the destination equipment.", false),
            new Mapping("EquipmentSizeColumn", "Equipment Size", "Size or rating of the destination equipment.", false),
            new Mapping("PanelTypeColumn", "Panel Type", "Panel type, such as MLO or MCB.", false),
            new Mapping("VoltageColumn", "Voltage", "System voltage.", false),
            new Mapping("PanelAicRatingColumn", "Panel AIC Rating", "Panel interrupting rating (KAIC).", false),
            new Mapping("PanelFeedLocationColumn", "Panel Feed Location", "Top or bottom fed.", false),
            new Mapping("FeederTagColumn", "Feeder Tag", "Feeder tag or feeder size label.", false),
            new Mapping("FeederSetsColumn", "Feeder Sets*", "Number of parallel sets.", true),
            new Mapping("CarrierSizeColumn", "Carrier Size", "Conduit or carrier size, such as 1-1/2\".", false),
            new Mapping("CarrierTypeColumn", "Carrier Type", "Conduit, flex or cable tray.", false),
            new Mapping("WireDatabaseColumn", "Wire Database", "Wire database the wires are taken from.", false),
            new Mapping("WireQuantityColumn", "Wire Quantity", "Number of wires.", false),
            new Mapping("WireSizeColumn", "Wire Size", "Wire gauge.", false),
            new Mapping("WireTypeColumn", "Wire Type", "Wire material.", false),
            new Mapping("WireInsulationColumn", "Wire Insulation", "Wire insulation.", false),
            new Mapping("PhaseWireQuantityColumn", "Phase Wire Quantity", "Number of phase wires.", false),
            new Mapping("PhaseWireSizeColumn", "Phase Wire Size", "Phase wire gauge.", false),
            new Mapping("PhaseWireTypeColumn", "Phase Wire Type", "Phase wire material.", false),
            new Mapping("PhaseWireInsulationColumn", "Phase Wire Insulation", "Phase wire insulation.", false),
            new Mapping("NeutralWireQuantityColumn", "Neutral Wire Quantity", "Number of neutral wires.", false),
            new Mapping("NeutralWireSizeColumn", "Neutral Wire Size", "Neutral wire gauge.", false),
            new Mapping("NeutralWireTypeColumn", "Neutral Wire Type", "Neutral wire material.", false),
            new Mapping("NeutralWireInsulationColumn", "Neutral Wire Insulation", "Neutral wire insulation.", false),
            new Mapping("GroundQuantityColumn", "Ground Quantity", "Number of ground wires.", false),
            new Mapping("GroundSizeColumn", "Ground Size", "Ground wire gauge.", false),
            new Mapping("GroundTypeColumn", "Ground Wire Type", "Ground wire material.", false),
            new Mapping("GroundInsulationColumn", "Ground Insulation", "Ground wire insulation.", false),
            new Mapping("InstallationTypeColumn", "Installation Type", "Installation method.", false),
            new Mapping("TotalConduitLengthColumn", "Total Conduit Length", "Conduit length written back from Revit.", false),
            new Mapping("TotalWireLengthColumn", "Total Wire Length", "Wire length written back from Revit.", false),
            new Mapping("TotalConduitBendAnglesColumn", "Total Conduit Bend Angles", "Sum of bend angles written back from Revit.", false),
            new Mapping("Status", "Status", "Export status of the row.", false),
            new Mapping("Custom1", "Custom 1", "Custom column 1.", false),
            new Mapping("Custom2", "Custom 2", "Custom column 2.", false),
            new Mapping("Custom3", "Custom 3", "Custom column 3.", false),
            new Mapping("Custom4", "Custom 4", "Custom column 4.", false),
            new Mapping("Custom5", "Custom 5", "Custom column 5.", false),
            new Mapping("Custom6", "Custom 6", "Custom column 6.", false),
            new Mapping("Custom7", "Custom 7", "Custom column 7.", false),
            new Mapping("Custom8", "Custom 8", "Custom column 8.", false),
            new Mapping("Custom9", "Custom 9", "Custom column 9.", false),
        };
    }
}
