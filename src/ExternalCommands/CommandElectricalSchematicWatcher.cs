/*
 * Checks whether the Excel feeder source document behind the current electrical schematic has been
 * written to disk since it was last loaded, and offers to rebuild the schematic from it. Revit can
 * run it as a ribbon command, and other code can call the internal Execute directly; both reach
 * DoExecute. DoExecute gates on the license, the foreground-process check and the presence of
 * feeder configurations before it touches the document data. The LastSavedDateTime stored on the
 * source document is the state that decides whether the prompt appears, and this class updates it
 * after each prompt.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.DocumentManager;
using Calrerel.Stratus.Works.Revit.Filters;
using Calrerel.Stratus.Works.Revit.Schedules.Feeder;
using System;
using System.IO;
using System.Linq;
using System.Windows;
using MessageBox = System.Windows.MessageBox;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    [Transaction(TransactionMode.Manual)]
    public class CommandElectricalSchematicWatcher : IExternalCommand
    {
        internal static DateTime LastExecuteTime = DateTime.Now;
        internal static readonly TimeSpan ExecutionInterval = TimeSpan.FromMilliseconds(1000);

        public Autodesk.Revit.UI.Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            // The check runs only when Revit supplies an application, and Succeeded is returned
            // either way, so the command never reports a failure to Revit.
            if (revit != null && revit.Application != null)
            {
                DoExecute();
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }


        /// <summary>
        /// Entry point for callers that have no ExternalCommandData; it runs the same check as the
        /// ribbon path.
        /// </summary>
        internal void Execute()
        {
            DoExecute();
        }

        private void DoExecute()
        {
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed(true)) return;
            if (!WorksApplication.SettingsViewModel.GlobalSettings.IsForegroundProcess()) return;
            if (!WorksApplication.LicenseManager.ApplicationIsLicensed) return;
            // With no feeder configurations in the global settings, the method returns without
            // looking at the document.
            if (WorksApplication.SettingsViewModel == null || WorksApplication.SettingsViewModel.GlobalSettings == null || 
                WorksApplication.SettingsViewModel.GlobalSettings.FeederConfigurations == null || WorksApplication.SettingsViewModel.GlobalSettings.FeederConfigurations.Count == 0)
            {
                return;
            }

            try
            {
                DocumentData currentDocData = DocumentDataManager.Instance.CurrentDocumentData;
                if (currentDocData.ElectricalSchematic.Project != null)
                {
                    // Only the first source document whose name ends in .xlsx is watched; ToUpper
                    // makes the extension test case-insensitive, and Name is then used as the file
                    // path.
                    var importedExcelDoc = currentDocData.ElectricalSchematic.Project.SourceDocuments.FirstOrDefault(x => x.Name.ToUpper().EndsWith(".XLSX"));
                    if (importedExcelDoc != null)
                    {
                        System.IO.FileInfo fi = new System.IO.FileInfo(importedExcelDoc.Name);
                        // The prompt appears only if the file still exists and its UTC write time
                        // is later than the stored time; e.g. stored time T and file written at T
                        // plus five minutes prompts, while a write before T does not.
                        if (fi.Exists && importedExcelDoc.LastSavedDateTime < fi.LastWriteTimeUtc)
                        {
                            var result = MessageBox.Show(string.Format("The feeder source document \"{0}\" has been updated since the last time it was loaded.\n\nWould you like to reload the file now?", fi.Name),
                                ApplicationData.APPNAME, MessageBoxButton.YesNo, MessageBoxImage.Question);

                            if (result == MessageBoxResult.Yes)
                            {
                                try
                                {
                                    // The configuration attached to the source document is passed
                                    // to ConstructFromExcelDocument; without it the user is told
                                    // to reload by hand.
                                    var feederConfiguration = importedExcelDoc.Configuration;
                                    if (feederConfiguration != null)
                                    {
                                        currentDocData.ElectricalSchematic.ConstructFromExcelDocument(feederConfiguration, importedExcelDoc.Name);
                                    }
                                    else
                                    {
                                        MessageBox.Show(string.Format("The import configuration could not be found on your system.\n\nPlease reload the document manually."),
                                            ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Reload errors are logged and shown here, so they do not
                                    // reach the outer handler.
                                    LogManager.Logger.Error(ex, "There was an error reloading the feeder source document.");
                                    MessageBox.Show(string.Format("There was an error reloading the feeder source document.\n\n{0}", ex.Message),
                                        ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Error);
                                }
                            }

                            // Stamped with the current UTC time whether the user chose Yes or No,
                            // or the reload failed, so the same change is not prompted for again;
                            // only a later write to the file raises the prompt again.
                            importedExcelDoc.LastSavedDateTime = DateTime.UtcNow;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures outside the reload are only logged, with no dialog.
                LogManager.Logger.Error(ex, "There was an error checking for feeder schedule document changes.");
            }
        }
    }
}
