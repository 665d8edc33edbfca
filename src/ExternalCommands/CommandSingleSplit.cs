using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Controllers;
using Calrerel.Stratus.Works.Revit.Logging;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    /// <summary>
    /// Defines the <see cref="CommandSingleSplit" />
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandSingleSplit : IExternalCommand
    {
        /// <summary>
        /// Defines the uiApp
        /// </summary>
        internal static UIApplication uiApp;

        /// <summary>
        /// Defines the uiDoc
        /// </summary>
        internal static UIDocument uiDoc;

        /// <summary>
        /// Defines the doc
        /// </summary>
        internal static Document doc;

        /// <summary>
        /// The Execute
        /// </summary>
        /// <param name="commandData">The commandData<see cref="ExternalCommandData"/></param>
        /// <param name="message">The message<see cref="string"/></param>
        /// <param name="elements">The elements<see cref="ElementSet"/></param>
        /// <returns>The <see cref="Result"/></returns>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed())
            {
                return Result.Cancelled;
            }

            // Document handles are kept in static fields so other code can reach them after the
            // command returns.
            uiApp = commandData.Application;
            uiDoc = uiApp.ActiveUIDocument;
            // This assumes an open document; with no active UI document this line throws.
            doc = uiDoc.Document;

            LogManager.Logger.Info("Single Split Ribbon Command Started.");

            // The project standard result is discarded; the call is made for its side effects
            // only.
            _ = Helpers.Utilities.GetProjectStandard(doc);

            #region call method

            ConduitSplitController.SingleSplitCommand(uiApp);

            #endregion

            // Analytics are sent after the split returns; an exception from the split skips them.
            AnalyticsController.SubmitWebAnalytics(Constants.ApplicationData.APPNAME, "Ribbon Commands", "Single Split");
            return Result.Succeeded;
        }
    }
}
