/*
 * Collects electrical equipment, rooms, junction boxes and pull points from the active Revit
 * document and, when a global setting allows, from its loaded linked models, and turns them into
 * schematic equipment nodes and connectors of the project.
 * GetValidJunctionElementIdsFromRevitDocument runs first and fills two per-document id
 * dictionaries. AddRevitPanelsAndJunctionsToProject and AddRevitConduitSystemsToProject then
 * consume those dictionaries, the second also passing the junction box ids to the conduit graph
 * factory. Nodes are shared through _project.AllEquipmentNodes, keyed by panel or junction box
 * name, so repeated passes reuse an existing node rather than create another. The reverse
 * direction, from source information back to Revit parameters, is only queued on an update manager
 * and is not written here.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Base;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.ParameterDefinitions;
using Calrerel.Stratus.Works.Revit.Schedules.Feeder;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Calrerel.Common.UI;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public partial class SchematicControl : INotifyPropertyChanged
    {
        #region Private Methods
        /// <summary>
        /// Works out the text that one feeder schedule column should write into one mapped Revit
        /// parameter, and queues that write on dataManager when it would change anything. The field
        /// name picks a property of the source information, and the item and source must both be
        /// connectors, or for some columns both nodes, or the value stays empty and nothing is
        /// queued. For example, field "RunIDColumn" with an EquipmentConnector and a
        /// SourceInformationConnector whose RunID is "R-12" queues "R-12" when the element's
        /// parameter currently holds something else.
        /// </summary>
        private void GetDataToApplyFeederScheduleWorksheetMapParameterValue(SourceInformationBase sourceInformation, EquipmentBase item, Element element, string field, Mapping mapping, ElementParameterUpdateManager dataManager)
        {
            // Any missing input ends the call silently, so a caller gets no error and no update
            // for incomplete data.
            if (sourceInformation == null || item == null || element == null || mapping == null)
            {
                return;
            }

            // Mappings that are switched off or name no parameter are skipped before any lookup in
            // the element.
            if (!mapping.SetParameterValue || string.IsNullOrEmpty(mapping.ParameterName))
            {
                return;
            }

            // Both casts use "as", so each variable is null unless the runtime type matches; the
            // switch below relies on those nulls to tell nodes and connectors apart.
            SourceInformationNode sourceInformationNode = sourceInformation as SourceInformationNode;
            SourceInformationConnector sourceInformationConnector = sourceInformation as SourceInformationConnector;

            EquipmentNode equipmentNode = item as EquipmentNode;
            EquipmentConnector equipmentConnector = item as EquipmentConnector;

            // An empty value doubles as "nothing to write", since the final check refuses empty
            // strings.
            string value = "";

            // Field names are matched exactly and case-sensitively; a name not listed falls to the
            // default branch and returns without writing.
            switch (field)
            {
                case "RunIDColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.RunID;
                        }
                    }
                    break;
                case "EquipmentOriginColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.FromName;
                        }
                    }
                    break;
                case "OriginLocationColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.FromLocation;
                        }
                    }
                    break;
                case "EquipmentDestinationColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.ToName;
                        }
                    }
                    break;
                case "DestinationLocationColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.ToLocation;
                        }
                    }
                    break;
                case "EquipmentSizeColumn":
                    {
                        // Columns that both nodes and connectors carry try the node pair first and
                        // fall back to the connector pair; a node item paired with connector
                        // source information matches neither branch and leaves the value empty.
                        if (equipmentNode != null && sourceInformationNode != null)
                        {
                            value = sourceInformationNode.EquipmentSizeLabel;
                        }
                        else if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.EquipmentSizeLabel;
                        }
                    }
                    break;
                case "PanelTypeColumn":
                    {
                        if (equipmentNode != null && sourceInformationNode != null)
                        {
                            value = sourceInformationNode.PanelType;
                        }
                        else if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.PanelType;
                        }
                    }
                    break;
                case "VoltageColumn":
                    {
                        if (equipmentNode != null && sourceInformationNode != null)
                        {
                            value = sourceInformationNode.Voltage;
                        }
                        else if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.Voltage;
                        }
                    }
                    break;
                case "PanelAicRatingColumn":
                    {
                        if (equipmentNode != null && sourceInformationNode != null)
                        {
                            value = sourceInformationNode.PanelAicRating;
                        }
                        else if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.PanelAicRating;
                        }
                    }
                    break;
                case "PanelFeedLocationColumn":
                    {
                        if (equipmentNode != null && sourceInformationNode != null)
                        {
                            value = sourceInformationNode.PanelFeedLocation;
                        }
                        else if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.PanelFeedLocation;
                        }
                    }
                    break;
                case "FeederTagColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.FeederTag;
                        }
                    }
                    break;
                case "FeederSetsColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            // Numeric counts are written with the current culture's default
                            // integer formatting.
                            value = sourceInformationConnector.FeederSets.ToString();
                        }
                    }
                    break;
                case "CarrierSizeColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            // Carrier size is always written with three decimals, so 0.75 becomes
                            // "0.750" and 2 becomes "2.000", in the current culture's decimal
                            // separator.
                            value = sourceInformationConnector.CarrierSize.ToString("F3");
                        }
                    }
                    break;
                case "CarrierTypeColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.CarrierTypeString;
                        }
                    }
                    break;
                case "WireDatabaseColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.WireDatabaseLabel;
                        }
                    }
                    break;
                case "WireQuantityColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.WireQuantity.ToString();
                        }
                    }
                    break;
                case "WireSizeColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.WireSizeLabel;
                        }
                    }
                    break;
                case "WireTypeColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.WireType;
                        }
                    }
                    break;
                case "WireInsulationColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.WireInsulation;
                        }
                    }
                    break;
                case "PhaseWireQuantityColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.PhaseWireQuantity.ToString();
                        }
                    }
                    break;
                case "PhaseWireSizeColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.PhaseWireSizeLabel;
                        }
                    }
                    break;
                case "PhaseWireTypeColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.PhaseWireType;
                        }
                    }
                    break;
                case "PhaseWireInsulationColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.PhaseWireInsulation;
                        }
                    }
                    break;
                case "NeutralWireQuantityColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.NeutralWireQuantity.ToString();
                        }
                    }
                    break;
                case "NeutralWireSizeColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.NeutralWireSizeLabel;
                        }
                    }
                    break;
                case "NeutralWireTypeColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.NeutralWireType;
                        }
                    }
                    break;
                case "NeutralWireInsulationColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.NeutralWireInsulation;
                        }
                    }
                    break;
                case "GroundQuantityColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.GroundQuantity.ToString();
                        }
                    }
                    break;
                case "GroundSizeColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.GroundSizeLabel;
                        }
                    }
                    break;
                case "GroundTypeColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.GroundType;
                        }
                    }
                    break;
                case "GroundInsulationColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.GroundInsulation;
                        }
                    }
                    break;
                case "InstallationTypeColumn":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.InstallationType;
                        }
                    }
                    break;
                // The three length and bend-angle columns, like Status below, return at once, so
                // this method never writes them to a parameter.
                case "TotalWireLengthColumn":
                    return;
                case "TotalConduitLengthColumn":
                    return;
                case "TotalConduitBendAnglesColumn":
                    return;
                case "Custom1":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.Custom1;
                        }
                    }
                    break;
                case "Custom2":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.Custom2;
                        }
                    }
                    break;
                case "Custom3":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.Custom3;
                        }
                    }
                    break;
                case "Custom4":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.Custom4;
                        }
                    }
                    break;
                case "Custom5":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.Custom5;
                        }
                    }
                    break;
                case "Custom6":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.Custom6;
                        }
                    }
                    break;
                case "Custom7":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.Custom7;
                        }
                    }
                    break;
                case "Custom8":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.Custom8;
                        }
                    }
                    break;
                case "Custom9":
                    {
                        if (equipmentConnector != null && sourceInformationConnector != null)
                        {
                            value = sourceInformationConnector.Custom9;
                        }
                    }
                    break;
                case "Status":
                    return;
                default:
                    return;
            }

            // The parameter is looked up by the mapping's name on the element itself, which may be
            // an instance or whatever element the caller passes.
            Parameter parameter = ParameterHelper.LookupParameter(element, mapping.ParameterName);
            ParameterHelper.GetParameterValue(parameter);
            // The write is queued only for a parameter that exists, is not read-only and would
            // receive a non-empty value different from its current text, so an empty source value
            // never clears an existing one and an equal value causes no change.
            if (parameter != null && !parameter.IsReadOnly && !string.IsNullOrEmpty(value) && ParameterHelper.GetParameterValue(parameter) != value)
            {
                // The change is only recorded on the update manager here; the manager is what
                // applies it to the model later.
                dataManager.AddUpdateData(element, parameter, value);
            }
        }

        /// <summary>
        /// Returns the ids of every conduit fitting in the document whose pull point Yes/No
        /// parameter is set to Yes, checked first on the fitting's type and then on the fitting
        /// itself. The parameter must exist, be of the Yes/No data type, have a value and equal 1;
        /// any other type, a missing value or 0 leaves the fitting out.
        /// </summary>
        public static List<ElementId> GetPullPointElementIds(Document document)
        {
            List<ElementId> listPullPointElementIds = new List<ElementId>();

            FilteredElementCollector collectorElement = new FilteredElementCollector(document);

            // Only conduit fittings are considered, whatever their family, so pull points in other
            // categories are never returned.
            foreach (Element element in collectorElement.OfCategory(BuiltInCategory.OST_ConduitFitting))
            {
                // The do/while(false) gives a block that break can leave early, so a fitting
                // already accepted by its type is not checked or added a second time by its
                // instance parameter.
                do
                {
                    bool bIsSkipElement = false;
                    // Fittings without a type skip the type check and are judged on the instance
                    // parameter alone.
                    ElementId elementIdType = element.GetTypeId();
                    if (elementIdType != ElementId.InvalidElementId)
                    {
                        Element elementType = document.GetElement(elementIdType);
                        if (elementType != null)
                        {
                            Parameter parameterIsPullPoint = ParameterHelper.LookupParameter(elementType, WirePullDefinition.IsPullPointParameterName);
                            if (parameterIsPullPoint != null && parameterIsPullPoint.Definition.GetDataType() == SpecTypeId.Boolean.YesNo && parameterIsPullPoint.HasValue && parameterIsPullPoint.AsInteger() == 1)
                            {
                                listPullPointElementIds.Add(element.Id);
                                bIsSkipElement = true;
                            }
                        }
                    }

                    // A fitting accepted through its type leaves the block here, which keeps each
                    // id in the list at most once.
                    if (bIsSkipElement)
                    {
                        break;
                    }

                    // Instance-level fallback for fittings whose type has no such parameter or has
                    // it set to No.
                    Parameter parameterIsPullPoint2 = ParameterHelper.LookupParameter(element, WirePullDefinition.IsPullPointParameterName);
                    if (parameterIsPullPoint2 != null && parameterIsPullPoint2.Definition.GetDataType() == SpecTypeId.Boolean.YesNo && parameterIsPullPoint2.HasValue && parameterIsPullPoint2.AsInteger() == 1)
                    {
                        listPullPointElementIds.Add(element.Id);
                    }
                }
                while (false);
            }

            return listPullPointElementIds;
        }

        /// <summary>
        /// Replaces both ref dictionaries with new ones and fills them, per document, with the ids
        /// of elements that carry a panel or junction box name. Elements whose name
        /// Project.IsJBoxName accepts go to validJunctionBoxElementIds, all others with a name to
        /// validPanelAndRoomElementIds, and pull point fittings are added to the junction box list
        /// too. Any dictionaries the caller passed in are discarded, not merged.
        /// </summary>
        internal static void GetValidJunctionElementIdsFromRevitDocument(Document doc, ref Dictionary<Document, List<ElementId>> validPanelAndRoomElementIds, ref Dictionary<Document, List<ElementId>> validJunctionBoxElementIds)
        {
            validPanelAndRoomElementIds = new Dictionary<Document, List<ElementId>>();
            validJunctionBoxElementIds = new Dictionary<Document, List<ElementId>>();

            // The host document is always first in the list, so its entries are created before
            // those of any linked model.
            List<Document> listDoc = new List<Document>() { doc };
            if (WorksApplication.SettingsViewModel.GlobalSettings.AnalyzeLinkedModelsForSchematic)
            {
                FilteredElementCollector collectorRevitLinks = new FilteredElementCollector(doc);
                foreach (Element elementRevitLink in collectorRevitLinks.OfCategory(BuiltInCategory.OST_RvtLinks))
                {
                    if (elementRevitLink is RevitLinkInstance)
                    {
                        // A link that is not loaded returns no document and is skipped, so it gets
                        // no dictionary entries.
                        Document docLinked = (elementRevitLink as RevitLinkInstance).GetLinkDocument();
                        if (docLinked != null)
                        {
                            listDoc.Add(docLinked);
                        }
                    }
                }
            }

            // Each document, host or linked, becomes a key of its own in both dictionaries, with
            // empty lists even when nothing in it qualifies.
            foreach (Document document in listDoc)
            {
                validPanelAndRoomElementIds[document] = new List<ElementId>();
                validJunctionBoxElementIds[document] = new List<ElementId>();

                bool isModelSuppressed = false;
                // The active equipment categories come from settings, which also report through
                // the out flag whether electrical fixtures are to be left out.
                ElementMulticategoryFilter elementFilterEquipment = new ElementMulticategoryFilter(WorksApplication.SettingsViewModel.RevitDependentSettings.GetActiveEquipmentCategories(out isModelSuppressed));

                ICollection<ElementId> collectionElementIdEquipmentCategories = new FilteredElementCollector(document).WherePasses(elementFilterEquipment).ToElementIds();

                ICollection<ElementId> collectionElementIdRoots = null;
                // When the flag is set, fixtures are replaced by an empty collection so the
                // concatenation below still works.
                if (isModelSuppressed)
                {
                    collectionElementIdRoots = new List<ElementId>();
                }
                else
                {
                    collectionElementIdRoots = new FilteredElementCollector(document)
                                    .OfClass(typeof(FamilyInstance))
                                    .OfCategory(BuiltInCategory.OST_ElectricalFixtures)
                                    .ToElementIds();
                }

                // Rooms are collected as spatial elements of the Rooms category, so they are
                // tested for a name like any panel.
                ICollection<ElementId> collectionElementIdSpaceRooms = new FilteredElementCollector(document)
                               .OfClass(typeof(SpatialElement))
                               .OfCategory(BuiltInCategory.OST_Rooms)
                               .ToElementIds();

                // Equipment, fixtures and rooms are scanned as one sequence; an element in more
                // than one collection is examined once per collection.
                foreach (ElementId elementId in (collectionElementIdEquipmentCategories.Concat(collectionElementIdRoots)).Concat(collectionElementIdSpaceRooms))
                {
                    Element element = document.GetElement(elementId);
                    if (element != null)
                    {
                        // Elements without a panel or junction box name are ignored, so the name
                        // is what decides whether an element enters the schematic.
                        string strPanelOrJunctionBoxName = GetPanelOrJunctionBoxName(element);
                        if (!string.IsNullOrEmpty(strPanelOrJunctionBoxName))
                        {
                            if (Project.IsJBoxName(strPanelOrJunctionBoxName))
                            {
                                validJunctionBoxElementIds[document].Add(elementId);
                            }
                            else
                            {
                                validPanelAndRoomElementIds[document].Add(elementId);
                            }
                        }
                    }
                }

                // Pull points are appended after the named elements, so they are treated as
                // junction boxes even when they have no name.
                validJunctionBoxElementIds[document].AddRange(GetPullPointElementIds(document));
            }
        }

        /// <summary>
        /// Creates or refreshes an equipment node for every id gathered by
        /// GetValidJunctionElementIdsFromRevitDocument, first all panels and rooms, then all
        /// junction boxes and pull points. The ref parameters are only read, not replaced.
        /// </summary>
        private void AddRevitPanelsAndJunctionsToProject(ref Dictionary<Document, List<ElementId>> validPanelAndRoomElementIds, ref Dictionary<Document, List<ElementId>> validJunctionBoxElementIds)
        {
            // Ids are resolved in the document they were collected from, which is the dictionary
            // key, so elements of linked models are found in their own document.
            foreach (KeyValuePair<Document, List<ElementId>> kvpValidPanelAndRoomIds in validPanelAndRoomElementIds)
            {
                foreach (ElementId panelElementId in kvpValidPanelAndRoomIds.Value)
                {
                    Element element = kvpValidPanelAndRoomIds.Key.GetElement(panelElementId);
                    if (element != null)
                    {
                        // The source document index is looked up by the file path of the element's
                        // own document, so elements of a linked model are recorded against that
                        // model rather than the host.
                        int iSourceDocumentIndex = Project.SourceDocumentIndexOf(element.Document.PathName);

                        UpdateEquipmentNodeFromRevitElement(element, iSourceDocumentIndex, false, null);
                    }
                }
            }

            // Junction boxes go through the same update as panels; what tells them apart is only
            // the name the element carries.
            foreach (KeyValuePair<Document, List<ElementId>> kvpValidJunctionBoxElementIds in validJunctionBoxElementIds)
            {
                foreach (ElementId junctionBoxElementId in kvpValidJunctionBoxElementIds.Value)
                {
                    Element element = kvpValidJunctionBoxElementIds.Key.GetElement(junctionBoxElementId);
                    if (element != null)
                    {
                        int iSourceDocumentIndex = Project.SourceDocumentIndexOf(element.Document.PathName);

                        UpdateEquipmentNodeFromRevitElement(element, iSourceDocumentIndex, false, null);
                    }
                }
            }
        }

        /// <summary>
        /// Builds conduit system graphs for the active document and turns each into equipment
        /// connectors through UpdateEquipmentConnectorFromRevitSystemGraph, which also fills
        /// listConnection. The junction box ids are handed to the connectable factory, so graphs
        /// can end or break at those elements. When automatic node detection is on, connections
        /// still marked as not added are passed through the update a second time, after all graphs
        /// have had their first pass.
        /// </summary>
        private void AddRevitConduitSystemsToProject(ExcelImportConfiguration configuration, int iSourceDocumentIndex, ref Dictionary<Document, List<ElementId>> validPanelAndRoomElementIds, ref Dictionary<Document, List<ElementId>> validJunctionBoxElementIds, ProgressDialog progressDialog, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            // Only _document is searched for graphs, while the id dictionaries may also hold
            // linked documents; all other configuration slots are left null.
            List<SystemGraph> listSystemGraphs = SystemGraphHelper.GetSystemGraphs(_document,
                LogManager.Logger,
                new SystemGraphConfiguration(null,
                null,
                null,
                null,
                new WireWorksConduitConnectableFactory(ConduitHelper.Instance, validJunctionBoxElementIds, WorksApplication.SettingsViewModel.GlobalSettings.CategoryFlexPipe)),
                null,
                null,
                null,
                null,
                null);

            List<String> listStrUpdateDataMessages = new List<String>();

            // The progress maximum is raised by the number of graphs rather than set, so progress
            // from earlier steps is kept.
            progressDialog?.SetMaximum(progressDialog.Maximum() + listSystemGraphs.Count);

            List<Connection> listConnection = new List<Connection>();

            // Each graph is processed with bIsModify false, and listConnection and the message
            // list build up across all graphs.
            foreach (SystemGraph systemGraph in listSystemGraphs)
            {
                // The graph is represented by the element of its first connectable, looked up by
                // unique id in the active document.
                Element element = _document.GetElement(systemGraph.GetFirstConnectableUniqueId());

                UpdateEquipmentConnectorFromRevitSystemGraph(element, configuration, systemGraph, iSourceDocumentIndex, ref validPanelAndRoomElementIds, ref validJunctionBoxElementIds, workSharingFailuresPreprocessor, ref listConnection, false, ref listStrUpdateDataMessages);

                progressDialog?.Increment();
            }

            // Without automatic node detection the second pass is skipped and connections not
            // added in the first pass stay unadded.
            if (WorksApplication.SettingsViewModel.LocalSettings.AutomaticSchematicNodeDetection == false)
            {
                return;
            }

            // Connections whose Added flag is still false after every graph has been processed get
            // one more attempt, by which time the nodes made by the other graphs exist.
            IEnumerable<Connection> couldNotFind = listConnection.Where(x => x.Added == false);

            progressDialog?.SetMaximum(progressDialog.Maximum() + couldNotFind.Count());

            // The retry uses the element and graph stored on each connection and again adds one
            // step to the progress dialog per item.
            foreach (Connection connection in couldNotFind)
            {
                UpdateEquipmentConnectorFromRevitSystemGraph(connection.Element, configuration, connection.SystemGraph, iSourceDocumentIndex, ref validPanelAndRoomElementIds, ref validJunctionBoxElementIds, workSharingFailuresPreprocessor, ref listConnection, false, ref listStrUpdateDataMessages);

                progressDialog?.Increment();
            }
        }

        /// <summary>
        /// Finds or creates the project's equipment node for an element and updates its Revit
        /// source information, level, zone, room and wire makeup length. Returns false and changes
        /// no node when the element has no panel or junction box name, and true otherwise. When
        /// bIsModify is true, the connectors of the node are also updated using the given map of
        /// new to old node names.
        /// </summary>
        private bool UpdateEquipmentNodeFromRevitElement(Element element, int iSourceDocumentIndex, bool bIsModify, Dictionary<string, string> mapNewNameToOldNameForModifiedNodes)
        {
            // A pending place-part request first writes its name into the element, before the name
            // is read back below.
            if (WorksApplication.SettingsViewModel.RevitDependentSettings.InPlacePart && !string.IsNullOrEmpty(WorksApplication.SettingsViewModel.RevitDependentSettings.SPlacePartName))
            {
                AssignNodeNameToElement(element, WorksApplication.SettingsViewModel.RevitDependentSettings.SPlacePartName);
            }

            // The node key is this name; two elements with the same name, even in different
            // documents, share one node.
            string strPanelOrJuncBoxName = GetPanelOrJunctionBoxName(element);
            if (!string.IsNullOrEmpty(strPanelOrJuncBoxName))
            {
                EquipmentNode equipmentNode = null;
                // An existing node is reused unchanged apart from the updates below, so its name
                // is not overwritten.
                if (_project.AllEquipmentNodes.ContainsKey(strPanelOrJuncBoxName))
                {
                    equipmentNode = _project.AllEquipmentNodes[strPanelOrJuncBoxName];
                }
                else
                {
                    // A room gets a node with an empty name, but the node is still stored under
                    // the room's name key so later passes find it.
                    equipmentNode = new EquipmentNode(_project);
                    // Handle a room name differently
                    if (element is Room)
                    {
                        equipmentNode.Name = string.Empty;
                    }
                    else
                    {
                        equipmentNode.Name = strPanelOrJuncBoxName;
                    }

                    _project.AllEquipmentNodes[strPanelOrJuncBoxName] = equipmentNode;
                }

                // Source information is matched by both document index and the element's unique
                // id, so the same element seen again updates its entry instead of adding another.
                SourceInformationNode sourceInformationNode = equipmentNode.RevitSourceInformation.FirstOrDefault(x => x.SourceDocumentIndex == iSourceDocumentIndex && x.UniqueIds.Contains(element.UniqueId)) as SourceInformationNode;
                if (sourceInformationNode == null)
                {
                    sourceInformationNode = new SourceInformationNode(equipmentNode) { SourceType = Enums.SourceType.Revit, SourceDocumentIndex = iSourceDocumentIndex };
                    sourceInformationNode.UniqueIds.Add(element.UniqueId);
                    equipmentNode.SourceInformation.Add(sourceInformationNode);
                }
                // The element id is stored as the text of its integer value, replaced on every
                // pass.
                sourceInformationNode.ElementId = element.Id.IntegerValue.ToString();

                Int32 iIsSpliced;

                // IsSpliced changes only when the parameter can be read as an integer; any
                // non-zero value counts as spliced, and a missing parameter keeps the previous
                // value.
                if (ParameterHelper.LookupParameterValueAsInteger(element, WirePullDefinition.IsSplicedParameterName, out iIsSpliced))
                {
                    sourceInformationNode.IsSpliced = iIsSpliced != 0;
                }

                // The level is looked up in the document that owns the element, which may be a
                // linked model.
                if (element.LevelId != ElementId.InvalidElementId)
                {
                    Element elementLevel = element.Document.GetElement(element.LevelId);
                    if (elementLevel != null)
                    {
                        equipmentNode.Location.Level = elementLevel.Name;
                    }
                }

                // Family instances supply zone and room from their space and room, whereas a room
                // element supplies its own number, not its name.
                FamilyInstance cond = element as FamilyInstance;
                Room room = element as Room;

                if (cond != null)
                {
                    try
                    {
                        if (cond.Space != null)
                        {
                            equipmentNode.Location.Zone = cond.Space.Name;
                        }
                        if (cond.Room != null)
                        {
                            equipmentNode.Location.Room = cond.Room.Name;
                        }

                        // Wire makeup length is recorded on the source information, which is per
                        // element, rather than on the node.
                        sourceInformationNode.TotalWireMakeupLength = GetWireMakeupLength(element);
                    }
                    catch (Exception)
                    {

                    }

                }
                else if (room != null)
                {
                    // For a room element the node's room is set to the room number.
                    equipmentNode.Location.Room = room.Number;
                }

                // Connector updates happen only for modifications; the initial load passes false
                // and a null map.
                if (bIsModify)
                {
                    UpdateConnectorsForNodeOnModify(element, equipmentNode, mapNewNameToOldNameForModifiedNodes);
                }

                // Listeners are notified once after all properties are set, whether the node was
                // new or reused.
                equipmentNode.NotifyPropertiesChanged();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the place-part name into the first panel parameter from the settings that the
        /// element has and that can be set without an exception, then stops. The place-part request
        /// in the settings is cleared first, so it is consumed by this call even when no parameter
        /// is found or every write fails.
        /// </summary>
        private void AssignNodeNameToElement(Element element, string sPlacePartName)
        {
            WorksApplication.SettingsViewModel.RevitDependentSettings.InPlacePart = false;
            WorksApplication.SettingsViewModel.RevitDependentSettings.SPlacePartName = "";

            // Parameters are tried in the order the settings list them; a failing write is logged
            // and the next parameter is tried.
            foreach (var parameter in WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersPanel)
            {
                Parameter parameterElement = ParameterHelper.LookupParameter(element, parameter.Name);
                if (parameterElement != null && _document != null)
                {
                    try
                    {
                        // Inside an open transaction the value is set directly; otherwise a
                        // transaction of its own is opened and committed around the write.
                        if (_document.IsModifiable)
                        {
                            parameterElement.Set(sPlacePartName);
                            _document.Regenerate();
                        }
                        else
                        {
                            // The transaction name is the application name followed by a fixed
                            // suffix, which is what appears in Revit's undo list.
                            using (Transaction transaction = new Transaction(_document, ApplicationData.APPNAME + " Schematic Place Part"))
                            {
                                transaction.Start();

                                parameterElement.Set(sPlacePartName);
                                _document.Regenerate();

                                transaction.Commit();
                            }
                        }
                        // Leaving the loop after the first successful write means at most one
                        // parameter receives the name.
                        break;
                    }
                    catch (Exception ex)
                    {
                        // Errors are logged and not rethrown, so the caller goes on with the
                        // element's existing name.
                        LogManager.Logger.Error(ex, "There was an unexpected error in SchematicControl.AssignNodeNameToElement().");
                    }

                }
            }
        }

        /// <summary>
        /// Returns the wire makeup length for an element, preferring the type, then the instance,
        /// then the global default. A type parameter counts only when its name matches, its data
        /// type is Number and it has a value. For example, with a default of 1.5 and a type value
        /// of 2.0 the result is 2.0; with no such type parameter and an instance value of 3.0 it is
        /// 3.0; with neither it is 1.5.
        /// </summary>
        private double GetWireMakeupLength(Element element)
        {
            // The global setting is the starting value and is returned unchanged when neither the
            // type nor the instance supplies one.
            double dWireMakeupLength = WorksApplication.SettingsViewModel.GlobalSettings.WireMakeupLengthValue;
            var hasFoundWireMakeupData = false;
            ElementId elementIdType = element.GetTypeId();
            if (elementIdType != ElementId.InvalidElementId)
            {
                Element elementType = Document.GetElement(elementIdType);

                if (elementType != null)
                {
                    // Type parameters are scanned by definition name, and the first that matches
                    // name, data type and has a value wins.
                    foreach (Parameter parameterType in elementType.Parameters)
                    {
                        if (parameterType.Definition.Name == WirePullDefinition.WireMakeupParameterName
                            && parameterType.Definition.GetDataType() == SpecTypeId.Number
                            && parameterType.HasValue)
                        {
                            dWireMakeupLength = parameterType.AsDouble();
                            hasFoundWireMakeupData = true;
                            break;
                        }
                    }
                }
            }

            // A value found on the type wins, so the instance parameter is not consulted.
            if (hasFoundWireMakeupData)
            {
                return dWireMakeupLength;
            }

            // The instance fallback checks only that the parameter exists and has a value, not its
            // data type.
            Parameter parameter = ParameterHelper.LookupParameter(element, WirePullDefinition.WireMakeupParameterName);

            if (parameter != null && parameter.HasValue)
            {
                dWireMakeupLength = parameter.AsDouble();
            }

            return dWireMakeupLength;
        }
        #endregion
    }
}
