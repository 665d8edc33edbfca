/*
 * Updates a feeder schedule workbook from the Revit project model and writes the changed cells
 * back. ExportFeederSchedule reads the workbook's existing rows as Record objects. It then runs
 * three prepare steps in a fixed order, and all three share the record list and two column maps:
 * one map for rows already in the sheet and one for rows this export appends. The step that
 * appends rows runs first, so its new records also get totals and wire data from the later steps.
 * ExportRecords then turns every record into cells through ReadValue, using the map chosen by
 * Record.IsNew, and writes them in one call, so every map key must be a key ReadValue recognises.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using Calrerel.Stratus.Works.Revit.Excel;
using Calrerel.Stratus.Works.Revit.Logging;
using Calrerel.Stratus.Works.Revit.Models;

namespace Calrerel.Stratus.Works.Revit.Schedules.Feeder
{
    /// <summary>
    /// Holds no state besides the logger, so one instance can run several exports; each export
    /// builds its own reader, maps and writer.
    /// </summary>
    public class ExcelExporter
    {
        /// <summary>
        /// Handed to the importer and writer this class creates and used for its own warning, debug
        /// and info messages.
        /// </summary>
        private ILogger _logger;

        public ExcelExporter(ILogger logger)
        {
            this._logger = logger;
        }

        /// <summary>
        /// Throws ArgumentNullException for a null project, configuration or options, and for a
        /// null or empty path, before any file access. The same path is read, probed for its last
        /// row and written, so the workbook is changed in place.
        /// </summary>
        public void ExportFeederSchedule(Project project, ExcelImportConfiguration configuration, string excelFilePath, ExcelExportConfiguration options)
        {
            if (project == null)
            {
                throw new ArgumentNullException("project");
            }
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }
            if (string.IsNullOrEmpty(excelFilePath))
            {
                throw new ArgumentNullException("excelFilePath");
            }
            if (options == null)
            {
                throw new ArgumentNullException("options");
            }

            // Read existing records from Excel
            ExcelImporter reader = new ExcelImporter(this._logger);
            // Alias for the worksheet map; the prepare steps read every column mapping from it,
            // and a mapping with a null Target means that column is not written.
            WorksheetMap map = configuration.WorksheetMap;
            List<Record> records = reader.ReadFeederRecords(configuration.WorksheetMap, excelFilePath, 0);

            // Both maps go from a ReadValue key to the target column; they start empty and only
            // the prepare steps fill them, so with no option enabled and no status column nothing
            // is written.
            Dictionary<string, ColumnHeader> updateExistingRecordsColumnMap = new Dictionary<string, ColumnHeader>();
            // Only new records use this map, so the identity columns added for appended rows never
            // overwrite cells in existing rows.
            Dictionary<string, ColumnHeader> updateNewRecordsColumnMap = new Dictionary<string, ColumnHeader>();

            // Must run before the other two steps: it appends the Revit-only records to records,
            // and the later loops then compute totals and wire data for those records too.
            PrepareNewRevitOnlyRecords(options,
                                       project,
                                       configuration,
                                       excelFilePath,
                                       map,
                                       records,
                                       updateExistingRecordsColumnMap,
                                       updateNewRecordsColumnMap);

            // The totals and wire steps use Dictionary.Add, which throws on a duplicate key; their
            // key sets do not overlap each other or the keys added for new rows, and each step
            // runs once per export.
            PrepareSummaryTotalsRecords(options,
                                        project,
                                        configuration,
                                        excelFilePath,
                                        map,
                                        records,
                                        updateExistingRecordsColumnMap,
                                        updateNewRecordsColumnMap);

            PrepareWirePullRecords(options,
                                   project,
                                   configuration,
                                   excelFilePath,
                                   map,
                                   records,
                                   updateExistingRecordsColumnMap,
                                   updateNewRecordsColumnMap);

            // Every record is turned into cells here, including records that no prepare step
            // changed, so their mapped cells are written back with the values read from the sheet.
            ExportRecords(records, updateExistingRecordsColumnMap, updateNewRecordsColumnMap, excelFilePath);
        }

        /// <summary>
        /// Appends rows only when AppendNewRevitOnlyRows is set and both equipment columns are
        /// mapped, because those two columns identify a feeder. The other identity columns are
        /// added one by one only when mapped. The last filled row is searched in those columns, and
        /// then the records are appended. If no worksheet can be found, a warning is logged and
        /// nothing is appended or mapped for new rows.
        /// </summary>
        private void PrepareNewRevitOnlyRecords(ExcelExportConfiguration options, Project project, ExcelImportConfiguration configuration, string excelFilePath, WorksheetMap map, List<Record> records, Dictionary<string, ColumnHeader> updateExistingRecordsColumnMap, Dictionary<string, ColumnHeader> updateNewRecordsColumnMap)
        {
            if (options.AppendNewRevitOnlyRows && map.EquipmentOriginMapping.Target != null && map.EquipmentDestinationMapping.Target != null)
            {
                Dictionary<string, ColumnHeader> newColumnMap = new Dictionary<string, ColumnHeader>
                {
                    { "EquipmentOriginColumn", map.EquipmentOriginMapping.Target },
                    { "EquipmentDestinationColumn", map.EquipmentDestinationMapping.Target }
                };
                // Each optional column joins the map only when mapped, so its value is neither
                // written for new rows nor checked when the last filled row is searched.
                if (map.RunIDMapping.Target != null) newColumnMap.Add("RunIDColumn", map.RunIDMapping.Target);
                if (map.OriginLocationMapping.Target != null) newColumnMap.Add("OriginLocationColumn", map.OriginLocationMapping.Target);
                if (map.DestinationLocationMapping.Target != null) newColumnMap.Add("DestinationLocationColumn", map.DestinationLocationMapping.Target);
                if (map.CarrierSizeMapping.Target != null) newColumnMap.Add("CarrierSizeColumn", map.CarrierSizeMapping.Target);
                if (map.CarrierTypeMapping.Target != null) newColumnMap.Add("CarrierTypeColumn", map.CarrierTypeMapping.Target);
                if (map.FeederSetsMapping.Target != null) newColumnMap.Add("FeederSetsColumn", map.FeederSetsMapping.Target);
                if (map.FeederTagMapping.Target != null) newColumnMap.Add("FeederTagColumn", map.FeederTagMapping.Target);
                if (map.EquipmentSizeMapping.Target != null) newColumnMap.Add("EquipmentSizeColumn", map.EquipmentSizeMapping.Target);
                if (map.InstallationTypeMapping.Target != null) newColumnMap.Add("InstallationTypeColumn", map.InstallationTypeMapping.Target);
                if (map.PanelAicRatingMapping.Target != null) newColumnMap.Add("PanelAicRatingColumn", map.PanelAicRatingMapping.Target);
                if (map.PanelFeedLocationMapping.Target != null) newColumnMap.Add("PanelFeedLocationColumn", map.PanelFeedLocationMapping.Target);
                if (map.PanelTypeMapping.Target != null) newColumnMap.Add("PanelTypeColumn", map.PanelTypeMapping.Target);
                if (map.VoltageMapping.Target != null) newColumnMap.Add("VoltageColumn", map.VoltageMapping.Target);
                if (map.Custom1Mapping.Target != null) newColumnMap.Add("Custom1", map.Custom1Mapping.Target);
                if (map.Custom2Mapping.Target != null) newColumnMap.Add("Custom2", map.Custom2Mapping.Target);
                if (map.Custom3Mapping.Target != null) newColumnMap.Add("Custom3", map.Custom3Mapping.Target);
                if (map.Custom4Mapping.Target != null) newColumnMap.Add("Custom4", map.Custom4Mapping.Target);
                if (map.Custom5Mapping.Target != null) newColumnMap.Add("Custom5", map.Custom5Mapping.Target);
                if (map.Custom6Mapping.Target != null) newColumnMap.Add("Custom6", map.Custom6Mapping.Target);
                if (map.Custom7Mapping.Target != null) newColumnMap.Add("Custom7", map.Custom7Mapping.Target);
                if (map.Custom8Mapping.Target != null) newColumnMap.Add("Custom8", map.Custom8Mapping.Target);
                if (map.Custom9Mapping.Target != null) newColumnMap.Add("Custom9", map.Custom9Mapping.Target);
                // Applies the same ColumnIndex + 1 shift that BuildModifiedData uses for
                // ColumnNumber, so the row search looks at the columns that will later be written.
                int[] columnIndices = newColumnMap.Values.Where(x => x != null).Select(x => x.ColumnIndex + 1).ToArray();

                int startingRowIndex;
                string sheetName;
                // startingRowIndex becomes the first row after the last non-empty cell in these
                // columns, so appended rows follow the existing data and don't overwrite it.
                if (TryReadNewRecordParameters(configuration, excelFilePath, columnIndices, out startingRowIndex, out sheetName))
                {
                    foreach (KeyValuePair<string, ColumnHeader> item in newColumnMap)
                    {
                        // The indexer is used instead of Add, so writing a key that is already
                        // present replaces it and does not throw.
                        updateNewRecordsColumnMap[item.Key] = item.Value;
                    }

                    AppendNewExcelRecordsForRevitOnlyItems(records, project, sheetName, startingRowIndex);
                }
                else
                {
                    this._logger.WarnFormat("Could not determine parameters for the next new row in the Excel file '{0}'", excelFilePath);
                }
            }
        }

        /// <summary>
        /// Fills the three totals and the status for each record that has matching Revit connector
        /// data. A total is written only when its option is set and its column is mapped. Status
        /// has no option and is written whenever its column is mapped. Records with no matching
        /// connector keep the values read from the sheet.
        /// </summary>
        private void PrepareSummaryTotalsRecords(ExcelExportConfiguration options, Project project, ExcelImportConfiguration configuration, string excelFilePath, WorksheetMap map, List<Record> records, Dictionary<string, ColumnHeader> updateExistingRecordsColumnMap, Dictionary<string, ColumnHeader> updateNewRecordsColumnMap)
        {
            bool writeConduitBendAngles = options.SetTotalConduitBendAngles && map.TotalConduitBendAnglesMapping.Target != null;
            bool writeConduitLength = options.SetTotalConduitLength && map.TotalConduitLengthMapping.Target != null;
            bool writeWireLength = options.SetTotalWireLength && map.TotalWireLengthMapping.Target != null;
            bool writeStatus = map.StatusMapping.Target != null;
            // Each active column goes into both maps, so existing and appended rows get the same
            // totals.
            if (writeConduitBendAngles)
            {
                updateExistingRecordsColumnMap.Add("TotalConduitBendAnglesColumn", map.TotalConduitBendAnglesMapping.Target);
                updateNewRecordsColumnMap.Add("TotalConduitBendAnglesColumn", map.TotalConduitBendAnglesMapping.Target);
            }
            if (writeConduitLength)
            {
                updateExistingRecordsColumnMap.Add("TotalConduitLengthColumn", map.TotalConduitLengthMapping.Target);
                updateNewRecordsColumnMap.Add("TotalConduitLengthColumn", map.TotalConduitLengthMapping.Target);
            }
            if (writeWireLength)
            {
                updateExistingRecordsColumnMap.Add("TotalWireLengthColumn", map.TotalWireLengthMapping.Target);
                updateNewRecordsColumnMap.Add("TotalWireLengthColumn", map.TotalWireLengthMapping.Target);
            }
            if (writeStatus)
            {
                updateExistingRecordsColumnMap.Add("Status", map.StatusMapping.Target);
                updateNewRecordsColumnMap.Add("Status", map.StatusMapping.Target);
            }

            // The bools are combined with the non-short-circuit |; this only skips the record loop
            // and connector lookups when no column is active.
            if (writeConduitBendAngles | writeConduitLength | writeWireLength | writeStatus)
            {
                foreach (Record record in records)
                {
                    // Returns every connector source item that matches the record's origin,
                    // destination and RunID, so one record can sum several Revit runs.
                    var listOfSourceInfoToProcess = this.FindConnectorRevitSourceInformation(project, record);

                    // Totals are reset to zero before summing so the values read from the
                    // spreadsheet don't add to the Revit totals. The reset happens only when a
                    // match exists, so records with no match keep their old values.
                    if (listOfSourceInfoToProcess.Count > 0)
                    {
                        if (writeConduitBendAngles)
                        {
                            record.TotalConduitBendAngles = 0d;
                        }
                        if (writeConduitLength)
                        {
                            record.TotalConduitLength = 0d;
                        }
                        if (writeWireLength)
                        {
                            record.TotalWireLength = 0d;
                        }
                        if (writeStatus)
                        {
                            record.Status = string.Empty;
                        }

                        foreach (SourceInformationConnector sourceInfo in listOfSourceInfoToProcess)
                        {
                            if (writeConduitBendAngles)
                            {
                                // The source angle is in radians and is converted to degrees. Two
                                // sources with π/2 and π/4 give 90 + 45 = 135 for the record.
                                double totalBendAngleRadians = sourceInfo.TotalBendAngle;
                                record.TotalConduitBendAngles = record.TotalConduitBendAngles + (totalBendAngleRadians * 180d / Math.PI);
                            }
                            if (writeConduitLength)
                            {
                                double totalLength = sourceInfo.TotalLength;
                                record.TotalConduitLength = record.TotalConduitLength + totalLength;
                            }
                            if (writeWireLength)
                            {
                                // Summed in the same way as the conduit length, adding each
                                // source's value to the record.
                                double totalWire = sourceInfo.TotalWireLength(true);
                                record.TotalWireLength = record.TotalWireLength + totalWire;
                            }
                            if (writeStatus)
                            {
                                // The first source's status is always taken because Status was
                                // just cleared. After that, any status not starting with "Valid"
                                // replaces it, so a problem outweighs a valid result: "Valid",
                                // "Error A", "Valid" ends as "Error A". Among several non-valid
                                // statuses, the last one wins.
                                if (string.IsNullOrEmpty(record.Status) || !sourceInfo.Status.StartsWith("Valid"))
                                {
                                    record.Status = sourceInfo.Status;
                                }
                            }
                        }
                    }
                    else
                    {
                        // Debug level only; this record's mapped cells are still written back
                        // later, with the values read from the sheet.
                        this._logger.DebugFormat(
                            "Could not find a connector with Revit source information between {0} and {1} for record {2}",
                            record.OriginKey,
                            record.DestinationKey,
                            record.RecordIndex);
                    }
                }
            }
        }
        /// <summary>
        /// Merges wire data from Revit into the records, in four groups: general, phase, neutral
        /// and ground wires. A group is active only with SetWirePullData set, the wire database
        /// column mapped and all four of its own columns mapped. Unlike the totals, nothing is
        /// reset, so values already in the sheet take part in the merge.
        /// </summary>
        private void PrepareWirePullRecords(ExcelExportConfiguration options, Project project, ExcelImportConfiguration configuration, string excelFilePath, WorksheetMap map, List<Record> records, Dictionary<string, ColumnHeader> updateExistingRecordsColumnMap, Dictionary<string, ColumnHeader> updateNewRecordsColumnMap)
        {
            bool writeWires = options.SetWirePullData &&
                              map.WireDatabaseMapping.Target != null &&
                              map.WireQuantityMapping.Target != null &&
                              map.WireSizeMapping.Target != null &&
                              map.WireTypeMapping.Target != null &&
                              map.WireInsulationMapping.Target != null;
            bool writePhaseWires = options.SetWirePullData &&
                                   map.WireDatabaseMapping.Target != null &&
                                   map.PhaseWireQuantityMapping.Target != null &&
                                   map.PhaseWireSizeMapping.Target != null &&
                                   map.PhaseWireTypeMapping.Target != null &&
                                   map.PhaseWireInsulationMapping.Target != null;
            bool writeNeutralWires = options.SetWirePullData &&
                                     map.WireDatabaseMapping.Target != null &&
                                     map.NeutralWireQuantityMapping.Target != null &&
                                     map.NeutralWireSizeMapping.Target != null &&
                                     map.NeutralWireTypeMapping.Target != null &&
                                     map.NeutralWireInsulationMapping.Target != null;
            bool writeGroundWires = options.SetWirePullData &&
                                    map.WireDatabaseMapping.Target != null &&
                                    map.GroundQuantityMapping.Target != null &&
                                    map.GroundSizeMapping.Target != null &&
                                    map.GroundTypeMapping.Target != null &&
                                    map.GroundInsulationMapping.Target != null;
            // The database column is shared by all four groups, so it is added once when any group
            // is active; adding it once per group would make Dictionary.Add throw on the repeated
            // key.
            if (writePhaseWires | writeNeutralWires | writeGroundWires | writeWires)
            {
                updateExistingRecordsColumnMap.Add("WireDatabaseColumn", map.WireDatabaseMapping.Target);
                updateNewRecordsColumnMap.Add("WireDatabaseColumn", map.WireDatabaseMapping.Target);
            }
            if (writeWires)
            {
                updateExistingRecordsColumnMap.Add("WireQuantityColumn", map.WireQuantityMapping.Target);
                updateExistingRecordsColumnMap.Add("WireSizeColumn", map.WireSizeMapping.Target);
                updateExistingRecordsColumnMap.Add("WireTypeColumn", map.WireTypeMapping.Target);
                updateExistingRecordsColumnMap.Add("WireInsulationColumn", map.WireInsulationMapping.Target);
                updateNewRecordsColumnMap.Add("WireQuantityColumn", map.WireQuantityMapping.Target);
                updateNewRecordsColumnMap.Add("WireSizeColumn", map.WireSizeMapping.Target);
                updateNewRecordsColumnMap.Add("WireTypeColumn", map.WireTypeMapping.Target);
                updateNewRecordsColumnMap.Add("WireInsulationColumn", map.WireInsulationMapping.Target);
            }
            if (writePhaseWires)
            {
                updateExistingRecordsColumnMap.Add("PhaseWireQuantityColumn", map.PhaseWireQuantityMapping.Target);
                updateExistingRecordsColumnMap.Add("PhaseWireSizeColumn", map.PhaseWireSizeMapping.Target);
                updateExistingRecordsColumnMap.Add("PhaseWireTypeColumn", map.PhaseWireTypeMapping.Target);
                updateExistingRecordsColumnMap.Add("PhaseWireInsulationColumn", map.PhaseWireInsulationMapping.Target);
                updateNewRecordsColumnMap.Add("PhaseWireQuantityColumn", map.PhaseWireQuantityMapping.Target);
                updateNewRecordsColumnMap.Add("PhaseWireSizeColumn", map.PhaseWireSizeMapping.Target);
                updateNewRecordsColumnMap.Add("PhaseWireTypeColumn", map.PhaseWireTypeMapping.Target);
                updateNewRecordsColumnMap.Add("PhaseWireInsulationColumn", map.PhaseWireInsulationMapping.Target);
            }
            if (writeNeutralWires)
            {
                updateExistingRecordsColumnMap.Add("NeutralWireQuantityColumn", map.NeutralWireQuantityMapping.Target);
                updateExistingRecordsColumnMap.Add("NeutralWireSizeColumn", map.NeutralWireSizeMapping.Target);
                updateExistingRecordsColumnMap.Add("NeutralWireTypeColumn", map.NeutralWireTypeMapping.Target);
                updateExistingRecordsColumnMap.Add("NeutralWireInsulationColumn", map.NeutralWireInsulationMapping.Target);
                updateNewRecordsColumnMap.Add("NeutralWireQuantityColumn", map.NeutralWireQuantityMapping.Target);
                updateNewRecordsColumnMap.Add("NeutralWireSizeColumn", map.NeutralWireSizeMapping.Target);
                updateNewRecordsColumnMap.Add("NeutralWireTypeColumn", map.NeutralWireTypeMapping.Target);
                updateNewRecordsColumnMap.Add("NeutralWireInsulationColumn", map.NeutralWireInsulationMapping.Target);
            }
            if (writeGroundWires)
            {
                updateExistingRecordsColumnMap.Add("GroundQuantityColumn", map.GroundQuantityMapping.Target);
                updateExistingRecordsColumnMap.Add("GroundSizeColumn", map.GroundSizeMapping.Target);
                updateExistingRecordsColumnMap.Add("GroundTypeColumn", map.GroundTypeMapping.Target);
                updateExistingRecordsColumnMap.Add("GroundInsulationColumn", map.GroundInsulationMapping.Target);
                updateNewRecordsColumnMap.Add("GroundQuantityColumn", map.GroundQuantityMapping.Target);
                updateNewRecordsColumnMap.Add("GroundSizeColumn", map.GroundSizeMapping.Target);
                updateNewRecordsColumnMap.Add("GroundTypeColumn", map.GroundTypeMapping.Target);
                updateNewRecordsColumnMap.Add("GroundInsulationColumn", map.GroundInsulationMapping.Target);
            }

            // Same condition as the database column above, so records are scanned only when at
            // least one wire column is written.
            if (writePhaseWires | writeNeutralWires | writeGroundWires | writeWires)
            {
                foreach (Record record in records)
                {
                    var listOfSourceInfoToProcess = this.FindConnectorRevitSourceInformation(project, record);

                    if (listOfSourceInfoToProcess.Count > 0)
                    {
                        foreach (SourceInformationConnector sourceInfo in listOfSourceInfoToProcess)
                        {
                            // Fills the database label whatever group is active, but only when the
                            // record has none. Text already in the sheet is kept, and among
                            // sources the first non-empty label wins.
                            if (string.IsNullOrEmpty(record.WireDatabaseLabel) && !string.IsNullOrEmpty(sourceInfo.WireDatabaseLabel))
                            {
                                record.WireDatabaseLabel = sourceInfo.WireDatabaseLabel;
                            }
                            if (writeWires)
                            {
                                if (string.IsNullOrEmpty(record.WireDatabaseLabel) && !string.IsNullOrEmpty(sourceInfo.WireDatabaseLabel))
                                {
                                    record.WireDatabaseLabel = sourceInfo.WireDatabaseLabel;
                                }
                                // Quantities keep the largest value among the record and all
                                // matching sources. Example: a sheet value of 3 and sources with 2
                                // and 4 give 4; a sheet value of 6 stays 6.
                                if (sourceInfo.WireQuantity > record.WireQuantity)
                                {
                                    record.WireQuantity = sourceInfo.WireQuantity;
                                }
                                // String fields follow one rule: fill only when the record's value
                                // is empty, so sheet text is never replaced by Revit data.
                                if (string.IsNullOrEmpty(record.WireSizeLabel) && !string.IsNullOrEmpty(sourceInfo.WireSizeLabel))
                                {
                                    record.WireSizeLabel = sourceInfo.WireSizeLabel;
                                }
                                if (string.IsNullOrEmpty(record.WireType) && !string.IsNullOrEmpty(sourceInfo.WireType))
                                {
                                    record.WireType = sourceInfo.WireType;
                                }
                                if (string.IsNullOrEmpty(record.WireInsulation) && !string.IsNullOrEmpty(sourceInfo.WireInsulation))
                                {
                                    record.WireInsulation = sourceInfo.WireInsulation;
                                }
                            }
                            // Phase, neutral and ground groups use the same max-quantity and
                            // fill-if-empty rules, each limited to its own fields.
                            if (writePhaseWires)
                            {
                                if (sourceInfo.PhaseWireQuantity > record.PhaseWireQuantity)
                                {
                                    record.PhaseWireQuantity = sourceInfo.PhaseWireQuantity;
                                }
                                if (string.IsNullOrEmpty(record.PhaseWireSizeLabel) && !string.IsNullOrEmpty(sourceInfo.PhaseWireSizeLabel))
                                {
                                    record.PhaseWireSizeLabel = sourceInfo.PhaseWireSizeLabel;
                                }
                                if (string.IsNullOrEmpty(record.PhaseWireType) && !string.IsNullOrEmpty(sourceInfo.PhaseWireType))
                                {
                                    record.PhaseWireType = sourceInfo.PhaseWireType;
                                }
                                if (string.IsNullOrEmpty(record.PhaseWireInsulation) && !string.IsNullOrEmpty(sourceInfo.PhaseWireInsulation))
                                {
                                    record.PhaseWireInsulation = sourceInfo.PhaseWireInsulation;
                                }
                            }
                            if (writeNeutralWires)
                            {
                                if (sourceInfo.NeutralWireQuantity > record.NeutralWireQuantity)
                                {
                                    record.NeutralWireQuantity = sourceInfo.NeutralWireQuantity;
                                }
                                if (string.IsNullOrEmpty(record.NeutralWireSizeLabel) && !string.IsNullOrEmpty(sourceInfo.NeutralWireSizeLabel))
                                {
                                    record.NeutralWireSizeLabel = sourceInfo.NeutralWireSizeLabel;
                                }
                                if (string.IsNullOrEmpty(record.NeutralWireType) && !string.IsNullOrEmpty(sourceInfo.NeutralWireType))
                                {
                                    record.NeutralWireType = sourceInfo.NeutralWireType;
                                }
                                if (string.IsNullOrEmpty(record.NeutralWireInsulation) && !string.IsNullOrEmpty(sourceInfo.NeutralWireInsulation))
                                {
                                    record.NeutralWireInsulation = sourceInfo.NeutralWireInsulation;
                                }
                            }
                            if (writeGroundWires)
                            {
                                if (sourceInfo.GroundQuantity > record.GroundQuantity)
                                {
                                    record.GroundQuantity = sourceInfo.GroundQuantity;
                                }
                                if (string.IsNullOrEmpty(record.GroundSizeLabel) && !string.IsNullOrEmpty(sourceInfo.GroundSizeLabel))
                                {
                                    record.GroundSizeLabel = sourceInfo.GroundSizeLabel;
                                }
                                if (string.IsNullOrEmpty(record.GroundType) && !string.IsNullOrEmpty(sourceInfo.GroundType))
                                {
                                    record.GroundType = sourceInfo.GroundType;
                                }
                                if (string.IsNullOrEmpty(record.GroundInsulation) && !string.IsNullOrEmpty(sourceInfo.GroundInsulation))
                                {
                                    record.GroundInsulation = sourceInfo.GroundInsulation;
                                }
                            }
                        }
                    }
                    else
                    {
                        // No match leaves the record's wire fields as read from the sheet.
                        this._logger.DebugFormat(
                            "Could not find a connector with Revit source information between {0} and {1} for record {2}",
                            record.OriginKey,
                            record.DestinationKey,
                            record.RecordIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Finds the worksheet and the row where appended records start. On failure it returns
        /// false with startingRowIndex 0.
        /// </summary>
        private bool TryReadNewRecordParameters(ExcelImportConfiguration configuration, string excelFilePath, int[] columnIndices,
                                                out int startingRowIndex, out string worksheetName)
        {
            startingRowIndex = 0;
            ExcelDocumentReader reader = new ExcelDocumentReader();
            // The "<Select All>" setting does not name one sheet, so new rows go to the first
            // worksheet in the workbook.
            if (configuration.WorksheetMap.WorksheetName != "<Select All>")
            {
                worksheetName = configuration.WorksheetMap.WorksheetName;
            }
            else
            {
                worksheetName = reader.ReadWorksheetNames(excelFilePath).FirstOrDefault();
            }
            // A workbook with no worksheets gives a null name here, and the method then returns
            // false.
            if (!string.IsNullOrEmpty(worksheetName))
            {
                // Searches only the given column numbers; the header row count and header start
                // row from the map are also passed. If the last filled row is 57, rows are
                // appended from 58.
                startingRowIndex = reader.GetLastNonEmptyRowIndex(excelFilePath, worksheetName, configuration.WorksheetMap.ColumnHeaderRowCount, configuration.WorksheetMap.ColumnHeaderStartRow, columnIndices);
                startingRowIndex++; // Start one row after the last non empty value
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Creates a new record for each connector that has no Excel source data and has both an
        /// origin and a destination, where neither end passes Project.IsJBoxName. Field values come
        /// from the connector's first Revit source item. A connector whose first item is not a
        /// SourceInformationConnector gets no row.
        /// </summary>
        private void AppendNewExcelRecordsForRevitOnlyItems(List<Record> records, Project project, string sheetName, int startingRowIndex)
        {
            // Create a record for each equipment connector
            foreach (EquipmentConnector equipmentConnector in project.AllEquipmentConnectors.Values.Where(x => !x.SourceInfoContainsExcel && x.Origin != null && x.Destination != null
                                                                && !Project.IsJBoxName(x.Origin.Name) && !Project.IsJBoxName(x.Destination.Name)))
            {
                // Only the first Revit source item is used, even when the connector has several.
                SourceInformationConnector item = equipmentConnector.RevitSourceInformation.FirstOrDefault() as SourceInformationConnector;
                if (item != null)
                {
                    // The row number is consumed only here, inside the null check, so skipped
                    // connectors leave no blank rows. With sheet "Feeders" and start 58, the
                    // records get "S[Feeders]R[58]", "S[Feeders]R[59]" and so on, the form
                    // TryParseRecordIndex reads back.
                    Record newRecord = new Record
                    {
                        RecordIndex = string.Format("S[{0}]R[{1}]", sheetName, startingRowIndex++),

                        IsNew = true,

                        RunID = item.RunID,
                        EquipmentOrigin = equipmentConnector.Origin.Name,
                        OriginLocation = equipmentConnector.Origin.Location is null ? string.Empty : equipmentConnector.Origin.Location.Room,
                        EquipmentDestination = equipmentConnector.Destination.Name,
                        DestinationLocation = equipmentConnector.Destination.Location is null ? string.Empty : equipmentConnector.Destination.Location.Room,
                        CarrierSize = Math.Round(item.CarrierSize, 4),
                        CarrierType = item.CarrierType,
                        CarrierTypeString = item.CarrierTypeString,
                        Custom1 = item.Custom1,
                        Custom2 = item.Custom2,
                        Custom3 = item.Custom3,
                        Custom4 = item.Custom4,
                        Custom5 = item.Custom5,
                        Custom6 = item.Custom6,
                        Custom7 = item.Custom7,
                        Custom8 = item.Custom8,
                        Custom9 = item.Custom9,

                        EquipmentSizeLabel = item.EquipmentSizeLabel,
                        FeederSets = item.FeederSets,
                        FeederTag = item.FeederTag,
                        InstallationType = item.InstallationType,
                        PanelAicRating = item.PanelAicRating,
                        PanelFeedLocation = item.PanelFeedLocation,
                        PanelType = item.PanelType,
                        Voltage = item.Voltage,

                        WireDatabaseLabel = item.WireDatabaseLabel,
                        WireInsulation = item.WireInsulation,
                        WireQuantity = item.WireQuantity,
                        WireSizeLabel = item.WireSizeLabel,
                        WireType = item.WireType,

                        PhaseWireInsulation = item.PhaseWireInsulation,
                        PhaseWireQuantity = item.PhaseWireQuantity,
                        PhaseWireSizeLabel = item.PhaseWireSizeLabel,

                        NeutralWireInsulation = item.NeutralWireInsulation,
                        NeutralWireQuantity = item.NeutralWireQuantity,
                        NeutralWireSizeLabel = item.NeutralWireSizeLabel,

                        GroundInsulation = item.GroundInsulation,
                        GroundQuantity = item.GroundQuantity,
                        GroundSizeLabel = item.GroundSizeLabel,
                        GroundType = item.GroundType
                    };
                    // Added to the shared list, so the totals and wire steps that run after this
                    // also process the new record.
                    records.Add(newRecord);
                }
            }
        }

        /// <summary>
        /// Collects the cells of all records into one list and writes them to the workbook in a
        /// single WriteDataToWorkbook call.
        /// </summary>
        private void ExportRecords(List<Record> records, Dictionary<string, ColumnHeader> updateExistingRecordsColumnMap, Dictionary<string, ColumnHeader> updateNewRecordsColumnMap, string excelFilePath)
        {
            ColumnHeaderMapper headerMapper = new ColumnHeaderMapper();

            List<ExcelCellData> modifiedCells = new List<ExcelCellData>();
            foreach (Record record in records)
            {
                List<ExcelCellData> recordCells = this.BuildModifiedData(record, updateExistingRecordsColumnMap, updateNewRecordsColumnMap);
                modifiedCells.AddRange(recordCells);
            }

            ExcelDocumentWriter writer = new ExcelDocumentWriter(this._logger);
            writer.WriteDataToWorkbook(excelFilePath, modifiedCells, false, null);
        }

        /// <summary>
        /// Returns one cell per key in the record's column map that has a non-null header. The cell
        /// goes in the record's own worksheet and row and holds the value ReadValue returns for the
        /// key. A record whose index does not parse produces no cells, and an empty map produces an
        /// empty list.
        /// </summary>
        private List<ExcelCellData> BuildModifiedData(Record record, Dictionary<string, ColumnHeader> updateExistingRecordsColumnMap, Dictionary<string, ColumnHeader> updateNewRecordsColumnMap)
        {
            var retVal = new List<ExcelCellData>();
            Dictionary<string, ColumnHeader> columnMap = updateExistingRecordsColumnMap;
            // Appended records get identity columns as well as computed ones. Existing records get
            // only the computed columns, so their identity cells stay as the user typed them.
            if (record.IsNew)
            {
                columnMap = updateNewRecordsColumnMap;
            }

            foreach (var columnKey in columnMap.Keys)
            {
                string worksheetName;
                uint rowIndex;
                // The index is parsed again for each key with the same result each time. If it
                // fails for one key it fails for all, and the record is silently skipped.
                if (this.TryParseRecordIndex(record, out worksheetName, out rowIndex))
                {
                    var columnHeader = columnMap[columnKey];
                    if (columnHeader != null)
                    {
                        object value = this.ReadValue(record, columnKey);
                        // ColumnNumber uses the same shift by one as the column numbers given to
                        // the row search.
                        var cell = new ExcelCellData
                        {
                            ColumnNumber = columnHeader.ColumnIndex + 1,
                            Data = value,
                            RowIndex = rowIndex,
                            WorksheetName = worksheetName,
                        };

                        retVal.Add(cell);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Maps a column key to the record property written to that column. Each key a prepare step
        /// adds must have a case here, or the export throws ArgumentOutOfRangeException while
        /// building cells, before anything is written.
        /// </summary>
        private object ReadValue(Record record, string columnKey)
        {
            switch (columnKey)
            {
                case "RunIDColumn":
                    return record.RunID;
                case "EquipmentOriginColumn":
                    return record.EquipmentOrigin;
                case "OriginLocationColumn":
                    return record.OriginLocation;
                case "EquipmentDestinationColumn":
                    return record.EquipmentDestination;
                case "DestinationLocationColumn":
                    return record.DestinationLocation;
                case "EquipmentSizeColumn":
                    return record.EquipmentSizeLabel;
                case "PanelTypeColumn":
                    return record.PanelType;
                case "VoltageColumn":
                    return record.Voltage;
                case "PanelAicRatingColumn":
                    return record.PanelAicRating;
                case "PanelFeedLocationColumn":
                    return record.PanelFeedLocation;
                case "FeederTagColumn":
                    return record.FeederTag;
                case "FeederSetsColumn":
                    return record.FeederSets;
                case "CarrierSizeColumn":
                    return record.CarrierSize;
                // The carrier type column gets the text form of the type, not CarrierType itself.
                case "CarrierTypeColumn":
                    return record.CarrierTypeString;
                case "WireDatabaseColumn":
                    return record.WireDatabaseLabel;
                case "WireQuantityColumn":
                    return record.WireQuantity;
                case "WireSizeColumn":
                    return record.WireSizeLabel;
                case "WireTypeColumn":
                    return record.WireType;
                case "WireInsulationColumn":
                    return record.WireInsulation;
                case "PhaseWireQuantityColumn":
                    return record.PhaseWireQuantity;
                case "PhaseWireSizeColumn":
                    return record.PhaseWireSizeLabel;
                case "PhaseWireTypeColumn":
                    return record.PhaseWireType;
                case "PhaseWireInsulationColumn":
                    return record.PhaseWireInsulation;
                case "NeutralWireQuantityColumn":
                    return record.NeutralWireQuantity;
                case "NeutralWireSizeColumn":
                    return record.NeutralWireSizeLabel;
                case "NeutralWireTypeColumn":
                    return record.NeutralWireType;
                case "NeutralWireInsulationColumn":
                    return record.NeutralWireInsulation;
                case "GroundQuantityColumn":
                    return record.GroundQuantity;
                case "GroundSizeColumn":
                    return record.GroundSizeLabel;
                case "GroundTypeColumn":
                    return record.GroundType;
                case "GroundInsulationColumn":
                    return record.GroundInsulation;
                case "InstallationTypeColumn":
                    return record.InstallationType;
                case "TotalConduitLengthColumn":
                    return record.TotalConduitLength;
                case "TotalWireLengthColumn":
                    return record.TotalWireLength;
                case "TotalConduitBendAnglesColumn":
                    return record.TotalConduitBendAngles;
                case "Status":
                    return record.Status;
                case "Custom1":
                    return record.Custom1;
                case "Custom2":
                    return record.Custom2;
                case "Custom3":
                    return record.Custom3;
                case "Custom4":
                    return record.Custom4;
                case "Custom5":
                    return record.Custom5;
                case "Custom6":
                    return record.Custom6;
                case "Custom7":
                    return record.Custom7;
                case "Custom8":
                    return record.Custom8;
                case "Custom9":
                    return record.Custom9;

                default:
                    throw new ArgumentOutOfRangeException("Unexpected columnKey passed to ExcelExporter.ReadValue(): " + columnKey);
            }
        }

        /// <summary>
        /// Splits an index of the form "S[sheet]R[row]" into the worksheet name and row number. The
        /// greedy first group lets a sheet name contain "]R[": "S[x]R[y]R[5]" gives sheet "x]R[y"
        /// and row 5.
        /// </summary>
        private bool TryParseRecordIndex(Record record, out string worksheetName, out uint rowNumber)
        {
            worksheetName = null;
            rowNumber = 0;
            Match match = recordIndexExpression.Match(record.RecordIndex);
            if (match.Groups.Count == 3)
            {
                worksheetName = match.Groups[1].Value;
                // The row must parse as an unsigned integer. "R[-1]" or "R[abc]" makes the method
                // return false, and the record then gets no cells.
                if (uint.TryParse(match.Groups[2].Value, out rowNumber))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Scans every project connector for a match on the record's origin and destination keys.
        /// It collects all SourceInformationConnector items from the matching connectors. When the
        /// record has a RunID, only items with that exact RunID are kept; an empty RunID keeps all
        /// of them. The scan is linear, and each active prepare step runs it once per record.
        /// </summary>
        private List<SourceInformationConnector> FindConnectorRevitSourceInformation(Project project, Record record)
        {
            var retVal = new List<SourceInformationConnector>();
            var runId = record.RunID;
            var originKey = record.OriginKey;
            var destinationKey = record.DestinationKey;
            // Both keys are required because a half-empty key could match unrelated connectors;
            // without both, the list stays empty and the reason is logged.
            if (!string.IsNullOrEmpty(originKey) && !string.IsNullOrEmpty(destinationKey))
            {
                foreach (var item in project.AllEquipmentConnectors.Values)
                {
                    // A record can match more than one connector with the same origin and
                    // destination, and items from all of them are merged.
                    if (item.OriginName == originKey && item.DestinationKey == destinationKey)
                    {
                        foreach (Base.SourceInformationBase sourceInformation in item.RevitSourceInformation)
                        {
                            SourceInformationConnector revitSourceInformation = sourceInformation as SourceInformationConnector;
                            if (revitSourceInformation != null)
                            {
                                // Non-connector source items are skipped. For example, a record
                                // with RunID "R2" keeps only items whose RunID equals "R2".
                                if (string.IsNullOrEmpty(runId) || revitSourceInformation.RunID == runId)
                                {
                                    retVal.Add(revitSourceInformation);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                // Each missing key gets its own info message, so a record missing both is logged
                // twice.
                if (string.IsNullOrEmpty(originKey))
                {
                    this._logger.InfoFormat("Empty origin key for record {0}.", record.RecordIndex);
                }
                if (string.IsNullOrEmpty(destinationKey))
                {
                    this._logger.InfoFormat("Empty destination key for record {0}.", record.RecordIndex);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Static and compiled once for all instances. The ^ and $ anchors make the whole index
        /// match the pattern, and it has exactly two capture groups: the sheet name and the row
        /// number.
        /// </summary>
        private static Regex recordIndexExpression = new Regex("^S\\[(.*)\\]R\\[(.*)\\]$", RegexOptions.Compiled);
    }
}
