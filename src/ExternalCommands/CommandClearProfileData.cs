/*
 * Removes the SettingsProfileData entity stored on the document's ProjectInformation element, then
 * replaces the in-memory settings view model with a new default one. A new RevitDependentSettings
 * is also built from the UI-controlled application. The deletion runs inside its own transaction
 * because it changes the document. The in-memory reset happens after Commit, so the application's
 * current settings no longer reflect the deleted profile.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Data;
using Calrerel.Stratus.Works.Revit.DocumentManager;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Logging;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.UserInterface.Views;


namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    [Transaction(TransactionMode.Manual)]
    public class CommandClearProfileData : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (WorksApplication.LicenseManager.CheckApplicationIsLicensed(true) == false)
            {
                return Result.Cancelled;
            }
            using (var trans = new Transaction(commandData.Application.ActiveUIDocument.Document, "Clear Profile Data"))
            {
                trans.Start();

                // Deleting the entity removes the stored profile from ProjectInformation; the read
                // that follows runs before Commit, inside the same transaction.
                commandData.Application.ActiveUIDocument.Document.ProjectInformation.DeleteEntity<SettingsProfileData>();
                var settingsProfileData = commandData.Application.ActiveUIDocument.Document.ProjectInformation.GetEntity<SettingsProfileData>();
                trans.Commit();
            }

            // The new view model is created first, and its RevitDependentSettings is then replaced
            // with one built from the UI-controlled application.
            WorksApplication.SettingsViewModel = new UserInterface.ViewModels.SettingsViewModel();
            WorksApplication.SettingsViewModel.RevitDependentSettings = new RevitDependentSettings(WorksApplication.UIControlledApplication);

            return Result.Succeeded;
        }
    }
}
