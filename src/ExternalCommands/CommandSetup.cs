/*
 * Runs the setup dialog for the active document. Execute and ManualExecute both check the licence
 * and that the Revit application, active document and active UI document are present.
 * ManualExecute then makes sure document data is set, copies report templates to a shared folder,
 * stores the project standard, caches bend offsets, and shows SetupDialog modally. Only an OK from
 * the dialog reloads the wire databases. The dialog is kept on the Revit-dependent settings, so
 * other code can reach it after the call.
 */
using System.IO;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Controllers;
using Calrerel.Stratus.Works.Revit.Data;
using Calrerel.Stratus.Works.Revit.DocumentManager;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Results;
using Calrerel.Stratus.Works.Revit.UserInterface.Views;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    /// <summary>
    /// Defines the <see cref="CommandSetup" />
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CommandSetup : IExternalCommand
    {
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
                // Execute makes the same checks that ManualExecute makes, so that it can report
                // Cancelled to Revit instead of just returning.
                return Result.Cancelled;
            }
            //
            //if we don't have all the data we need, we can't do anything
            if ((WorksApplication.SettingsViewModel.RevitDependentSettings.RevitApplication == null) || (WorksApplication.ActiveRevitDocument == null) || (WorksApplication.SettingsViewModel.RevitDependentSettings.RevitUIApplication.ActiveUIDocument == null))
            {
                _ = MessageBox.Show("Invalid input for setup command.", ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Error);
                return Result.Cancelled;
            }

            // ManualExecute is public so the same flow can be started without ExternalCommandData.
            ManualExecute();

            return Result.Succeeded;
        }

        /// <summary>
        /// The ManualExecute
        /// </summary>
        public void ManualExecute()
        {
            // Checked again here because callers may invoke ManualExecute directly and skip
            // Execute.
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed())
            {
                return;
            }

            if ((WorksApplication.SettingsViewModel.RevitDependentSettings.RevitApplication == null) || (WorksApplication.ActiveRevitDocument == null) || (WorksApplication.SettingsViewModel.RevitDependentSettings.RevitUIApplication.ActiveUIDocument == null))
            {
                _ = MessageBox.Show("Invalid input for setup command.", ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            //try to ensure current document data is set
            DocumentDataManager documentDataManager = DocumentDataManager.Instance;
            // Only set when nothing is current yet; an existing CurrentDocumentData is not
            // replaced.
            if (documentDataManager.CurrentDocumentData == null)
            {
                documentDataManager.SetCurrentDocument(WorksApplication.ActiveRevitDocument, true);
            }

            // Template extraction and the project-standard lookup share one try, so a file error
            // while extracting also skips saving the standard; the error is only logged and setup
            // goes on.
            try
            {
                ExtractPanelExportTemplates();
                MethodResult<string> result = Utilities.GetProjectStandard(WorksApplication.ActiveRevitDocument);
                // On any status other than Success, the previously stored ProjStandard stays
                // unchanged.
                if (result.Status == Enums.MethodResultStatus.Success)
                {
                    //save project standard
                    WorksApplication.SettingsViewModel.GlobalSettings.ProjStandard = result.Value;
                }
            }
            catch (System.Exception exception)
            {
                LogManager.Logger.Error(exception, "");
            }

            #region cache bend offset data
            // Runs outside the try, so an exception here is not caught by this method.
            ConduitRunDataController.GetBendOffsets(WorksApplication.SettingsViewModel.RevitDependentSettings.RevitUIApplication);
            #endregion

            WorksApplication.SettingsViewModel.RevitDependentSettings.SetupDialog = new SetupDialog(WorksApplication.ActiveRevitDocument);
            WorksApplication.SettingsViewModel.RevitDependentSettings.SetupDialog.ShowDialog();
            // Cancelling or closing the dialog leaves the loaded wire databases as they were.
            if (WorksApplication.SettingsViewModel.RevitDependentSettings.SetupDialog.ClickedOK)
            {
                //force Reload of the database files to ensure we have the latest
                WireDatabaseLoader.LoadWireDatabases();
            }
        }

        // Method to create and extract file from embedded resource
        internal static void ExtractPanelExportTemplates()
        {
            // Get resource folder path and create folder if it does not exist
            string resourceFolder = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), ApplicationData.COMPANYNAME, ApplicationData.APPNAME, "Reporting");
            // The reporting folder lives under the machine-wide application data path, inside
            // folders named by the company and application constants.
            if (!Directory.Exists(resourceFolder))
            {
                _ = Directory.CreateDirectory(resourceFolder);
            }

            // Write out each report
            string resourceFilePath = Path.Combine(resourceFolder, "VALRELIO Insert-42.xlsx");
            // Each template is written only when missing, so a file that already exists, including
            // one a user has edited, is never overwritten; an updated template reaches disk only
            // after the old file is removed.
            if (!File.Exists(resourceFilePath))
            {
                File.WriteAllBytes(resourceFilePath, EmbeddedResource.GetReportBytes("VALRELIO Insert-42.xlsx"));
            }

            resourceFilePath = Path.Combine(resourceFolder, "VALRELIO Schedule-42 1-Phase.xlsx");
            if (!File.Exists(resourceFilePath))
            {
                File.WriteAllBytes(resourceFilePath, EmbeddedResource.GetReportBytes("VALRELIO Schedule-42 1-Phase.xlsx"));
            }

            resourceFilePath = Path.Combine(resourceFolder, "VALRELIO Schedule-42 2-Phase.xlsx");
            if (!File.Exists(resourceFilePath))
            {
                File.WriteAllBytes(resourceFilePath, EmbeddedResource.GetReportBytes("VALRELIO Schedule-42 2-Phase.xlsx"));
            }

            resourceFilePath = Path.Combine(resourceFolder, "VALRELIO Schedule-42 3-Phase.xlsx");
            if (!File.Exists(resourceFilePath))
            {
                File.WriteAllBytes(resourceFilePath, EmbeddedResource.GetReportBytes("VALRELIO Schedule-42 3-Phase.xlsx"));
            }

            resourceFilePath = Path.Combine(resourceFolder, "VALRELIO Switchboard-20.xlsx");
            if (!File.Exists(resourceFilePath))
            {
                // Five templates in all. Adding one means another exists-check and write with a
                // name that GetReportBytes can resolve.
                File.WriteAllBytes(resourceFilePath, EmbeddedResource.GetReportBytes("VALRELIO Switchboard-20.xlsx"));
            }
        }
    }
}
