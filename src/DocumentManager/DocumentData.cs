/*
 * Bundles the per-document objects for one Revit project: its schematic control, its pull
 * calculator and a reference to the global settings.
 */
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.DocumentManager.Mappings;
using Calrerel.Stratus.Works.Revit.Managers;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.UserInterface.Views.WirePull;
using Newtonsoft.Json;
using System.Windows;
using Document = Autodesk.Revit.DB.Document;
using Application = Autodesk.Revit.ApplicationServices.Application;

namespace Calrerel.Stratus.Works.Revit.DocumentManager
{
    public class DocumentData
    {
        public GlobalSettings GlobalSettings { get; set; }
        public Document Document { get; private set; }
        public SchematicControl ElectricalSchematic { get; private set; }
        public PullCalculator PullCalculator { get; private set; }

        /// <param name="document">Document</param>
        /// <param name="resetData">Re-instantiate data</param>
        public DocumentData(Document document, bool resetData)
        {
            // Set Document
            Document = document;

            // Setup Electrical Schematic
            ElectricalSchematic = new SchematicControl(document, resetData);
            // The resetData flag is passed through to both objects unchanged.
            PullCalculator      = new PullCalculator(document, resetData);

            // The reset replaces the settings on the shared view model, so it affects every reader
            // of WorksApplication.SettingsViewModel and not just this document.
            if (resetData)
            {
                WorksApplication.SettingsViewModel.GlobalSettings = new GlobalSettings();
            }

            // Runs after the possible reset, so this property points to the same object as the
            // view model at construction time and does not follow later replacements of it.
            GlobalSettings = WorksApplication.SettingsViewModel.GlobalSettings;
        }
    }
}
