/*
 * Ribbon command that shows the dockable Revit tools pane once the license check passes. The pane
 * is found by the GUID exposed by the tools dialog, and nothing in the model is read or changed.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.UserInterface.Views;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CommandRevitTools : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed(true)) return Autodesk.Revit.UI.Result.Cancelled;

            var app = commandData.Application;
            var dockableId = new DockablePaneId(RevitToolsDialog.DockableRevitToolsDialogGuid);
            var pane = app.GetDockablePane(dockableId);
            pane.Show();

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
