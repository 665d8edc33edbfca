/*
 * Keeps parameter values, worksets and wire-pull flags consistent across the conduits and fittings
 * of each Revit conduit run, and treats runs joined by couplings as one group. Execute and
 * ExecuteOnDocument gather conduits, fittings and runs from the selection, the active view or the
 * whole project. ExecuteOnElementIds starts instead from a list of changed element ids and returns
 * the elements it grouped. Each path clears the shared ElementIdToRunIdsCache, can repair fittings
 * and missing runs through ConduitHelper, and then passes the lists to ProcessRunList.
 * ProcessRunList queues every change in ElementParameterUpdateManager and applies them in one
 * transaction that it commits or rolls back according to the update result. The
 * InConduitRunCleanupCommand setting is true while each entry point does its work.
 */
using Autodesk.Revit;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Calrerel.Common.UI;
using Calrerel.Stratus.Works.Revit;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Caches;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.DocumentManager;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Logging;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.ParameterDefinitions;
using Calrerel.Stratus.Works.Revit.Schedules.Feeder;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    /// <summary>
    /// Manual transaction mode means Revit opens no transaction around Execute; every model change
    /// here happens inside the Transaction objects this class creates itself.
    /// </summary>
    [Autodesk.Revit.Attributes.Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual), Autodesk.Revit.Attributes.Regeneration(Autodesk.Revit.Attributes.RegenerationOption.Manual)]
    public class CommandConduitRunCleanup : Autodesk.Revit.UI.IExternalCommand
    {
        /// <summary>
        /// Caption shared by every message box this command shows.
        /// </summary>
        private readonly string MessageBoxTitle = ApplicationData.APPNAME;

        public CommandConduitRunCleanup()
        {
        }

        /// <summary>
        /// Returns Cancelled only when the license check fails. A missing document, a No answer, or
        /// an error caught inside DoExecuteOnDocument all still return Succeeded. The cleanup
        /// always runs with the project override off, so when nothing is selected the by-view
        /// setting decides the scope.
        /// </summary>
        public Autodesk.Revit.UI.Result Execute(Autodesk.Revit.UI.ExternalCommandData revit, ref string message, Autodesk.Revit.DB.ElementSet elements)
        {
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed(true))
            {
                return Autodesk.Revit.UI.Result.Cancelled;
            }
            // Each link of the chain is checked because DoExecuteOnDocument dereferences
            // uiDoc.Document and its active view without checking them again.
            if (revit != null &&
                revit.Application != null &&
                revit.Application.ActiveUIDocument != null &&
                revit.Application.ActiveUIDocument.Document != null)
            {
                // The prompt is modal; answering No leaves the document untouched and still
                // returns Succeeded.
                var response = System.Windows.MessageBox.Show(
                       "This command may take several minutes for large projects."
                            + Environment.NewLine
                            + Environment.NewLine
                            + "Are you ready to begin?",
                        MessageBoxTitle,
                        System.Windows.MessageBoxButton.YesNo,
                        System.Windows.MessageBoxImage.Question);
                if (response == System.Windows.MessageBoxResult.Yes)
                {
                    // The InConduitRunCleanupCommand setting is true only around the
                    // DoExecuteOnDocument call and is reset right after that call returns.
                    WorksApplication.SettingsViewModel.RevitDependentSettings.InConduitRunCleanupCommand = true;
                    DoExecuteOnDocument(revit.Application.ActiveUIDocument, false);
                    WorksApplication.SettingsViewModel.RevitDependentSettings.InConduitRunCleanupCommand = false;
                }
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }

        /// <summary>
        /// Runs the document cleanup without the license check or the confirmation prompt. Passing
        /// true for cleanupByProjectOverride forces whole-project scope when nothing is selected,
        /// even if the by-view setting is on. The finally block resets InConduitRunCleanupCommand
        /// even if the cleanup throws.
        /// </summary>
        internal void ExecuteOnDocument(Autodesk.Revit.UI.UIDocument uiDoc, bool cleanupByProjectOverride = false)
        {
            try
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.InConduitRunCleanupCommand = true;
                DoExecuteOnDocument(uiDoc, cleanupByProjectOverride);
            }
            finally
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.InConduitRunCleanupCommand = false;
            }
        }

        /// <summary>
        /// Cleans up only the runs reached from changedPartIds and returns every conduit, fitting
        /// and run that was grouped, without duplicates. Elements named in selectedElementIds take
        /// priority as value sources and as holders of wire-pull flags. Returns an empty list when
        /// changedPartIds is null, when no runs are found, or when DoExecuteOnList reports an
        /// error.
        /// </summary>
        internal List<Element> ExecuteOnElementIds(
            Autodesk.Revit.DB.Document document,
            List<Autodesk.Revit.DB.ElementId> changedPartIds,
            List<Autodesk.Revit.DB.ElementId> selectedElementIds)
        {
            List<Element> result = new List<Element>();

            try
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.InConduitRunCleanupCommand = true;
                result = DoExecuteOnList(document, changedPartIds, selectedElementIds);
            }
            finally
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.InConduitRunCleanupCommand = false;
            }

            return result;
        }

        /// <summary>
        /// Collects conduits, conduit fittings and conduit runs for one of three scopes, can repair
        /// the display and missing runs, and then processes every run while a progress dialog is
        /// shown. Errors go to a message box instead of being rethrown, and the dialog is closed in
        /// every case.
        /// </summary>
        private void DoExecuteOnDocument(Autodesk.Revit.UI.UIDocument uiDoc, bool cleanUpByProjectOverride = false)
        {
            Autodesk.Revit.DB.Document document = uiDoc.Document;
            // Cached element-to-run mappings from an earlier call are dropped, so run membership
            // is read again from the current model.
            ElementIdToRunIdsCache.Clear();
            ProgressDialog progressDialog = null;
            try
            {
                // This is only a warning; the method goes on with whatever AllCleanUpParameters
                // contains.
                if (WorksApplication.SettingsViewModel.GlobalSettings.SelectedParameters.Count == 0)
                {
                    System.Windows.MessageBox.Show(
                        "Run Setup first and specify parameters to synchronize across conduit runs.",
                        MessageBoxTitle);
                }

                List<Autodesk.Revit.DB.Element> conduitRunList = new List<Element>();
                List<Autodesk.Revit.DB.Element> conduitList = new List<Element>();
                List<Autodesk.Revit.DB.Element> conduitFittingList = new List<Element>();

                // A non-empty selection takes precedence over both scope settings.
                List<Autodesk.Revit.DB.ElementId> selection = uiDoc.Selection.GetElementIds().ToList();
                if (selection.Count > 0)
                {
                    // Only selected conduits and fittings that are also visible in the active view
                    // are kept.
                    conduitList = new FilteredElementCollector(
                            document,
                            document.ActiveView.Id)
                        .OfClass(typeof(Autodesk.Revit.DB.Electrical.Conduit))
                        .Where(x => selection.Contains(x.Id))
                        .ToList();
                    conduitFittingList = new FilteredElementCollector(
                            document,
                            document.ActiveView.Id)
                        .OfClass(typeof(Autodesk.Revit.DB.FamilyInstance))
                        .OfCategory(BuiltInCategory.OST_ConduitFitting)
                        .Where(x => selection.Contains(x.Id))
                        .ToList();
                    // Runs come from the selected conduits only, so a selected fitting whose
                    // conduits are not selected adds no run of its own.
                    conduitRunList = GetConduitRunListFromConduitList(document, conduitList);
                }
                else if (WorksApplication.SettingsViewModel.GlobalSettings.ConduitCleanupByView && !cleanUpByProjectOverride)
                {
                    // View scope applies when nothing is selected, ConduitCleanupByView is on, and
                    // the caller did not ask for the project override.
                    conduitList = new FilteredElementCollector(
                            document,
                            document.ActiveView.Id)
                        .OfClass(typeof(Autodesk.Revit.DB.Electrical.Conduit))
                        .ToList();
                    conduitFittingList = new FilteredElementCollector(
                            document,
                            document.ActiveView.Id)
                        .OfClass(typeof(Autodesk.Revit.DB.FamilyInstance))
                        .OfCategory(BuiltInCategory.OST_ConduitFitting)
                        .ToList();
                    conduitRunList = GetConduitRunListFromConduitList(document, conduitList);
                }
                else
                {
                    // Project scope reads every conduit and fitting, and takes the runs directly
                    // as ConduitRun elements instead of deriving them from conduits.
                    conduitList = new FilteredElementCollector(
                            document)
                        .OfClass(typeof(Autodesk.Revit.DB.Electrical.Conduit))
                        .ToList();
                    conduitFittingList = new FilteredElementCollector(
                            document)
                        .OfClass(typeof(Autodesk.Revit.DB.FamilyInstance))
                        .OfCategory(BuiltInCategory.OST_ConduitFitting)
                        .ToList();
                    conduitRunList = new FilteredElementCollector(
                            document)
                        .OfClass(typeof(Autodesk.Revit.DB.Electrical.ConduitRun))
                        .ToList();
                }

                // ChangeConduitDisplayToFittings runs only when the local setting is on. When it
                // reports a change, the cache is cleared because run membership recorded before
                // the change may no longer match the model.
                if (WorksApplication.SettingsViewModel.LocalSettings.AutomaticChangeConduitDisplayToFittings && ConduitHelper.ChangeConduitDisplayToFittings(document, conduitList, conduitFittingList, conduitRunList, null))
                {
                    ElementIdToRunIdsCache.Clear();
                }

                List<Element> createdRuns;
                // When CreateMissingConduitRuns reports new runs, all three lists are read again
                // from the whole document. From here on the cleanup covers the entire project,
                // whatever selection or view scope was chosen above.
                if (WorksApplication.SettingsViewModel.LocalSettings.FixRunAfterChangeType && ConduitHelper.CreateMissingConduitRuns(document, conduitList, conduitFittingList, out createdRuns))
                {
                    conduitList = new FilteredElementCollector(
                            document)
                        .OfClass(typeof(Autodesk.Revit.DB.Electrical.Conduit))
                        .ToList();
                    conduitFittingList = new FilteredElementCollector(
                            document)
                        .OfClass(typeof(Autodesk.Revit.DB.FamilyInstance))
                        .OfCategory(BuiltInCategory.OST_ConduitFitting)
                        .ToList();
                    conduitRunList = new FilteredElementCollector(
                            document)
                        .OfClass(typeof(Autodesk.Revit.DB.Electrical.ConduitRun))
                        .ToList();
                }

                // An empty run list stops the command only when ConduitCleanupByProject is set.
                // Otherwise the dialog opens with a total of zero and ProcessRunList runs with no
                // runs to process. The early return still passes through finally while
                // progressDialog is null.
                if (conduitRunList.Count == 0 && WorksApplication.SettingsViewModel.GlobalSettings.ConduitCleanupByProject)
                {
                    System.Windows.MessageBox.Show("No conduit runs found.", MessageBoxTitle);
                    return;
                }

                // The dialog total equals the run count because ProcessRunList calls the increment
                // once for each list entry, skipped runs included.
                progressDialog = new ProgressDialog(
                    ApplicationData.APPNAME + " - Conduit Run Cleanup",
                    conduitRunList.Count
                );
                progressDialog.Show();

                // An empty selection list is passed because on this path no element gets priority
                // as a value source or flag holder.
                ProcessRunList(
                    document,
                    conduitRunList,
                    conduitList,
                    conduitFittingList,
                    progressDialog.Increment,
                    new List<ElementId>());
            }
            catch (Exception ex)
            {
                // The full exception text, stack trace included, is shown to the user instead of
                // going back to Revit.
                System.Windows.MessageBox.Show(
                    "There was an unexpected error in the conduit run cleanup command.\n\n" + ex.ToString(),
                    MessageBoxTitle);
            }
            finally
            {
                // This also runs after the early return for an empty run list and after errors, so
                // the dialog is always closed.
                if (progressDialog != null)
                {
                    progressDialog.Close();
                    progressDialog = null;
                }
            }
        }

        /// <summary>
        /// Builds the run list from changed element ids instead of from a scope. A changed element
        /// adds the runs it already belongs to; if it has none, it is kept as a loose conduit or
        /// bend so the repair helpers can act on it. After the repairs, the conduit and fitting
        /// lists are rebuilt from the runs, saved parameter values may be restored, and
        /// ProcessRunList handles the runs. Exceptions are shown in a message box, and the method
        /// then returns whatever result holds at that point.
        /// </summary>
        private List<Element> DoExecuteOnList(
            Autodesk.Revit.DB.Document doc,
            List<ElementId> changedPartIds,
            List<ElementId> selectedElementIds)
        {
            List<Element> result = new List<Element>();

            // The cache is cleared first so the run ids read below reflect the model after the
            // changes being processed.
            ElementIdToRunIdsCache.Clear();
            try
            {
                List<Element> conduitRunList = new List<Element>();
                List<Element> conduitList = new List<Element>();
                List<Element> conduitFittingList = new List<Element>();
                // With a null changedPartIds nothing is collected, conduitRunList stays empty and
                // the method returns an empty list.
                if (changedPartIds != null)
                {
                    foreach (ElementId changedPartId in changedPartIds)
                    {
                        Element element = doc.GetElement(changedPartId);
                        // An element that is already in a run adds only that run; the run's
                        // conduits and fittings are gathered later from the run itself.
                        List<ElementId> runIds = ElementIdToRunIdsCache.GetConduitRunIds(element);
                        if (runIds.Count > 0)
                        {
                            foreach (ElementId runId in runIds)
                            {
                                Element runElement = doc.GetElement(runId);
                                if (runElement != null)
                                {
                                    ConduitHelper.AddElementToListWithoutDuplicates(conduitRunList, runElement);
                                }
                            }
                        }
                        else
                        {
                            // Elements without a run are collected as input for the display change
                            // and run creation helpers below.
                            if (element is Autodesk.Revit.DB.Electrical.Conduit)
                            {
                                // Conduits for which IsWithFitting returns true are left out of
                                // the loose conduit list.
                                if (!((element as Autodesk.Revit.DB.Electrical.Conduit).IsWithFitting()))
                                {
                                    conduitList.Add(element as Autodesk.Revit.DB.Electrical.Conduit);
                                }
                            }
                            else if (element is Autodesk.Revit.DB.FamilyInstance)
                            {
                                // A conduit fitting is kept when its 'Bend or Fitting' parameter
                                // is missing or reads 'Bend'; any other value leaves it out.
                                if (element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting)
                                {
                                    Parameter typeParam = ParameterHelper.LookupParameter(element, "Bend or Fitting");
                                    if (typeParam == null || typeParam.AsValueString() == "Bend")
                                        conduitFittingList.Add(element);
                                }
                            }
                        }
                    }

                    // Unlike the document path, which passes null, this call passes
                    // changedPartIds.
                    if (WorksApplication.SettingsViewModel.LocalSettings.AutomaticChangeConduitDisplayToFittings && ConduitHelper.ChangeConduitDisplayToFittings(doc, conduitList, conduitFittingList, conduitRunList, changedPartIds))
                    {
                        ElementIdToRunIdsCache.Clear();
                    }

                    List<Element> createdRuns;
                    // Runs created for the loose conduits and fittings join the run list. The
                    // cache is cleared because those elements now belong to new runs.
                    if (WorksApplication.SettingsViewModel.LocalSettings.FixRunAfterChangeType && ConduitHelper.CreateMissingConduitRuns(doc, conduitList, conduitFittingList, out createdRuns))
                    {
                        ElementIdToRunIdsCache.Clear();
                        conduitRunList.AddRange(createdRuns);
                    }

                    // Replaces both loose lists with the conduits and fittings that belong to the
                    // collected runs; the loose lists were only needed for the two helper calls
                    // above.
                    ElementIdToRunIdsCache.CollectConduitAndFittingsByRunId(doc, conduitRunList, out conduitList, out conduitFittingList);

                    // Saved parameter values are restored only when run repair is on and
                    // SavedElements has entries. This happens in its own transaction, which is
                    // committed before ProcessRunList opens another one.
                    if (WorksApplication.SettingsViewModel.LocalSettings.FixRunAfterChangeType && WorksApplication.SettingsViewModel.RevitDependentSettings.SavedElements.Any())
                    {
                        using (Autodesk.Revit.DB.Transaction txn = new Autodesk.Revit.DB.Transaction(doc, ApplicationData.APPNAME + " Fix Parameters After Change Type"))
                        {
                            // The same failure handler is attached to this transaction and later
                            // passed to every clone call.
                            WorkSharingFailuresPreprocessor failureHandler = WorkSharingFailuresPreprocessor.ApplyToTransaction(txn);
                            txn.Start();

                            // Regenerate updates the model after the run changes, before any
                            // parameters are copied.
                            doc.Regenerate();

                            // In a workshared model the conduits and fittings are checked out
                            // first. Only valid elements with real ids are passed to the checkout.
                            if (doc.IsWorkshared)
                            {
                                List<ElementId> checkoutIds = new List<ElementId>();
                                checkoutIds.AddRange(
                                    conduitList.Where(x => x.IsValidObject).Select(x => x.Id).Where(x => x != ElementId.InvalidElementId)
                                );
                                checkoutIds.AddRange(
                                    conduitFittingList.Where(x => x.IsValidObject).Select(x => x.Id).Where(x => x != ElementId.InvalidElementId)
                                );
                                failureHandler.CheckoutElements(doc, checkoutIds);
                            }

                            // CloneParametersFromSavedElements is called for every conduit and
                            // fitting of the collected runs.
                            foreach (Element element in conduitList)
                            {
                                ConduitHelper.CloneParametersFromSavedElements(element, failureHandler);
                            }
                            foreach (Element element in conduitFittingList)
                            {
                                ConduitHelper.CloneParametersFromSavedElements(element, failureHandler);
                            }

                            txn.Commit();
                        }
                    }
                }

                // When no runs were found, ProcessRunList is skipped, so no cleanup transaction is
                // opened.
                if (conduitRunList.Count > 0)
                {
                    result = ProcessRunList(
                    doc,
                    conduitRunList,
                    conduitList,
                    conduitFittingList,
                    null,
                    selectedElementIds);
                }
            }
            catch (Exception ex)
            {
                // The error is reported and not rethrown; result then stays the empty list created
                // above.
                System.Windows.MessageBox.Show(
                    "There was an unexpected error in the conduit run cleanup command.\n\n" + ex.ToString(),
                    MessageBoxTitle);
            }

            return result;
        }

        /// <summary>
        /// Processes each conduit run as a group. A group holds the run's conduits and fittings
        /// from the input lists, plus every run reachable through couplings together with that
        /// run's conduits and fittings from the whole document. For each group it picks a target
        /// value for each cleanup parameter, can move members onto one workset, and leaves at most
        /// one wire-pull start flag and one master conduit flag set. All writes are queued and
        /// applied once at the end in a single transaction, so a rollback drops the changes for
        /// every group. Returns all grouped elements whether or not the transaction was committed.
        /// onProgressStep may be null.
        /// </summary>
        private List<Element> ProcessRunList(
            Autodesk.Revit.DB.Document doc,
            List<Element> conduitRunList,
            List<Element> conduitList,
            List<Element> conduitFittingList,
            Action onProgressStep,
            List<ElementId> selectedElementIds)
        {
            List<Element> resultElements = new List<Element>();

            ElementParameterUpdateManager parameterUpdateManager = ElementParameterUpdateManager.Instance;

            ExcelImportConfiguration configuration = null;
            string runIdAttribute = string.Empty;
            try
            {
                // The run ID parameter name is read only when run ID warnings are on and the
                // current document data has an ElectricalSchematic with a Project. Otherwise
                // runIdAttribute stays empty and no run ID prompt is shown.
                if (WorksApplication.SettingsViewModel.RevitDependentSettings.WarnAboutRunIDChange &&
                    DocumentDataManager.Instance.CurrentDocumentData != null &&
                    DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic != null &&
                    DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic.Project != null)
                {
                    configuration = DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic.Project.GetConfiguration();
                    if (configuration != null && configuration.WorksheetMap != null && configuration.WorksheetMap.RunIDMapping != null)
                    {
                        runIdAttribute = configuration.WorksheetMap.RunIDMapping.ParameterName;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure while reading the configuration turns the run ID prompt off for this
                // call; the cleanup itself goes on.
                configuration = null;
                runIdAttribute = string.Empty;
            }

            // Built once for all groups from the input lists. It maps each master element to every
            // element reachable through its connections.
            Dictionary<ElementId, List<ElementId>> masterList = ProcessWirePullMasterList(conduitList, conduitFittingList);

            // Union is deferred and removes duplicates by default equality. Below it is only
            // checked for membership and emptiness.
            IEnumerable<Element> conduitAndFittingList = conduitList.Union(conduitFittingList);
            // Holds every run already handled, including runs pulled in through couplings. When
            // the loop reaches a run that an earlier group already handled, it skips it.
            List<ElementId> runIdList = new List<ElementId>();
            // All parameter writes for all runs share this one transaction. Nothing is written
            // until ExecuteElementUpdates runs after the loop.
            using (Autodesk.Revit.DB.Transaction txn = new Autodesk.Revit.DB.Transaction(doc, ApplicationData.APPNAME + " Conduit Run Cleanup"))
            {
                WorkSharingFailuresPreprocessor failureHandler = WorkSharingFailuresPreprocessor.ApplyToTransaction(txn);
                txn.Start();

                // The foreach casts each entry to ConduitRun, so the list must hold only conduit
                // runs.
                foreach (Autodesk.Revit.DB.Electrical.ConduitRun conduitRun in conduitRunList)
                {
                    // The progress step fires before the skip checks, so every list entry is
                    // counted.
                    if (onProgressStep != null)
                    {
                        onProgressStep();
                    }

                    // Runs deleted by the repair steps, and runs already handled as connected
                    // runs, are skipped.
                    if (conduitRun.IsValidObject && !runIdList.Contains(conduitRun.Id))
                    {
                        // Group membership comes from the cached run ids. For the run itself, only
                        // conduits and fittings from the input lists are considered.
                        List<Element> runConduitAndFittingList = conduitList.Where(x => ElementIdToRunIdsCache.GetConduitRunIds(x).Contains(conduitRun.Id)).ToList();
                        runConduitAndFittingList.AddRange(
                            conduitFittingList.Where(x => ElementIdToRunIdsCache.GetConduitRunIds(x).Contains(conduitRun.Id))
                        );

                        // A run with no members in the input lists is skipped without being marked
                        // as handled, so it can still be pulled into another group as a connected
                        // run.
                        if (runConduitAndFittingList.Count == 0)
                        {
                            continue;
                        }

                        // The run element itself joins the group, so it gets the same parameter
                        // values and counts in the value and workset votes.
                        runConduitAndFittingList.Add(conduitRun);
                        runIdList.Add(conduitRun.Id);

                        // find all other runs directly connected to this one via couplings
                        List<ElementId> connectedRunIds = new List<ElementId>();
                        // The returned list starts with this run's own id, which the loop below
                        // skips.
                        GetConnectedConduitRuns(doc, conduitRun, ref connectedRunIds);
                        foreach (ElementId runId in connectedRunIds)
                        {
                            if (runId != conduitRun.Id)
                            {
                                Autodesk.Revit.DB.Electrical.ConduitRun connectedRun = doc.GetElement(runId) as Autodesk.Revit.DB.Electrical.ConduitRun;
                                if (connectedRun != null && connectedRun.IsValidObject)
                                {
                                    // Connected runs take their conduits from the whole document,
                                    // not from the input lists, so a group can reach beyond the
                                    // scope that was collected.
                                    runConduitAndFittingList.AddRange(
                                        new FilteredElementCollector(doc)
                                            .OfClass(typeof(Autodesk.Revit.DB.Electrical.Conduit))
                                            .Where(x => ElementIdToRunIdsCache.GetConduitRunIds(x).Contains(runId))
                                            .ToList());
                                    // Fittings are added without duplicates, while the conduits
                                    // above are added as found.
                                    foreach (Element fitting in new FilteredElementCollector(doc)
                                        .OfClass(typeof(Autodesk.Revit.DB.FamilyInstance))
                                        .OfCategory(BuiltInCategory.OST_ConduitFitting)
                                        .Where(x => ElementIdToRunIdsCache.GetConduitRunIds(x).Contains(runId))
                                        .ToList())
                                    {
                                        ConduitHelper.AddElementToListWithoutDuplicates(runConduitAndFittingList, fitting);
                                    }
                                    // add the connected conduit run so we don't process it again
                                    runConduitAndFittingList.Add(connectedRun);
                                    runIdList.Add(connectedRun.Id);
                                }
                            }
                        }

                        // Group members are added to the returned list before any value is chosen,
                        // so they appear in it even when no parameter changes.
                        runConduitAndFittingList.ForEach(x => ConduitHelper.AddElementToListWithoutDuplicates(resultElements, x));

                        // Each cleanup parameter is resolved on its own, so different parameters
                        // can take their value from different sources.
                        foreach (SetupParameter setupParameter in WorksApplication.SettingsViewModel.RevitDependentSettings.AllCleanUpParameters)
                        {
                            // A 36-character ID is read as a GUID in its hyphenated form and
                            // matched against shared parameters by GUID. Any other ID is matched
                            // by name against non-shared parameters only.
                            bool parameterIsShared = setupParameter.ID.Length == 36;
                            Guid sharedParameterGuid = Guid.Empty;
                            if (parameterIsShared)
                            {
                                sharedParameterGuid = new Guid(setupParameter.ID);
                            }

                            // Run level override, if available
                            string targetValue = null;
                            // First priority, used only when LastModifiedInScheduleView is set:
                            // the value on the run element itself. Only the run being processed is
                            // read, not the runs pulled in through couplings.
                            if (WorksApplication.SettingsViewModel.RevitDependentSettings.LastModifiedInScheduleView)
                            {
                                foreach (Autodesk.Revit.DB.Parameter parameter in ParameterHelper.LookupParameters(conduitRun, setupParameter.Name))
                                {
                                    if ((parameterIsShared && parameter.IsShared && parameter.GUID == sharedParameterGuid) || (!parameterIsShared && !parameter.IsShared && parameter.Definition.Name == setupParameter.Name))
                                    {
                                        targetValue = ParameterHelper.GetParameterValue(parameter);
                                        break;
                                    }
                                }
                            }

                            // Master/wirepull master, if available and necessary
                            if (string.IsNullOrEmpty(targetValue) && masterList.Count > 0)
                            {
                                // Second priority: the first group member, in group order, that
                                // appears in any master's connection list points to the master
                                // whose value is used. A master is only found through other
                                // elements, because its own id is never added to its own list.
                                ElementId masterId = ElementId.InvalidElementId;
                                foreach (Element conduitRunConduitOrFitting in runConduitAndFittingList)
                                {
                                    foreach (KeyValuePair<ElementId, List<ElementId>> masterListItem in masterList)
                                    {
                                        if (masterListItem.Value.Contains(conduitRunConduitOrFitting.Id))
                                        {
                                            masterId = masterListItem.Key;
                                            break;
                                        }
                                    }
                                    if (masterId != ElementId.InvalidElementId)
                                    {
                                        break;
                                    }
                                }

                                if (masterId != ElementId.InvalidElementId)
                                {
                                    // The master can lie outside the group, since its list covers
                                    // everything connected to it; its value is still used.
                                    Element masterElement = doc.GetElement(masterId);
                                    if (masterElement != null)
                                    {
                                        foreach (Autodesk.Revit.DB.Parameter parameter in ParameterHelper.LookupParameters(masterElement, setupParameter.Name))
                                        {
                                            if ((parameterIsShared && parameter.IsShared && parameter.GUID == sharedParameterGuid) || (!parameterIsShared && !parameter.IsShared && parameter.Definition.Name == setupParameter.Name))
                                            {
                                                targetValue = ParameterHelper.GetParameterValue(parameter);
                                                break;
                                            }
                                        }
                                    }
                                }
                            }

                            // Selected element, if applicable.
                            if (string.IsNullOrEmpty(targetValue))
                            {
                                // Third priority: the first selected id that belongs to the group
                                // and has a non-empty value. The group is scanned once for each
                                // selected id, so the order of selectedElementIds breaks ties.
                                foreach (ElementId elementId in selectedElementIds)
                                {
                                    foreach (Element runConduitOrFitting in runConduitAndFittingList.Where(x => x.Id == elementId))
                                    {
                                        foreach (Autodesk.Revit.DB.Parameter parameter in ParameterHelper.LookupParameters(runConduitOrFitting, setupParameter.Name))
                                        {
                                            if ((parameterIsShared && parameter.IsShared && parameter.GUID == sharedParameterGuid) || (!parameterIsShared && !parameter.IsShared && parameter.Definition.Name == setupParameter.Name))
                                            {
                                                targetValue = ParameterHelper.GetParameterValue(parameter);
                                                break;
                                            }
                                        }
                                        if (!string.IsNullOrEmpty(targetValue))
                                        {
                                            break;
                                        }
                                    }
                                    if (!string.IsNullOrEmpty(targetValue))
                                    {
                                        break;
                                    }
                                }
                            }

                            // Conduit run parameter value we've seen
                            if (string.IsNullOrEmpty(targetValue))
                            {
                                // Last resort is a vote over the group. Each element adds the
                                // value of its first matching parameter, and empty values and '0'
                                // are not counted. For example, the values A, B, A and 0 give A
                                // two votes and B one, so A is chosen.
                                Dictionary<string, int> valueUsageCount = new Dictionary<string, int>();
                                foreach (Element conduitRunConduitOrFitting in runConduitAndFittingList)
                                {
                                    foreach (Autodesk.Revit.DB.Parameter parameter in ParameterHelper.LookupParameters(conduitRunConduitOrFitting, setupParameter.Name))
                                    {
                                        if ((parameterIsShared && parameter.IsShared && parameter.GUID == sharedParameterGuid) || (!parameterIsShared && !parameter.IsShared && parameter.Definition.Name == setupParameter.Name))
                                        {
                                            string val = ParameterHelper.GetParameterValue(parameter);
                                            if (string.IsNullOrEmpty(val) || val == "0")
                                                break;

                                            if (!valueUsageCount.Keys.Contains(val))
                                            {
                                                valueUsageCount.Add(val, 0);
                                            }

                                            valueUsageCount[val]++;
                                            break;
                                        }
                                    }
                                }
                                // OrderByDescending is stable, so on a tie the value seen first in
                                // group order wins. With no votes the dictionary is empty,
                                // FirstOrDefault returns a default pair whose Key is null, and the
                                // parameter is left unchanged.
                                targetValue = valueUsageCount.OrderByDescending(x => x.Value).FirstOrDefault().Key;
                            }

                            if (!string.IsNullOrEmpty(targetValue))
                            {
                                // The run ID prompt applies only when the parameter being
                                // processed is the configured run ID parameter.
                                if (!string.IsNullOrEmpty(runIdAttribute))
                                {
                                    if (runIdAttribute == setupParameter.Name)
                                    {
                                        // found limits the prompt to one question per group and
                                        // parameter. After the first element that differs, no
                                        // further elements are asked about.
                                        bool found = false;
                                        foreach (Element conduitRunConduitOrFitting in runConduitAndFittingList)
                                        {
                                            if (!found)
                                            {
                                                foreach (Autodesk.Revit.DB.Parameter parameter in ParameterHelper.LookupParameters(conduitRunConduitOrFitting, setupParameter.Name))
                                                {
                                                    if ((parameterIsShared && parameter.IsShared && parameter.GUID == sharedParameterGuid) || (!parameterIsShared && !parameter.IsShared && parameter.Definition.Name == setupParameter.Name))
                                                    {
                                                        string val = ParameterHelper.GetParameterValue(parameter);
                                                        // An element whose value is empty, already equals
                                                        // the target, or is read-only does not trigger the
                                                        // prompt. This break only ends the parameter scan,
                                                        // so the next element is then checked.
                                                        if (string.IsNullOrEmpty(val) || val == targetValue || parameter.IsReadOnly)
                                                            break;

                                                        // Answering No makes that element's current value
                                                        // the target, so the whole group is set to it
                                                        // instead. Example: with target R2 and an element
                                                        // holding R1, No makes R1 the value written to every
                                                        // other member.
                                                        if (System.Windows.MessageBox.Show($"Should the Run ID be changed from '{val}' to '{targetValue}'?", MessageBoxTitle, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                                                        {
                                                            targetValue = val;
                                                        }
                                                        found = true;
                                                        break;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }

                                // Only the first matching parameter of each element is written.
                                // Values that already match and read-only parameters are skipped.
                                foreach (Element conduitRunConduitOrFitting in runConduitAndFittingList)
                                {
                                    foreach (Autodesk.Revit.DB.Parameter parameter in ParameterHelper.LookupParameters(conduitRunConduitOrFitting, setupParameter.Name))
                                    {
                                        if (
                                            (parameterIsShared && parameter.IsShared && parameter.GUID == sharedParameterGuid)
                                            || (!parameterIsShared && !parameter.IsShared && parameter.Definition.Name == setupParameter.Name)
                                        )
                                        {
                                            if (ParameterHelper.GetParameterValue(parameter) == targetValue || parameter.IsReadOnly)
                                            {
                                                break;
                                            }

                                            try
                                            {
                                                // AddUpdateData only queues the change. A failure
                                                // here is logged, and the remaining elements are
                                                // still queued.
                                                parameterUpdateManager.AddUpdateData(conduitRunConduitOrFitting, parameter, targetValue.ToString());
                                            }
                                            catch (Exception sex)
                                            {
                                                LogManager.Logger.Error(sex, "Could not set parameter value " + targetValue + ": " + sex.Message);
                                            }
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        // Workset synchronization queues a move of group members onto the workset
                        // that most members use.
                        if (WorksApplication.SettingsViewModel.GlobalSettings.WorksetSynchronization)
                        {
                            // Elements with an invalid workset id are not counted.
                            List<int> worksetIds = new List<int>();
                            foreach (Element element in runConduitAndFittingList)
                            {
                                if (element.WorksetId != WorksetId.InvalidWorksetId)
                                {
                                    worksetIds.Add(element.WorksetId.IntegerValue);
                                }
                            }

                            if (worksetIds.Count > 0)
                            {
                                // On a tie, the workset seen first in group order wins, because
                                // GroupBy keeps first-appearance order and OrderByDescending is
                                // stable. Example: worksets 5, 7, 7, 5 give two votes each, so 5
                                // wins.
                                int mostUsedWorksetId = worksetIds.GroupBy(z => z).OrderByDescending(grp => grp.Count()).Select(grp => grp.Key).First();
                                foreach (Element element in runConduitAndFittingList)
                                {
                                    Autodesk.Revit.DB.Parameter worksetParameter = element.get_Parameter(BuiltInParameter.ELEM_PARTITION_PARAM);
                                    // The workset is set through the built-in workset parameter,
                                    // using the numeric id as a string. Read-only parameters and
                                    // elements already on that workset are skipped.
                                    if (worksetParameter != null && element.WorksetId.IntegerValue != mostUsedWorksetId && !worksetParameter.IsReadOnly)
                                    {
                                        try
                                        {
                                            parameterUpdateManager.AddUpdateData(element, worksetParameter, mostUsedWorksetId.ToString());
                                        }
                                        catch (Exception sex)
                                        {
                                            LogManager.Logger.InfoFormat("Could not set parameter value {0}: {1}", new object[] { mostUsedWorksetId, sex.Message });
                                        }
                                    }
                                }
                            }
                        }

                        // This checks the whole input lists, not the current group. With empty
                        // input lists no wire-pull flags are touched.
                        if (conduitAndFittingList.Any())
                        {
                            // Either wire-pull setting turns on the flag cleanup below.
                            if (WorksApplication.SettingsViewModel.RevitDependentSettings.AutomaticConduitWireParamSync || WorksApplication.SettingsViewModel.LocalSettings.AutomaticWirePullCalculations)
                            {
                                ElementId wirePullStartId = ElementId.InvalidElementId;
                                ElementId masterConduitId = ElementId.InvalidElementId;
                                // Flags on selected elements take priority. Only elements of the
                                // scanned input (conduitAndFittingList) in this group count, and
                                // only the value "1" marks a wire-pull start or a master conduit.
                                foreach (var selectedElementId in selectedElementIds)
                                {
                                    if (conduitAndFittingList.Any(x => x.Id == selectedElementId))
                                    {
                                        // A selected id that is in the input lists but belongs to
                                        // another group finds no element here, so the loop moves
                                        // on to the next selected id.
                                        var element = runConduitAndFittingList.FirstOrDefault(x => x.Id == selectedElementId);
                                        if (element == null)
                                        {
                                            continue;
                                        }
                                        var wirePullStartParameter = ParameterHelper.LookupParameter(element, WirePullDefinition.WirePullStartParameterName);
                                        if (wirePullStartId == ElementId.InvalidElementId && wirePullStartParameter != null && wirePullStartParameter.HasValue && ParameterHelper.GetParameterValue(wirePullStartParameter) == "1")
                                        {
                                            wirePullStartId = element.Id;
                                        }
                                        var masterConduitParameter = ParameterHelper.LookupParameter(element, WirePullDefinition.MasterConduitParameterName);
                                        if (masterConduitId == ElementId.InvalidElementId && masterConduitParameter != null && masterConduitParameter.HasValue && ParameterHelper.GetParameterValue(masterConduitParameter) == "1")
                                        {
                                            masterConduitId = element.Id;
                                        }
                                    }
                                    // Scanning the selection stops once both a start and a master
                                    // are known.
                                    if (wirePullStartId != ElementId.InvalidElementId && masterConduitId != ElementId.InvalidElementId)
                                    {
                                        break;
                                    }
                                }

                                // If the selection did not supply both flags, the group is scanned
                                // in order, keeping whatever the selection already found.
                                if (wirePullStartId == ElementId.InvalidElementId || masterConduitId == ElementId.InvalidElementId)
                                {
                                    foreach (var element in runConduitAndFittingList)
                                    {
                                        if (conduitAndFittingList.Any(x => x.Id == element.Id))
                                        {
                                            var wirePullStartParameter = ParameterHelper.LookupParameter(element, WirePullDefinition.WirePullStartParameterName);
                                            if (wirePullStartId == ElementId.InvalidElementId && wirePullStartParameter != null && wirePullStartParameter.HasValue && ParameterHelper.GetParameterValue(wirePullStartParameter) == "1")
                                            {
                                                wirePullStartId = element.Id;
                                            }
                                            var masterConduitParameter = ParameterHelper.LookupParameter(element, WirePullDefinition.MasterConduitParameterName);
                                            if (masterConduitId == ElementId.InvalidElementId && masterConduitParameter != null && masterConduitParameter.HasValue && ParameterHelper.GetParameterValue(masterConduitParameter) == "1")
                                            {
                                                masterConduitId = element.Id;
                                            }
                                        }
                                        if (wirePullStartId != ElementId.InvalidElementId && masterConduitId != ElementId.InvalidElementId)
                                        {
                                            break;
                                        }
                                    }
                                }

                                // Once a start or a master is known, the '1' flag is set to '0' on
                                // every other group member, so that one element is left as the
                                // only holder. Example: X and Y both have the start flag and X was
                                // selected, so Y is queued to '0'.
                                if (wirePullStartId != ElementId.InvalidElementId || masterConduitId != ElementId.InvalidElementId)
                                {
                                    foreach (var element in runConduitAndFittingList)
                                    {
                                        // Only flags that have a value and read '1' are cleared;
                                        // elements without the flag parameter are left alone.
                                        if (wirePullStartId != ElementId.InvalidElementId && element.Id != wirePullStartId)
                                        {
                                            Autodesk.Revit.DB.Parameter wirePullStartParameter = ParameterHelper.LookupParameter(element, WirePullDefinition.WirePullStartParameterName);
                                            if (wirePullStartParameter != null && wirePullStartParameter.HasValue && ParameterHelper.GetParameterValue(wirePullStartParameter) == "1")
                                            {
                                                try
                                                {
                                                    parameterUpdateManager.AddUpdateData(element, wirePullStartParameter, "0");
                                                }
                                                catch (Exception sex)
                                                {
                                                    LogManager.Logger.InfoFormat("Could not set parameter value {0}: {1}", new object[] { "0", sex.Message });
                                                }
                                            }
                                        }
                                        if (masterConduitId != ElementId.InvalidElementId && element.Id != masterConduitId)
                                        {
                                            var masterConduitParameter = ParameterHelper.LookupParameter(element, WirePullDefinition.MasterConduitParameterName);
                                            if (masterConduitParameter != null && masterConduitParameter.HasValue && ParameterHelper.GetParameterValue(masterConduitParameter) == "1")
                                            {
                                                try
                                                {
                                                    parameterUpdateManager.AddUpdateData(element, masterConduitParameter, "0");
                                                }
                                                catch (Exception sex)
                                                {
                                                    LogManager.Logger.InfoFormat("Could not set parameter value {0}: {1}", new object[] { "0", sex.Message });
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Applies every queued write for all groups through the failure handler. The
                // returned status decides between commit and rollback.
                ElementParameterUpdateManager.ParameterUpdateResult result = parameterUpdateManager.ExecuteElementUpdates(doc, failureHandler);
                // When some updates fail, the user chooses: Yes commits what succeeded, and any
                // other answer rolls back the whole transaction, including the writes that
                // succeeded.
                if (result.Result == ElementParameterUpdateManager.ParameterUpdateResult.UpdateResult.SucceededWithErrors)
                {
                    List<string> formattedFailures = new List<string>();
                    foreach (Element element in result.WorksharingElementFailures)
                    {
                        // Each failure is listed as its id, name and category joined by colons.
                        formattedFailures.Add(element.Id.ToString() + ":" + element.Name + ":" + element.Category.Name);
                    }

                    WireWorksMessageBox messageBox = new WireWorksMessageBox(
                        "WireWorks Parameter Update Manager",
                        "The following items were not updated due to worksharing conflicts:",
                        formattedFailures,
                        true,
                        "Click yes to continue partially updated, or click no to rollback changes");

                    messageBox.ShowDialog();
                    if (messageBox.Result == System.Windows.MessageBoxResult.Yes)
                    {
                        txn.Commit();
                    }
                    else
                    {
                        txn.RollBack();
                    }
                }
                else if (result.Result == ElementParameterUpdateManager.ParameterUpdateResult.UpdateResult.Failed)
                {
                    // On outright failure the user is warned and every queued change is rolled
                    // back.
                    System.Windows.MessageBox.Show(
                        "The current operation failed while updating parameters. All changes are being rolled back. Please try the command again",
                        "Failed to Update Parameters",
                        System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Warning);
                    txn.RollBack();
                }
                else
                {
                    // Any other status commits the transaction.
                    txn.Commit();
                }
            }

            // Returned whether the transaction was committed or rolled back, so callers get the
            // grouped elements even when nothing was written.
            return resultElements;
        }

        /// <summary>
        /// Finds the conduits and fittings whose shared master conduit parameter, identified by its
        /// GUID, reads '1', and maps each one to every element reachable through its connections.
        /// Returns an empty dictionary when ApplyMasterConduit is off or no element carries the
        /// flag.
        /// </summary>
        private Dictionary<ElementId, List<ElementId>> ProcessWirePullMasterList(List<Element> conduitList, List<Element> conduitFittingList)
        {
            List<Element> masterConduitAndFittingList = new List<Element>();
            Dictionary<ElementId, List<ElementId>> masterLookupList = new Dictionary<ElementId, List<ElementId>>();
            if (WorksApplication.SettingsViewModel.GlobalSettings.ApplyMasterConduit)
            {
                foreach (Element element in conduitList)
                {
                    foreach (Autodesk.Revit.DB.Parameter parameter in ParameterHelper.LookupParameters(element, WirePullDefinition.MasterConduitParameterName))
                    {
                        // Only the first parameter with the matching name and GUID is read for
                        // each element. A parameter with the same name but another GUID, or no
                        // GUID, is ignored.
                        if (parameter.IsShared && parameter.GUID == WirePullDefinition.MasterConduitParameterGuid)
                        {
                            if (ParameterHelper.GetParameterValue(parameter) == "1")
                            {
                                masterConduitAndFittingList.Add(element);
                                AddToMasterLookupList(element, masterLookupList);
                            }
                            break;
                        }
                    }
                }
                foreach (Element element in conduitFittingList)
                {
                    foreach (Autodesk.Revit.DB.Parameter parameter in ParameterHelper.LookupParameters(element, WirePullDefinition.MasterConduitParameterName))
                    {
                        if (parameter.IsShared && parameter.GUID == WirePullDefinition.MasterConduitParameterGuid)
                        {
                            if (ParameterHelper.GetParameterValue(parameter) == "1")
                            {
                                masterConduitAndFittingList.Add(element);
                                AddToMasterLookupList(element, masterLookupList);
                            }
                            break;
                        }
                    }
                }
            }
            return masterLookupList;
        }

        /// <summary>
        /// Depth-first walk over runs joined by couplings. Each run id is appended to
        /// connectedRunIds before its fittings are examined, which marks it as visited and stops
        /// cycles; the start run is always the first entry. Each call scans every conduit fitting
        /// in the document, so the cost grows with the number of connected runs.
        /// </summary>
        private void GetConnectedConduitRuns(Autodesk.Revit.DB.Document doc, Autodesk.Revit.DB.Electrical.ConduitRun conduitRun, ref List<ElementId> connectedRunIds)
        {
            if (conduitRun != null)
            {
                connectedRunIds.Add(conduitRun.Id);

                // Get all fittings that belong to this run...
                foreach (var element in new FilteredElementCollector(doc)
                            .OfClass(typeof(Autodesk.Revit.DB.FamilyInstance))
                            .OfCategory(BuiltInCategory.OST_ConduitFitting)
                            .Where(x => ElementIdToRunIdsCache.GetConduitRunIds(x).Contains(conduitRun.Id)))
                {
                    FamilyInstance familyInstance = element as FamilyInstance;
                    // A fitting counts as a coupling only if its family name contains COUPLING,
                    // compared through ToUpper, and it has a connector manager.
                    if (familyInstance != null
                        && familyInstance.Symbol != null
                        && familyInstance.Symbol.Family != null
                        && familyInstance.Symbol.Family.Name.ToUpper().Contains("COUPLING")
                        && familyInstance.MEPModel != null
                        && familyInstance.MEPModel.ConnectorManager != null)
                    {
                        foreach (Connector connector in familyInstance.MEPModel.ConnectorManager.Connectors)
                        {
                            // Neighboring runs are found through conduits attached to the
                            // coupling's connectors; other owners, such as fittings, lead nowhere
                            // here.
                            foreach (Connector refConnector in connector.AllRefs)
                            {
                                if (refConnector.Owner is Autodesk.Revit.DB.Electrical.Conduit)
                                {
                                    ElementId connectedRunId = (refConnector.Owner as Autodesk.Revit.DB.Electrical.Conduit).RunId;
                                    // Conduits without a run and runs already visited are not
                                    // followed, and the id must resolve to a valid ConduitRun
                                    // before the walk recurses.
                                    if (connectedRunId != ElementId.InvalidElementId && !connectedRunIds.Contains(connectedRunId))
                                    {
                                        Autodesk.Revit.DB.Electrical.ConduitRun connectedRun = doc.GetElement(connectedRunId) as Autodesk.Revit.DB.Electrical.ConduitRun;
                                        if (connectedRun != null && connectedRun.IsValidObject)
                                        {
                                            GetConnectedConduitRuns(doc, connectedRun, ref connectedRunIds);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Starts a connection walk from each connector of a master conduit or fitting.
        /// connectorsProcessed is shared by all of the master's connectors, so an element reached
        /// from two sides is walked once. Other element types, and fittings without an MEP model,
        /// add nothing.
        /// </summary>
        private void AddToMasterLookupList(Autodesk.Revit.DB.Element element, Dictionary<ElementId, List<ElementId>> masterLookupList)
        {
            ConnectorManager cm = null;
            if (element is Autodesk.Revit.DB.Electrical.Conduit)
            {
                cm = (element as Autodesk.Revit.DB.Electrical.Conduit).ConnectorManager;
            }
            else if (element is Autodesk.Revit.DB.FamilyInstance)
            {
                if ((element as Autodesk.Revit.DB.FamilyInstance).MEPModel != null)
                {
                    cm = (element as Autodesk.Revit.DB.FamilyInstance).MEPModel.ConnectorManager;
                }
            }
            if (cm != null)
            {
                List<string> connectorsProcessed = new List<string>();
                foreach (Connector connector in cm.Connectors)
                {
                    TraverseConnectionAndAddToMasterLookupList(element, connector, masterLookupList, ref connectorsProcessed);
                }
            }
        }

        /// <summary>
        /// Recursive flood fill through connected connectors. Each connector is keyed by its owner
        /// id and origin, so it is handled once per master; two connectors of one owner at the same
        /// origin share a key. Every owner other than the master is added once to the master's
        /// list. Then all connectors of that owner and every connector this one refers to are
        /// followed, so the list covers the whole connected network, not just the master's run.
        /// </summary>
        private void TraverseConnectionAndAddToMasterLookupList(Autodesk.Revit.DB.Element master, Autodesk.Revit.DB.Connector connector, Dictionary<ElementId, List<ElementId>> masterLookupList, ref List<string> connectorsProcessed)
        {
            // An unconnected connector ends the walk at that point.
            if (connector.IsConnected && !connectorsProcessed.Contains(connector.Owner.Id.ToString() + "_" + connector.Origin.ToString()))
            {
                connectorsProcessed.Add(connector.Owner.Id.ToString() + "_" + connector.Origin.ToString());
                // For the master itself nothing is recorded and its other connectors are not
                // walked again from here; only its references are followed.
                if (connector.Owner.Id != master.Id)
                {
                    if (masterLookupList.ContainsKey(master.Id))
                    {
                        if (!masterLookupList[master.Id].Contains(connector.Owner.Id))
                        {
                            masterLookupList[master.Id].Add(connector.Owner.Id);
                        }
                    }
                    else
                    {
                        // The first owner reached creates the master's entry.
                        masterLookupList[master.Id] = new List<ElementId>() { connector.Owner.Id };
                    }

                    // Owners that are neither conduits nor MEP family instances are recorded, but
                    // the walk does not go on through their own connectors.
                    ConnectorManager cm = null;
                    if (connector.Owner is Autodesk.Revit.DB.Electrical.Conduit)
                    {
                        cm = (connector.Owner as Autodesk.Revit.DB.Electrical.Conduit).ConnectorManager;
                    }
                    else if (connector.Owner is Autodesk.Revit.DB.FamilyInstance)
                    {
                        if ((connector.Owner as Autodesk.Revit.DB.FamilyInstance).MEPModel != null)
                        {
                            cm = (connector.Owner as Autodesk.Revit.DB.FamilyInstance).MEPModel.ConnectorManager;
                        }
                    }
                    if (cm != null)
                    {
                        foreach (Connector curConnector in cm.Connectors)
                        {
                            TraverseConnectionAndAddToMasterLookupList(master, curConnector, masterLookupList, ref connectorsProcessed);
                        }
                    }
                }

                // References are followed for the master's connectors as well, which is how the
                // walk leaves the master.
                foreach (Connector refConnector in connector.AllRefs)
                {
                    TraverseConnectionAndAddToMasterLookupList(master, refConnector, masterLookupList, ref connectorsProcessed);
                }
            }
        }

        /// <summary>
        /// Maps conduits to their distinct runs in the order first seen. Non-conduit elements are
        /// ignored, and a run id that does not resolve to an element is skipped.
        /// </summary>
        private List<Element> GetConduitRunListFromConduitList(Autodesk.Revit.DB.Document document, List<Element> conduitList)
        {
            List<Element> conduitRunList = new List<Element>();
            foreach (Element element in conduitList)
            {
                Autodesk.Revit.DB.Electrical.Conduit conduit = element as Autodesk.Revit.DB.Electrical.Conduit;
                if (conduit != null)
                {
                    // The linear search keeps each run only once, at a cost that grows with both
                    // the number of conduits and the number of runs found.
                    if (conduitRunList.FirstOrDefault(x => x.Id == conduit.RunId) == null)
                    {
                        Element run = document.GetElement(conduit.RunId);
                        if (run != null)
                        {
                            conduitRunList.Add(run);
                        }
                    }
                }
            }
            return conduitRunList;
        }
    }
}
