/*
 * Two auto-numbering commands that Revit runs from the ribbon, each starting with a license check
 * and returning Cancelled if it fails. The first reads the active application and document, loads
 * the project standard for that document and then passes the application to AutoNumberController,
 * which does the numbering. It records an analytics event afterwards. The second loads the same
 * project standard and then shows frmAutoNumber modally over the Revit window. It returns
 * Cancelled unless the dialog closes with a true result. Both use manual transaction mode, so any
 * model changes rely on transactions opened by the code they call.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Controllers;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Logging;
using Calrerel.Stratus.Works.Revit.UserInterface.Views;
using System.Windows.Interop;
using System.Diagnostics;
using System.Windows;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    [Transaction(TransactionMode.Manual)]
    public class CommandAutoNumber : IExternalCommand
    {
        /// <summary>
        /// These are set fresh on every Execute call and are read nowhere else in this class.
        /// </summary>
        internal UIApplication uiApp;
        internal UIDocument uiDoc;
        internal Document doc;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (WorksApplication.LicenseManager.CheckApplicationIsLicensed(true) == false)
            {
                return Result.Cancelled;
            }

            uiApp = commandData.Application;
            uiDoc = uiApp.ActiveUIDocument;
            doc = uiDoc.Document;

            LogManager.Logger.Info("AutoNumber Dialog Opened.");

            // The project standard is loaded for this document before the controller runs.
            Utilities.GetProjectStandard(doc);
            AutoNumberController.AutoNumberCommand(uiApp);
            AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Ribbon Commands", "Autonumber Conduit Runs");

            return Result.Succeeded;
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class CommandAutoNumberSettingsDialog : IExternalCommand
    {
        /// <summary>
        /// These are static, so every instance shares them and each run overwrites the values from
        /// the previous run.
        /// </summary>
        internal static UIApplication uiApp;
        internal static UIDocument uiDoc;
        internal static Document doc;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (WorksApplication.LicenseManager.CheckApplicationIsLicensed(true) == false)
            {
                return Result.Cancelled;
            }

            uiApp = commandData.Application;
            uiDoc = uiApp.ActiveUIDocument;
            doc = uiDoc.Document;

            LogManager.Logger.Info("AutoNumber Dialog Opened.");

            Utilities.GetProjectStandard(doc);

            // The true argument is passed to frmAutoNumber's constructor; the using block disposes
            // the form once the dialog has closed.
            using (var ofrm = new frmAutoNumber(true))
            {
                var helper = new WindowInteropHelper(ofrm);
                // Setting the owner to Revit's main window handle keeps the modal WPF dialog in
                // front of Revit.
                helper.Owner = Process.GetCurrentProcess().MainWindowHandle;
                ofrm.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                ofrm.ShowDialog();
                if (!ofrm.DialogResult.Value)
                {
                    return Result.Cancelled;
                }
            }

            return Result.Succeeded;
        }
    }
}
