/*
 * Refreshes the pull calculator's project from the Revit model and shows its dockable pane. The
 * ribbon Execute refreshes from the whole model (no ids) and shows the pane; ExecuteOnElementIds
 * refreshes only the given changed parts and shows nothing. DoExecute chooses both steps from its
 * flags.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.DocumentManager;
using Calrerel.Stratus.Works.Revit.UserInterface.Views.WirePull;
using System.Collections.Generic;
using UI = Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Filters;
using Autodesk.Revit.UI.Selection;
using Calrerel.Stratus.Works.Revit.Constants;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    [Transaction(TransactionMode.Manual)]
    public class CommandPullCalculator : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            if (revit != null && revit.Application != null)
            {
                DoExecute(revit.Application, null, true, true);
            }
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        internal void ExecuteOnElementIds(UI.UIApplication app, List<ElementId> changedPartIds)
        {
            DoExecute(app, changedPartIds, false);
        }

        private void DoExecute(UI.UIApplication app, List<ElementId> changedPartIds = null, bool bShowResults = true, bool bIsCommand = false)
        {
            // Do nothing if not licensed...
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed(true)) return;

            // The refresh runs when ids are given, results are hidden, or the call is a command;
            // on the ribbon path ids are null and bShowResults is true, so bIsCommand being true
            // triggers it.
            if (((changedPartIds != null) || !bShowResults || bIsCommand)
                && (DocumentDataManager.Instance.CurrentDocumentData != null)
                && (DocumentDataManager.Instance.CurrentDocumentData.PullCalculator != null))
            {
                // The second argument is the inverse of bShowResults: false from the ribbon, true
                // from ExecuteOnElementIds.
                DocumentDataManager.Instance.CurrentDocumentData.PullCalculator.UpdateProjectFromRevitModel(changedPartIds, !bShowResults);
            }

            // if showresults is false then this command was called from a change event so we are done here instead of showing the dockable window...
            if (bShowResults)
            {
                // The pane is found by the GUID exposed by the pull calculator dialog.
                var dockableId = new DockablePaneId(PullCalculatorDialog.DockablePullCalculatorDialogGuid);
                var pane = app.GetDockablePane(dockableId);
                pane.Show();
            }
        }
    }
}
