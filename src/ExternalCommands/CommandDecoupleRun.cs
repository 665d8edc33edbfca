/*
 * After the license check, logs the start and looks up the project standard for the active
 * document. It then hands the stored UIApplication to ConduitSplitController.DecoupleRunCommand,
 * submits an analytics event and returns Succeeded.
 */
namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;
    using Calrerel.Stratus.Works.Revit.Application;
    using Calrerel.Stratus.Works.Revit.Constants;
    using Calrerel.Stratus.Works.Revit.Controllers;
    using Calrerel.Stratus.Works.Revit.Helpers;
    using Calrerel.Stratus.Works.Revit.Logging;
    using System.Windows;

    [Transaction(TransactionMode.Manual)]
    public class CommandDecoupleRun : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            //Setup License
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed(true))
                return Result.Cancelled;

            LogManager.Logger.Info("Decouple Run Ribbon Command Started.");

            // The document and UIApplication come from application-wide state rather than
            // commandData. Analytics are sent only if DecoupleRunCommand returns without throwing.
            Utilities.GetProjectStandard(WorksApplication.ActiveRevitDocument);
            ConduitSplitController.DecoupleRunCommand(WorksApplication.SettingsViewModel.RevitDependentSettings.RevitUIApplication);
            AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Ribbon Commands", "Decouple Run");

            return Result.Succeeded;
        }
    }
}
