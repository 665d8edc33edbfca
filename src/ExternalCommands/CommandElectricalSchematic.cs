/*
 * Shows the electrical schematic dockable pane. The external-command entry point and an internal
 * entry taking a UIApplication both run the same license checks, then look up the pane by the GUID
 * held on ElectricalSchematicDialog and show it.
 */
namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
	using Autodesk.Revit.Attributes;
	using Autodesk.Revit.DB;
	using Autodesk.Revit.UI;
	using Autodesk.Revit.UI.Selection;
	using Calrerel.Stratus.Works.Revit.Application;
	using Calrerel.Stratus.Works.Revit.Constants;
	using Calrerel.Stratus.Works.Revit.UserInterface.Views;
	using System.Windows;

	[Transaction(TransactionMode.Manual)]
    public class CommandElectricalSchematic : IExternalCommand
    {
		public Result Execute
            (ExternalCommandData commandData,
            ref string message,
            ElementSet elements)
		{
			// With null commandData or Application nothing runs. Succeeded is returned in every
			// case, including a failed license check inside DoExecute.
			if (commandData != null && commandData.Application != null)
			{
				DoExecute(commandData.Application);
			}

			return Result.Succeeded;
		}

		// This method is not always called from IExternalCommand.Execute
		internal void Execute(UIApplication app)
		{
			DoExecute(app);
		}

 		// This method is not always called from IExternalCommand.Execute
		private void DoExecute(UIApplication app)
		{
			//Setup License
			if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed(true))
				return;

			// This second check shows an error box before returning; either failed check leaves
			// the pane hidden.
			if (!WorksApplication.LicenseManager.ApplicationIsLicensed)
			{
				MessageBox.Show("License not found.  Contact Fabrikam Software for assistance activating your software.  www.fabrikam.example",
					ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Error);
				return;
			}

			// GetDockablePane can find the pane only if it was registered with Revit under this
			// same GUID.
			DockablePaneId dpid = new DockablePaneId(ElectricalSchematicDialog.DockableElectricalSchematicDialogGuid);	

			DockablePane dockablePane = app.GetDockablePane(dpid);

            dockablePane.Show();
		}
    }
}
