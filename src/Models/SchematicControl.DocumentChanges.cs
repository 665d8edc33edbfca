/*
 * Keeps the schematic project in step with Revit edits: deleted, added and modified element ids
 * are applied to equipment nodes and connectors, and system graphs are rebuilt from the touched
 * elements. Those graphs then drive connector updates and queued parameter writes, all inside one
 * Revit transaction. The transaction commits, rolls back, or asks the user first, depending on how
 * the parameter update went. Deletion relies on _elementIdToUniqueIdMap, which the modify path
 * fills, to find the unique id of an element that can no longer be fetched. After the transaction
 * the open dialog is rebuilt. The rebuild recalculates percent complete and the reconcile
 * warnings, which compare mapped Revit parameter values against Excel-typed source information.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Base;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Interfaces;
using Calrerel.Stratus.Works.Revit.Logging;
using Calrerel.Stratus.Works.Revit.Schedules.Feeder;
using Calrerel.Stratus.Works.Revit.UserInterface.Views;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using MessageBoxResult = System.Windows.MessageBoxResult;

namespace Calrerel.Stratus.Works.Revit.Models
{
	public partial class SchematicControl : INotifyPropertyChanged
	{
		#region Revit Functions

		/// <summary>
		/// Steps run in a fixed order: deletions, then additions, then modified ids are removed and
		/// re-added, then system graphs are gathered and connectors updated. The diagram rebuild at
		/// the end is reached only when neither guard returns early and no exception escapes.
		/// </summary>
		public void OnRevitDocumentChange(
			List<ElementId> deletedIds,
			List<ElementId> addedIds,
			List<ElementId> modifiedIds,
			bool bIsUndoModify)
		{
			// An an exception, Revit will continue to call this function when the document
			// is closing.  Just ignore these changes.
			try
			{
				// Null, invalidated and family documents are ignored outright, so no transaction
				// is opened and no diagram rebuild happens.
				if ((_document == null) || !_document.IsValidObject || _document.IsFamilyDocument)
				{
					return;
				}

				// Every path that reaches the end of this block commits or rolls back explicitly.
				// The early return after a failed view creation leaves it without a commit.
				using (var transaction = new Transaction(_document, ApplicationData.APPNAME + " Automatic Electrical Schematic Update"))
				{
					// The preprocessor is attached before Start. The same handler object is later
					// used for checkouts and passed to connector and parameter updates.
					var worksharingFailureHandler = WorkSharingFailuresPreprocessor.ApplyToTransaction(transaction);
					transaction.Start();

					// The proximity-check 3D view is found by its fixed name. If it is missing, an
					// isometric view is created and given that name, so the next change finds it
					// again.
					_rayTracingView = null;
					// Try to find the WireWorks 3D ray tracing view
					string view3DName = ApplicationData.APPNAME + " Proximity Checks";
					_rayTracingView = new FilteredElementCollector(_document).OfClass(typeof(View3D)).FirstOrDefault(x => x.Name == view3DName) as View3D;
					if (_rayTracingView == null)
					{
						try
						{
							_rayTracingView = View3D.CreateIsometric(_document, FindViewTypeId(_document, ViewFamily.ThreeDimensional));
							_rayTracingView.Name = view3DName;
						}
						catch (Exception exception)
						{
							// If the view cannot be created, the message is shown and the whole
							// update is abandoned, including the diagram rebuild.
							MessageBox.Show(exception.Message);
							return;

						}
					}

					// Both dictionaries stay null until the first OnRevitElementModified call
					// fills them through ref. They are then reused for the rest of this call. If
					// nothing was added or modified, they are still null when handed to the
					// connectable factory.
					Dictionary<Document, List<ElementId>> validPanelAndRoomElementIds = null;
					Dictionary<Document, List<ElementId>> validJunctionBoxElementIds = null;
					List<SystemGraph> systemGraphs = new List<SystemGraph>();

					// Deletions go first, so nodes and connectors tied to removed elements are
					// gone before additions rebuild anything.
					foreach (var elementId in deletedIds)
					{
						OnRevitElementDeleted(elementId);
					}

					try
					{
						// Cached collections are enabled only around the added-element loop. The
						// finally block clears and disables them even if one element throws, so
						// later steps never read a stale cache.
						ConduitHelper.UseCachedDocumentCollections = true;

						foreach (ElementId elementId in addedIds)
						{
							OnRevitElementModified(elementId, ref validPanelAndRoomElementIds, ref validJunctionBoxElementIds, bIsUndoModify, null);
						}
					}
					finally
					{
						ConduitHelper.ClearCachedDocumentCollections();
						ConduitHelper.UseCachedDocumentCollections = false;
					}

					systemGraphs.Clear();
					// Union drops duplicates, so an id that is both added and modified appears
					// once. This list seeds the system-graph search below.
					List<ElementId> parameterUpdateElements = modifiedIds.Union(addedIds).ToList();

					// Get all of the equipment nodes from the project that have changed
					foreach (ElementId modifiedId in modifiedIds)
					{
						var element = _document.GetElement(modifiedId);
						if (element != null)
						{
							// For each modified element, every project node whose source
							// information references its unique id adds the ids of all connectors
							// touching that node. Connections of a changed panel are therefore
							// re-traced even when the conduits themselves were not edited.
							foreach (EquipmentNode node in _project.AllEquipmentNodes.Values.Where(x => x.SourceInformation.Any(y => y.UniqueIds.Contains(element.UniqueId))))
							{
								AddUniqueElementIds(parameterUpdateElements, GetConnectionElementIds(node));
							}
						}
					}

					// Process modifications to Junction and Tap Boxes
					// The ScheduleFeeder has the ability to change the NODE equipment type from JB to another optiona
					// and can not detect that modification later
					Dictionary<string, string> mapNewNameToOldNameForModifiedNodes = new Dictionary<string, string>();
					// Each modified element is first deleted from the project and later re-added.
					// The map records current element name → key of the node that deletion
					// removed, or the current name when nothing was removed. Example: a panel now
					// named "LP-2" whose removed node had key "K" gives map["LP-2"] = "K".
					// Elements that no longer resolve are stored under "" and overwrite each
					// other.
					foreach (ElementId modifiedId in modifiedIds)
					{
						string panelOrJunctionBoxName = "";
						var element = _document.GetElement(modifiedId);
						if (element != null && element.IsValidObject)
						{
							panelOrJunctionBoxName = GetPanelOrJunctionBoxName(element);
						}

						string newName = OnRevitElementDeleted(modifiedId);
						if (string.IsNullOrEmpty(newName))
						{
							newName = panelOrJunctionBoxName;
						}
						mapNewNameToOldNameForModifiedNodes[panelOrJunctionBoxName] = newName;
					}

					// Now check for any modified items
					foreach (var modifiedId in modifiedIds)
					{
						// The re-add passes bIsModify = true and the name map, so node updates can
						// relate a renamed element to the node that was just removed.
						OnRevitElementModified(modifiedId, ref validPanelAndRoomElementIds, ref validJunctionBoxElementIds, true, mapNewNameToOldNameForModifiedNodes);
					}

					// Now that all of the additions and modifications have been made, go through and make
					// a list of modified system graphs
					systemGraphs = SystemGraphHelper.GetSystemGraphs(
						_document, 
						LogManager.Logger, 
						new SystemGraphConfiguration(
							null,
							null,
							null,
							null,
							new WireWorksConduitConnectableFactory(
								ConduitHelper.Instance, 
									validJunctionBoxElementIds, 
									WorksApplication.SettingsViewModel.GlobalSettings.CategoryFlexPipe)), 
							parameterUpdateElements,
							null,
							null,
							null,
							null);

					List<string> excelPanelNamesToDeleteAtEndOfTransaction = new List<string>();
					// This must be called after getting the system graphs so we
					// have the correct panels and their number.
					int originalDocumentIndex = _project.SourceDocumentIndexOf(_document.PathName);
					ExcelImportConfiguration configuration = _project.GetConfiguration();

					if (_document.IsWorkshared)
					{

						// Check out the elements of the system graphs from the central model.
						List<ElementId> elementsToCheckout = new List<ElementId>();
						// In a workshared model every conduit connectable in the gathered graphs
						// is checked out from central before any connector update edits it.
						foreach (var systemGraph in systemGraphs)
						{
							foreach (var connectable in systemGraph.GetAllConnectables())
							{
								if (connectable is WireWorksConduitConnectable)
								{
									elementsToCheckout.Add(((WireWorksConduitConnectable)connectable).Element.Id);
								}
							}
						}
						worksharingFailureHandler.CheckoutElements(_document, elementsToCheckout);
					}

					List<Connection> connections = new List<Connection>();

					foreach (var systemGraph in systemGraphs)
					{
						// This is the first pass, a strict set for each graph, starting from the
						// element of its first connectable. Each call may append to connections
						// through ref.
						Element element = _document.GetElement(systemGraph.GetFirstConnectableUniqueId());
						UpdateEquipmentConnectorFromRevitSystemGraph(
							element,
							configuration,
							systemGraph,
							originalDocumentIndex,
							ref validPanelAndRoomElementIds,
							ref validJunctionBoxElementIds,
							worksharingFailureHandler,
							ref connections,
							true, /** Strict Set */
							ref excelPanelNamesToDeleteAtEndOfTransaction);
					}
					// With automatic node detection on, connections not yet marked Added get a
					// second, non-strict pass using their own element and graph.
					if (WorksApplication.SettingsViewModel.LocalSettings.AutomaticSchematicNodeDetection)
					{
						foreach (Connection connection in connections.Where(x => x.Added == false))
						{
							UpdateEquipmentConnectorFromRevitSystemGraph(
								connection.Element,
								configuration,
								connection.SystemGraph,
								originalDocumentIndex,
								ref validPanelAndRoomElementIds,
								ref validJunctionBoxElementIds,
								worksharingFailureHandler,
								ref connections,
								false, /** Strict Set */
								ref excelPanelNamesToDeleteAtEndOfTransaction);
						}
					}

					// The supply connection should go last because it is dependent on the destination nodes being set
					UpdateSupplyConnectionsFromRevit(originalDocumentIndex);

					// The view is deleted unless the persistent-view setting is on. The field is
					// cleared either way.
					if (!WorksApplication.SettingsViewModel.GlobalSettings.Persistent3DView)
					{
						_document.Delete(_rayTracingView.Id);
					}
					_rayTracingView = null;
					// Queued parameter writes run last, inside the open transaction. With partial
					// success, each failed element is listed as "id:name:category" and the user's
					// Yes/No decides between commit and rollback. Outright failure rolls back, and
					// any other result commits.
					var result = ElementParameterUpdateManager.Instance.ExecuteElementUpdates(_document, worksharingFailureHandler);
					if (result.Result == ElementParameterUpdateManager.ParameterUpdateResult.UpdateResult.SucceededWithErrors)
					{
						List<string> items = new List<string>();
						foreach (Element failedElement in result.WorksharingElementFailures)
						{
							items.Add($"{failedElement.Id}:{failedElement.Name}:{failedElement.Category}");
						}
						WireWorksMessageBox warningDlg = new WireWorksMessageBox("WireWorks Parameter Update Manager",
							"The following items were not updated due to worksharing conflicts:", items, true,
							"Click yes to continue partially updated, or click no to rollback changes");
						warningDlg.ShowDialog();

						if (warningDlg.Result == MessageBoxResult.Yes)
						{
							transaction.Commit();
						}
						else
						{
							transaction.RollBack();
						}
					}
					else if (result.Result == ElementParameterUpdateManager.ParameterUpdateResult.UpdateResult.Failed)
					{
						MessageBox.Show("The current operation failed while updating parameters. All changes are being rolled back. Please try the command again", "Failed to Update Parameters", MessageBoxButton.OK, MessageBoxImage.Warning);
						transaction.RollBack();
					}
					else
					{
						transaction.Commit();
					}
				}

				// The rebuild runs after the transaction has ended, whether it was committed or
				// rolled back.
				RebuildCurrentDiagram();
			}
			catch (Exception ex)
			{
				// The full exception text is logged and shown. The using block disposes the
				// transaction without a commit.
				LogManager.Logger.Error(ex, "There was an unexpected error in SchematicControl.OnRevitDocumentChange().");
				MessageBox.Show("There was an unexpected error in SchematicControl.OnRevitDocumentChange().\n\n" + ex, ApplicationData.APPNAME);
			}
		}

		/// <summary>
		/// Appends only ids not already present and keeps the first-seen order; e.g. list [1,2]
		/// plus [2,3] gives [1,2,3]. Contains is a linear scan, so the cost grows with both sizes.
		/// </summary>
		private void AddUniqueElementIds(List<ElementId> elementIds, IEnumerable<ElementId> elementIdEnumerable)
		{
			foreach (ElementId elementId in elementIdEnumerable)
			{
				if (!elementIds.Contains(elementId))
				{
					elementIds.Add(elementId);
				}
			}
		}

		/// <summary>
		/// Scans the Revit source information of every connector and keeps entries whose From or To
		/// name equals the node's Name. Their unique ids are gathered in a SortedSet so that each
		/// is resolved once. Only ids that resolve to a valid element in _document are returned, so
		/// ids living in other documents are dropped.
		/// </summary>
		private IEnumerable<ElementId> GetConnectionElementIds(EquipmentNode equipmentNode)
		{
			List<ElementId> ret = new List<ElementId>();
			SortedSet<string> uniqueIds = new SortedSet<string>();

			foreach (var connector in _project.AllEquipmentConnectors.Values)
			{
				foreach (SourceInformationConnector sourceInfo in connector.RevitSourceInformation)
				{
					if (sourceInfo.FromName != equipmentNode.Name && sourceInfo.ToName != equipmentNode.Name)
						continue;
					foreach  (string uid in sourceInfo.UniqueIds)
						uniqueIds.Add(uid);
				}
			}

			foreach (var uid in uniqueIds)
			{
				if (!string.IsNullOrEmpty(uid))
				{
					var element = _document.GetElement(uid);
					if (element != null && element.IsValidObject)
					{
						ret.Add(element.Id);
					}
				}
			}

			return ret;
		}

		/// <summary>
		/// Finds the unique id recorded earlier by OnRevitElementModified; an id never seen returns
		/// "". Every node and connector that DeleteRevitReference reports is removed from the
		/// dialog. The returned value is the key of the last node reported. The map entry is
		/// removed even when its unique id was empty.
		/// </summary>
		private string OnRevitElementDeleted(ElementId elementId)
		{
			string ret = "";
			if (_elementIdToUniqueIdMap.ContainsKey(elementId.IntegerValue))
			{
				string UniqueId = _elementIdToUniqueIdMap[elementId.IntegerValue];
				if (!string.IsNullOrEmpty(UniqueId))
				{
					List<EquipmentNode> nodesToDelete = new List<EquipmentNode>();
					List<EquipmentConnector> connectorsToDelete = new List<EquipmentConnector>();
					Project.DeleteRevitReference(
						UniqueId, 
						ref nodesToDelete,
						ref connectorsToDelete);

					foreach (var node in nodesToDelete)
					{
						ret = node.Key;
						DeleteEquipmentNode(node);
					}

					foreach (var connector in connectorsToDelete)
					{
						DeleteEquipmentConnector(connector);
					}
				}
				_elementIdToUniqueIdMap.Remove(elementId.IntegerValue);
			}
			return ret;
		}

		/// <summary>
		/// Failures of GetElement are logged at info level and treated as not found. Every resolved
		/// element has its id → unique id recorded, whether or not it is equipment, so a later
		/// deletion can be traced.
		/// </summary>
		private void OnRevitElementModified(
			ElementId elementId, 
			ref Dictionary<Document, List<ElementId>> validPanelAndRoomElementIds, 
			ref Dictionary<Document, List<ElementId>> validJunctionBoxElementIds, 
			bool bIsModify, 
			Dictionary<string, string> mapNewNameToOldNameForModifiedNodes)
		{
			Element element = null;
			try
			{
				element = _document.GetElement(elementId);
			}
			catch (Exception exception)
			{
				LogManager.Logger.InfoFormat("Could not get element id {0}: {1}", elementId, exception.Message);
				element = null;
			}

			if (element != null )
			{
				// Save off the ID in our map
				_elementIdToUniqueIdMap[element.Id.IntegerValue] = element.UniqueId;

				// See if it is one of our equipment parts
				// First get the valid ElementIds
				if (validPanelAndRoomElementIds == null || validJunctionBoxElementIds == null)
				{
					// The valid-id lookups are built once per document change and then shared back
					// to the caller through ref.
					GetValidJunctionElementIdsFromRevitDocument(_document, ref validPanelAndRoomElementIds, ref validJunctionBoxElementIds);
				}

				// An element counts as equipment if it is a valid junction box in this document,
				// or its category is an active equipment category, electrical fixtures or rooms.
				// Everything else is only recorded in the map.
				if (validJunctionBoxElementIds[_document].Contains(element.Id) || (element.Category != null && 
					(WorksApplication.SettingsViewModel.RevitDependentSettings.IsActiveEquipmentCategory(element.Category.Id.IntegerValue) ||
					element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ElectricalFixtures ||
					element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Rooms)))
				{
					int docIndex = _project.SourceDocumentIndexOf(element.Document.PathName);
					UpdateEquipmentNodeFromRevitElement(element, docIndex, bIsModify, mapNewNameToOldNameForModifiedNodes);
				}
			}
		}

		/// <summary>
		/// Rebuild the current diagram to show any modifications
		/// </summary>
		internal void RebuildCurrentDiagram()
		{
			// Without an open dialog nothing happens, not even the percent recalculation. With a
			// dialog, percent and warnings are refreshed before the redraw so the diagram shows
			// them.
			if (Dialog != null)
			{
				CalculatePercentComplete();
				Dialog.RebuildCurrentDiagram(true);
			}
		}

		internal void DeleteEquipmentNode(EquipmentNode node)
		{
			// Does nothing when no dialog is open.
			Dialog?.DeleteEquipmentNode(node);
		}

		internal void DeleteEquipmentConnector(EquipmentConnector connector)
		{
			Dialog?.DeleteEquipmentConnector(connector);
		}

		public void CalculatePercentComplete()
		{
			if (_project == null)
			{
				// With no project there is nothing to measure, so progress reads 0 and warnings
				// are left as they are.
				PercentComplete = 0;
			}
			else
			{
				// The cast truncates, e.g. 87.9 becomes 87. Reconcile warnings are refreshed on
				// every recalculation.
				PercentComplete = (int)_project.CalculatePercentComplete();
				UpdateReconcileWarningMessages();
			}
		}

		private void UpdateReconcileWarningMessages()
		{
			if (_project == null || _document == null)
				return;
			var configuration = _project.GetConfiguration();
			if (configuration == null)
				return;
			if (configuration.WorksheetMap == null)
				return;

			// Mapping counts as absent only when CarrierSizeMapping exists, has no target, and
			// every listed parameter name is empty. A null CarrierSizeMapping keeps hasMapping
			// true.
			bool hasMapping = true;
			if (configuration.WorksheetMap.CarrierSizeMapping != null &&
			     !configuration.WorksheetMap.CarrierSizeMapping.HasTarget &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.CarrierTypeMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.DestinationLocationMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.EquipmentDestinationMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.EquipmentOriginMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.EquipmentSizeMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.FeederSetsMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.FeederTagMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.GroundSizeMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.InstallationTypeMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.OriginLocationMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.PanelAicRatingMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.PanelFeedLocationMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.PanelTypeMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.RunIDMapping.ParameterName) &&
			     (configuration.WorksheetMap.TotalConduitLengthMapping == null ||
			      string.IsNullOrEmpty(configuration.WorksheetMap.TotalConduitLengthMapping.ParameterName)) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.VoltageMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.WireDatabaseMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.WireQuantityMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.WireSizeMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.WireTypeMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.WireInsulationMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.PhaseWireQuantityMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.PhaseWireSizeMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.PhaseWireTypeMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.PhaseWireInsulationMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.NeutralWireQuantityMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.NeutralWireSizeMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.NeutralWireTypeMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.NeutralWireInsulationMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.GroundQuantityMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.GroundSizeMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.GroundTypeMapping.ParameterName) &&
			     string.IsNullOrEmpty(configuration.WorksheetMap.GroundInsulationMapping.ParameterName))
			  {
				hasMapping = false;
			  }

			foreach (var node in _project.AllEquipmentNodes.Values)
			{
				if (node == null)
					continue;
				// Warnings are cleared for every node even without a mapping, so an empty mapping
				// wipes all node warnings.
				node.ReconcileWarnings.Clear();
				if (hasMapping)
				{
					var activeDocs = node.AllRevitUniqueHandles();
					if (activeDocs.Keys.Count == 0)
						continue;
					// Nodes whose first document has no Revit handles are skipped, even if later
					// documents do have some.
					if (activeDocs[activeDocs.Keys.First()].Count == 0)
						continue;
					// Only the first Excel-typed entry that is a SourceInformationNode is
					// compared; later Excel entries are ignored.
					SourceInformationNode excelSourceInformation = null;
					foreach (var si in node.SourceInformation)
					{
						if (si.SourceType == Enums.SourceType.Excel)
						{
							excelSourceInformation = si as SourceInformationNode;
							if (excelSourceInformation != null)
								break;
						}
					}
					if (excelSourceInformation == null)
						continue;
					foreach (var key in activeDocs.Keys)
					{
						// Each handle is resolved in the document that owns it, not in _document,
						// so nodes can be checked against linked sources.
						var panelDoc = GetDocumentForProjectSourceDocument(key);
						foreach (var uniqueId in activeDocs[key])
						{
							var element = panelDoc.GetElement(uniqueId);
							if (element == null || !element.IsValidObject)
								continue;
							CheckForWarningsNode(element, node, excelSourceInformation,
								configuration.WorksheetMap);
						}
					}
				}
			}
			foreach (var connector in _project.AllEquipmentConnectors.Values)
			{
				if (connector == null)
					continue;
				// As with nodes, connector warnings are always cleared and refilled only when a
				// mapping exists.
				connector.ReconcileWarnings.Clear();
				if (hasMapping && connector.AllRevitUniqueHandles().Count != 0)
				{
					foreach (var siExcel in connector.ExcelSourceInformation)
					{
						var si = siExcel as SourceInformationConnector;
						if (si == null)
							continue;
						foreach (var siRevit in connector.RevitSourceInformation)
						{
							var siRvt = siRevit as SourceInformationConnector;
							if (siRvt == null)
								continue;
							// Excel and Revit entries are paired by equal RunID; unmatched Revit
							// entries produce no warnings. Elements are resolved only in
							// _document.
							if (siRvt.RunID != si.RunID)
								continue;
							foreach (var uniqueId in siRvt.UniqueIds)
							{
								var element = _document.GetElement(uniqueId);
								if (element == null || !element.IsValidObject)
									continue;
								CheckForWarningsConnector(element, connector, si, siRvt,
									configuration.WorksheetMap);
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Five mapped parameters are compared, and only when the lookup succeeds. The comparison
		/// is ordinal and case-sensitive, so null against "" also counts as a mismatch. Example:
		/// Revit "480V" against Excel "480" adds "Voltage does not match:  Revit='480V'
		/// Excel='480'" unless it is already listed.
		/// </summary>
		private void CheckForWarningsNode(
			Element element,
			EquipmentNode node,
			SourceInformationNode siNode,
			WorksheetMap worksheetMap)
		{
			if (element == null ||
				node == null ||
				siNode == null ||
				worksheetMap == null)
			{
				return;
			}

			string elementValue;
			if (ParameterHelper.LookupParameterValue(element, worksheetMap.EquipmentSizeMapping.ParameterName, out elementValue))
			{
				if (elementValue != siNode.EquipmentSizeLabel)
				{
					AddWarningToListWithoutDuplicates(node.ReconcileWarnings, string.Format("Equipment Size does not match:  Revit='{0}' Excel='{1}'", elementValue, siNode.EquipmentSizeLabel));
				}
			}
			if (ParameterHelper.LookupParameterValue(element, worksheetMap.PanelAicRatingMapping.ParameterName, out elementValue))
			{
				if (elementValue != siNode.PanelAicRating)
				{
					AddWarningToListWithoutDuplicates(node.ReconcileWarnings, string.Format("Panel AIC Rating does not match:  Revit='{0}' Excel='{1}'", elementValue, siNode.PanelAicRating));
				}
			}
			if (ParameterHelper.LookupParameterValue(element, worksheetMap.PanelFeedLocationMapping.ParameterName, out elementValue))
			{
				if (elementValue != siNode.PanelFeedLocation)
				{
					AddWarningToListWithoutDuplicates(node.ReconcileWarnings, string.Format("Panel Feed Location does not match:  Revit='{0}' Excel='{1}'", elementValue, siNode.PanelFeedLocation));
				}
			}
			if (ParameterHelper.LookupParameterValue(element, worksheetMap.PanelTypeMapping.ParameterName, out elementValue))
			{
				if (elementValue != siNode.PanelType)
				{
					AddWarningToListWithoutDuplicates(node.ReconcileWarnings, string.Format("Panel Type does not match:  Revit='{0}' Excel='{1}'", elementValue, siNode.PanelType));
				}
			}
			if (ParameterHelper.LookupParameterValue(element, worksheetMap.VoltageMapping.ParameterName, out elementValue))
			{
				if (elementValue != siNode.Voltage)
				{
					AddWarningToListWithoutDuplicates(node.ReconcileWarnings, string.Format("Voltage does not match:  Revit='{0}' Excel='{1}'", elementValue, siNode.Voltage));
				}
			}
		}
		/// <summary>
		/// Null and empty strings are treated as equal to each other and unequal to any non-empty
		/// value; e.g. (null, "") gives true and ("", "A") gives false. Otherwise the comparison is
		/// ordinal and case-sensitive.
		/// </summary>
		private static bool StringsAreEqual(string string1, string string2)
		{
			if (string.IsNullOrEmpty(string1))
			{
				if (string.IsNullOrEmpty(string2))
				{
					return true;
				}
				return false;
			}
			if (string.IsNullOrEmpty(string2))
			{
				return false;
			}
			return string1 == string2;
		}
		#endregion
	}
}
