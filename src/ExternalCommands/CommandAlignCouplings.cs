/*
 * Revit ribbon command that checks the license, stores the current application, UI document and
 * document in static fields, loads the project standard, runs the coupling alignment through
 * ConduitSplitController and then submits an analytics event.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Controllers;
using Calrerel.Stratus.Works.Revit.Logging;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
	/// <summary>
	/// Manual mode means Revit opens no transaction for this command, so any model change must
	/// happen inside transactions the called code opens itself.
	/// </summary>
	[Transaction(TransactionMode.Manual)]
	public class CommandAlignCouplings : IExternalCommand
	{
		internal static UIApplication uiApp;
		internal static UIDocument uiDoc;
		internal static Document doc;

		public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
		{
			// A failed license check returns Cancelled before the static fields are assigned, so
			// they keep the values from the previous run.
			if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed(true))
			{
				return Result.Cancelled;
			}

			uiApp = commandData.Application;
			uiDoc = uiApp.ActiveUIDocument;
			doc = uiDoc.Document;

			LogManager.Logger.Info("Align Couplings Ribbon Command Started.");

			Utilities.GetProjectStandard(doc);
			ConduitSplitController.AlignCouplingsCommand(uiApp);
			AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Ribbon Commands", "Align Couplings");

			// Succeeded is returned whatever the alignment did, since the controller call hands
			// back no status here.
			return Result.Succeeded;
		}
	}
}
