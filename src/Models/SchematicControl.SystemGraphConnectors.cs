/*
 * Works out which equipment connector (an origin-to-destination run in the project's equipment
 * model) a Revit conduit system graph belongs to, and keeps the project model and Revit parameters
 * in step with that answer. Node names are tried in this order: the key element's run ID or
 * from/to parameters, the anchor conduit's From/To, recorded junction connections, and finally
 * geometry from CalculatePanelsAndJunctions. The connector is then found, or created and
 * registered in `_project.AllEquipmentConnectors`. If a parent run is found through junction
 * boxes, parameter writes may be queued through ElementParameterUpdateManager and the method calls
 * itself once, guarded by the `bInRecursiveUpdateCall` field. Callers share `junctionConnections`
 * and `processedRunIds` across graphs, so the order in which graphs are processed changes the
 * results.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Interfaces;
using Calrerel.Stratus.Works.Revit.Schedules;
using System.ComponentModel;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Structure;
using Calrerel.Stratus.Works.Revit.Base;
using Calrerel.Stratus.Works.Revit.Schedules.Feeder;
using System.Windows.Input;
using Parameter = Autodesk.Revit.DB.Parameter;
using Document = Autodesk.Revit.DB.Document;
using Calrerel.Stratus.Works.Revit.Extensions;
using Environment = System.Environment;
using Calrerel.Stratus.Works.Revit.Caches;
using Point = System.Windows.Point;
using Size = System.Windows.Size;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public partial class SchematicControl : INotifyPropertyChanged
    {
        #region Private Methods

        /// <summary>
        /// Returns the resolved or newly created connector, or null when neither end node is known
        /// to the project. `junctionConnections` gains a Connection entry for each graph whose ends
        /// are junction boxes or whose conduit turned. `processedRunIds` records run IDs already
        /// given out, so graphs between the same two nodes get different run IDs.
        /// `validJunctionBoxElementIds` is passed through to CalculatePanelsAndJunctions.
        /// </summary>
        private EquipmentConnector UpdateEquipmentConnectorFromRevitSystemGraph(Element keyElement, ExcelImportConfiguration configuration, SystemGraph systemGraph, int iSourceDocumentIndex, ref Dictionary<Document, List<ElementId>> validPanelAndRoomElementIds, ref Dictionary<Document, List<ElementId>> validJunctionBoxElementIds, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor, ref List<Connection> junctionConnections, bool bIsOnDocumentChange, ref List<string> processedRunIds)
        {
            EquipmentConnector equipmentConnector = null;
            // These hold the project equipment nodes matched by name for each end, or null when
            // the name is empty or unknown.
            EquipmentNode equipmentNodeForJSonFile1 = null;
            EquipmentNode equipmentNodeForJSonFile2 = null;

            string node1name = string.Empty;
            string node2name = string.Empty;

            string runIdParameterValue = string.Empty;
            // The fixed names keep the original junction-box name when an end is replaced by the
            // node on the far side of that box. Later, the fixed name is passed to
            // UpdateConnectorSourceInfo in preference to the replacement.
            string fixedNode1Name = string.Empty;
            string fixedNode2Name = string.Empty;
            // On a false return, TryReadValuesFromElement leaves all three outputs empty. In that
            // case the anchor conduit's From/To values are the only source of names. If the anchor
            // is not an IConduit, both names stay empty.
            if (TryReadValuesFromElement(keyElement, configuration, out runIdParameterValue, out node1name, out node2name) == false)
            {
                IConduit iConduit = systemGraph.SystemNode.AnchorConnectable as IConduit;
                if (iConduit != null)
                {
                    node1name = iConduit.From;
                    node2name = iConduit.To;
                }
            }

            bool bAutomaticSchematicNodeDetection = WorksApplication.SettingsViewModel.LocalSettings.AutomaticSchematicNodeDetection;
            // This is true when any connectable in the graph is flagged. A single flagged conduit
            // turns off node detection for the whole run.
            bool bExcludeFromNodeDetection = systemGraph.GetAllConnectables().Any(x => ((WireWorksConduitConnectable)x).ExcludeFromNodeDetection);
            // Recorded junction connections are consulted only when detection is on and no names
            // were read. They are also skipped during a document-change pass.
            if (bAutomaticSchematicNodeDetection && bExcludeFromNodeDetection == false && keyElement != null && string.IsNullOrEmpty(node1name) && string.IsNullOrEmpty(node2name) && bIsOnDocumentChange == false)
            {
                // The element is matched by integer id. Entries with a null Element are skipped.
                Connection possibleConnection = junctionConnections.Find(x => x.Element != null && x.Element.Id.IntegerValue == keyElement.Id.IntegerValue);
                if (possibleConnection != null)
                {
                    node1name = possibleConnection.Node1;
                    node2name = possibleConnection.Node2;
                    // A junction-box end is swapped for the first other node that
                    // GetConnectedNodesList reports for that box, excluding the opposite end. For
                    // example, with a recorded connection JB1–PanelB where JB1 also reaches
                    // PanelA, node1 becomes PanelA and fixedNode1Name keeps JB1. If no other node
                    // exists, the end stays JB1.
                    if (Project.IsJBoxName(node1name))
                    {
                        string node = GetConnectedNodesList(node1name, junctionConnections).Find(x => x != node2name);
                        if (string.IsNullOrEmpty(node) == false)
                        {
                            fixedNode1Name = node1name;
                            node1name = node;
                        }
                    }

                    if (Project.IsJBoxName(node2name))
                    {
                        // The exclusion uses node1name as it stands after any replacement made
                        // just above.
                        string node = GetConnectedNodesList(node2name, junctionConnections).Find(x => x != node1name);
                        if (string.IsNullOrEmpty(node) == false)
                        {
                            fixedNode2Name = node2name;
                            node2name = node;
                        }
                    }
                }
            }

            // Look for the destination sub into the JSON file because it can help determining
            // what is the origin sub from the Revit schematic
            if (!string.IsNullOrEmpty(node1name) && _project.AllEquipmentNodes.ContainsKey(node1name))
            {
                // The indexer is safe here because of the ContainsKey check. An unknown name
                // leaves the node null.
                equipmentNodeForJSonFile1 = _project.AllEquipmentNodes[node1name];
            }

            if (!string.IsNullOrEmpty(node2name) && _project.AllEquipmentNodes.ContainsKey(node2name))
            {
                equipmentNodeForJSonFile2 = _project.AllEquipmentNodes[node2name];
            }

            // This corrects the direction. If the second node already has an out-connector to the
            // first, the element's from/to were reversed, so the names and nodes are swapped. For
            // example, the project holds A→B and the element says B to A, so node1 becomes A. The
            // lookup again goes by Name, so each node's Name must be a key of AllEquipmentNodes.
            if (bAutomaticSchematicNodeDetection && bExcludeFromNodeDetection == false && equipmentNodeForJSonFile1 != null && equipmentNodeForJSonFile2 != null)
            {
                foreach (var outgoing in equipmentNodeForJSonFile2.OutConnectors)
                {
                    if (outgoing.DestinationKey == node1name)
                    {
                        node1name = equipmentNodeForJSonFile2.Name;
                        node2name = equipmentNodeForJSonFile1.Name;
                        equipmentNodeForJSonFile1 = _project.AllEquipmentNodes[node1name];
                        equipmentNodeForJSonFile2 = _project.AllEquipmentNodes[node2name];
                        break;
                    }
                }

                // With no run ID read, one is taken from the origin's connector to node2. The
                // first connector with a non-empty first run ID wins.
                if (string.IsNullOrEmpty(runIdParameterValue))
                {
                    foreach (var outgoing in equipmentNodeForJSonFile1.OutConnectors)
                    {
                        if (outgoing.DestinationKey == node2name)
                        {
                            runIdParameterValue = outgoing.RunIDs.FirstOrDefault();
                            if (!string.IsNullOrEmpty(runIdParameterValue))
                            {
                                // When several run IDs exist, the first one not yet processed is
                                // taken and recorded. For example, RunIDs [R1, R2] with R1 already
                                // processed yields R2, which is then added. If every ID has been
                                // processed, the first one stays. A single run ID is not recorded.
                                if (outgoing.RunIDs.Count > 1)
                                {
                                    foreach (string rId in outgoing.RunIDs)
                                    {
                                        if (!processedRunIds.Contains(rId))
                                        {
                                            runIdParameterValue = rId;
                                            processedRunIds.Add(rId);
                                            break;
                                        }
                                    }
                                }
                                break;
                            }
                        }
                    }
                }
            }
            string node1nameGeoFound = string.Empty;
            string node2nameGeoFound = string.Empty;
            // Geometric detection runs when either end is a known project node, or when automatic
            // detection is enabled even with both ends unknown.
            if (equipmentNodeForJSonFile1 != null || equipmentNodeForJSonFile2 != null || (bAutomaticSchematicNodeDetection && bExcludeFromNodeDetection == false))
            {
                // These are built per document from the Revit handles of the two matched nodes.
                // Rooms go into one dictionary; every other valid element, such as panels and
                // junction boxes, goes into the other. They tell CalculatePanelsAndJunctions which
                // elements to consider as endpoints.
                Dictionary<Document, List<ElementId>> validPanelAndRoomElementIdsForEquipmentNodes = new Dictionary<Document, List<ElementId>>();
                Dictionary<Document, List<ElementId>> validJunctionBoxElementIdsForEquipmentNodes = new Dictionary<Document, List<ElementId>>();

                if (equipmentNodeForJSonFile1 != null)
                {
                    // This maps each project source-document name to the Revit unique ids recorded
                    // for the node.
                    Dictionary<string, List<string>> allRevitUniqueHandlesSorted = equipmentNodeForJSonFile1.AllRevitUniqueHandles();
                    foreach (string projectSourceDocument in allRevitUniqueHandlesSorted.Keys)
                    {
                        Document doc = GetDocumentForProjectSourceDocument(projectSourceDocument);
                        foreach (string uniqueId in allRevitUniqueHandlesSorted[projectSourceDocument])
                        {
                            Element element = doc.GetElement(uniqueId) as Element;
                            if (element != null && element.IsValidObject)
                            {
                                // Rooms are kept apart from panels and junction boxes and skip the
                                // junction-box list.
                                if (element is Room)
                                {
                                    if (validPanelAndRoomElementIdsForEquipmentNodes.ContainsKey(element.Document) == false)
                                        validPanelAndRoomElementIdsForEquipmentNodes[element.Document] = new List<ElementId>();
                                    validPanelAndRoomElementIdsForEquipmentNodes[element.Document].Add(element.Id);
                                    continue;
                                }

                                // Initialize panel/junction box ids dictionaries.
                                if (validJunctionBoxElementIdsForEquipmentNodes.ContainsKey(element.Document) == false)
                                    validJunctionBoxElementIdsForEquipmentNodes[element.Document] = new List<ElementId>();

                                validJunctionBoxElementIdsForEquipmentNodes[element.Document].Add(element.Id);
                            }
                        }
                    }
                }

                // This is the same collection as above for the second node, added into the same
                // dictionaries.
                if (equipmentNodeForJSonFile2 != null)
                {
                    Dictionary<string, List<string>> allRevitUniqueHandlesSorted = equipmentNodeForJSonFile2.AllRevitUniqueHandles();
                    foreach (string projectSourceDocument in allRevitUniqueHandlesSorted.Keys)
                    {
                        Document doc = GetDocumentForProjectSourceDocument(projectSourceDocument);
                        foreach (string uniqueId in allRevitUniqueHandlesSorted[projectSourceDocument])
                        {
                            Element element = doc.GetElement(uniqueId) as Element;
                            if (element != null && element.IsValidObject)
                            {
                                if (element is Room)
                                {
                                    if (validPanelAndRoomElementIdsForEquipmentNodes.ContainsKey(element.Document) == false)
                                        validPanelAndRoomElementIdsForEquipmentNodes[element.Document] = new List<ElementId>();
                                    validPanelAndRoomElementIdsForEquipmentNodes[element.Document].Add(element.Id);
                                    continue;
                                }

                                // Initialize panel/junction box ids dictionaries.
                                if (validJunctionBoxElementIdsForEquipmentNodes.ContainsKey(element.Document) == false)
                                    validJunctionBoxElementIdsForEquipmentNodes[element.Document] = new List<ElementId>();

                                validJunctionBoxElementIdsForEquipmentNodes[element.Document].Add(element.Id);
                            }
                        }
                    }
                }

                if (validJunctionBoxElementIdsForEquipmentNodes.Count > 0 || validPanelAndRoomElementIdsForEquipmentNodes.Count > 0 || (bAutomaticSchematicNodeDetection && bExcludeFromNodeDetection == false))
                {
                    // Traces from the graph's first to its last connectable. It returns the
                    // elements found at each end and whether the conduit turned; these decide the
                    // geometric end names below.
                    CalculatePanelsAndJunctions(systemGraph.SystemNode.AnchorConnectable, systemGraph.LastConnectable(), ref validJunctionBoxElementIdsForEquipmentNodes, ref validPanelAndRoomElementIdsForEquipmentNodes, ref validJunctionBoxElementIds, out Element node1geometricElement, out Element node2geometricElement, bAutomaticSchematicNodeDetection, out bool bIsConduitTurned);

                    node1nameGeoFound = GetPanelOrJunctionBoxName(node1geometricElement);
                    node2nameGeoFound = GetPanelOrJunctionBoxName(node2geometricElement);
                    // Because && binds tighter than ||, this reads as: the conduit turned, or end
                    // 1 is a junction box with end 2 named, or end 2 is a junction box with end 1
                    // named.
                    if (bIsConduitTurned || Project.IsJBoxName(node1nameGeoFound) && string.IsNullOrEmpty(node2nameGeoFound) == false || Project.IsJBoxName(node2nameGeoFound) && string.IsNullOrEmpty(node1nameGeoFound) == false)
                    {
                        // A Connection is recorded once per element and end pair in either
                        // orientation. It is marked Junction only when the run did not turn, and
                        // Added stays false until the parent-run step below sets it.
                        if (junctionConnections.Any(x => (x.Node1 == node1nameGeoFound && x.Node2 == node2nameGeoFound && x.Element.Id == keyElement.Id) || (x.Node1 == node2nameGeoFound && x.Node2 == node1nameGeoFound && x.Element.Id == keyElement.Id)) == false)
                        {
                            Connection connection = new Connection()
                            {
                                Added = false,
                                Junction = !bIsConduitTurned,
                                Node1 = node1nameGeoFound,
                                Node2 = node2nameGeoFound,
                                Element = keyElement,
                                SystemGraph = systemGraph
                            };

                            junctionConnections.Add(connection);
                        }
                        else if (bAutomaticSchematicNodeDetection && bExcludeFromNodeDetection == false && bIsOnDocumentChange == false)
                        {
                            if (Project.IsJBoxName(node1nameGeoFound))
                            {
                                string node = GetConnectedNodesList(node1nameGeoFound, junctionConnections).Find(x => x != node2nameGeoFound);
                                if (string.IsNullOrEmpty(node) == false)
                                {
                                    fixedNode1Name = node1nameGeoFound;
                                    node1nameGeoFound = node;
                                }
                            }

                            if (Project.IsJBoxName(node2nameGeoFound))
                            {
                                string node = GetConnectedNodesList(node2nameGeoFound, junctionConnections).Find(x => x != node1nameGeoFound);
                                if (string.IsNullOrEmpty(node) == false)
                                {
                                    fixedNode2Name = node2nameGeoFound;
                                    node2nameGeoFound = node;
                                }
                            }

                        }
                    }
                    
                    // If geometry found the project origin at end 2, or the project destination at
                    // end 1, the geometric names and the fixed names are swapped together so each
                    // fixed name stays with its end. For example, a project origin with key A and
                    // geometry (B, A) becomes (A, B).
                    if ((equipmentNodeForJSonFile1 != null && equipmentNodeForJSonFile1.Key == node2nameGeoFound) || (equipmentNodeForJSonFile2 != null && equipmentNodeForJSonFile2.Key == node1nameGeoFound))
                    {
                        string temp = node2nameGeoFound;
                        node2nameGeoFound = node1nameGeoFound;
                        node1nameGeoFound = temp;

                        temp = fixedNode2Name;
                        fixedNode2Name = fixedNode1Name;
                        fixedNode1Name = temp;

                        if (string.IsNullOrEmpty(node2nameGeoFound))
                        {
                            if (equipmentNodeForJSonFile1 != null && equipmentNodeForJSonFile1.IsManuallyReconciled)
                                node2nameGeoFound = equipmentNodeForJSonFile1.Key;
                        }
                        if (string.IsNullOrEmpty(node1nameGeoFound))
                        {
                            if (equipmentNodeForJSonFile2 != null && equipmentNodeForJSonFile2.IsManuallyReconciled)
                                node1nameGeoFound = equipmentNodeForJSonFile2.Key;
                        }
                    }
                    else
                    {
                        // A blank geometric end takes the project node's key only when that node
                        // is flagged IsManuallyReconciled.
                        if (string.IsNullOrEmpty(node1nameGeoFound) && equipmentNodeForJSonFile1 != null && equipmentNodeForJSonFile1.IsManuallyReconciled)
                            node1nameGeoFound = equipmentNodeForJSonFile1.Key;
                        if (string.IsNullOrEmpty(node2nameGeoFound) && equipmentNodeForJSonFile2 != null && equipmentNodeForJSonFile2.IsManuallyReconciled)
                            node2nameGeoFound = equipmentNodeForJSonFile2.Key;
                    }
                }
            }
            // An existing out-connector matches only when both its destination key and its run ID
            // match. An empty run ID matches only a connector that stores an empty ID. Fixed
            // junction names take precedence over geometric names in the source info.
            if (equipmentNodeForJSonFile1 != null)
            {
                bool foundEquipmentConnector = false;
                foreach (EquipmentConnector equip in equipmentNodeForJSonFile1.OutConnectors)
                {
                    if (equip.Destination != null && equip.Destination.Key == node2name && equip.RunIDs.Contains(runIdParameterValue))
                    {
                        equipmentConnector = equip;
                        equip.Origin = equipmentNodeForJSonFile1;
                        UpdateConnectorSourceInfo(equip, iSourceDocumentIndex, systemGraph, !string.IsNullOrEmpty(fixedNode1Name) ? fixedNode1Name : node1nameGeoFound, !string.IsNullOrEmpty(fixedNode2Name) ? fixedNode2Name : node2nameGeoFound, runIdParameterValue, workSharingFailuresPreprocessor);
                        foundEquipmentConnector = true;

                        break;
                    }
                }
                // A new connector is created only when both ends carry Excel source info, or when
                // the global setting includes Revit-only runs. It gets a fresh GUID name and is
                // registered before it is linked.
                if (foundEquipmentConnector == false && ((equipmentNodeForJSonFile1 != null && equipmentNodeForJSonFile1.SourceInfoContainsExcel && equipmentNodeForJSonFile2 != null && equipmentNodeForJSonFile2.SourceInfoContainsExcel) || WorksApplication.SettingsViewModel.GlobalSettings.IncludeRevitOnlyConduitRuns))
                {
                    EquipmentConnector connector = new EquipmentConnector(_project) { Name = Guid.NewGuid().ToString() };
                    equipmentConnector = connector;
                    _project.AllEquipmentConnectors[connector.Name] = connector;
                    UpdateConnectorSourceInfo(connector, iSourceDocumentIndex, systemGraph, !string.IsNullOrEmpty(fixedNode1Name) ? fixedNode1Name : node1nameGeoFound, !string.IsNullOrEmpty(fixedNode2Name) ? fixedNode2Name : node2nameGeoFound, runIdParameterValue, workSharingFailuresPreprocessor);
                    equipmentNodeForJSonFile1.OutConnectors.Add(connector);
                    connector.Origin = equipmentNodeForJSonFile1;
                    if (equipmentNodeForJSonFile2 != null)
                    {
                        equipmentNodeForJSonFile2.InConnectors.Add(connector);
                        connector.Destination = equipmentNodeForJSonFile2;
                    }
                    else
                    {
                        // Without a destination node the connector is removed from
                        // Project.AllEquipmentConnectors by name. It stays in the origin's
                        // OutConnectors and is still returned.
                        Project.AllEquipmentConnectors.Remove(connector.Name);
                    }
                }
            }
            else if (equipmentNodeForJSonFile2 != null)
            {
                // With only the destination known, its first in-connector is reused. The end names
                // are passed reversed when geometry placed this destination at end 1.
                if (equipmentNodeForJSonFile2.InConnectors.Count > 0)
                {
                    equipmentConnector = equipmentNodeForJSonFile2.InConnectors[0];
                    if (equipmentNodeForJSonFile2.Key == node1nameGeoFound)
                    {
                        UpdateConnectorSourceInfo(equipmentNodeForJSonFile2.InConnectors[0], iSourceDocumentIndex, systemGraph, !string.IsNullOrEmpty(fixedNode2Name) ? fixedNode2Name : node2nameGeoFound, !string.IsNullOrEmpty(fixedNode1Name) ? fixedNode1Name : node1nameGeoFound, runIdParameterValue, workSharingFailuresPreprocessor);
                    }
                    else
                    {
                        UpdateConnectorSourceInfo(equipmentNodeForJSonFile2.InConnectors[0], iSourceDocumentIndex, systemGraph, !string.IsNullOrEmpty(fixedNode1Name) ? fixedNode1Name : node1nameGeoFound, !string.IsNullOrEmpty(fixedNode2Name) ? fixedNode2Name : node2nameGeoFound, runIdParameterValue, workSharingFailuresPreprocessor);
                    }
                }
                else if (equipmentNodeForJSonFile2.InConnectors.Count == 0 || equipmentNodeForJSonFile2.InConnectors == null)
                {
                    // A new in-connector is created only when the origin side can be placed. The
                    // end order given to UpdateConnectorSourceInfo follows where geometry found
                    // the destination node.
                    if ((!string.IsNullOrEmpty(node1name) && _project.AllEquipmentNodes.ContainsKey(node1name)) || equipmentNodeForJSonFile2.Key == node1nameGeoFound) // Calculate the origin and destination using geometry and schematic node detection.
                    {
                        EquipmentConnector connector = new EquipmentConnector(_project) { Name = Guid.NewGuid().ToString() };
                        equipmentConnector = connector;
                        _project.AllEquipmentConnectors[connector.Name] = connector;
                        if (equipmentNodeForJSonFile2.Key == node1nameGeoFound)
                        {
                            UpdateConnectorSourceInfo(connector, iSourceDocumentIndex, systemGraph, !string.IsNullOrEmpty(fixedNode2Name) ? fixedNode2Name : node2nameGeoFound, !string.IsNullOrEmpty(fixedNode1Name) ? fixedNode1Name : node1nameGeoFound, runIdParameterValue, workSharingFailuresPreprocessor);
                        }
                        else
                        {
                            UpdateConnectorSourceInfo(connector, iSourceDocumentIndex, systemGraph, !string.IsNullOrEmpty(fixedNode1Name) ? fixedNode1Name : node1nameGeoFound, !string.IsNullOrEmpty(fixedNode2Name) ? fixedNode2Name : node2nameGeoFound, runIdParameterValue, workSharingFailuresPreprocessor);
                        }
                        equipmentNodeForJSonFile2.InConnectors.Add(connector);
                        connector.Destination = equipmentNodeForJSonFile2;
                    }
                }
            }
            ElementParameterUpdateManager parameterUpdateManager = ElementParameterUpdateManager.Instance;
            
            // Parent-run resolution runs only in the top-level call, with a configuration, when at
            // least one end is not a project node. It looks for an existing connector joining the
            // two geometric ends, either directly or through junction boxes.
            if (bInRecursiveUpdateCall == false && configuration != null && (equipmentNodeForJSonFile1 == null || equipmentNodeForJSonFile2 == null))
            {
                List<string> uniqueIds = systemGraph.GetAllConnectableUniqueIds();
                if (uniqueIds.Count > 0)
                {
                    bool bToBeResolved = false;
                    string parentRunId = "";
                    string parentNode1 = "";
                    string parentNode2 = "";

                    if (!bToBeResolved)
                    {
                        // Both geometric ends must be named and distinct. Otherwise nothing is
                        // resolved.
                        if ((!string.IsNullOrEmpty(node1nameGeoFound) && !string.IsNullOrEmpty(node2nameGeoFound) && node1nameGeoFound != node2nameGeoFound))
                        {
                            foreach (EquipmentConnector equipCon in _project.AllEquipmentConnectors.Values)
                            {
                                if (equipCon.Origin != null && equipCon.Destination != null)
                                {
                                    bool thereIsAParentConnection = false;
                                    // A direct match counts in either direction.
                                    if ((equipCon.Origin.Key == node1nameGeoFound && equipCon.Destination.Key == node2nameGeoFound) || (equipCon.Origin.Key == node2nameGeoFound && equipCon.Destination.Key == node1nameGeoFound))
                                    {
                                        thereIsAParentConnection = true;
                                    }
                                    else if ((equipCon.Origin.Key == node1nameGeoFound && Project.IsJBoxName(node2nameGeoFound)) || (equipCon.Origin.Key == node2nameGeoFound && Project.IsJBoxName(node1nameGeoFound)))
                                    {
                                        // Here one end is the connector's origin and the other is
                                        // a junction box. For example, with geometry (PanelA,
                                        // JB2), connector PanelA→PanelB, and JB2 connected to
                                        // PanelB, this is a parent connection.
                                        var nodes = GetConnectedNodesList((equipCon.Origin.Key == node1nameGeoFound) ? node2nameGeoFound : node1nameGeoFound, junctionConnections);
                                        if (nodes.Contains(equipCon.Destination.Key))
                                        {
                                            thereIsAParentConnection = true;
                                        }
                                    }
                                    else if ((Project.IsJBoxName(node1nameGeoFound) && equipCon.Destination.Key == node2nameGeoFound) || (Project.IsJBoxName(node2nameGeoFound) && equipCon.Destination.Key == node1nameGeoFound))
                                    {
                                        // This is the mirror case: one end is the connector's
                                        // destination and the junction box on the other end must
                                        // reach the origin.
                                        var nodes = GetConnectedNodesList((equipCon.Destination.Key == node1nameGeoFound) ? node2nameGeoFound : node1nameGeoFound, junctionConnections);
                                        if (nodes.Contains(equipCon.Origin.Key))
                                        {
                                            thereIsAParentConnection = true;
                                        }
                                    }
                                    else if (Project.IsJBoxName(node1nameGeoFound) && Project.IsJBoxName(node2nameGeoFound))
                                    {
                                        // When both ends are junction boxes, only node1's
                                        // connected list is checked. It must contain both the
                                        // origin and the destination.
                                        var nodes = GetConnectedNodesList(node1nameGeoFound, junctionConnections);
                                        if (nodes.Contains(equipCon.Origin.Key) && nodes.Contains(equipCon.Destination.Key))
                                        {
                                            thereIsAParentConnection = true;
                                        }
                                    }

                                    if (thereIsAParentConnection)
                                    {
                                        bToBeResolved = true;
                                        // The first matching connector in the dictionary's
                                        // enumeration order wins. Its first run ID can be null
                                        // when RunIDs is empty.
                                        parentRunId = equipCon.RunIDs.FirstOrDefault();
                                        parentNode1 = equipCon.Origin.Key;
                                        parentNode2 = equipCon.Destination.Key;

                                        break;
                                    }
                                }
                            }
                        }
                    }

                    if (bToBeResolved)
                    {
                        if (!string.IsNullOrEmpty(parentRunId) || !string.IsNullOrEmpty(parentNode1) || !string.IsNullOrEmpty(parentNode2))
                        {
                            // Parameter writes are queued only during a document-change pass. Each
                            // graph element and each conduit run element found through
                            // ElementIdToRunIdsCache receives the parent's run ID and from/to
                            // values.
                            if (bIsOnDocumentChange)
                            {
                                try
                                {
                                    List<ElementId> alreadySetIds = new List<ElementId>();
                                    foreach (string uniqueId in uniqueIds)
                                    {
                                        Element elementRetrieved = _document.GetElement(uniqueId);
                                        if (elementRetrieved != null && elementRetrieved.IsValidObject)
                                        {
                                            ICollection<ElementId> idsFound = ElementIdToRunIdsCache.GetConduitRunIds(elementRetrieved);
                                            foreach (ElementId id in idsFound)
                                            {
                                                // This list stops a conduit shared by several graph
                                                // elements from being queued more than once.
                                                if (!alreadySetIds.Contains(id))
                                                {
                                                    Element conduitElement = _document.GetElement(id);
                                                    if (conduitElement != null && conduitElement.IsValidObject)
                                                    {
                                                        GetDataToSetElementToFromBasedAndRunId(conduitElement, configuration, parentRunId, parentNode1, parentNode2, bAutomaticSchematicNodeDetection);
                                                        alreadySetIds.Add(id);
                                                    }
                                                }
                                            }
                                            GetDataToSetElementToFromBasedAndRunId(elementRetrieved, configuration, parentRunId, parentNode1, parentNode2, bAutomaticSchematicNodeDetection);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // The exception is logged and swallowed, so the recursive
                                    // resolution below still runs after a failed write pass.
                                    LogManager.Logger.Error(ex, "There was an unexpected error in SchematicControl.UpdateEquipmentConnectorFromRevitSystemGraph().");
                                }
                            }

                            // The flag makes the nested call skip this block and the final data
                            // push, so recursion is at most one level deep. The nested result
                            // replaces the connector, and `processedRunIds` keeps accumulating
                            // across both calls.
                            bInRecursiveUpdateCall = true;
                            equipmentConnector = UpdateEquipmentConnectorFromRevitSystemGraph(keyElement, configuration, systemGraph, iSourceDocumentIndex, ref validPanelAndRoomElementIds, ref validJunctionBoxElementIds, workSharingFailuresPreprocessor, ref junctionConnections, bIsOnDocumentChange, ref processedRunIds);
                            bInRecursiveUpdateCall = false;
                            // After resolution, this element's junction connection is marked
                            // Added. A turned, non-junction connection is left unchanged.
                            Connection connection = junctionConnections.Find(x => x.Element.UniqueId == keyElement.UniqueId);
                            if (connection != null)
                            {
                                if (connection.Junction)
                                {
                                    connection.Added = true;
                                }
                            }
                        }
                    }
                }
            }

            // The final push runs once, in the top-level call, and only with a connector and a
            // configuration.
            if (bInRecursiveUpdateCall == false && equipmentConnector != null && configuration != null)
            {
                SourceInformationBase sourceInfo = null;
                // Excel and Revit source entries are both matched on the run ID. The Revit entry
                // must also list this key element's unique id.
                if (equipmentConnector.SourceInfoContainsExcel)
                {
                    sourceInfo = equipmentConnector.ExcelSourceInformation
                        .FirstOrDefault(x => (x as SourceInformationConnector).RunID == runIdParameterValue);
                }
                SourceInformationBase sourceInfoFromRevit = null;
                if (equipmentConnector.SourceInfoContainsRevit)
                {
                    sourceInfoFromRevit = equipmentConnector.RevitSourceInformation
                        .FirstOrDefault(x => (x as SourceInformationConnector).RunID == runIdParameterValue && x.UniqueIds.Contains(keyElement.UniqueId));
                }

                SourceInformationBase sourceInformationToUse = sourceInfo;

                if (bIsOnDocumentChange == true && sourceInfoFromRevit != null && (sourceInfoFromRevit as SourceInformationConnector).Wires.Count > 0)
                {
                    // If it changed the document (a Revit based change) In case we are importing data from Revit,
                    // we would not want to get what is in Excel. This would replace what is in Revit instead of updating with the Revit imported data.
                    sourceInformationToUse = sourceInfoFromRevit;
                }

                // Because && binds tighter than ||, wire data is pushed when any one group is
                // fully mapped. The groups are general wire (database, type, size, insulation,
                // quantity), phase, neutral, or ground (type, size, insulation, quantity).
                if (sourceInformationToUse != null)
                {
                    // Update conduit info.
                    List<ElementId> revitUniqueIdsCompleted = new List<ElementId>();

                    // Read wire data.
                    if (configuration.WorksheetMap.WireDatabaseMapping.Target != null &&
                        configuration.WorksheetMap.WireTypeMapping.Target != null &&
                        configuration.WorksheetMap.WireSizeMapping.Target != null &&
                        configuration.WorksheetMap.WireInsulationMapping.Target != null &&
                        configuration.WorksheetMap.WireQuantityMapping.Target != null ||
                        configuration.WorksheetMap.PhaseWireTypeMapping.Target != null &&
                        configuration.WorksheetMap.PhaseWireSizeMapping.Target != null &&
                        configuration.WorksheetMap.PhaseWireInsulationMapping.Target != null &&
                        configuration.WorksheetMap.PhaseWireQuantityMapping.Target != null ||
                        configuration.WorksheetMap.NeutralWireTypeMapping.Target != null &&
                        configuration.WorksheetMap.NeutralWireSizeMapping.Target != null &&
                        configuration.WorksheetMap.NeutralWireInsulationMapping.Target != null &&
                        configuration.WorksheetMap.NeutralWireQuantityMapping.Target != null ||
                        configuration.WorksheetMap.GroundTypeMapping.Target != null &&
                        configuration.WorksheetMap.GroundSizeMapping.Target != null &&
                        configuration.WorksheetMap.GroundInsulationMapping.Target != null &&
                        configuration.WorksheetMap.GroundQuantityMapping.Target != null)
                    {
                        // These are the connector's Revit handles grouped per document. The wire
                        // values from the chosen source entry are applied to them.
                        var revitHandlesSorted = equipmentConnector.AllRevitUniqueHandles();
                        GetDataToApplyWireDataToRevitUniqueHandles(revitHandlesSorted, sourceInformationToUse, ref revitUniqueIdsCompleted, workSharingFailuresPreprocessor);
                    }
                }

                // Parameter values come only from Excel source info. The method returns early when
                // the configuration maps no parameters to set.
                if (sourceInfo != null)
                {
                    if (!configuration.HasSetParameterValueMappings())
                    {
                        return equipmentConnector;
                    }

                    // Revit unique id parameter already set to empty.
                    List<ElementId> revitUniqueIdsSet = new List<ElementId>();
                    
                    // The Revit elements already tied to this run receive the Excel values first.
                    // The same list then goes to the totals step, so both calls share one record
                    // of ids already set.
                    if (sourceInfoFromRevit != null)
                    {
                        GetDataToApplyToRevitUniqueHandles(Document, sourceInfoFromRevit.UniqueIds, sourceInfo, equipmentConnector, configuration, ref revitUniqueIdsSet, true);
                    }

                    GetDataToApplyTotalsToRevitUniqueHandles(equipmentConnector, configuration, ref revitUniqueIdsSet);
                }
            }

            return equipmentConnector;
        }
        
        /// <summary>
        /// Returns true only when the element's parameters identify an existing connector with both
        /// ends set. The outputs then hold that connector's run ID and end keys. The run ID is
        /// checked before the from/to pair. A null configuration, or a null or invalid element,
        /// returns false with every output empty.
        /// </summary>
        private bool TryReadValuesFromElement(Element element, ExcelImportConfiguration configuration, out string runIdParameterValue, out string fromParameterValue, out string toParameterValue)
        {
            runIdParameterValue = String.Empty;
            fromParameterValue = String.Empty;
            toParameterValue = String.Empty;
            if (configuration == null || element == null || element.IsValidObject == false)
            {
                // Don't create an equipment connector.
                return false;
            }

            // Check run ID first.
            if (configuration.WorksheetMap.RunIDMapping != null)
            {
                string runIdValue;
                if (ParameterHelper.LookupParameterValue(element, configuration.WorksheetMap.RunIDMapping.ParameterName, out runIdValue) && String.IsNullOrEmpty(runIdValue) == false)
                {
                    // The first connector in enumeration order that contains the run ID and has
                    // both ends wins. A run ID without such a connector falls through to the
                    // from/to check.
                    EquipmentConnector candidateValue = _project.AllEquipmentConnectors.Values.FirstOrDefault(x => x.RunIDs.Contains(runIdValue) && x.Origin != null && x.Destination != null);
                    if (candidateValue != null)
                    {
                        runIdParameterValue = runIdValue;
                        fromParameterValue = candidateValue.Origin.Key;
                        toParameterValue = candidateValue.Destination.Key;
                        return true;
                    }
                }
            }

            // Check from list and to list.
            if (configuration.WorksheetMap.EquipmentOriginMapping != null && configuration.WorksheetMap.EquipmentDestinationMapping != null)
            {
                string fromValue;
                string toValue;
                // Both parameters must be found. An empty value on either side ends the lookup
                // with false, even though a run ID may have been read above.
                if (ParameterHelper.LookupParameterValue(element, configuration.WorksheetMap.EquipmentOriginMapping.ParameterName, out fromValue) && ParameterHelper.LookupParameterValue(element, configuration.WorksheetMap.EquipmentDestinationMapping.ParameterName, out toValue))
                {
                    if (string.IsNullOrEmpty(fromValue) || string.IsNullOrEmpty(toValue))
                    {
                        // Don't create an equipment connector.
                        return false;
                    }
                    
                    // The match is direction-sensitive: from A to B does not match a connector
                    // B→A.
                    EquipmentConnector candidateValue = _project.AllEquipmentConnectors.Values.FirstOrDefault(x => x.Origin != null && x.Origin.Key == fromValue && x.Destination != null && x.Destination.Key == toValue);
                    if (candidateValue == null)
                    {
                        return false;
                    }

                    // This takes the connector's first run ID, which is null when the connector
                    // has none.
                    runIdParameterValue = candidateValue.RunIDs.FirstOrDefault();
                    fromParameterValue = candidateValue.Origin.Key;
                    toParameterValue = candidateValue.Destination.Key;
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Queues run ID and from/to writes for one element through the
        /// ElementParameterUpdateManager singleton; nothing is written to Revit here. Each value is
        /// skipped when empty, and each write is queued only when
        /// ParameterHelper.CompareParameterValues returns true for the new value.
        /// </summary>
        private void GetDataToSetElementToFromBasedAndRunId(Element element, ExcelImportConfiguration configuration, string runId, string from, string to, Boolean bNodeDetectionEnabled)
        {
            ElementParameterUpdateManager parameterUpdateManager = ElementParameterUpdateManager.Instance;
            if (string.IsNullOrEmpty(runId) == false)
            {
                Parameter runIdParameter = ParameterHelper.LookupParameter(element, configuration.WorksheetMap.RunIDMapping.ParameterName);
                // The run ID is written when its mapping allows setting values, or when node
                // detection is on and the parameter is still empty. The from/to writes have no
                // such mapping gate.
                if (runIdParameter != null && (configuration.WorksheetMap.RunIDMapping.SetParameterValue || (bNodeDetectionEnabled && String.IsNullOrEmpty(ParameterHelper.GetParameterValue(runIdParameter)))))
                {
                    if (ParameterHelper.CompareParameterValues(runIdParameter, runId))
                    {
                        parameterUpdateManager.AddUpdateData(element, runIdParameter, runId);
                    }
                }
            }

            if (string.IsNullOrEmpty(from) == false)
            {
                Parameter fromParameter = ParameterHelper.LookupParameter(element, configuration.WorksheetMap.EquipmentOriginMapping.ParameterName);
                if (fromParameter != null && ParameterHelper.CompareParameterValues(fromParameter, from))
                {
                    parameterUpdateManager.AddUpdateData(element, fromParameter, from);
                }
            }

            if (String.IsNullOrEmpty(to) == false)
            {
                Parameter toParameter = ParameterHelper.LookupParameter(element, configuration.WorksheetMap.EquipmentDestinationMapping.ParameterName);

                // A missing destination parameter ends the method. Because this is the last step,
                // nothing else is skipped.
                if(toParameter == null)
                {
                    return;
                }

                if (ParameterHelper.CompareParameterValues(toParameter, to))
                {
                    parameterUpdateManager.AddUpdateData(element, toParameter, to);
                }
            }
        }
        
        #endregion

    }
}
