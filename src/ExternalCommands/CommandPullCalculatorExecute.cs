/*
 * Ribbon command that asks the dockable pull calculator to run its calculation once the license
 * check passes. Any exception is logged and the command still reports Succeeded.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Application;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    [Transaction(TransactionMode.Manual)]
    public class CommandPullCalculatorExecute : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed(true)) return Autodesk.Revit.UI.Result.Cancelled;
            try
            {
                // If the pane reference is null, the resulting exception lands in the log instead
                // of a dialog.
                WorksApplication.DockablePullCalculator.RequestExecute();
            }
            catch (System.Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in CommandPullCalculatorExecute");
            }
            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
