/*
 * Writes offset properties onto every conduit in the active view whose routing yields offset data.
 * It collects the Conduit instances in the active view, asks ConduitRoutingHelper.GetOffsetData
 * for each, and passes any non-null result to AddOffsetPropertiesToConduitElements, all inside one
 * Revit transaction. The global WriteToOffsetTails setting is read once before the loop and
 * applied to every conduit.
 */
using System;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Electrical;
using System.Windows;
using Autodesk.Revit.UI.Selection;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.DocumentManager;
using Newtonsoft.Json;
using Calrerel.Stratus.Works.Revit.Constants;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CommandIdentifyOffsets : IExternalCommand
    {
        readonly string MessageBoxTitle = ApplicationData.APPNAME;

        public Autodesk.Revit.UI.Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            // A failed license check returns Cancelled, but when the license flag is then false
            // the dialog is shown and Succeeded is returned.
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed(true)) return Autodesk.Revit.UI.Result.Cancelled;

            if (revit != null && revit.Application != null && revit.Application.ActiveUIDocument != null && revit.Application.ActiveUIDocument.Document != null)
            {
                if (!WorksApplication.LicenseManager.ApplicationIsLicensed)
                {
                    MessageBox.Show("License not found.  Contact Contoso Software for assistance activating your software.  www.contoso.example", MessageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                    return Autodesk.Revit.UI.Result.Succeeded;
                }

                ExecuteOnDocument(revit.Application.ActiveUIDocument);
            }

            return Autodesk.Revit.UI.Result.Succeeded;
        }

        internal void ExecuteOnDocument(UIDocument uiDoc)
        {
            // The document is taken from the application's active UI document, not straight from
            // uiDoc.
            Document doc = uiDoc.Application.ActiveUIDocument.Document;
            // Collecting against the active view's id limits the scan to conduits in that view.
            var conduits = new FilteredElementCollector(doc, doc.ActiveView.Id).OfClass(typeof(Conduit)).ToList();
            bool writeToOffsetTails = WorksApplication.SettingsViewModel.GlobalSettings.WriteToOffsetTails;
            try
            {
                // All writes share one transaction; if an exception escapes before Commit,
                // disposing the started transaction rolls every change back.
                using (Transaction t = new Transaction(doc, "CALREREL Identify Offsets"))
                {
                    t.Start();
                    foreach (var conduit in conduits)
                    {
                        var offsetData = ConduitRoutingHelper.GetOffsetData(doc, conduit as Conduit);
                        // A null result means the conduit has nothing to record and is left
                        // untouched.
                        if (offsetData != null)
                        {
                            ConduitRoutingHelper.AddOffsetPropertiesToConduitElements(doc, offsetData, conduit as Conduit, writeToOffsetTails);
                        }
                    }

                    t.Commit();
                }
            }
            catch (Exception e)
            {
                MessageBox.Show("There was an unexpected error in the identify offsets command.\n\n" + e.ToString(), MessageBoxTitle);
            }
        }

    }
}
