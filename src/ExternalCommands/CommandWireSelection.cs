/*
 * Lets the user assign wire data to selected conduit parts. It filters the current selection to
 * conduit elements, then expands it through the conduit helper into components, fittings, runs
 * and, when the flex-pipe setting is on, flex pieces. It ensures wire project parameters exist in
 * one transaction, then shows the wire dialog inside a second transaction whose commit or rollback
 * follows the parameter update result. The Revit entry point and the internal overload both funnel
 * into DoExecute.
 */
using System.Collections.Generic;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Filters;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.ParameterDefinitions;
using Calrerel.Stratus.Works.Revit.UserInterface.Views.WirePull;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    /// <summary>
    /// This attribute applies to the class below despite the blank line and doc comment between
    /// them; in manual mode each edit in DoExecute opens its own transaction.
    /// </summary>
    [Transaction(TransactionMode.Manual)]

    /// <summary>
    /// Application entrance for the external command
    /// </summary>
    public class CommandWireSelection : IExternalCommand
    {
        /// <summary>
        /// REVIT API - Called to execute the command from the Revit interface
        /// </summary>
        /// <param name="revit"></param>
        /// <param name="message"></param>
        /// <param name="elements"></param>
        /// <returns></returns>
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            // Succeeded is returned even when DoExecute exits early on a failed license check or
            // empty selection, since DoExecute reports through message boxes, not a return value.
            DoExecute(revit.Application.ActiveUIDocument);
            return Result.Succeeded;
        }

        /// <summary>
        /// Async Command - Called to execute the command outside of the Revit context
        /// </summary>
        /// <param name="uidoc"></param>
        internal void Execute(UIDocument uidoc)
        {
            DoExecute(uidoc);
        }

        //Workhorse method for the class
        private void DoExecute(UIDocument uidoc)
        {
            //Check Licensing
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed(true))
            {
                return;
            }

            //Setup local memory
            var conduits = new List<Element>();
            // ids holds only the selected elements the filter accepts and is the seed list passed
            // to the helper below.
            var ids = new List<ElementId>();

            //Get the elements and preprocess them for use
            if (uidoc != null && uidoc.Selection != null)
            {
                //Check Filters
                var filter = new ConduitFilter(true, true, WorksApplication.SettingsViewModel.GlobalSettings.CategoryFlexPipe);
                foreach (ElementId id in uidoc.Selection.GetElementIds())
                {
                    var e = uidoc.Document.GetElement(id);
                    if (filter.AllowElement(e)) ids.Add(id);
                }

                //Get Review Elements
                List<Element> comp, fitts, runs, flex;
                // The helper returns four lists through out parameters; three are always merged
                // into conduits, while flex is added only under the flex-pipe setting.
                ConduitHelper.Instance.GetAllConduitsFittingsAndRunsFor(uidoc.Document, ids,
                    out comp, out fitts, out runs, out flex);

                //Add from review
                conduits.AddRange(comp);
                conduits.AddRange(fitts);
                conduits.AddRange(runs);

                //If flex, add from review
                if (WorksApplication.SettingsViewModel.GlobalSettings.CategoryFlexPipe)
                {
                    conduits.AddRange(flex);
                }
            }

            //Setup Project Data
            try
            {
                // Parameter setup runs before the empty-selection check, so it happens even when
                // nothing usable is selected; it commits only when the creator returns true.
                using (Transaction t = new Transaction(uidoc?.Document, ApplicationData.APPNAME + " " + "Create Wire Project Parameters"))
                {
                    t.Start();
                    if (WirePullDefinition.CreateConduitPullProjectParametersAndFilters(uidoc?.Document))
                        t.Commit();
                    else
                        t.RollBack();
                }
            }
            catch (System.Exception e)
            {
                // A failure here is logged and shown, but the command continues to the selection
                // check and the dialog.
                LogManager.Logger.Error(e, "There was a problem creating wire project parameters.");
                System.Windows.MessageBox.Show(
                    "There was a problem creating wire project parameters.\n\n" + e.ToString(),
                    ApplicationData.APPNAME);
            }

            // conduits is empty when there was no UI document or selection, or when the merged
            // helper lists came back empty; the user then gets this prompt and no dialog.
            if (conduits.Count == 0)
            {
                System.Windows.MessageBox.Show("Please select one or more conduit parts first.",
                    ApplicationData.APPNAME);
                return;
            }

            //Load the Wire Dialog
            try
            {
                using (Transaction t = new Transaction(uidoc?.Document, ApplicationData.APPNAME + " " + "Wire Selection"))
                {
                    // The preprocessor is attached before Start so it covers failures raised while
                    // the transaction is open; the same object is passed to the dialog and the
                    // update manager.
                    var warningsPreprocessor = WorkSharingFailuresPreprocessor.ApplyToTransaction(t);
                    t.Start();
                    WireDialog diag = new WireDialog(uidoc?.Document, conduits, warningsPreprocessor);
                    WindowOwnerHelper.SetOwnerToApplicationWindow(diag);
                    // A cancelled or closed dialog yields false or null; then neither Commit nor
                    // RollBack is called, and the using block disposes the started transaction,
                    // which Revit rolls back.
                    if (diag.ShowDialog().GetValueOrDefault())
                    {

                        // Pending parameter updates are applied inside the open transaction, and
                        // the result's status selects one of the three paths below.
                        ElementParameterUpdateManager.ParameterUpdateResult result =
                                ElementParameterUpdateManager.Instance.ExecuteElementUpdates(uidoc?.Document, warningsPreprocessor);

                        if (result.Result ==
                            ElementParameterUpdateManager.ParameterUpdateResult.UpdateResult.SucceededWithErrors)
                        {
                            List<string> failureIdsDisplay = new List<string>();
                            foreach (Element element in result.WorksharingElementFailures)
                            {
                                // Each element skipped for a worksharing conflict is listed as its
                                // id, name and category joined by colons.
                                failureIdsDisplay.Add(element.Id + ":" + element.Name + ":" +
                                                      element.Category);
                            }

                            WireWorksMessageBox messageBox = new WireWorksMessageBox(
                                "WireWorks Parameter Update Manager", "The following items were not updated due to worksharing conflicts:",
                                failureIdsDisplay, true, "Click yes to continue partially updated, or click no to rollback changes");

                            messageBox.ShowDialog();

                            // Yes keeps the partial update by committing; any other answer rolls
                            // back the whole transaction, including the elements that did update.
                            if (messageBox.Result == MessageBoxResult.Yes)
                            {
                                t.Commit();
                            }
                            else
                            {
                                t.RollBack();
                            }
                        }
                        else if (result.Result ==
                                 ElementParameterUpdateManager.ParameterUpdateResult.UpdateResult.Failed)
                        {
                            MessageBox.Show("The current operation failed while updating parameters. All changes are being rolled back. Please try the command again", "Failed to Update Parameters", MessageBoxButton.OK, MessageBoxImage.Warning);
                            t.RollBack();
                        }
                        else
                        {
                            // Any other status, including plain success, commits the changes.
                            t.Commit();
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                // Exceptions from the dialog or the update step land here, and the using block
                // disposes whatever transaction state remains.
                LogManager.Logger.Error(e, "There was a problem loading the wire selection dialog.");
                System.Windows.MessageBox.Show("There was a problem loading the wire selection dialog.\n\n" + e.ToString(), ApplicationData.APPNAME);
            }
        }
    }
}
