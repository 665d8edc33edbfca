/*
 * Writes conduit run lengths from the electrical schematic project back into the Excel feeder
 * source document it was imported from, then opens that file. The ribbon Execute checks the
 * license and wraps DoExecute, so any exception that escapes is only logged. DoExecute picks the
 * first .xlsx source document, requires the file to exist and a feeder configuration to be
 * attached, and asks the user through VerifyOverwrite before running ExcelExporter.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.DocumentManager;
using Calrerel.Stratus.Works.Revit.Schedules.Feeder;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using MessageBox = System.Windows.MessageBox;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    [Transaction(TransactionMode.Manual)]
    public class CommandSchematicExportConduitLengths : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed(true)) return Autodesk.Revit.UI.Result.Cancelled;

            try
            {
                DoExecute();
            }
            catch (System.Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in CommandSchematicExportConduitLengths");
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }

        private void DoExecute()
        {
            // After the earlier CheckApplicationIsLicensed call, this flag is read again and the
            // user is shown an error dialog if it is false.
            if (!WorksApplication.LicenseManager.ApplicationIsLicensed)
            {
                MessageBox.Show("License not found.  Contact Contoso Software for assistance activating your software.  www.contoso.example", ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            DocumentData currentDocData = DocumentDataManager.Instance.CurrentDocumentData;
            // With no schematic project or no .xlsx source document, the method returns without
            // any message.
            if (currentDocData.ElectricalSchematic.Project != null)
            {
                var importedExcelDoc = currentDocData.ElectricalSchematic.Project.SourceDocuments.FirstOrDefault(x => x.Name.ToUpper().EndsWith(".XLSX"));
                if (importedExcelDoc != null)
                {
                    System.IO.FileInfo fi = new System.IO.FileInfo(importedExcelDoc.Name);
                    // A missing file is the only case here that gets a message; a missing
                    // configuration returns silently.
                    if (fi.Exists)
                    {
                        var feederConfiguration = importedExcelDoc.Configuration;
                        if (feederConfiguration != null)
                        {
                            // The user is asked only after the file and configuration checks pass,
                            // so a Yes always leads to an export attempt.
                            if (!VerifyOverwrite(fi))
                            {
                                return;
                            }

                            ExcelExporter exporter = new Schedules.Feeder.ExcelExporter(LogManager.Logger);
                            try
                            {
                                // The export overwrites the same path the data was imported from,
                                // using a default ExcelExportConfiguration, and Process.Start is
                                // then given that path; a failure in either step shows the error
                                // dialog.
                                exporter.ExportFeederSchedule(currentDocData.ElectricalSchematic.Project, feederConfiguration, fi.FullName, new ExcelExportConfiguration());
                                Process.Start(fi.FullName);
                            }
                            catch (System.Exception ex)
                            {
                                MessageBox.Show(string.Format("Failed to export conduit run lengths to \"{0}\":\n\n{1}", fi.Name, ex.Message), ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Error);
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show(string.Format("The excel file \"{0}\" could not be found.", fi.FullName), ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only for Yes; No or closing the dialog both count as declining.
        /// </summary>
        private bool VerifyOverwrite(System.IO.FileInfo fi)
        {
            var result = MessageBox.Show(string.Format("This operation will overwrite data in the file \"{0}\".\n\nDo you want to continue?", fi.Name), 
                ApplicationData.APPNAME, MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (result != MessageBoxResult.Yes)
            {
                return false;
            }

            return true;
        }
    }
}
