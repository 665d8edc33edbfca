/*
 * Describes how one worksheet's columns map to feeder parameters: the sheet name, where its column
 * header rows sit, and one optional Mapping per feeder field, including nine custom slots.
 * GetAllMappedParameterNames walks these mappings in declaration order and collects the parameter
 * names that are actually set.
 */
using Calrerel.Stratus.Works.Revit.Models;
using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.Schedules.Feeder
{
    public class WorksheetMap
    {
        /// <summary>
        /// This is a fixed label text; nothing in this class compares WorksheetName with it.
        /// </summary>
        public const string ALL_WORKSHEETS = "<Select All>";

        /// <summary>
        /// The defaults describe a single header row that starts at row 1.
        /// </summary>
        public WorksheetMap()
        {
            this.ColumnHeaderRowCount = 1;
            this.ColumnHeaderStartRow = 1;
        }

        /// <summary>
        /// The constructor does not set this, so it stays null until assigned.
        /// </summary>
        public string WorksheetName { get; set; }

        /// <summary>
        /// These are plain settable integers with no range check in this class.
        /// </summary>
        public int ColumnHeaderRowCount { get; set; }
        public int ColumnHeaderStartRow { get; set; }

        #region Properties

        /// <summary>
        /// Every Mapping below may stay null. A null mapping, or one with an empty ParameterName,
        /// is left out of GetAllMappedParameterNames rather than causing an error.
        /// </summary>
        public Mapping RunIDMapping { get; set; }
        public Mapping EquipmentOriginMapping { get; set; }
        public Mapping OriginLocationMapping { get; set; }
        public Mapping EquipmentDestinationMapping { get; set; }
        public Mapping DestinationLocationMapping { get; set; }
        public Mapping EquipmentSizeMapping { get; set; }
        public Mapping PanelTypeMapping { get; set; }
        public Mapping VoltageMapping { get; set; }
        public Mapping PanelAicRatingMapping { get; set; }
        public Mapping PanelFeedLocationMapping { get; set; }
        public Mapping FeederTagMapping { get; set; }
        public Mapping FeederSetsMapping { get; set; }
        public Mapping CarrierSizeMapping { get; set; }
        public Mapping CarrierTypeMapping { get; set; }
        public Mapping WireDatabaseMapping { get; set; }
        public Mapping WireQuantityMapping { get; set; }
        public Mapping WireSizeMapping { get; set; }
        public Mapping WireTypeMapping { get; set; }
        public Mapping WireInsulationMapping { get; set; }
        /// <summary>
        /// Neutral, phase and ground wires each have their own quantity, size, type and insulation
        /// mappings, separate from the general wire mappings above.
        /// </summary>
        public Mapping NeutralWireQuantityMapping { get; set; }
        public Mapping NeutralWireSizeMapping { get; set; }
        public Mapping NeutralWireTypeMapping { get; set; }
        public Mapping NeutralWireInsulationMapping { get; set; }
        public Mapping PhaseWireQuantityMapping { get; set; }
        public Mapping PhaseWireSizeMapping { get; set; }
        public Mapping PhaseWireTypeMapping { get; set; }
        public Mapping PhaseWireInsulationMapping { get; set; }
        public Mapping GroundQuantityMapping { get; set; }
        public Mapping GroundSizeMapping { get; set; }
        public Mapping GroundTypeMapping { get; set; }
        public Mapping GroundInsulationMapping { get; set; }
        public Mapping InstallationTypeMapping { get; set; }
        public Mapping TotalConduitLengthMapping { get; set; }
        public Mapping TotalWireLengthMapping { get; set; }
        public Mapping TotalConduitBendAnglesMapping { get; set; }
        public Mapping StatusMapping { get; set; }
        /// <summary>
        /// The nine custom mappings are treated like every other mapping by
        /// GetAllMappedParameterNames and come last in its result.
        /// </summary>
        public Mapping Custom1Mapping { get; set; }
        public Mapping Custom2Mapping { get; set; }
        public Mapping Custom3Mapping { get; set; }
        public Mapping Custom4Mapping { get; set; }
        public Mapping Custom5Mapping { get; set; }
        public Mapping Custom6Mapping { get; set; }
        public Mapping Custom7Mapping { get; set; }
        public Mapping Custom8Mapping { get; set; }
        public Mapping Custom9Mapping { get; set; }
        #endregion


        /// <summary>
        /// Returns a new list on each call, in the order the properties are declared. Names are not
        /// de-duplicated: if RunIDMapping and Custom1Mapping both name "Run", the list holds "Run"
        /// twice. When nothing is mapped the list is empty, not null. A new Mapping property is
        /// only included once a matching check is added here.
        /// </summary>
        public List<string> GetAllMappedParameterNames()
        {
            List<string> allParameterNames = new List<string>();
            // IsNullOrEmpty lets whitespace-only names through; only null and empty strings are
            // skipped.
            if (this.RunIDMapping != null && !string.IsNullOrEmpty(this.RunIDMapping.ParameterName))
            {
                allParameterNames.Add(this.RunIDMapping.ParameterName);
            }
            if (this.EquipmentOriginMapping != null && !string.IsNullOrEmpty(this.EquipmentOriginMapping.ParameterName))
            {
                allParameterNames.Add(this.EquipmentOriginMapping.ParameterName);
            }
            if (this.OriginLocationMapping != null && !string.IsNullOrEmpty(this.OriginLocationMapping.ParameterName))
            {
                allParameterNames.Add(this.OriginLocationMapping.ParameterName);
            }
            if (this.EquipmentDestinationMapping != null && !string.IsNullOrEmpty(this.EquipmentDestinationMapping.ParameterName))
            {
                allParameterNames.Add(this.EquipmentDestinationMapping.ParameterName);
            }
            if (this.DestinationLocationMapping != null && !string.IsNullOrEmpty(this.DestinationLocationMapping.ParameterName))
            {
                allParameterNames.Add(this.DestinationLocationMapping.ParameterName);
            }
            if (this.EquipmentSizeMapping != null && !string.IsNullOrEmpty(this.EquipmentSizeMapping.ParameterName))
            {
                allParameterNames.Add(this.EquipmentSizeMapping.ParameterName);
            }
            if (this.PanelTypeMapping != null && !string.IsNullOrEmpty(this.PanelTypeMapping.ParameterName))
            {
                allParameterNames.Add(this.PanelTypeMapping.ParameterName);
            }
            if (this.VoltageMapping != null && !string.IsNullOrEmpty(this.VoltageMapping.ParameterName))
            {
                allParameterNames.Add(this.VoltageMapping.ParameterName);
            }
            if (this.PanelAicRatingMapping != null && !string.IsNullOrEmpty(this.PanelAicRatingMapping.ParameterName))
            {
                allParameterNames.Add(this.PanelAicRatingMapping.ParameterName);
            }
            if (this.PanelFeedLocationMapping != null && !string.IsNullOrEmpty(this.PanelFeedLocationMapping.ParameterName))
            {
                allParameterNames.Add(this.PanelFeedLocationMapping.ParameterName);
            }
            if (this.FeederTagMapping != null && !string.IsNullOrEmpty(this.FeederTagMapping.ParameterName))
            {
                allParameterNames.Add(this.FeederTagMapping.ParameterName);
            }
            if (this.FeederSetsMapping != null && !string.IsNullOrEmpty(this.FeederSetsMapping.ParameterName))
            {
                allParameterNames.Add(this.FeederSetsMapping.ParameterName);
            }
            if (this.CarrierSizeMapping != null && !string.IsNullOrEmpty(this.CarrierSizeMapping.ParameterName))
            {
                allParameterNames.Add(this.CarrierSizeMapping.ParameterName);
            }
            if (this.CarrierTypeMapping != null && !string.IsNullOrEmpty(this.CarrierTypeMapping.ParameterName))
            {
                allParameterNames.Add(this.CarrierTypeMapping.ParameterName);
            }
            if (this.WireDatabaseMapping != null && !string.IsNullOrEmpty(this.WireDatabaseMapping.ParameterName))
            {
                allParameterNames.Add(this.WireDatabaseMapping.ParameterName);
            }
            if (this.WireQuantityMapping != null && !string.IsNullOrEmpty(this.WireQuantityMapping.ParameterName))
            {
                allParameterNames.Add(this.WireQuantityMapping.ParameterName);
            }
            if (this.WireSizeMapping != null && !string.IsNullOrEmpty(this.WireSizeMapping.ParameterName))
            {
                allParameterNames.Add(this.WireSizeMapping.ParameterName);
            }
            if (this.WireTypeMapping != null && !string.IsNullOrEmpty(this.WireTypeMapping.ParameterName))
            {
                allParameterNames.Add(this.WireTypeMapping.ParameterName);
            }
            if (this.WireInsulationMapping != null && !string.IsNullOrEmpty(this.WireInsulationMapping.ParameterName))
            {
                allParameterNames.Add(this.WireInsulationMapping.ParameterName);
            }
            // Neutral wire names follow the general wire names in the result.
            if (this.NeutralWireQuantityMapping != null && !string.IsNullOrEmpty(this.NeutralWireQuantityMapping.ParameterName))
            {
                allParameterNames.Add(this.NeutralWireQuantityMapping.ParameterName);
            }
            if (this.NeutralWireSizeMapping != null && !string.IsNullOrEmpty(this.NeutralWireSizeMapping.ParameterName))
            {
                allParameterNames.Add(this.NeutralWireSizeMapping.ParameterName);
            }
            if (this.NeutralWireTypeMapping != null && !string.IsNullOrEmpty(this.NeutralWireTypeMapping.ParameterName))
            {
                allParameterNames.Add(this.NeutralWireTypeMapping.ParameterName);
            }
            if (this.NeutralWireInsulationMapping != null && !string.IsNullOrEmpty(this.NeutralWireInsulationMapping.ParameterName))
            {
                allParameterNames.Add(this.NeutralWireInsulationMapping.ParameterName);
            }
            if (this.PhaseWireQuantityMapping != null && !string.IsNullOrEmpty(this.PhaseWireQuantityMapping.ParameterName))
            {
                allParameterNames.Add(this.PhaseWireQuantityMapping.ParameterName);
            }
            if (this.PhaseWireSizeMapping != null && !string.IsNullOrEmpty(this.PhaseWireSizeMapping.ParameterName))
            {
                allParameterNames.Add(this.PhaseWireSizeMapping.ParameterName);
            }
            if (this.PhaseWireTypeMapping != null && !string.IsNullOrEmpty(this.PhaseWireTypeMapping.ParameterName))
            {
                allParameterNames.Add(this.PhaseWireTypeMapping.ParameterName);
            }
            if (this.PhaseWireInsulationMapping != null && !string.IsNullOrEmpty(this.PhaseWireInsulationMapping.ParameterName))
            {
                allParameterNames.Add(this.PhaseWireInsulationMapping.ParameterName);
            }
            // Ground names follow the phase wire names and come before the installation and total
            // mappings.
            if (this.GroundQuantityMapping != null && !string.IsNullOrEmpty(this.GroundQuantityMapping.ParameterName))
            {
                allParameterNames.Add(this.GroundQuantityMapping.ParameterName);
            }
            if (this.GroundSizeMapping != null && !string.IsNullOrEmpty(this.GroundSizeMapping.ParameterName))
            {
                allParameterNames.Add(this.GroundSizeMapping.ParameterName);
            }
            if (this.GroundTypeMapping != null && !string.IsNullOrEmpty(this.GroundTypeMapping.ParameterName))
            {
                allParameterNames.Add(this.GroundTypeMapping.ParameterName);
            }
            if (this.GroundInsulationMapping != null && !string.IsNullOrEmpty(this.GroundInsulationMapping.ParameterName))
            {
                allParameterNames.Add(this.GroundInsulationMapping.ParameterName);
            }
            if (this.InstallationTypeMapping != null && !string.IsNullOrEmpty(this.InstallationTypeMapping.ParameterName))
            {
                allParameterNames.Add(this.InstallationTypeMapping.ParameterName);
            }
            if (this.TotalConduitLengthMapping != null && !string.IsNullOrEmpty(this.TotalConduitLengthMapping.ParameterName))
            {
                allParameterNames.Add(this.TotalConduitLengthMapping.ParameterName);
            }
            if (this.TotalWireLengthMapping != null && !string.IsNullOrEmpty(this.TotalWireLengthMapping.ParameterName))
            {
                allParameterNames.Add(this.TotalWireLengthMapping.ParameterName);
            }
            if (this.TotalConduitBendAnglesMapping != null && !string.IsNullOrEmpty(this.TotalConduitBendAnglesMapping.ParameterName))
            {
                allParameterNames.Add(this.TotalConduitBendAnglesMapping.ParameterName);
            }
            if (this.StatusMapping != null && !string.IsNullOrEmpty(this.StatusMapping.ParameterName))
            {
                allParameterNames.Add(this.StatusMapping.ParameterName);
            }
            // Custom names come after Status, in number order from Custom1 to Custom9.
            if (this.Custom1Mapping != null && !string.IsNullOrEmpty(this.Custom1Mapping.ParameterName))
            {
                allParameterNames.Add(this.Custom1Mapping.ParameterName);
            }
            if (this.Custom2Mapping != null && !string.IsNullOrEmpty(this.Custom2Mapping.ParameterName))
            {
                allParameterNames.Add(this.Custom2Mapping.ParameterName);
            }
            if (this.Custom3Mapping != null && !string.IsNullOrEmpty(this.Custom3Mapping.ParameterName))
            {
                allParameterNames.Add(this.Custom3Mapping.ParameterName);
            }
            if (this.Custom4Mapping != null && !string.IsNullOrEmpty(this.Custom4Mapping.ParameterName))
            {
                allParameterNames.Add(this.Custom4Mapping.ParameterName);
            }
            if (this.Custom5Mapping != null && !string.IsNullOrEmpty(this.Custom5Mapping.ParameterName))
            {
                allParameterNames.Add(this.Custom5Mapping.ParameterName);
            }
            if (this.Custom6Mapping != null && !string.IsNullOrEmpty(this.Custom6Mapping.ParameterName))
            {
                allParameterNames.Add(this.Custom6Mapping.ParameterName);
            }
            if (this.Custom7Mapping != null && !string.IsNullOrEmpty(this.Custom7Mapping.ParameterName))
            {
                allParameterNames.Add(this.Custom7Mapping.ParameterName);
            }
            if (this.Custom8Mapping != null && !string.IsNullOrEmpty(this.Custom8Mapping.ParameterName))
            {
                allParameterNames.Add(this.Custom8Mapping.ParameterName);
            }
            if (this.Custom9Mapping != null && !string.IsNullOrEmpty(this.Custom9Mapping.ParameterName))
            {
                allParameterNames.Add(this.Custom9Mapping.ParameterName);
            }

            // The list can hold fewer entries than there are mappings, down to none.
            return allParameterNames;
        }
    }
}
