/*
 * Builds the schematic project from the open Revit model and then writes feeder schedule data from
 * Excel back into that model. The public entry registers the host document, and linked documents
 * if the setting allows, as source documents. Inside one transaction it prepares a 3D view and
 * pull parameters, then gathers panels, junctions, conduit systems and supply connections into
 * `_project`. After that it pushes wire and parameter data through
 * `ElementParameterUpdateManager`, and the update result decides whether the transaction commits
 * or rolls back. `_rayTracingView` is set before the gathering steps run and cleared once they
 * finish.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI.Selection;
using Calrerel.Common.UI;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Base;
using Calrerel.Stratus.Works.Revit.Caches;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Interfaces;
using Calrerel.Stratus.Works.Revit.ParameterDefinitions;
using Calrerel.Stratus.Works.Revit.Schedules.Feeder;
using Calrerel.Stratus.Works.Revit.UserInterface.ViewModels;
using Calrerel.Stratus.Works.Revit.UserInterface.Views.WirePull;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using Wire = Calrerel.Stratus.Works.Revit.UserInterface.Views.WirePull.Wire;

namespace Calrerel.Stratus.Works.Revit.Models
{
    // *****************************************************************************
    // *****************************************************************************
    public partial class SchematicControl : INotifyPropertyChanged
    {
        // *****************************************************************************
        // *****************************************************************************
        #region PUBLIC FUNCTIONS

        public void InitializeProjectFromRevitModel(ExcelImportConfiguration configuration, ProgressDialog progressDialog, List<string> manuallyReconciledNodeKeys)
        {
            // Any exception below is logged and shown to the user instead of being thrown to the
            // caller. If it happens inside the using block, the started transaction is disposed
            // without a commit, so Revit rolls it back.
            try
            {
                // Add the local document as a source document
                SourceDocument sourceDocument = new SourceDocument();
                // Source documents are identified by `PathName`, and the linked-model check below
                // compares against these same paths.
                sourceDocument.Name = _document.PathName;
                _project.SourceDocuments.Add(sourceDocument);
                // Captured right after the host entry is added and before any links are appended,
                // so it is the host's position in the list. For example, if the list already held
                // 2 entries, the host gets index 2 even after three links follow it. Conduit
                // systems and supply connections are later read against this index.
                int localDocIndex = _project.SourceDocuments.Count - 1;

                // Check for linked models
                if (WorksApplication.SettingsViewModel.GlobalSettings.AnalyzeLinkedModelsForSchematic)
                {
                    // Runs only when the global setting asks for linked models, and collects every
                    // element in the Revit links category.
                    FilteredElementCollector collector = new FilteredElementCollector(Document);
                    foreach (Element element in collector.OfCategory(BuiltInCategory.OST_RvtLinks))
                    {
                        if (element is RevitLinkInstance)
                        {
                            // `GetLinkDocument` returns null for a link that is not loaded, and
                            // those links are skipped.
                            Autodesk.Revit.DB.Document doc = (element as RevitLinkInstance).GetLinkDocument();
                            // Unloaded links, unsaved links with no path, and paths already
                            // registered are skipped, so a file placed as several link instances
                            // is added once.
                            if (doc != null && !string.IsNullOrEmpty(doc.PathName) && _project.SourceDocumentIndexOf(doc.PathName) == -1)
                            {
                                SourceDocument docSource = new SourceDocument();
                                docSource.Name = doc.PathName;
                                _project.SourceDocuments.Add(docSource);
                            }
                        }
                    }
                }

                // View creation, parameter creation and every parameter write below share this
                // single transaction, whose outcome is chosen at the end of the block.
                using (Autodesk.Revit.DB.Transaction transaction = new Autodesk.Revit.DB.Transaction(_document, ApplicationData.APPNAME + " Load Feeder Schedule"))
                {
                    // Apply configuration parameter for warning suppression
                    WorkSharingFailuresPreprocessor failuresPreprocessor = WorkSharingFailuresPreprocessor.ApplyToTransaction(transaction);

                    // The failures preprocessor is attached before `Start`, and the same instance
                    // is passed on to the conduit system and parameter update steps.
                    transaction.Start();
                    
                    // Try to find the 3D view
                    _rayTracingView = null;
                    // The view is found by exact name, so one left over from an earlier run with
                    // `Persistent3DView` enabled is reused rather than duplicated.
                    string sView3DName = ApplicationData.APPNAME + " Proximity Checks";
                    _rayTracingView = new FilteredElementCollector(_document).OfClass(typeof(View3D)).FirstOrDefault(x => x.Name == sView3DName) as View3D;
                    if (_rayTracingView == null)
                    {
                        // Create a view we can use for retrieving pull points and elements
                        _rayTracingView = View3D.CreateIsometric(_document, SchematicControl.FindViewTypeId(_document, ViewFamily.ThreeDimensional));
                        // Naming the new view with the lookup name lets a later run find it again
                        // if it is kept.
                        _rayTracingView.Name = sView3DName;
                    }

                    // Create project parameters
                    WirePullDefinition.CreateConduitPullProjectParametersAndFilters(_document);

                    // Both maps start as null and are filled by reference, with each keyed by the
                    // Revit document (host or link) that owns the listed element ids.
                    Dictionary<Autodesk.Revit.DB.Document, List<ElementId>> panelIdToDocumentDict = null;
                    Dictionary<Autodesk.Revit.DB.Document, List<ElementId>> junctionIdToDocumentDict = null;
                    SchematicControl.GetValidJunctionElementIdsFromRevitDocument(_document, ref panelIdToDocumentDict, ref junctionIdToDocumentDict);

                    // The same maps are passed on by reference, so any changes this call makes are
                    // what the conduit system step receives.
                    AddRevitPanelsAndJunctionsToProject(ref panelIdToDocumentDict, ref junctionIdToDocumentDict);

                    // Manual reconciliation flags are applied after the nodes exist but before
                    // conduit systems are added. A key with no matching node is ignored.
                    foreach (string nodeKey in manuallyReconciledNodeKeys)
                    {
                        if (_project.AllEquipmentNodes.ContainsKey(nodeKey))
                        {
                            _project.AllEquipmentNodes[nodeKey].IsManuallyReconciled = true;
                        }
                    }

                    // This call needs the host index, the two element maps and the progress
                    // dialog, and it shares the failures preprocessor with the parameter update.
                    AddRevitConduitSystemsToProject(configuration, localDocIndex, ref panelIdToDocumentDict, ref junctionIdToDocumentDict, progressDialog, failuresPreprocessor);

                    // Add supply connections from Revit model
                    UpdateSupplyConnectionsFromRevit(localDocIndex);

                    // This is set inside `UpdateRevitFromFeederScheduleData`, and its `Result`
                    // field chooses commit or rollback below.
                    Helpers.ElementParameterUpdateManager.ParameterUpdateResult updateResult;
                    UpdateRevitFromFeederScheduleData(configuration, failuresPreprocessor, out updateResult);

                    // Runs after all the data is in `_project` and before the transaction outcome
                    // is decided.
                    CalculatePercentComplete();

                    // The view is deleted unless the user keeps it. The deletion belongs to this
                    // transaction, so a rollback undoes it together with the view's creation.
                    if(!WorksApplication.SettingsViewModel.GlobalSettings.Persistent3DView)
                        _document.Delete(_rayTracingView.Id);

                    // The field is cleared whether or not the view was deleted.
                    _rayTracingView = null;

                    // There are three outcomes: partial success with worksharing conflicts asks
                    // the user, `Failed` warns and rolls back, and any other result commits.
                    if (updateResult.Result == ElementParameterUpdateManager.ParameterUpdateResult.UpdateResult.SucceededWithErrors)
                    {
                        List<string> output = new List<string>();
                        foreach (Element element in updateResult.WorksharingElementFailures)
                        {
                            // Each line reads "id:name:category". `Id` and `Category` use
                            // null-conditional access, so a missing category leaves that part
                            // empty.
                            output.Add(element.Id?.ToString() + ":" + element.Name + ":" + element.Category?.ToString());
                        }
                        WireWorksMessageBox dialog = new WireWorksMessageBox("WireWorks Parameter Update Manager", "The following items were not updated due to worksharing conflicts:", output, true, "Click yes to continue partially updated, or click no to rollback changes");
                        dialog.ShowDialog();
                        // Only an explicit Yes keeps the partial changes; any other dialog result
                        // rolls everything back.
                        if (dialog.Result == MessageBoxResult.Yes)
                        {
                            transaction.Commit();
                        }
                        else
                        {
                            transaction.RollBack();
                        }
                    }
                    else if(updateResult.Result == ElementParameterUpdateManager.ParameterUpdateResult.UpdateResult.Failed)
                    {
                        MessageBox.Show("The current operation failed while updating parameters. All changes are being rolled back. Please try the command again", "Failed to Update Parameters", MessageBoxButton.OK, MessageBoxImage.Warning);
                        transaction.RollBack();
                    }
                    else
                    {
                        transaction.Commit();
                    }
                }
            }
            catch (Exception exception)
            {
                LogManager.Logger.Error(exception, "There was a problem processing systems in the electrical schematic command.");
                MessageBox.Show("There was a problem processing systems in the electrical schematic command.\n\n" + exception.ToString(), ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Applies Excel schedule data to Revit elements in three stages: wire data on conduit
        /// runs, parameters on equipment nodes and connectors, and then one call to
        /// `ExecuteElementUpdates` on `_document`. The result is returned through `updateResult`.
        /// </summary>
        private void UpdateRevitFromFeederScheduleData(ExcelImportConfiguration configuration, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor, out ElementParameterUpdateManager.ParameterUpdateResult updateResult)
        {
            ElementParameterUpdateManager elementParameterUpdateManager = ElementParameterUpdateManager.Instance;
            // The result stays null if an exception is caught before `ExecuteElementUpdates`
            // returns.
            updateResult = null;

            // Errors are logged and shown here and not rethrown, so the caller still continues
            // with the transaction.
            try
            {
                // Go through the Connections in the schedule and if there is wire data, update all the selected Revit unique ids to have that wire data
                if ((configuration.WorksheetMap.WireDatabaseMapping.Target != null
                        && configuration.WorksheetMap.WireSizeMapping.Target != null
                        && configuration.WorksheetMap.WireInsulationMapping.Target != null
                        && configuration.WorksheetMap.WireQuantityMapping.Target != null
                        && configuration.WorksheetMap.WireTypeMapping.Target != null)
                    || (configuration.WorksheetMap.NeutralWireSizeMapping.Target != null
                        && configuration.WorksheetMap.NeutralWireInsulationMapping.Target != null
                        && configuration.WorksheetMap.NeutralWireQuantityMapping.Target != null
                        && configuration.WorksheetMap.NeutralWireTypeMapping.Target != null)
                    || (configuration.WorksheetMap.PhaseWireSizeMapping.Target != null
                        && configuration.WorksheetMap.PhaseWireInsulationMapping.Target != null
                        && configuration.WorksheetMap.PhaseWireQuantityMapping.Target != null
                        && configuration.WorksheetMap.PhaseWireTypeMapping.Target != null)
                    || (configuration.WorksheetMap.GroundSizeMapping.Target != null
                        && configuration.WorksheetMap.GroundInsulationMapping.Target != null
                        && configuration.WorksheetMap.GroundQuantityMapping.Target != null))
                {
                    // This list is shared across every connector in the wire pass, so each conduit
                    // run is added as an extra target at most once in that pass.
                    List<ElementId> conduitRunIdsProcessed = new List<ElementId>();
                    foreach (EquipmentConnector equipmentConnector in _project.AllEquipmentConnectors.Values)
                    {
                        foreach (var sourceInformation in equipmentConnector.ExcelSourceInformation)
                        {
                            // Pairs each Excel record with the Revit records that have the same
                            // `RunID` and at least one unique id. Both sides are cast to
                            // `SourceInformationConnector` to read `RunID`.
                            foreach (SourceInformationBase sourceInformationBase in equipmentConnector.RevitSourceInformation.Where(x => (x as SourceInformationConnector).RunID == (sourceInformation as SourceInformationConnector).RunID && x.UniqueIds.Count > 0))
                            {
                                GetDataToApplyWireDataToRevitUniqueHandles(sourceInformationBase.UniqueIds, sourceInformation, ref conduitRunIdsProcessed, workSharingFailuresPreprocessor);
                            }
                        }
                    }
                }

                // Update the local document with data from Excel
                if (configuration.HasSetParameterValueMappings())
                {
                    // Update panels and transformers
                    List<ElementId> conduitRunIdsProcessed = new List<ElementId>();
                    // Equipment node pass: sets panel and transformer parameters from each node's
                    // schedule data.
                    foreach (EquipmentNode equipmentNode in _project.AllEquipmentNodes.Values)
                    {
                        // Only the first Excel record of a node is used, and nodes with no Excel
                        // data are skipped.
                        SourceInformationBase sourceInformation = equipmentNode.ExcelSourceInformation.FirstOrDefault();
                        // `AllRevitUniqueHandles` groups handles under a string key that is
                        // resolved to a document by `GetDocumentForProjectSourceDocument`. This
                        // lets node data reach linked documents as well as the host.
                        if (sourceInformation != null)
                        {
                            // Process the different forms of assigning Revit unique handles in the schedule data
                            foreach (KeyValuePair<string, List<string>> uniqueHandles in equipmentNode.AllRevitUniqueHandles())
                            {
                                // Apply the panel or transformer parameters
                                GetDataToApplyToRevitUniqueHandles(GetDocumentForProjectSourceDocument(uniqueHandles.Key), uniqueHandles.Value, sourceInformation, equipmentNode, configuration, ref conduitRunIdsProcessed, false);
                            }
                        }
                    }

                    // Update conduit runs
                    conduitRunIdsProcessed.Clear();
                    // The run list is cleared just before this loop, so runs recorded by the node
                    // pass do not block the connector pass. Within this loop the list is shared by
                    // the orientation calls and the totals calls.
                    foreach (EquipmentConnector equipmentConnector in _project.AllEquipmentConnectors.Values)
                    {
                        // Connector updates always target `Document`, not a per-source document,
                        // unlike the node pass above.
                        foreach (var sourceInformation in equipmentConnector.ExcelSourceInformation)
                        {
                            // Apply the most detailed source information for the conduit run
                            foreach (SourceInformationBase sourceInformationBase in equipmentConnector.RevitSourceInformation.Where(x => (x as SourceInformationConnector).RunID == (sourceInformation as SourceInformationConnector).RunID && x.UniqueIds.Count > 0))
                            {
                                // Apply the conduit run orientation and phasing
                                GetDataToApplyToRevitUniqueHandles(Document, sourceInformationBase.UniqueIds, sourceInformation, equipmentConnector, configuration, ref conduitRunIdsProcessed, true);
                            }

                            // Apply loads
                            GetDataToApplyTotalsToRevitUniqueHandles(equipmentConnector, configuration, ref conduitRunIdsProcessed);
                        }
                    }
                }

                // Run the parameter update
                ElementParameterUpdateManager.ParameterUpdateResult result = elementParameterUpdateManager.ExecuteElementUpdates(_document, workSharingFailuresPreprocessor);
                // Assigned only after both passes and the update call complete, so a caught
                // exception leaves the earlier null in place.
                updateResult = result;
            }
            catch (Exception exception)
            {
                // The message includes the full exception text so the failing step can be seen by
                // the user.
                LogManager.Logger.Error(exception, "There was a problem updating Revit elements from feeder schedule data.");
                MessageBox.Show("There was a problem updating Revit elements from feeder schedule data.\n\n" + exception.ToString(), ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Stop);
            }
        }

        /// <summary>
        /// Builds one set of wires from a single Excel connector record. It applies that set to the
        /// elements named by the unique handles and to any conduit runs those elements belong to
        /// that are not yet in `conduitRunIdsProcessed`.
        /// </summary>
        private void GetDataToApplyWireDataToRevitUniqueHandles(List<string> RevitUniqueHandles, SourceInformationBase sourceInformation, ref List<ElementId> conduitRunIdsProcessed, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            SourceInformationConnector connectorSourceInformation = sourceInformation as SourceInformationConnector;
            // Records that are not connector records are ignored. The record is also skipped when
            // all four size labels are empty, or when all four quantities are zero. For example, a
            // record with a general size label but every quantity at 0 returns here.
            if (connectorSourceInformation == null)
                return;

            // Only apply data is there is wire data here
            if ((string.IsNullOrEmpty(connectorSourceInformation.WireSizeLabel) && string.IsNullOrEmpty(connectorSourceInformation.PhaseWireSizeLabel) && string.IsNullOrEmpty(connectorSourceInformation.NeutralWireSizeLabel) && string.IsNullOrEmpty(connectorSourceInformation.GroundSizeLabel))
                || (connectorSourceInformation.WireQuantity == 0 && connectorSourceInformation.PhaseWireQuantity == 0 && connectorSourceInformation.NeutralWireQuantity == 0 && connectorSourceInformation.GroundQuantity == 0)
                )
                return;

            // Get the wireRecords for the sizes from Excel
            WireRecord wireRecord = WireDatabase.GetRecordByWireData(
                connectorSourceInformation.WireDatabaseLabel,
                connectorSourceInformation.WireType,
                connectorSourceInformation.WireSizeLabel,
                connectorSourceInformation.WireInsulation);

            // All four lookups use the same database label and differ only in type, size label and
            // insulation, so each one can find or miss a record on its own.
            WireRecord phaseWireRecord = WireDatabase.GetRecordByWireData(
                connectorSourceInformation.WireDatabaseLabel,
                connectorSourceInformation.PhaseWireType,
                connectorSourceInformation.PhaseWireSizeLabel,
                connectorSourceInformation.PhaseWireInsulation);

            WireRecord neutralWireRecord = WireDatabase.GetRecordByWireData(
                connectorSourceInformation.WireDatabaseLabel,
                connectorSourceInformation.NeutralWireType,
                connectorSourceInformation.NeutralWireSizeLabel,
                connectorSourceInformation.NeutralWireInsulation);

            WireRecord groundWireRecord = WireDatabase.GetRecordByWireData(
                connectorSourceInformation.WireDatabaseLabel,
                connectorSourceInformation.GroundType,
                connectorSourceInformation.GroundSizeLabel,
                connectorSourceInformation.GroundInsulation);

            // Skip this record if we can't find any records
            if (wireRecord == null && groundWireRecord == null && phaseWireRecord == null && neutralWireRecord == null)
                return;

            // Build the requested wires
            Wire wireEdit = new Wire(null, workSharingFailuresPreprocessor);

            // Only wire kinds with a found record become child wires. A found record whose
            // quantity is 0 is still added with quantity "0".
            if (wireRecord != null)
                wireEdit.Wires.Add(CreateWire(wireRecord, connectorSourceInformation.WireQuantity.ToString(), WireType.Wire, workSharingFailuresPreprocessor));
            if (phaseWireRecord != null)
                wireEdit.Wires.Add(CreateWire(phaseWireRecord, connectorSourceInformation.PhaseWireQuantity.ToString(), WireType.Phase, workSharingFailuresPreprocessor));
            if (neutralWireRecord != null)
                wireEdit.Wires.Add(CreateWire(neutralWireRecord, connectorSourceInformation.NeutralWireQuantity.ToString(), WireType.Neutral, workSharingFailuresPreprocessor));
            if (groundWireRecord != null)
                wireEdit.Wires.Add(CreateWire(groundWireRecord, connectorSourceInformation.GroundQuantity.ToString(), WireType.Ground, workSharingFailuresPreprocessor));

            // Holds the resolved elements plus any extra conduit runs, all handed to
            // `ElementsToApplyTo` in one call.
            List<Autodesk.Revit.DB.Element> elementsToHandle = new List<Autodesk.Revit.DB.Element>();
            // Handles are looked up only in `_document`, so a handle that does not resolve there
            // is skipped.
            foreach (string revitHandle in RevitUniqueHandles)
            {
                // Verify the unique id is still valid in this document
                Autodesk.Revit.DB.Element e = _document.GetElement(revitHandle);

                // Skip invalid elements
                if (e != null)
                {
                    // Add the element to the ones to handle
                    elementsToHandle.Add(e);

                    // Add any runs to the lists that haven't already been processed in case we missed one
                    foreach (ElementId conduitRunId in ElementIdToRunIdsCache.GetConduitRunIds(e))
                    {
                        // Check if the run has already been processed or if the element was a run
                        if (!conduitRunIdsProcessed.Contains(conduitRunId))
                        {
                            // The run id is marked as processed even when it does not resolve to a
                            // valid `ConduitRun`. This means a missing run is not looked up again
                            // for later handles or later records in the same pass.
                            ConduitRun conduitRun = _document.GetElement(conduitRunId) as ConduitRun;
                            if (conduitRun != null && conduitRun.IsValidObject)
                            {
                                elementsToHandle.Add(conduitRun);
                            }
                            conduitRunIdsProcessed.Add(conduitRunId);
                        }
                    }
                }
            }

            // Apply the data
            wireEdit.ElementsToApplyTo(_document, elementsToHandle, true);
        }

        /// <summary>
        /// Creates one child wire from a database record. It copies the record's database, ID,
        /// gauge, insulation and material, and takes the given quantity string and wire type.
        /// </summary>
        private Wire CreateWire(WireRecord wireRecord, string quantity, WireType wireType, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            // The child is built the same way as the container in the caller, with a null first
            // argument and the shared failures preprocessor.
            Wire wireEdit = new Wire(null, workSharingFailuresPreprocessor);
            wireEdit.Database = wireRecord.Database;
            wireEdit.ID = wireRecord.ID;
            wireEdit.Gauge = wireRecord.Gauge;
            wireEdit.Insulation = wireRecord.Insulation;
            wireEdit.Material = wireRecord.Material;
            wireEdit.QuantityString = quantity;
            wireEdit.ReelTensionString = "0";   // DEFAULT REEL TENSION TO 0
            wireEdit.WireType = wireType;
            return wireEdit;
        }

        #endregion
    }
}
