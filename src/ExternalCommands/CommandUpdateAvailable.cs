/*
 * Ribbon command that, once licensed, stores the active application and documents in static fields
 * and opens an account web page through Process.Start. It changes nothing in the model and does no
 * logging or analytics.
 */
using System.Diagnostics;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Controllers;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Logging;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    [TransactionAttribute(TransactionMode.Manual)]
    public class CommandUpdateAvailable : IExternalCommand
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
                return Result.Failed;
            }

            uiApp = commandData.Application;
            uiDoc = uiApp.ActiveUIDocument;
            doc = uiDoc.Document;

            // The returned process object is discarded; a launch error would surface as an
            // exception thrown out of Execute.
            Process.Start("https://www.vendor.example/account");

            return Result.Succeeded;
        }
    }
}
