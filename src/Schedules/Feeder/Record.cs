namespace Calrerel.Stratus.Works.Revit.Schedules.Feeder
{
    /// <summary>
    /// One feeder row from the schedule. RunID identifies the feeder, and RecordIndex gives its
    /// sheet and row.
    /// </summary>
    public class Record
    {
        /// <summary>
        /// This has the same pattern as the RecordIndex that ExcelImporter builds.
        /// </summary>
        public const string RECORD_INDEX_STRING_FORMAT = "S[{0}]R[{1}]";

        public bool IsNew { get; set; }

        public string RunID { get; set; }

        public string EquipmentOrigin { get; set; }

        public string OriginLocation { get; set; }

        public string EquipmentDestination { get; set; }

        public string DestinationLocation { get; set; }

        public string EquipmentSizeLabel { get; set; }

        public string PanelType { get; set; }

        public string Voltage { get; set; }

        public string PanelAicRating { get; set; }

        public string PanelFeedLocation { get; set; }

        public string FeederTag { get; set; }

        public int FeederSets { get; set; }

        public CarrierType CarrierType { get; set; }

        public double CarrierSize { get; set; }

        /// <summary>
        /// We still need to keep a copy of the original type string so we can write the user's original input back into the spreadsheet.
        /// </summary>
        public string CarrierTypeString { get; set; }

        public string WireDatabaseLabel { get; set; }

        public int WireQuantity { get; set; }

        /// <summary>
        /// We still need to keep a copy of the original value as a string so we can parse terms such as "2/0 x2"
        /// </summary>
        public string WireSizeLabel { get; set; }

        /// <summary>
        /// Service between equipment nodes usually has the same wire type...
        /// </summary>
        public string WireType { get; set; }

        /// <summary>
        /// Service between equipment nodes usually has the same wire insulation...
        /// </summary>
        public string WireInsulation { get; set; }

        public int PhaseWireQuantity { get; set; }

        /// <summary>
        /// We still need to keep a copy of the original value as a string so we can parse terms such as "2/0 x2"
        /// </summary>
        public string PhaseWireQuantityString { get; set; } 

        /// <summary>
        /// We still need to keep a copy of the original value as a string so we can parse terms such as "2/0 x2"
        /// </summary>
        public string PhaseWireSizeLabel { get; set; }

        public string PhaseWireType { get; set; }

        public string PhaseWireInsulation { get; set; }

        public int NeutralWireQuantity { get; set; }

        /// <summary>
        /// We still need to keep a copy of the original value as a string so we can parse terms such as "2/0 x2"
        /// </summary>
        public string NeutralWireQuantityString { get; set; }

        /// <summary>
        /// We still need to keep a copy of the original value as a string so we can parse terms such as "2/0 x2"
        /// </summary>
        public string NeutralWireSizeLabel { get; set; }

        public string NeutralWireType { get; set; }

        public string NeutralWireInsulation { get; set; }

        public int GroundQuantity { get; set; }

        /// <summary>
        /// We still need to keep a copy of the original value as a string so we can parse terms such as "2/0 x2"
        /// </summary>
        public string GroundQuantityString { get; set; }

        /// <summary>
        /// We still need to keep a copy of the original value as a string so we can parse terms such as "2/0 x2"
        /// </summary>
        public string GroundSizeLabel { get; set; }

        public string GroundType { get; set; }

        public string GroundInsulation { get; set; }

        public string InstallationType { get; set; }

        public int SourceDocumentIndex { get; set; }

        public string RecordIndex { get; set; }

        public double? TotalConduitLength { get; set; }

        public double? TotalWireLength { get; set; }

        public double? TotalConduitBendAngles { get; set; }

        public string Status { get; set; }

        public string Custom1 { get; set; }

        public string Custom2 { get; set; }

        public string Custom3 { get; set; }

        public string Custom4 { get; set; }

        public string Custom5 { get; set; }

        public string Custom6 { get; set; }

        public string Custom7 { get; set; }

        public string Custom8 { get; set; }

        public string Custom9 { get; set; }

        /// <summary>
        /// Identifies the destination node, using the equipment name if there is one and the
        /// location otherwise. It is null only when both are empty, and such rows are dropped on
        /// import.
        /// </summary>
        public string DestinationKey
        {
            get
            {
                return !string.IsNullOrEmpty(this.EquipmentDestination) ? this.EquipmentDestination : this.DestinationLocation;
            }
        }

        public string OriginKey
        {
            get
            {
                return !string.IsNullOrEmpty(this.EquipmentOrigin) ? this.EquipmentOrigin : this.OriginLocation;
            }
        }
    }
}
