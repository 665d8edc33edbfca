/*
 * After the license check, opens InWallDeviceDialog for the active document as a modal window
 * owned by the Revit main window, and returns Succeeded however the dialog is closed.
 */
namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.Exceptions;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using Calrerel.Stratus.Works.Revit.Application;
    using Calrerel.Stratus.Works.Revit.Filters;
    using Calrerel.Stratus.Works.Revit.Helpers;
    using Calrerel.Stratus.Works.Revit.UserInterface.Views;

    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CommandCreateAndLoadDeviceType : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            //Setup License
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed(true))
                return Result.Cancelled;

            InWallDeviceDialog inWallDevice = new InWallDeviceDialog(commandData.Application.ActiveUIDocument.Document);
            // The owner has to be set before ShowDialog, which keeps the modal window above Revit
            // and tied to it.
            WindowOwnerHelper.SetOwnerToApplicationWindow(inWallDevice);

            inWallDevice.ShowDialog();

            return Result.Succeeded;
        }
    }
}
