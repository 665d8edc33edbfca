/*
 * Collects parameter values from a worksheet mapping configuration and hands them to the shared
 * ElementParameterUpdateManager instance for Revit elements found by unique id, and optionally for
 * the conduit runs linked to those elements. GetDataToApplyToRevitUniqueHandles passes every
 * mapped column of each element, and of each linked conduit run, to
 * GetDataToApplyFeederScheduleWorksheetMapParameterValue. GetDataToApplyTotalsToRevitUniqueHandles
 * walks a connector's source information and uses the two helpers at the end to queue total
 * length, bend angle, wire length and status values. Both entry methods share a caller-owned
 * conduitRunIdsProcessed list, to which they add the run ids they have handled.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Spreadsheet;
using Calrerel.Stratus.Works.Revit;
using Calrerel.Stratus.Works.Revit.Base;
using Calrerel.Stratus.Works.Revit.Caches;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Schedules.Feeder;
using Microsoft.Win32;
using Syncfusion.UI.Xaml.Diagram;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;
using Color = System.Windows.Media.Color;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using Orientation = System.Windows.Controls.Orientation;
using Visibility = System.Windows.Visibility;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public partial class SchematicControl : INotifyPropertyChanged
    {
        #region Private Methods

        /// <summary>
        /// Queues the worksheet-mapped parameter values for the elements with the given unique ids and, optionally, for their conduit runs.
        /// </summary>
        /// <param name="doc"></param>
        /// <param name="revitUniqueHandles"></param>
        /// <param name="sourceInformation"></param>
        /// <param name="equipment"></param>
        /// <param name="configuration"></param>
        /// <param name="conduitRunIdsProcessed"></param>
        /// <param name="bApplyToConduitRuns"></param>
        private void GetDataToApplyToRevitUniqueHandles(
            Document doc,
            List<string> revitUniqueHandles,
            SourceInformationBase sourceInformation,
            EquipmentBase equipment, 
            ExcelImportConfiguration configuration,
            ref List<ElementId> conduitRunIdsProcessed, 
            bool bApplyToConduitRuns)
        {
            // The singleton is fetched once and passed to every helper call, so all updates from
            // this pass are added to the same manager through AddUpdateData. It is fetched before
            // the configuration check, so a null configuration still touches the singleton but
            // queues nothing.
            var updateElementManager = ElementParameterUpdateManager.Instance;

            // Every call below reads configuration.WorksheetMap, so a null configuration would
            // throw there. Returning here queues nothing and leaves conduitRunIdsProcessed exactly
            // as the caller passed it in.
            if (configuration is null) return;

            // Only conduit runs are de-duplicated. If the same handle appears twice in
            // revitUniqueHandles, the element-level calls at the bottom of the loop run twice for
            // that element with identical arguments.
            foreach (string uniqueHandle in revitUniqueHandles)
            {
                // Document.GetElement with a string looks the element up by its unique id and
                // yields null when the document has no such element.
                Element revitElement = doc.GetElement(uniqueHandle);

                // Handles whose element can't be found are skipped silently. No entry is added to
                // conduitRunIdsProcessed for them because their runs can't be looked up.
                if (revitElement is null) continue;

                // When enabled, conduit runs are handled before the element itself, and each run
                // receives the same sourceInformation and equipment as the element that led to it.
                if (bApplyToConduitRuns)
                {
                    // The cache yields the conduit run ids linked to this element, and they are
                    // walked in the order it returns.
                    var idsConduitRuns = ElementIdToRunIdsCache.GetConduitRunIds(revitElement);
                    foreach (var elementIdConduitRun in idsConduitRuns)
                    {
                        // Because the list belongs to the caller and is only ever appended to, a
                        // run is handled once per element list and across later calls that reuse
                        // the same list. For example, if elements A and B both link to run R, R is
                        // processed while handling A, and B's pass finds R already in the list and
                        // skips it.
                        if (!conduitRunIdsProcessed.Contains(elementIdConduitRun))
                        {
                            // The id must resolve to a ConduitRun that is still valid. Anything
                            // else gets no values but still falls through to the Add below.
                            if (doc.GetElement(elementIdConduitRun) is ConduitRun conduitRun && conduitRun.IsValidObject)
                            {
                                // The run receives the same column keys and mappings, in the same
                                // order, as the element block further down. Adding or removing a
                                // mapped column means changing both blocks so that runs and
                                // elements stay consistent.
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "RunIDColumn", configuration.WorksheetMap.RunIDMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "EquipmentOriginColumn", configuration.WorksheetMap.EquipmentOriginMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "OriginLocationColumn", configuration.WorksheetMap.OriginLocationMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "EquipmentDestinationColumn", configuration.WorksheetMap.EquipmentDestinationMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "DestinationLocationColumn", configuration.WorksheetMap.DestinationLocationMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "EquipmentSizeColumn", configuration.WorksheetMap.EquipmentSizeMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "PanelTypeColumn", configuration.WorksheetMap.PanelTypeMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "VoltageColumn", configuration.WorksheetMap.VoltageMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "PanelAicRatingColumn", configuration.WorksheetMap.PanelAicRatingMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "PanelFeedLocationColumn", configuration.WorksheetMap.PanelFeedLocationMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "FeederTagColumn", configuration.WorksheetMap.FeederTagMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "FeederSetsColumn", configuration.WorksheetMap.FeederSetsMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "CarrierSizeColumn", configuration.WorksheetMap.CarrierSizeMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "CarrierTypeColumn", configuration.WorksheetMap.CarrierTypeMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "WireDatabaseColumn", configuration.WorksheetMap.WireDatabaseMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "WireQuantityColumn", configuration.WorksheetMap.WireQuantityMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "WireSizeColumn", configuration.WorksheetMap.WireSizeMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "WireTypeColumn", configuration.WorksheetMap.WireTypeMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "WireInsulationColumn", configuration.WorksheetMap.WireInsulationMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "PhaseWireQuantityColumn", configuration.WorksheetMap.PhaseWireQuantityMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "PhaseWireSizeColumn", configuration.WorksheetMap.PhaseWireSizeMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "PhaseWireTypeColumn", configuration.WorksheetMap.PhaseWireTypeMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "PhaseWireInsulationColumn", configuration.WorksheetMap.PhaseWireInsulationMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "NeutralWireQuantityColumn", configuration.WorksheetMap.NeutralWireQuantityMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "NeutralWireSizeColumn", configuration.WorksheetMap.NeutralWireSizeMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "NeutralWireTypeColumn", configuration.WorksheetMap.NeutralWireTypeMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "NeutralWireInsulationColumn", configuration.WorksheetMap.NeutralWireInsulationMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "GroundQuantityColumn", configuration.WorksheetMap.GroundQuantityMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "GroundSizeColumn", configuration.WorksheetMap.GroundSizeMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "GroundTypeColumn", configuration.WorksheetMap.GroundTypeMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "GroundInsulationColumn", configuration.WorksheetMap.GroundInsulationMapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "InstallationTypeColumn", configuration.WorksheetMap.InstallationTypeMapping, updateElementManager);
                                // The custom keys are passed as "Custom1" to "Custom9" with no
                                // "Column" suffix, unlike the named columns. Whatever the callee
                                // matches against must use these exact strings.
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "Custom1", configuration.WorksheetMap.Custom1Mapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "Custom2", configuration.WorksheetMap.Custom2Mapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "Custom3", configuration.WorksheetMap.Custom3Mapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "Custom4", configuration.WorksheetMap.Custom4Mapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "Custom5", configuration.WorksheetMap.Custom5Mapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "Custom6", configuration.WorksheetMap.Custom6Mapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "Custom7", configuration.WorksheetMap.Custom7Mapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "Custom8", configuration.WorksheetMap.Custom8Mapping, updateElementManager);
                                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, conduitRun,
                                    "Custom9", configuration.WorksheetMap.Custom9Mapping, updateElementManager);
                            }
                            // The id is recorded even when it didn't resolve to a valid
                            // ConduitRun, so an unusable id is looked up at most once for the
                            // lifetime of the shared list.
                            conduitRunIdsProcessed.Add(elementIdConduitRun);
                        }
                    }
                }
                // The element itself always receives the full column set, whether or not
                // bApplyToConduitRuns is set. It does so after any of its runs, so the run updates
                // sit ahead of the element's own updates in the manager.
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "RunIDColumn", configuration.WorksheetMap.RunIDMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "EquipmentOriginColumn", configuration.WorksheetMap.EquipmentOriginMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "OriginLocationColumn", configuration.WorksheetMap.OriginLocationMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "EquipmentDestinationColumn", configuration.WorksheetMap.EquipmentDestinationMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "DestinationLocationColumn", configuration.WorksheetMap.DestinationLocationMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "EquipmentSizeColumn", configuration.WorksheetMap.EquipmentSizeMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "PanelTypeColumn", configuration.WorksheetMap.PanelTypeMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "VoltageColumn", configuration.WorksheetMap.VoltageMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "PanelAicRatingColumn", configuration.WorksheetMap.PanelAicRatingMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "PanelFeedLocationColumn", configuration.WorksheetMap.PanelFeedLocationMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "FeederTagColumn", configuration.WorksheetMap.FeederTagMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "FeederSetsColumn", configuration.WorksheetMap.FeederSetsMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "CarrierSizeColumn", configuration.WorksheetMap.CarrierSizeMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "CarrierTypeColumn", configuration.WorksheetMap.CarrierTypeMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "WireDatabaseColumn", configuration.WorksheetMap.WireDatabaseMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "WireQuantityColumn", configuration.WorksheetMap.WireQuantityMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "WireSizeColumn", configuration.WorksheetMap.WireSizeMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "WireTypeColumn", configuration.WorksheetMap.WireTypeMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "WireInsulationColumn", configuration.WorksheetMap.WireInsulationMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "PhaseWireQuantityColumn", configuration.WorksheetMap.PhaseWireQuantityMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "PhaseWireSizeColumn", configuration.WorksheetMap.PhaseWireSizeMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "PhaseWireTypeColumn", configuration.WorksheetMap.PhaseWireTypeMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "PhaseWireInsulationColumn", configuration.WorksheetMap.PhaseWireInsulationMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "NeutralWireQuantityColumn", configuration.WorksheetMap.NeutralWireQuantityMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "NeutralWireSizeColumn", configuration.WorksheetMap.NeutralWireSizeMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "NeutralWireTypeColumn", configuration.WorksheetMap.NeutralWireTypeMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "NeutralWireInsulationColumn", configuration.WorksheetMap.NeutralWireInsulationMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "GroundQuantityColumn", configuration.WorksheetMap.GroundQuantityMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "GroundSizeColumn", configuration.WorksheetMap.GroundSizeMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "GroundTypeColumn", configuration.WorksheetMap.GroundTypeMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "GroundInsulationColumn", configuration.WorksheetMap.GroundInsulationMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "InstallationTypeColumn", configuration.WorksheetMap.InstallationTypeMapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "Custom1", configuration.WorksheetMap.Custom1Mapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "Custom2", configuration.WorksheetMap.Custom2Mapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "Custom3", configuration.WorksheetMap.Custom3Mapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "Custom4", configuration.WorksheetMap.Custom4Mapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "Custom5", configuration.WorksheetMap.Custom5Mapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "Custom6", configuration.WorksheetMap.Custom6Mapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "Custom7", configuration.WorksheetMap.Custom7Mapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "Custom8", configuration.WorksheetMap.Custom8Mapping, updateElementManager);
                GetDataToApplyFeederScheduleWorksheetMapParameterValue(sourceInformation, equipment, revitElement,
                    "Custom9", configuration.WorksheetMap.Custom9Mapping, updateElementManager);
            }
        }

        /// <summary>
        /// Queues total conduit length, total bend angle, total wire length and status for every
        /// element named by the connector's SourceInformationConnector entries, and for each
        /// conduit run linked to those elements. The values come from the entry whose element first
        /// reaches a given run. Run ids are de-duplicated in a local list and merged into
        /// conduitRunIdsProcessed only at the end. Elements are resolved through the _document
        /// field rather than a document parameter.
        /// </summary>
        private void GetDataToApplyTotalsToRevitUniqueHandles(
            EquipmentConnector connector,
            ExcelImportConfiguration configuration,
            ref List<ElementId> conduitRunIdsProcessed)
        {
            var updateElementManager = ElementParameterUpdateManager.Instance;
            // This local list decides which runs get totals in this call. It covers all nodes of
            // the connector, so a run shared by two nodes is written once, with the first node's
            // totals.
            var conduitRunIds = new List<ElementId>();

            // With no configuration, the whole walk is skipped and the merge loop at the end finds
            // an empty conduitRunIds, leaving the shared list unchanged.
            if (configuration is not null)
            {
                foreach (var node in connector.RevitSourceInformation)
                {
                    // Source entries of any other type are skipped. Only a
                    // SourceInformationConnector carries the TotalLength, TotalBendAngle,
                    // TotalWireLength and Status values used below.
                    if (node is not SourceInformationConnector scheduleHierarchyData) continue;

                    // UniqueIds is read from the node, but the values come from the cast
                    // reference, so both refer to the same object.
                    foreach (var uniqueHandle in node.UniqueIds)
                    {
                        var revitElement = _document.GetElement(uniqueHandle);

                        // Missing elements are skipped, and because the run lookup comes after
                        // this check, their conduit runs are skipped too.
                        if (revitElement == null) continue;

                        // The three totals are nullable doubles and the status is a string. Each
                        // helper re-checks its mapping, so unmapped or disabled totals cost only a
                        // null or flag test per element.
                        GetDataToApplyWorksheetMapTotalsToParameterValue(revitElement, configuration.WorksheetMap.TotalConduitLengthMapping,
                            scheduleHierarchyData.TotalLength, updateElementManager);
                        GetDataToApplyWorksheetMapTotalsToParameterValue(revitElement, configuration.WorksheetMap.TotalConduitBendAnglesMapping,
                            scheduleHierarchyData.TotalBendAngle, updateElementManager);
                        GetDataToApplyWorksheetMapTotalsToParameterValue(revitElement, configuration.WorksheetMap.TotalWireLengthMapping,
                            scheduleHierarchyData.TotalWireLength(false), updateElementManager);
                        GetDataToApplyWorksheetMapStatusToParameterValue(revitElement, configuration.WorksheetMap.StatusMapping,
                            scheduleHierarchyData.Status, updateElementManager);

                        // These are the same cached run ids used by
                        // GetDataToApplyToRevitUniqueHandles, so a run linked to several elements
                        // appears once per element here.
                        var ids = ElementIdToRunIdsCache.GetConduitRunIds(revitElement);
                        foreach(var elementId in ids)
                        {
                            // The check uses the local list, not conduitRunIdsProcessed, so runs
                            // already handled by GetDataToApplyToRevitUniqueHandles through the
                            // same shared list still receive totals here. For example, if nodes N1
                            // and N2 both reach run R, R is given N1's TotalLength and N2's pass
                            // skips it.
                            if(!conduitRunIds.Contains(elementId))
                            {
                                // As in the column pass, ids that don't resolve to a valid
                                // ConduitRun get no values but are still recorded below.
                                if (_document.GetElement(elementId) is ConduitRun conduitRun
                                    && conduitRun.IsValidObject)
                                {
                                    GetDataToApplyWorksheetMapTotalsToParameterValue(conduitRun, 
                                        configuration.WorksheetMap.TotalConduitLengthMapping, 
                                        scheduleHierarchyData.TotalLength, updateElementManager);
                                    GetDataToApplyWorksheetMapTotalsToParameterValue(conduitRun,
                                        configuration.WorksheetMap.TotalConduitBendAnglesMapping,
                                        scheduleHierarchyData.TotalBendAngle, updateElementManager);
                                    GetDataToApplyWorksheetMapTotalsToParameterValue(conduitRun,
                                        configuration.WorksheetMap.TotalWireLengthMapping,
                                        scheduleHierarchyData.TotalWireLength(false), updateElementManager);
                                    GetDataToApplyWorksheetMapStatusToParameterValue(conduitRun,
                                        configuration.WorksheetMap.StatusMapping,
                                        scheduleHierarchyData.Status, updateElementManager);
                                }
                                // Recording the id after an invalid lookup stops later elements in
                                // this connector from looking it up again.
                                conduitRunIds.Add(elementId);
                            }
                        }
                    }
                }
            }
            // Merges this call's run ids into the caller's list without creating duplicates. The
            // shared list is only added to here and never read, so whatever it held beforehand has
            // no effect on the values queued above.
            foreach (var elementid in conduitRunIds)
            {
                if (!conduitRunIdsProcessed.Contains(elementid))
                {
                    conduitRunIdsProcessed.Add(elementid);
                }
            }
        }

        /// <summary>
        /// Queues one numeric total as text on the element's mapped parameter. It returns without
        /// queueing when the mapping is absent, disabled or has no parameter name, when the
        /// parameter can't be found or is read-only, or when the value is null. There is no
        /// comparison with the current parameter value, so a total is queued even when it is
        /// unchanged.
        /// </summary>
        private void GetDataToApplyWorksheetMapTotalsToParameterValue(
            Element element,
            Mapping mapping,
            double? value,
            ElementParameterUpdateManager dataManager)
        {
            // These mapping checks come before the parameter lookup, so no lookup happens for a
            // mapping that is turned off.
            if (mapping is null || !mapping.SetParameterValue || string.IsNullOrEmpty(mapping.ParameterName)) return;

            var parameter = ParameterHelper.LookupParameter(element, mapping.ParameterName);
            // The null-value check comes after the lookup, so a missing total still costs one
            // lookup when the mapping is active.
            if (parameter == null || parameter.IsReadOnly || !value.HasValue) return;


            // The "n6" format gives six decimal places with group separators from the current
            // culture. For example, 1234.5 becomes "1,234.500000" under an en-US culture, and the
            // separators change under other cultures.
            dataManager.AddUpdateData(element, parameter, value.Value.ToString("n6"));
        }

        /// <summary>
        /// Queues a status string on the element's mapped parameter, with the same mapping and
        /// parameter guards as the totals helper, but it skips the update when the parameter
        /// already holds the same text. A null status is not rejected here and goes through the
        /// same comparison.
        /// </summary>
        private void GetDataToApplyWorksheetMapStatusToParameterValue(
            Element element,
            Mapping mapping,
            string value,
            ElementParameterUpdateManager dataManager)
        {
            if (mapping is null || !mapping.SetParameterValue || string.IsNullOrEmpty(mapping.ParameterName)) return;

            var parameter = ParameterHelper.LookupParameter(element, mapping.ParameterName);
            // Unlike the totals helper, there is no value check here. A null or empty status
            // passes these guards and reaches the comparison below.
            if (parameter == null || parameter.IsReadOnly) return;

            // String == is an ordinal, case-sensitive comparison, so "Complete" and "complete"
            // count as different and the update is still queued.
            if (ParameterHelper.GetParameterValue(parameter) == value) return;

            // Only a status that differs from what ParameterHelper.GetParameterValue reports
            // reaches the manager, so running the same pass twice queues no repeat status updates.
            dataManager.AddUpdateData(element, parameter, value);
        }

        #endregion


    }
}
