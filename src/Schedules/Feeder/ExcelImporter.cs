/*
 * Turns one Excel feeder-schedule workbook into a Project graph of equipment nodes joined by
 * connectors. ImportFeederSchedule registers the file as source document 0. ReadFeederRecords and
 * ParseRecords turn worksheet rows into Record objects. BuildProject then picks the root equipment
 * and calls BuildConnections, which walks the records recursively from each root, creating or
 * reusing nodes in project.AllEquipmentNodes and connectors in project.AllEquipmentConnectors.
 * Repeated rows are merged rather than duplicated: node details through
 * AddUniqueSourceInformation, connector details by RunID. A failure under one root is logged and
 * reported through connectionErrors, and the other roots are still built.
 */
namespace Calrerel.Stratus.Works.Revit.Schedules.Feeder
{
    using Calrerel.Stratus.Works.Revit.Enums;
    using Calrerel.Stratus.Works.Revit.Excel;
    using Calrerel.Stratus.Works.Revit.Logging;
    using Calrerel.Stratus.Works.Revit.Models;

    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.IO;
    using System.Linq;
    using System.Text.RegularExpressions;

    public class ExcelImporter
    {
        /// <summary>
        /// Receives row-parse failures, per-root connection failures and room-conflict warnings;
        /// the constructor stores it without a null check.
        /// </summary>
        private ILogger logger;

