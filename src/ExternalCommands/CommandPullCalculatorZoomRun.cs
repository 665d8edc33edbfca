/*
 * Ribbon command that hands the UI application to the dockable pull calculator's RequestZoomRun
 * once the license check passes. Exceptions are logged, never shown.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Application;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    [Transaction(TransactionMode.Manual)]
    public class CommandPullCalculatorZoomRun : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            // Only this license gate can return Cancelled; everything after it reports Succeeded,
            // even when the request throws.
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed(true)) return Autodesk.Revit.UI.Result.Cancelled;
            try
            {
                WorksApplication.DockablePullCalculator.RequestZoomRun(revit.Application);
            }
            catch (System.Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in CommandPullCalculatorZoomRun");
            }
            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
