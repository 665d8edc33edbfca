/*
 * Ribbon command that returns Failed when unlicensed. Otherwise it stores the application and
 * documents in static fields, runs the project-standard step, calls the conduit split controller's
 * split-to-fitting routine and submits an analytics event.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Controllers;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Logging;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    [TransactionAttribute(TransactionMode.Manual)]
    public class CommandSplitToFitting : IExternalCommand
    {
        internal static UIApplication uiApp;
        internal static UIDocument uiDoc;
        internal static Document doc;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // check the license state
            // if it's not licensed - do not allow access
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed(true))
            {
                // The method leaves before touching the static fields, the log or analytics, so an
                // unlicensed click has no side effects here.
                return Result.Failed;
            }

            uiApp = commandData.Application;
            uiDoc = uiApp.ActiveUIDocument;
            doc = uiDoc.Document;

            // Log the command start in the Logger
            LogManager.Logger.Info("Split To Fitting Ribbon Command Started.");

            Utilities.GetProjectStandard(doc);

            ConduitSplitController.SplitToFittingCommand(uiApp);

            //submit the web analytics
            AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Ribbon Commands",
                "Split To Fitting");

            // Succeeded is returned unconditionally once the controller and analytics calls
            // return.
            return Result.Succeeded;
        }
    }
}