        /// <summary>
        /// Constructor with initialized logger.
        /// </summary>
        /// <param name="logger"></param>
        public ExcelImporter(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Imports feeder schedule information from an Excel workbook into the given model container.
        /// </summary>
        /// <param name="config"></param>
        /// <param name="filePath"></param>
        /// <param name="useLegacySchematicAppearance"></param>
        /// <param name="connectionErrors"></param>
        /// <returns></returns>
        /// <exception cref="ArgumentNullException"></exception>
        public Project ImportFeederSchedule(ExcelImportConfiguration config, string filePath, bool useLegacySchematicAppearance, out string connectionErrors)
        {
            // Only config is checked here; filePath goes unchecked to the Excel reader and to
            // SetDocumentTimeStamp.
            if (config == null)
            { 
                throw new ArgumentNullException("config");
            }

            var model = new Project();

            // The document must be added before the build: every record and source-information
            // entry carries sourceDocumentIndex 0, which points at this entry, and
            // SetDocumentTimeStamp later finds it again by Name == filePath.
            var sourceDocument = new SourceDocument()
            {
                Name = filePath,
                Configuration = config,
            };
            model.SourceDocuments.Add(sourceDocument);

            int sourceDocumentIndex = 0;

            // Read feeder data from Excel files
            List<Record> records = this.ReadFeederRecords(config.WorksheetMap, filePath, sourceDocumentIndex);

            // connectionErrors comes back empty when every root was built; otherwise it holds one
            // line per failed root.
            this.BuildProject(model, records, sourceDocumentIndex, useLegacySchematicAppearance, out connectionErrors);

            model.SetConfiguration(config);

            // Runs last and reads the file's last-write time in UTC, so the file must still be
            // reachable at filePath.
            this.SetDocumentTimeStamp(model, filePath);

            return model;
        }

        private void BuildProject(Project project, List<Record> records, int sourceDocumentIndex, bool useLegacySchematicAppearance, out string connectionErrors)
        {
            // Starts empty and is only appended to by the catch below.
            connectionErrors = string.Empty;

            // This is a deferred query, so the filter is evaluated again each time it is
            // enumerated, including by the nested loop below and by every recursive
            // BuildConnections call.
            var connectionRecords = records.Where(x => !string.IsNullOrEmpty(x.EquipmentOrigin) && !string.IsNullOrEmpty(x.DestinationKey));

            // Find all root equipment nodes...
            foreach (var currentRecord in connectionRecords)
            {
                bool hasParentRecord = false;

                // A record is a root candidate when its origin name never appears as any record's
                // EquipmentDestination. Example: with rows A→B and B→C, only A qualifies, because
                // B is the destination of the first row.
                foreach (var testRecord in connectionRecords)
                {
                    if (currentRecord.EquipmentOrigin == testRecord.EquipmentDestination)
                    {
                        hasParentRecord = true;
                        break;
                    }
                }

                if (!hasParentRecord)
                {
                    // Several rows can leave the same root (A→B and A→D). The first creates the
                    // node and later ones only merge their source information into it. The node is
                    // keyed by EquipmentOrigin here, whereas BuildConnections keys destinations by
                    // DestinationKey.
                    if (project.AllEquipmentNodes.ContainsKey(currentRecord.EquipmentOrigin))
                    {
                        EquipmentNode equipmentNode = project.AllEquipmentNodes[currentRecord.EquipmentOrigin];
                        SourceInformationNode sourceInformationNode = this.CreateSourceInformationNode(equipmentNode, currentRecord, false);
                        this.AddUniqueSourceInformation(equipmentNode, sourceInformationNode);
                    }
                    else
                    {
                        project.AllEquipmentNodes[currentRecord.EquipmentOrigin] = this.CreateEquipmentNode(project, currentRecord, false);
                    }
                }
            }

            // Build connections for each root equipment node...
            foreach (var rootNode in project.RootEquipmentNodes().Values)
            {
                // Each root is built separately, so an exception such as the circular reference
                // from BuildConnections aborts only that root's walk; nodes and connectors added
                // before the throw stay in the project.
                try
                {
                    this.BuildConnections(project, rootNode, connectionRecords, useLegacySchematicAppearance);
                }
                catch (Exception e)
                {
                    string message = string.Format("There was a problem building connections for {0}: {1}.", rootNode.Key, e.Message);
                    logger.Error(e, message);
                    // Messages accumulate one per line, so the caller receives every failed root
                    // at once.
                    connectionErrors += message + Environment.NewLine;
                }
            }
        }

        /// <summary>
        /// Builds a node named after the chosen side of the record and gives it the record's first
        /// source-information entry directly, without the duplicate check of
        /// AddUniqueSourceInformation.
        /// </summary>
        private EquipmentNode CreateEquipmentNode(Project project, Record record, bool isDestination)
        {
            var equipment = new EquipmentNode(project);

            if (isDestination)
            {
                equipment.Name = record.EquipmentDestination;
                equipment.Location.Room = record.DestinationLocation;
            }
            else
            {
                equipment.Name = record.EquipmentOrigin;
                equipment.Location.Room = record.OriginLocation;
            }

            equipment.SourceInformation.Add(this.CreateSourceInformationNode(equipment, record, isDestination));

            // Only a destination can reach this, because origins come from rows with a non-empty
            // EquipmentOrigin. Example: a row with no EquipmentDestination but DestinationLocation
            // "Room 101" yields a node stored under "Room 101" with Name "" and room "Room 101".
            // BuildConnections matches children by EquipmentOrigin == Name, and no connection row
            // has an empty origin, so recursion stops at such a node.
            if (equipment.Name == null)
            {
                // Need to rename the root item to an empty string for display purposes
                equipment.Name = string.Empty;;
            }

            return equipment;
        }

        /// <summary>
        /// Only the destination side carries the row's panel and equipment attributes; the origin
        /// side records just where the row came from. Each entry starts with a single UniqueId, the
        /// row's RecordIndex, which AddUniqueSourceInformation may later extend.
        /// </summary>
        private SourceInformationNode CreateSourceInformationNode(EquipmentNode node, Record record, bool isDestination)
        {
            SourceInformationNode equipmentSourceNode;

            if (isDestination)
            {
                equipmentSourceNode = new SourceInformationNode(node);

                equipmentSourceNode.EquipmentSizeLabel = record.EquipmentSizeLabel;
                equipmentSourceNode.PanelAicRating = record.PanelAicRating;
                equipmentSourceNode.PanelFeedLocation = record.PanelFeedLocation;
                equipmentSourceNode.PanelType = record.PanelType;
                equipmentSourceNode.Voltage = record.Voltage;
                equipmentSourceNode.SourceType = SourceType.Excel;
                equipmentSourceNode.SourceDocumentIndex = record.SourceDocumentIndex;
                equipmentSourceNode.UniqueIds = new List<string> { record.RecordIndex };
            }
            else
            {
                equipmentSourceNode = new SourceInformationNode(node);
                equipmentSourceNode.SourceType = SourceType.Excel;
                equipmentSourceNode.SourceDocumentIndex = record.SourceDocumentIndex;
                equipmentSourceNode.UniqueIds = new List<string> { record.RecordIndex };
            }

            return equipmentSourceNode;
        }

        /// <summary>
        /// Walks upward from originNode through the first incoming connector of each node and
        /// returns true if it meets destinationNode's key, meaning the new edge would close a loop.
        /// Only InConnectors[0] is followed at each step. Example: with X→A and A→B built, adding
        /// B→A starts at B, moves to A through B's first parent, matches A's key and returns true.
        /// </summary>
        private bool HasCircularParentConnection(EquipmentNode originNode, EquipmentNode destinationNode)
        {

            if (originNode == null || destinationNode == null)
            {
                return false;
            }

            string destinationKey = destinationNode.Key;
            EquipmentNode currentNode = originNode;

            while (currentNode != null)
            {
                if (currentNode.Key == destinationKey)
                {
                    return true;
                }

                if (currentNode.InConnectors != null && currentNode.InConnectors.Count > 0)
                {
                    currentNode = currentNode.InConnectors[0].Origin;
                }
                else
                {
                    currentNode = null;
                }

            };

            return false;
        }

        /// <summary>
        /// Builds connections between two equipment nodes.
        /// </summary>
        /// <param name="project"></param>
        /// <param name="originNode"></param>
        /// <param name="records"></param>
        /// <param name="useLegacySchematicAppearance"></param>
        private void BuildConnections(Project project, EquipmentNode originNode, IEnumerable<Record> records, bool useLegacySchematicAppearance)
        {
            // Works depth-first. For each row leaving originNode (matched by Name), the
            // destination node is found or created, a connector from origin to destination is
            // reused or created, and the row is attached to that connector as a
            // SourceInformationConnector before the walk recurses into the destination. The RunID
            // check on the connector keeps the same feeder from being attached twice and skips the
            // recursion for a row already handled. Example: rows A→B (run 1) and B→C (run 2) from
            // root A create B and connector A→B, then C and connector B→C.
            foreach (Record r in records.Where(x => x.EquipmentOrigin == originNode.Name))
            {
                EquipmentNode destinationNode = null;

                // Destinations are looked up by DestinationKey, so a row with no
                // EquipmentDestination attaches to a node named after its DestinationLocation.
                if (project.AllEquipmentNodes.ContainsKey(r.DestinationKey))
                {
                    destinationNode = project.AllEquipmentNodes[r.DestinationKey];

                    // determine if a circular connection between equipment nodes
                    // of a connector is being created. if it is abort, project cannot handle it right now
                    if (this.HasCircularParentConnection(originNode, destinationNode))
                    {
                        // Only a node already in the project is checked, since only such a node
                        // can already sit above originNode. The exception is caught by
                        // BuildProject, which logs it and abandons the rest of this root's walk.
                        throw new Exception("Circular Reference\nFROM: " + originNode.Key + " TO: " + destinationNode.Key);
                    }

                    // The row's destination-side panel attributes are merged into the existing
                    // node, extending UniqueIds when they match an entry already there.
                    SourceInformationNode node = this.CreateSourceInformationNode(destinationNode, r, true);
                    this.AddUniqueSourceInformation(destinationNode, node);

                    // Metadata warning...
                    if (destinationNode.Location.Room != r.DestinationLocation)
                    {
                        // The first room stored on the node is kept; a later conflicting row only
                        // produces this warning.
                        logger.WarnFormat("BuildConnections: Destination {0} contains conflicting room information {1} vs. {2}", r.EquipmentDestination, destinationNode.Location.Room, r.DestinationLocation);
                    }
                }
                else
                {
                    destinationNode = this.CreateEquipmentNode(project, r, true);
                    // Stored under DestinationKey, which equals the node's Name unless the row had
                    // no EquipmentDestination.
                    project.AllEquipmentNodes[r.DestinationKey] = destinationNode;
                }

                // Metadata connection...
                EquipmentConnector connector = originNode.OutConnectors.FirstOrDefault(x => x.Destination == destinationNode);

                // Connectors are matched by destination node reference, so several rows between
                // the same two nodes share one connector and differ only in their
                // source-information entries.
                if (connector == null)
                {
                    connector = new EquipmentConnector(project)
                    {
                        Name = System.Guid.NewGuid().ToString(),
                        Origin = originNode,
                        Destination = destinationNode,
                    };

                    project.AllEquipmentConnectors[connector.Name] = connector;
                    originNode.OutConnectors.Add(connector);

                    // In legacy mode a destination keeps one incoming connector: the first fills
                    // slot 0 and any later new parent replaces it, while the previous parent's
                    // OutConnectors entry is left in place. Otherwise every new parent is
                    // appended.
                    if (useLegacySchematicAppearance)
                    {
                        if (destinationNode.InConnectors.Count == 0)
                        {
                            // A destination node with no parent is a root node...
                            destinationNode.InConnectors.Add(connector);
                        }
                        else
                        {
                            // A destination node with one parent...
                            destinationNode.InConnectors[0] = connector;
                        }

                        // Note: Here we demonstrate the intentional inability for the legacy user to
                        // add multiple parent connections for a given destination node. This the
                        // implementation of legacy push / pull buttons which manipulate the InConnectors
                        // collection indirectly.
                    }
                    else
                    {
                        // A destination node can have unlimited parent connections
                        destinationNode.InConnectors.Add(connector);
                    }
                }

                // Ensure that each feeder is only connected once...
                if (connector.SourceInformation.FirstOrDefault(x => ((x as SourceInformationConnector)?.RunID == r.RunID)) == null)
                {
                    // Source information...
                    connector.SourceInformation.Add(new SourceInformationConnector(connector, r, originNode.Key, destinationNode.Key));

                    // Recurse...
                    this.BuildConnections(project, destinationNode, records, useLegacySchematicAppearance);
                }
            }
        }

        // ne new source information is unique, add it
        // otherwise append stratusUniqueIds to the matched source info
        private void AddUniqueSourceInformation(EquipmentNode equipmentNode, SourceInformationNode newSourceInfo)
        {
            // Merges a new entry into an existing one when the six compared fields match,
            // appending the new UniqueIds to it; otherwise adds the entry. Voltage is not
            // compared, so the earlier entry's voltage stays. Origin-side entries are created
            // without panel fields, so repeated origin rows from the same document collapse into
            // one entry whose UniqueIds list every such row.
            foreach (SourceInformationNode sourceInfo in equipmentNode.SourceInformation)
            {
                if (sourceInfo.EquipmentSizeLabel == newSourceInfo.EquipmentSizeLabel &&
                    sourceInfo.PanelAicRating == newSourceInfo.PanelAicRating &&
                    sourceInfo.PanelFeedLocation == newSourceInfo.PanelFeedLocation &&
                    sourceInfo.PanelType == newSourceInfo.PanelType &&
                    sourceInfo.SourceDocumentIndex == newSourceInfo.SourceDocumentIndex &&
                    sourceInfo.SourceType == newSourceInfo.SourceType)
                {
                    sourceInfo.UniqueIds.AddRange(newSourceInfo.UniqueIds);
                    return;
                }
            }

            equipmentNode.SourceInformation.Add(newSourceInfo);
        }

        #region Record Parsing...
        /// <summary>
        /// Read excel feeder table into raw record for later building connection map
        /// </summary>
        /// <param name="map">Excel workbook locator (what excel file to use)</param>
        /// <param name="filePath"></param>
        /// <param name="sourceDocumentIndex"></param>
        /// <returns></returns>
        internal List<Record> ReadFeederRecords(WorksheetMap map, string filePath, int sourceDocumentIndex)
        {
            var records = new List<Record>();

            ExcelDocumentReader reader = new ExcelDocumentReader();

            // The literal "<Select All>" reads every sheet the reader lists, parsing each with the
            // same column map and header settings; any other value is treated as a single sheet
            // name.
            if (map.WorksheetName == "<Select All>")
            {
                var sheetNames = reader.ReadWorksheetNames(filePath);

                foreach (var sheetName in sheetNames)
                {
                    var table = reader.ReadWorksheetAsDataTable(filePath, sheetName, map.ColumnHeaderRowCount, map.ColumnHeaderStartRow, 0);
                    // Sheets with no data rows are skipped without a log entry.
                    if (table.Rows.Count > 0)
                    {
                        ParseRecords(sheetName, table, records, map, sourceDocumentIndex);
                    }
                }
            }
            else
            {
                DataTable dataTable = reader.ReadWorksheetAsDataTable(filePath, map.WorksheetName, map.ColumnHeaderRowCount, map.ColumnHeaderStartRow, 0);
                if (dataTable.Rows.Count > 0)
                {
                    ParseRecords(map.WorksheetName, dataTable, records, map, sourceDocumentIndex);
                }
            }

            return records;
        }

        /// <summary>
        /// Resolves every mapped column once, then turns each qualifying row into a Record appended
        /// to records. Unmapped columns resolve to -1, which GetString turns into null and
        /// GetInteger into 0, so optional fields stay empty. An exception in one row is logged and
        /// that row is dropped; the remaining rows still parse.
        /// </summary>
        private void ParseRecords(string worksheetName, DataTable dataTable, List<Record> records, WorksheetMap map, int sourceDocumentIndex)
        {
            // Current feeder metadata column map...
            int runIDColIndex = GetDataTableColumnIndex(map.RunIDMapping);
            int equipmentOriginColIndex = GetDataTableColumnIndex(map.EquipmentOriginMapping);
            int originLocationColIndex = GetDataTableColumnIndex(map.OriginLocationMapping);
            int equipmentDestinationColIndex = GetDataTableColumnIndex(map.EquipmentDestinationMapping);
            int destinationLocationColIndex = GetDataTableColumnIndex(map.DestinationLocationMapping);
            int equipmentSizeColIndex = GetDataTableColumnIndex(map.EquipmentSizeMapping);
            int panelTypeColIndex = GetDataTableColumnIndex(map.PanelTypeMapping);
            int voltageColIndex = GetDataTableColumnIndex(map.VoltageMapping);
            int panelIACRatingColIndex = GetDataTableColumnIndex(map.PanelAicRatingMapping);
            int panelFeedLocationColIndex = GetDataTableColumnIndex(map.PanelFeedLocationMapping);
            int feederTagColIndex = GetDataTableColumnIndex(map.FeederTagMapping);
            int feederSetsColIndex = GetDataTableColumnIndex(map.FeederSetsMapping);
            int carrierSizeColIndex = GetDataTableColumnIndex(map.CarrierSizeMapping);
            int carrierTypeColIndex = GetDataTableColumnIndex(map.CarrierTypeMapping);
            int wireDatabaseColIndex = GetDataTableColumnIndex(map.WireDatabaseMapping);
            int wireQuantityColIndex = GetDataTableColumnIndex(map.WireQuantityMapping);
            int wireSizeColIndex = GetDataTableColumnIndex(map.WireSizeMapping);
            int wireTypeColIndex = GetDataTableColumnIndex(map.WireTypeMapping);
            int wireInsulationColIndex = GetDataTableColumnIndex(map.WireInsulationMapping);
            int phaseWireQuantityColIndex = GetDataTableColumnIndex(map.PhaseWireQuantityMapping);
            int phaseWireSizeColIndex = GetDataTableColumnIndex(map.PhaseWireSizeMapping);
            int phaseWireTypeColIndex = GetDataTableColumnIndex(map.PhaseWireTypeMapping);
            int phaseWireInsulationColIndex = GetDataTableColumnIndex(map.PhaseWireInsulationMapping);
            int neutralWireQuantityColIndex = GetDataTableColumnIndex(map.NeutralWireQuantityMapping);
            int neutralWireSizeColIndex = GetDataTableColumnIndex(map.NeutralWireSizeMapping);
            int neutralWireTypeColIndex = GetDataTableColumnIndex(map.NeutralWireTypeMapping);
            int neutralWireInsulationColIndex = GetDataTableColumnIndex(map.NeutralWireInsulationMapping);
            int groundWireQuantityColIndex = GetDataTableColumnIndex(map.GroundQuantityMapping);
            int groundWireSizeColIndex = GetDataTableColumnIndex(map.GroundSizeMapping);
            int groundWireTypeColIndex = GetDataTableColumnIndex(map.GroundTypeMapping);
            int groundWireInsulationColIndex = GetDataTableColumnIndex(map.GroundInsulationMapping);
            int installationTypeColIndex = GetDataTableColumnIndex(map.InstallationTypeMapping);
            int custom1ColIndex = GetDataTableColumnIndex(map.Custom1Mapping);
            int custom2ColIndex = GetDataTableColumnIndex(map.Custom2Mapping);
            int custom3ColIndex = GetDataTableColumnIndex(map.Custom3Mapping);
            int custom4ColIndex = GetDataTableColumnIndex(map.Custom4Mapping);
            int custom5ColIndex = GetDataTableColumnIndex(map.Custom5Mapping);
            int custom6ColIndex = GetDataTableColumnIndex(map.Custom6Mapping);
            int custom7ColIndex = GetDataTableColumnIndex(map.Custom7Mapping);
            int custom8ColIndex = GetDataTableColumnIndex(map.Custom8Mapping);
            int custom9ColIndex = GetDataTableColumnIndex(map.Custom9Mapping);

            // Only these six columns set the minimum row width; if all of them are unmapped the
            // maximum is -1 and no row is rejected on width.
            int maxIndex = FindMax(equipmentOriginColIndex, originLocationColIndex, equipmentDestinationColIndex, destinationLocationColIndex, feederTagColIndex, carrierSizeColIndex);

            foreach (DataRow row in dataTable.Rows)
            {
                try
                {
                    // Narrower rows are skipped silently, without a log entry.
                    if (row.ItemArray.Length >= maxIndex)
                    {
                        // Exit, the equipment origin contains no value and thus cannot be ordered...
                        if (string.IsNullOrEmpty(GetString(row, equipmentOriginColIndex)))
                        {
                            // A row without an origin cannot be placed in the tree.
                            continue;
                        }
                        // Exit, the destination contains no linking information and is therefore invalid...
                        else if (string.IsNullOrEmpty(GetString(row, equipmentDestinationColIndex)) && string.IsNullOrEmpty(GetString(row, destinationLocationColIndex)))
                        {
                            // At least one of the two is required, because Record.DestinationKey
                            // falls back from the destination equipment to the destination
                            // location.
                            continue;
                        }

                        // Parse the carrier...
                        CarrierType carrierType;
                        double carrierSize;
                        // The carrier-size label alone supplies both the carrier type and the
                        // numeric size; the separate carrier-type column is only kept as raw text
                        // in CarrierTypeString.
                        this.ParseCarrierInformation(GetString(row, carrierSizeColIndex), out carrierType, out carrierSize);

                        // Create the record...
                        var r = new Record()
                        {
                            IsNew = false,
                            RunID = GetString(row, runIDColIndex),
                            EquipmentOrigin = GetString(row, equipmentOriginColIndex),
                            OriginLocation = GetString(row, originLocationColIndex),
                            EquipmentDestination = GetString(row, equipmentDestinationColIndex),
                            DestinationLocation = GetString(row, destinationLocationColIndex),
                            EquipmentSizeLabel = GetString(row, equipmentSizeColIndex),
                            PanelType = GetString(row, panelTypeColIndex),
                            Voltage = GetString(row, voltageColIndex),
                            PanelAicRating = GetString(row, panelIACRatingColIndex),
                            PanelFeedLocation = GetString(row, panelFeedLocationColIndex),
                            FeederTag = GetString(row, feederTagColIndex),
                            FeederSets = GetInteger(row, feederSetsColIndex),
                            CarrierType = carrierType,
                            CarrierSize = carrierSize,
                            CarrierTypeString = GetString(row, carrierTypeColIndex),
                            WireDatabaseLabel = GetString(row, wireDatabaseColIndex),
                            WireQuantity = GetInteger(row, wireQuantityColIndex),
                            WireSizeLabel = GetString(row, wireSizeColIndex),
                            WireType = GetString(row, wireTypeColIndex),
                            WireInsulation = GetString(row, wireInsulationColIndex),
                            PhaseWireQuantity = GetInteger(row, phaseWireQuantityColIndex),
                            PhaseWireQuantityString = GetString(row, phaseWireQuantityColIndex),
                            PhaseWireSizeLabel = GetString(row, phaseWireSizeColIndex),
                            PhaseWireType = GetString(row, phaseWireTypeColIndex),
                            PhaseWireInsulation = GetString(row, phaseWireInsulationColIndex),
                            NeutralWireQuantity = GetInteger(row, neutralWireQuantityColIndex),
                            NeutralWireQuantityString = GetString(row, neutralWireQuantityColIndex),
                            NeutralWireSizeLabel = GetString(row, neutralWireSizeColIndex),
                            NeutralWireType = GetString(row, neutralWireTypeColIndex),
                            NeutralWireInsulation = GetString(row, neutralWireInsulationColIndex),
                            GroundQuantity = GetInteger(row, groundWireQuantityColIndex),
                            GroundQuantityString = GetString(row, groundWireQuantityColIndex),
                            GroundSizeLabel = GetString(row, groundWireSizeColIndex),
                            GroundType = GetString(row, groundWireTypeColIndex),
                            GroundInsulation = GetString(row, groundWireInsulationColIndex),
                            InstallationType = GetString(row, installationTypeColIndex),
                            Custom1 = GetString(row, custom1ColIndex),
                            Custom2 = GetString(row, custom2ColIndex),
                            Custom3 = GetString(row, custom3ColIndex),
                            Custom4 = GetString(row, custom4ColIndex),
                            Custom5 = GetString(row, custom5ColIndex),
                            Custom6 = GetString(row, custom6ColIndex),
                            Custom7 = GetString(row, custom7ColIndex),
                            Custom8 = GetString(row, custom8ColIndex),
                            Custom9 = GetString(row, custom9ColIndex),
                            SourceDocumentIndex = sourceDocumentIndex,
                            RecordIndex = string.Format("S[{0}]R[{1}]", worksheetName, row[0])
                        };

                        // The run id is used as the generic identifer...
                        if (string.IsNullOrEmpty(r.RunID))
                        {
                            // RecordIndex is built in the RECORD_INDEX_STRING_FORMAT shape from
                            // the sheet name and the value in the table's first column, e.g.
                            // "S[Feeders]R[12]". It becomes the RunID when none was mapped or the
                            // cell was blank, so every feeder still has an identifier for the
                            // connector de-duplication in BuildConnections.
                            r.RunID = r.RecordIndex;
                        }

                        records.Add(r);
                    }
                }
                catch (Exception e)
                {
                    logger.Error(e, "Error parsing Excel feeder schedule record");
                }
            }
        }

        /// <summary>
        /// zero index the column of mapping object
        /// </summary>
        /// <param name="mapping"></param>
        /// <returns></returns>
        private int GetDataTableColumnIndex(Mapping mapping)
        {
            // Shifts the mapped column by one, so a header at ColumnIndex 0 reads table column 1;
            // table column 0 is read separately through row[0] for RecordIndex. A null mapping, or
            // a target with empty header text (HasTarget false), gives -1, meaning unmapped.
            if (mapping != null && mapping.HasTarget)
            {
                return mapping.Target.ColumnIndex + 1;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Derives a carrier type and size from one label. The type comes from keywords in the
        /// upper-cased text, checked in order: CT or TRAY, then MC or FLEX, otherwise conduit, so
        /// any non-empty label gets at least a conduit type. An empty or null label leaves
        /// Unspecified and 0.0.
        /// </summary>
        private void ParseCarrierInformation(string carrierSizeLabel, out CarrierType carrierType, out double carrierSize)
        {
            carrierType = CarrierType.Unspecified;
            carrierSize = 0.0;

            if (!string.IsNullOrEmpty(carrierSizeLabel))
            {
                var text = carrierSizeLabel.Trim().ToUpper();

                // Parse carrier type...
                if (text.Contains("CT") || text.Contains("TRAY"))
                {
                    carrierType = CarrierType.CableTray;
                }
                else if (text.Contains("MC") || text.Contains("FLEX"))
                {
                    carrierType = CarrierType.Flex;
                }
                else
                {
                    carrierType = CarrierType.Conduit;
                }

                // Parse carrier size...

                if (carrierSizeLabel.EndsWith("\""))
                {
                    // Drops one trailing inch mark, so a label such as 2" parses directly as 2.0
                    // below.
                    carrierSizeLabel = carrierSizeLabel.Substring(0, carrierSizeLabel.Length - 1);
                }

                // Try parse straight double value...
                if (!double.TryParse(carrierSizeLabel, out carrierSize))
                {
                    // Parse fractional value containing "x - yyy / zzz"
                    Regex rx = new Regex(@"(\d+)+[- ?]+(\d+)+[/]+(\d+)"""); // This handles using the "-" or " ?" often used in the excel workbook
                    // The pattern runs on the trimmed, upper-cased text, which still ends with the
                    // inch mark. It requires a whole number, a separator, a numerator, a slash, a
                    // denominator and then the mark. Example: 1-1/2" fails the plain parse,
                    // matches with a=1, b=1, c=2, and gives 1.5.
                    Match match = rx.Match(text);
                    if (match.Success)
                    {
                        double a, b, c;
                        // A zero denominator is refused, which leaves the size at 0, the value the
                        // failed TryParse already set.
                        if (match.Groups.Count == 4 &&
                            double.TryParse(match.Groups[1].Value, out a) &&
                            double.TryParse(match.Groups[2].Value, out b) &&
                            double.TryParse(match.Groups[3].Value, out c) &&
                            c > 0.0)
                        {
                            carrierSize = a + b / c;
                        }
                    }
                    else
                    {
                        // Parse simple "x"...
                        Regex simple = new Regex(@"(\d+)""");
                        // Reached only when the fractional pattern does not match; it takes the
                        // digits directly before an inch mark. Example: CT 4" gives CableTray with
                        // size 4. If nothing matches, the size stays 0.
                        match = simple.Match(text);
                        if (match.Success && match.Groups.Count == 2)
                        {
                            double.TryParse(match.Groups[1].Value, out carrierSize);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Non-integer text such as 2.5 or 2/0 x2, an unmapped column and an empty cell all give 0,
        /// so a 0 cannot be told apart from a missing value.
        /// </summary>
        private int GetInteger(DataRow row, int index)
        {
            int value;
            if (!int.TryParse(this.GetString(row, index), out value))
            {
                value = 0;
            }

            return value;
        }

        private string GetString(DataRow row, int index)
        {
            // Out-of-range indexes, including -1 for unmapped columns, return null instead of
            // throwing.
            if (index >= 0 && index < row.ItemArray.Length)
            {
                object obj = row[index];

                // Empty DataTable cells normally hold DBNull.Value rather than null; that becomes
                // an empty string after ToString and Trim.
                if (obj == null)
                {
                    return null;
                }

                return obj.ToString().Trim();
            }

            return null;
        }

        private int FindMax(params int[] list)
        {
            // Starts at int.MinValue so that negative inputs are still compared; with no arguments
            // that value is returned.
            int max = int.MinValue;

            foreach (int i in list)
            {
                if (i > max)
                {
                    max = i;
                }
            }

            return max;
        }
        #endregion

        /// <summary>
        /// Set Created / Last Modified timestamp for a given project...
        /// </summary>
        /// <param name="project"></param>
        /// <param name="filePath"></param>
        private void SetDocumentTimeStamp(Project project, string filePath)
        {
            FileInfo info = new FileInfo(filePath);
            // First throws if no source document has exactly this name, so this must run after
            // ImportFeederSchedule has added the document.
            project.SourceDocuments.First(x => x.Name == filePath).LastSavedDateTime = info.LastWriteTimeUtc;
        }
    }
}
