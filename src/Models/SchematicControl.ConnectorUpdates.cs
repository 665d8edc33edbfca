/*
 * Keeps the schematic project's connector source records in step with Revit model changes.
 * UpdateConnectorsForNodeOnModify runs when a node element is modified. It finds the connectors
 * attached to the node, using the node's old key if it was renamed, and re-traces each record's
 * run from its first valid element. It then rewrites the record's From/To names from the panel or
 * junction box that CalculatePanelsAndJunctions finds. UpdateConnectorSourceInfo finds or creates
 * the Revit record for a document index, anchor element and run ID, fills a new record from mapped
 * parameters with fallback to the matching Excel record, then refreshes length, bend, endpoint
 * names and limits. It runs compliance through a Wire built by GetWireManager.
 */
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Schedules.Feeder;
using Calrerel.Stratus.Works.Revit.UserInterface.Views.WirePull;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Calrerel.Stratus.Works.Revit.Models
{
    /// <summary>
    /// This class represents the schematic control that the application uses to manage the data in the schematic module.
    /// </summary>
    public partial class SchematicControl : INotifyPropertyChanged
    {
        /// <summary>
        /// Re-traces every connector record that touches a modified node and rewrites the end that
        /// names the node. It returns without doing anything when the project, document, element or
        /// node is null. The map is keyed by new name and holds the old name, because the project's
        /// EquipmentNode still carries the old key during this transaction. For example, if a node
        /// is renamed from "JB-1" to "JB-2", node.Key is "JB-2", the map holds {"JB-2": "JB-1"},
        /// and connectors are searched and matched by "JB-1".
        /// </summary>
        private void UpdateConnectorsForNodeOnModify(
            Autodesk.Revit.DB.Element element, EquipmentNode node, Dictionary<string, string> mapNewNameToOldNameForModifiedNodes)
        {
            if (_project == null || _document == null || element == null || node == null)
            {
                return;
            }

            // retrieve node key - which is an old name, in case it is being modified in this transaction
            // --> means that EquipmentNode in Project has not been updated yet
            string nodeKey = node.Key;
            // A null map, or a node that was not renamed, leaves nodeKey equal to node.Key, so
            // lookups then use the current name.
            if (mapNewNameToOldNameForModifiedNodes != null &&
                mapNewNameToOldNameForModifiedNodes.ContainsKey(node.Key))
            {
                nodeKey = mapNewNameToOldNameForModifiedNodes[node.Key];
            }

            // Read once per call and passed through to CalculatePanelsAndJunctions for every
            // traced record.
            bool automaticNodeDetection = WorksApplication.SettingsViewModel.LocalSettings.AutomaticSchematicNodeDetection;

            // find the connectors in a Project that are connected to the node
            IEnumerable<EquipmentConnector> connectors = _project.FindConnectorsThatConnectToNode(nodeKey);

            // for each of these connectors
            foreach (EquipmentConnector connector in connectors)
            {
                // These three dictionaries are created once per connector and shared by all of
                // that connector's records. They are passed by ref to CalculatePanelsAndJunctions,
                // so each connector starts from a set holding only the modified element.
                Dictionary<Autodesk.Revit.DB.Document, List<ElementId>> nodes = new Dictionary<Autodesk.Revit.DB.Document, List<ElementId>>();
                Dictionary<Autodesk.Revit.DB.Document, List<ElementId>> rooms = new Dictionary<Autodesk.Revit.DB.Document, List<ElementId>>();
                Dictionary<Autodesk.Revit.DB.Document, List<ElementId>> retrieveGeometry = new Dictionary<Autodesk.Revit.DB.Document, List<ElementId>>();

                // A Room is seeded into the rooms set and any other element into the nodes set,
                // both keyed by the element's own document.
                if (element is Autodesk.Revit.DB.Architecture.Room)
                {
                    rooms[element.Document] = new List<ElementId>() { element.Id };
                }
                else
                {
                    nodes[element.Document] = new List<ElementId>() { element.Id };
                }

                //
                // Update Rules with new name
                //

                // Rules

                foreach (Base.SourceInformationBase source in connector.RevitSourceInformation)
                {
                    // Only SourceInformationConnector records carry From/To names; any other kind
                    // of source record is skipped.
                    var isConnectorSource = source as SourceInformationConnector;

                    if (isConnectorSource is null)
                    {
                        continue;
                    }

                    // A record is skipped only when both ends are named and neither holds the old
                    // name. A record with an empty end is still traced even if it never referred
                    // to this node, so the node can be written into the empty end.
                    if (!string.IsNullOrEmpty(isConnectorSource.FromName) && !string.IsNullOrEmpty(isConnectorSource.ToName) &&
                        isConnectorSource.FromName != nodeKey && isConnectorSource.ToName != nodeKey)
                    {
                        continue;
                    }

                    // Node name change only affects connector if to node or from node matches node old name
                    List<string> ids = isConnectorSource.UniqueIds;
                    // A record with no element ids has nothing to trace, so it is left unchanged.
                    if (ids.Count == 0)
                    {
                        continue;
                    }

                    // The trace starts from a single element, the first of the record's unique ids
                    // that GetFirstValidElementIdFromUniqueIds accepts.
                    List<ElementId> elementIds = new List<ElementId>() { GetFirstValidElementIdFromUniqueIds(ids) };
                    // The graph configuration passes null for everything except a conduit
                    // connectable factory. That factory gets the conduit helper and the flex pipe
                    // category from global settings.
                    System.Collections.Generic.List<SystemGraph> systemGraphs = Helpers.SystemGraphHelper.GetSystemGraphs(_document, LogManager.Logger,
                            new SystemGraphConfiguration
                            (
                                null,
                                null,
                                null,
                                null,
                                new WireWorksConduitConnectableFactory
                                (
                                    ConduitHelper.Instance,
                                    null,
                                    WorksApplication.SettingsViewModel.GlobalSettings.CategoryFlexPipe
                            )),
                        elementIds);

                    // ignore if no data
                    if (systemGraphs.Count == 1)
                    {
                        // Only a result of exactly one graph is used; zero or several graphs leave
                        // the record as it was.
                        SystemGraph systemGraph = systemGraphs[0];
                        // The graph's anchor and its last connectable are passed as the two ends
                        // of the run. The two elements found come back as panelGeoFound and
                        // retrieveGeoFound, and the last out value is discarded.
                        CalculatePanelsAndJunctions(
                            systemGraph.SystemNode.AnchorConnectable, systemGraph.LastConnectable(), ref nodes, ref rooms, ref retrieveGeometry,
                            out Autodesk.Revit.DB.Element panelGeoFound, out Autodesk.Revit.DB.Element retrieveGeoFound, automaticNodeDetection, out _);

                        // The comparison uses node.Key, the current name, rather than nodeKey. An
                        // end holding the old name is renamed first; otherwise the name is written
                        // only into an empty end, From before To.
                        if (panelGeoFound != null || retrieveGeoFound != null)
                        {
                            // The names of the two found elements are compared below against the
                            // node's current key.
                            string nodeGeo1 = GetPanelOrJunctionBoxName(panelGeoFound);
                            string nodeGeo2 = GetPanelOrJunctionBoxName(retrieveGeoFound);

                            // The first found element takes priority, and only one end of the
                            // record is changed per record. For example, with FromName "JB-1",
                            // ToName "P-3" and the node renamed to "JB-2", nodeGeo1 "JB-2" matches
                            // node.Key, so FromName becomes "JB-2" and ToName is untouched.
                            if (nodeGeo1 == node.Key)
                            {
                                // Because nodeGeo1 equals node.Key here, each assignment in this
                                // branch writes the node's current name.
                                if (isConnectorSource.FromName == nodeKey)
                                {
                                    isConnectorSource.FromName = nodeGeo1;
                                }
                                else if (isConnectorSource.ToName == nodeKey)
                                {
                                    isConnectorSource.ToName = nodeGeo1;
                                }
                                else if (string.IsNullOrEmpty(isConnectorSource.FromName))
                                {
                                    isConnectorSource.FromName = nodeGeo1;
                                }
                                else if (string.IsNullOrEmpty(isConnectorSource.ToName))
                                {
                                    isConnectorSource.ToName = nodeGeo1;
                                }
                            }
                            else if (nodeGeo2 == node.Key)
                            {
                                // This branch is the same as the one above, but matches the second
                                // found element; it runs only when the first did not match.
                                if (isConnectorSource.FromName == nodeKey)
                                {
                                    isConnectorSource.FromName = nodeGeo2;
                                }
                                else if (isConnectorSource.ToName == nodeKey)
                                {
                                    isConnectorSource.ToName = nodeGeo2;
                                }
                                else if (string.IsNullOrEmpty(isConnectorSource.FromName))
                                {
                                    isConnectorSource.FromName = nodeGeo2;
                                }
                                else if (string.IsNullOrEmpty(isConnectorSource.ToName))
                                {
                                    isConnectorSource.ToName = nodeGeo2;
                                }
                            }
                        }
                        else
                        {
                            // No panel or junction box was found along the run. If the old key is
                            // a junction box name according to Project.IsJBoxName, the end holding
                            // it is cleared, From before To. Other node names are kept.
                            if (Project.IsJBoxName(nodeKey))
                            {
                                if (isConnectorSource.FromName == nodeKey)
                                {
                                    isConnectorSource.FromName = "";
                                }
                                else if (isConnectorSource.ToName == nodeKey)
                                {
                                    isConnectorSource.ToName = "";
                                }
                            }
                        }
                    }
                }

                // notify EquipmentConnector object that one of its Rule objects got renamed
                connector.NotifyPropertiesChanged();
            }
        }

        /// <summary>
        /// Updates source information of a connector
        /// </summary>
        /// <param name="iSourceDocumentIndex">Source document index</param>
        /// <param name="connector">Connector to update</param>
        /// <param name="systemGraph">System graph</param>
        /// <param name="workSharingFailuresPreprocessor">Work sharing failure preprocessor</param>
        private void UpdateConnectorSourceInfo(
            EquipmentConnector connector, int iSourceDocumentIndex, SystemGraph systemGraph,
            string node1nameGeoFound, string node2nameGeoFound,
            string runId,
            WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            // wwcc is assigned only when a new record is created. For an existing record it stays
            // null, so the parameter mapping below is skipped and the compliance check receives a
            // null element.
            WireWorksConduitConnectable wwcc = null;
            // A record is reused only when all three match: the same source document index, the
            // graph's anchor UniqueId among its ids, and a RunID equal to runId.
            SourceInformationConnector sic =
                connector.RevitSourceInformation.FirstOrDefault(x => x.SourceDocumentIndex == iSourceDocumentIndex &&
                x.UniqueIds.Contains(systemGraph.SystemNode.AnchorConnectable.UniqueId) &&
                (x as SourceInformationConnector).RunID == runId) as SourceInformationConnector;

            // No matching record exists, so a new Revit record is created for this document index
            // and attached to the connector.
            if (sic == null)
            {
                sic = new SourceInformationConnector(connector)
                {
                    SourceType = SourceType.Revit,
                    SourceDocumentIndex = iSourceDocumentIndex,
                };

                // Every connectable in the graph is stored, not just the anchor. This lets the
                // anchor lookup above find this record on later calls and lets GetWireManager
                // resolve the whole run.
                sic.UniqueIds.AddRange(systemGraph.GetAllConnectableUniqueIds());
                connector.SourceInformation.Add(sic);

                if (systemGraph.SystemNode != null)
                {
                    // If the anchor is not a WireWorksConduitConnectable, wwcc stays null and none
                    // of the first-time values below are set.
                    wwcc = systemGraph.SystemNode.AnchorConnectable as WireWorksConduitConnectable;
                }

                if (wwcc != null)
                {
                    // A FlexPipe anchor gives CarrierType.Flex and any other element gives
                    // Conduit; the size comes from the anchor's nominal diameter.
                    sic.CarrierType = wwcc.Element is Autodesk.Revit.DB.Plumbing.FlexPipe ? CarrierType.Flex : CarrierType.Conduit;
                    sic.CarrierSize = wwcc.NominalDiameter;

                    //
                    // Update values only here for the first time

                    ExcelImportConfiguration configuration = WorksApplication.SchematicControl.Project.ActiveConfiguration;
                    // The configuration is read through WorksApplication.SchematicControl rather
                    // than this instance's _project. With no configuration or worksheet map, only
                    // carrier type and size are set on the new record.
                    if (configuration != null && configuration.WorksheetMap != null && systemGraph.SystemNode != null)
                    {
                        // The run ID is taken from the mapped parameter on the anchor when a RunID
                        // mapping with a target and a parameter name exists. Otherwise the passed
                        // runId is used as the fallback below.
                        if (configuration.WorksheetMap.RunIDMapping != null && configuration.WorksheetMap.RunIDMapping.HasTarget
                            && !string.IsNullOrEmpty(configuration.WorksheetMap.RunIDMapping.ParameterName))
                        {
                            sic.RunID = wwcc.GetParameterValue(configuration.WorksheetMap.RunIDMapping.ParameterName);
                        }
                        //
                        // Se mesmo assim o RunID estiver vazio, assume o valor passado por parâmetro
                        //
                        if (string.IsNullOrEmpty(sic.RunID) && !string.IsNullOrEmpty(runId))
                        {
                            // The parameter value wins when non-empty; runId fills in only when
                            // the parameter gave nothing.
                            sic.RunID = runId;
                        }

                        // The Excel record with the same RunID supplies fallback values for each
                        // field below. A null RunID matches an Excel record whose RunID is also
                        // null. With no match, oldSic is null and empty values stay empty.
                        SourceInformationConnector oldSic = connector.ExcelSourceInformation.FirstOrDefault(x => (x as SourceInformationConnector)?.RunID == sic.RunID) as SourceInformationConnector;

                        //
                        // FeederSets

                        if (configuration.WorksheetMap.FeederSetsMapping != null && configuration.WorksheetMap.FeederSetsMapping.HasTarget)
                        {
                            // FeederSets differs from the string fields. The parameter must parse
                            // as an int, so "3" gives 3, while "3A" or an empty parameter name
                            // falls back to the Excel value, or leaves the default when there is
                            // none.
                            if (!string.IsNullOrEmpty(configuration.WorksheetMap.FeederSetsMapping.ParameterName) && int.TryParse(wwcc.GetParameterValue(configuration.WorksheetMap.FeederSetsMapping.ParameterName), out int feederSets))
                            {
                                sic.FeederSets = feederSets;
                            }
                            else if (oldSic != null)
                            {
                                sic.FeederSets = oldSic.FeederSets;
                            }
                        }

                        //
                        // FeederTag

                        if (configuration.WorksheetMap.FeederTagMapping != null && configuration.WorksheetMap.FeederTagMapping.HasTarget)
                        {
                            // This is the pattern for every string field that follows. The field
                            // is read only when the mapping has a target and a parameter name, and
                            // an empty value is replaced by the Excel record's value. With no
                            // parameter name, the field is left untouched and no fallback is used.
                            if (!string.IsNullOrEmpty(configuration.WorksheetMap.FeederTagMapping.ParameterName))
                            {
                                sic.FeederTag = wwcc.GetParameterValue(configuration.WorksheetMap.FeederTagMapping.ParameterName);
                                if (oldSic != null && string.IsNullOrEmpty(sic.FeederTag))
                                {
                                    sic.FeederTag = oldSic.FeederTag;
                                }
                            }
                        }

                        //
                        // OriginLocation

                        if (configuration.WorksheetMap.OriginLocationMapping != null && configuration.WorksheetMap.OriginLocationMapping.HasTarget)
                        {
                            if (!string.IsNullOrEmpty(configuration.WorksheetMap.OriginLocationMapping.ParameterName))
                            {
                                // The OriginLocation mapping fills FromLocation.
                                sic.FromLocation = wwcc.GetParameterValue(configuration.WorksheetMap.OriginLocationMapping.ParameterName);
                                if (oldSic != null && string.IsNullOrEmpty(sic.FromLocation))
                                {
                                    sic.FromLocation = oldSic.FromLocation;
                                }
                            }
                        }

                        //
                        // DestinationLocation

                        if (configuration.WorksheetMap.DestinationLocationMapping != null && configuration.WorksheetMap.DestinationLocationMapping.HasTarget)
                        {
                            if (!string.IsNullOrEmpty(configuration.WorksheetMap.DestinationLocationMapping.ParameterName))
                            {
                                // The DestinationLocation mapping fills ToLocation.
                                sic.ToLocation = wwcc.GetParameterValue(configuration.WorksheetMap.DestinationLocationMapping.ParameterName);
                                if (oldSic != null && string.IsNullOrEmpty(sic.ToLocation))
                                {
                                    sic.ToLocation = oldSic.ToLocation;
                                }
                            }
                        }

                        //
                        // CarrierType

                        if (configuration.WorksheetMap.CarrierTypeMapping != null && configuration.WorksheetMap.CarrierTypeMapping.HasTarget)
                        {
                            if (!string.IsNullOrEmpty(configuration.WorksheetMap.CarrierTypeMapping.ParameterName))
                            {
                                // This text value is kept in CarrierTypeString, separate from the
                                // CarrierType enum set from the element type above.
                                sic.CarrierTypeString = wwcc.GetParameterValue(configuration.WorksheetMap.CarrierTypeMapping.ParameterName);
                                if (oldSic != null && string.IsNullOrEmpty(sic.CarrierTypeString))
                                {
                                    sic.CarrierTypeString = oldSic.CarrierTypeString;
                                }
                            }
                        }

                        //
                        // EquipmentSizeLabel

                        if (configuration.WorksheetMap.EquipmentSizeMapping != null && configuration.WorksheetMap.EquipmentSizeMapping.HasTarget)
                        {
                            if (!string.IsNullOrEmpty(configuration.WorksheetMap.EquipmentSizeMapping.ParameterName))
                            {
                                // The EquipmentSize mapping fills EquipmentSizeLabel.
                                sic.EquipmentSizeLabel = wwcc.GetParameterValue(configuration.WorksheetMap.EquipmentSizeMapping.ParameterName);
                                if (oldSic != null && string.IsNullOrEmpty(sic.EquipmentSizeLabel))
                                {
                                    sic.EquipmentSizeLabel = oldSic.EquipmentSizeLabel;
                                }
                            }
                        }

                        //
                        // InstallationType

                        if (configuration.WorksheetMap.InstallationTypeMapping != null && configuration.WorksheetMap.InstallationTypeMapping.HasTarget)
                        {
                            if (!string.IsNullOrEmpty(configuration.WorksheetMap.InstallationTypeMapping.ParameterName))
                            {
                                // The installation type is read as raw parameter text, with the
                                // same Excel fallback.
                                sic.InstallationType = wwcc.GetParameterValue(configuration.WorksheetMap.InstallationTypeMapping.ParameterName);
                                if (oldSic != null && string.IsNullOrEmpty(sic.InstallationType))
                                {
                                    sic.InstallationType = oldSic.InstallationType;
                                }
                            }
                        }

                        //
                        // PanelAicRating

                        if (configuration.WorksheetMap.PanelAicRatingMapping != null && configuration.WorksheetMap.PanelAicRatingMapping.HasTarget)
                        {
                            if (!string.IsNullOrEmpty(configuration.WorksheetMap.PanelAicRatingMapping.ParameterName))
                            {
                                // The panel fields below each copy one parameter as text, with the
                                // same Excel fallback.
                                sic.PanelAicRating = wwcc.GetParameterValue(configuration.WorksheetMap.PanelAicRatingMapping.ParameterName);
                                if (oldSic != null && string.IsNullOrEmpty(sic.PanelAicRating))
                                {
                                    sic.PanelAicRating = oldSic.PanelAicRating;
                                }
                            }
                        }

                        //
                        // PanelFeedLocation

                        if (configuration.WorksheetMap.PanelFeedLocationMapping != null && configuration.WorksheetMap.PanelFeedLocationMapping.HasTarget)
                        {
                            if (!string.IsNullOrEmpty(configuration.WorksheetMap.PanelFeedLocationMapping.ParameterName))
                            {
                                sic.PanelFeedLocation = wwcc.GetParameterValue(configuration.WorksheetMap.PanelFeedLocationMapping.ParameterName);
                                if (oldSic != null && string.IsNullOrEmpty(sic.PanelFeedLocation))
                                {
                                    sic.PanelFeedLocation = oldSic.PanelFeedLocation;
                                }
                            }
                        }

                        //
                        // PanelType

                        if (configuration.WorksheetMap.PanelTypeMapping != null && configuration.WorksheetMap.PanelTypeMapping.HasTarget)
                        {
                            if (!string.IsNullOrEmpty(configuration.WorksheetMap.PanelTypeMapping.ParameterName))
                            {
                                sic.PanelType = wwcc.GetParameterValue(configuration.WorksheetMap.PanelTypeMapping.ParameterName);
                                if (oldSic != null && string.IsNullOrEmpty(sic.PanelType))
                                {
                                    sic.PanelType = oldSic.PanelType;
                                }
                            }
                        }

                        //
                        // Voltage

                        if (configuration.WorksheetMap.VoltageMapping != null && configuration.WorksheetMap.VoltageMapping.HasTarget)
                        {
                            if (!string.IsNullOrEmpty(configuration.WorksheetMap.VoltageMapping.ParameterName))
                            {
                                // The voltage is stored as the parameter's text, not parsed.
                                sic.Voltage = wwcc.GetParameterValue(configuration.WorksheetMap.VoltageMapping.ParameterName);
                                if (oldSic != null && string.IsNullOrEmpty(sic.Voltage))
                                {
                                    sic.Voltage = oldSic.Voltage;
                                }
                            }
                        }
                        //
                        // Custom1

                        if (configuration.WorksheetMap.Custom1Mapping != null && configuration.WorksheetMap.Custom1Mapping.HasTarget)
                        {
                            if (!string.IsNullOrEmpty(configuration.WorksheetMap.Custom1Mapping.ParameterName))
                            {
                                // Custom1 through Custom9 each follow the same read-then-fallback
                                // pattern, one mapping per field.
                                sic.Custom1 = wwcc.GetParameterValue(configuration.WorksheetMap.Custom1Mapping.ParameterName);
                                if (oldSic != null && string.IsNullOrEmpty(sic.Custom1))
                                {
                                    sic.Custom1 = oldSic.Custom1;
                                }
                            }
                        }

                        //
                        // Custom2

                        if (configuration.WorksheetMap.Custom2Mapping != null && configuration.WorksheetMap.Custom2Mapping.HasTarget)
                        {
                            if (!string.IsNullOrEmpty(configuration.WorksheetMap.Custom2Mapping.ParameterName))
                            {
                                sic.Custom2 = wwcc.GetParameterValue(configuration.WorksheetMap.Custom2Mapping.ParameterName);
                                if (oldSic != null && string.IsNullOrEmpty(sic.Custom2))
                                {
                                    sic.Custom2 = oldSic.Custom2;
                                }
                            }
                        }

                        //
                        // Custom3

                        if (configuration.WorksheetMap.Custom3Mapping != null && configuration.WorksheetMap.Custom3Mapping.HasTarget)
                        {
                            if (!string.IsNullOrEmpty(configuration.WorksheetMap.Custom3Mapping.ParameterName))
                            {
                                sic.Custom3 = wwcc.GetParameterValue(configuration.WorksheetMap.Custom3Mapping.ParameterName);
                                if (oldSic != null && string.IsNullOrEmpty(sic.Custom3))
                                {
                                    sic.Custom3 = oldSic.Custom3;
                                }
                            }
                        }

                        //
                        // Custom4

                        if (configuration.WorksheetMap.Custom4Mapping != null && configuration.WorksheetMap.Custom4Mapping.HasTarget)
                        {
                            if (!string.IsNullOrEmpty(configuration.WorksheetMap.Custom4Mapping.ParameterName))
                            {
                                sic.Custom4 = wwcc.GetParameterValue(configuration.WorksheetMap.Custom4Mapping.ParameterName);
                                if (oldSic != null && string.IsNullOrEmpty(sic.Custom4))
                                {
                                    sic.Custom4 = oldSic.Custom4;
                                }
                            }
                        }

                        //
                        // Custom5

                        if (configuration.WorksheetMap.Custom5Mapping != null && configuration.WorksheetMap.Custom5Mapping.HasTarget)
                        {
                            if (!string.IsNullOrEmpty(configuration.WorksheetMap.Custom5Mapping.ParameterName))
                            {
                                sic.Custom5 = wwcc.GetParameterValue(configuration.WorksheetMap.Custom5Mapping.ParameterName);
                                if (oldSic != null && string.IsNullOrEmpty(sic.Custom5))
                                {
                                    sic.Custom5 = oldSic.Custom5;
                                }
                            }
                        }

                        //
                        // Custom6

                        if (configuration.WorksheetMap.Custom6Mapping != null && configuration.WorksheetMap.Custom6Mapping.HasTarget)
                        {
                            if (!string.IsNullOrEmpty(configuration.WorksheetMap.Custom6Mapping.ParameterName))
                            {
                                sic.Custom6 = wwcc.GetParameterValue(configuration.WorksheetMap.Custom6Mapping.ParameterName);
                                if (oldSic != null && string.IsNullOrEmpty(sic.Custom6))
                                {
                                    sic.Custom6 = oldSic.Custom6;
                                }
                            }
                        }

                        //
                        // Custom7

                        if (configuration.WorksheetMap.Custom7Mapping != null && configuration.WorksheetMap.Custom7Mapping.HasTarget)
                        {
                            if (!string.IsNullOrEmpty(configuration.WorksheetMap.Custom7Mapping.ParameterName))
                            {
                                sic.Custom7 = wwcc.GetParameterValue(configuration.WorksheetMap.Custom7Mapping.ParameterName);
                                if (oldSic != null && string.IsNullOrEmpty(sic.Custom7))
                                {
                                    sic.Custom7 = oldSic.Custom7;
                                }
                            }
                        }

                        //
                        // Custom8

                        if (configuration.WorksheetMap.Custom8Mapping != null && configuration.WorksheetMap.Custom8Mapping.HasTarget)
                        {
                            if (!string.IsNullOrEmpty(configuration.WorksheetMap.Custom8Mapping.ParameterName))
                            {
                                sic.Custom8 = wwcc.GetParameterValue(configuration.WorksheetMap.Custom8Mapping.ParameterName);
                                if (oldSic != null && string.IsNullOrEmpty(sic.Custom8))
                                {
                                    sic.Custom8 = oldSic.Custom8;
                                }
                            }
                        }

                        //
                        // Custom9

                        if (configuration.WorksheetMap.Custom9Mapping != null && configuration.WorksheetMap.Custom9Mapping.HasTarget)
                        {
                            if (!string.IsNullOrEmpty(configuration.WorksheetMap.Custom9Mapping.ParameterName))
                            {
                                sic.Custom9 = wwcc.GetParameterValue(configuration.WorksheetMap.Custom9Mapping.ParameterName);
                                if (oldSic != null && string.IsNullOrEmpty(sic.Custom9))
                                {
                                    sic.Custom9 = oldSic.Custom9;
                                }
                            }
                        }
                    }
                }
            }

            // From here on, both new and reused records are refreshed from the current graph on
            // every call.
            sic.TotalLength = systemGraph.TotalLength;
            sic.TotalBendAngle = systemGraph.TotalBendAngle;

            // Endpoint names come from geometry detection and overwrite existing names, unlike the
            // rename path above, which updates only ends that are empty or hold the old name.
            sic.FromName = node1nameGeoFound;
            // Either name may be null or empty if geometry detection found nothing at that end; it
            // is still written.
            sic.ToName = node2nameGeoFound;

            // The global limits are copied onto the record so the compliance check compares the
            // run's totals against them.
            sic.MaximumBendAngle = WorksApplication.SettingsViewModel.GlobalSettings.MaximumTotalBendAngleValue;
            sic.MaximumPullLength = WorksApplication.SettingsViewModel.GlobalSettings.MaximumPullLengthValue;

            #region Check Compliance

            //
            // Check Compliance
            //
            GetWireManager(sic, workSharingFailuresPreprocessor).UpdateRevitSourceInformationConnector(
                sic, wwcc?.Element);
            #endregion

            // Raised once per call so bindings on the connector refresh after the record's fields
            // change.
            connector.NotifyPropertiesChanged();
        }

        /// <summary>
        /// Builds the Wire used for the compliance check from the record's elements. Each unique id
        /// is looked up in _document, whatever the record's source document index, and only
        /// non-null, valid elements are kept. Deleted or missing elements are silently dropped, so
        /// the list can be empty.
        /// </summary>
        private Wire GetWireManager(SourceInformationConnector sic, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            List<Autodesk.Revit.DB.Element> wires = new List<Autodesk.Revit.DB.Element>();

            foreach (string strGuid in sic.UniqueIds)
            {
                // A unique id not found in this document returns null here and is skipped by the
                // check below.
                Autodesk.Revit.DB.Element element = _document.GetElement(strGuid);
                if (element != null && element.IsValidObject)
                {
                    wires.Add(element);
                }
            }

            // The work-sharing preprocessor is handed to the Wire with the resolved elements.
            return new Wire(wires, workSharingFailuresPreprocessor);
        }
    }
}
