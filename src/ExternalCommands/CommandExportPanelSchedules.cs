using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Controllers;
using Calrerel.Stratus.Works.Revit.Data;
using Calrerel.Stratus.Works.Revit.Excel;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Logging;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.Schedules.Panel;
using Calrerel.Stratus.Works.Revit.UserInterface.Views;
using DocumentFormat.OpenXml.Packaging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using Sheet = DocumentFormat.OpenXml.Spreadsheet.Sheet;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    /// <summary>
    /// Exports the document's panels (electrical equipment) into copies of the panel export
    /// templates: one workbook for each panel the user leaves marked in the ExportPanelSchedules
    /// window, named after the panel, in the folder chosen there.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandExportPanelSchedules : IExternalCommand
    {
        /// <summary>
        /// The templates CommandSetup extracts, with the circuits and phases their names state.
        /// Phases is null for inserts and switchboards, which are filtered by circuits only.
        /// </summary>
        private static readonly (string FileName, string Circuits, string Phases)[] PanelExportTemplates =
        {
            ("VALRELIO Insert-42.xlsx", "42", null),
            ("VALRELIO Schedule-42 1-Phase.xlsx", "42", "1"),
            ("VALRELIO Schedule-42 2-Phase.xlsx", "42", "2"),
            ("VALRELIO Schedule-42 3-Phase.xlsx", "42", "3"),
            ("VALRELIO Switchboard-20.xlsx", "20", null),
        };

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            //Setup License
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed(true))
                return Result.Cancelled;

            LogManager.Logger.Info("Export Panel Schedules Ribbon Command Started.");

            try
            {
                DoExecute(commandData.Application.ActiveUIDocument.Document);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in CommandExportPanelSchedules");
                MessageBox.Show("Failed to export panel schedules:\n\n" + ex.Message, ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Ribbon Commands", "Export Panel Schedules");

            return Result.Succeeded;
        }

        private void DoExecute(Document doc)
        {
            RevitDependentSettings settings = WorksApplication.SettingsViewModel.RevitDependentSettings;
            var configurations = ConfigurationManager.Instance.ExcelExportPanelScheduleConfigurations;
            AddTemplateConfigurations(settings, configurations);

            // Each panel name maps to its display type and "circuits:phases" for the window, and to
            // its parameter values and its circuits' values (by circuit number) for the export.
            var panelData = new Dictionary<string, KeyValuePair<string, string>>();
            var exportValues = new Dictionary<string, (Dictionary<string, string> Panel, Dictionary<int, Dictionary<string, string>> Circuits)>();
            IList<Element> circuits = new FilteredElementCollector(doc).OfClass(typeof(ElectricalSystem)).ToElements();
            foreach (Element panel in ConduitHelper.GetAllElectricalEquipmentForDocument(doc))
            {
                Dictionary<string, string> values = GetParameterValues(panel);
                string panelName = values.TryGetValue("Panel Name", out string name) && !string.IsNullOrEmpty(name) ? name : panel.Name;
                // Panel names key the window's rows, so only the first panel of a name is listed.
                if (panelData.ContainsKey(panelName))
                    continue;

                Element distributionSystem = doc.GetElement(panel.LookupParameter("Distribution System")?.AsElementId() ?? ElementId.InvalidElementId);
                values["DistributionSystem_Name"] = distributionSystem?.Name;
                // Single phase with three wires (120/240) fills the 2-phase schedule; no distribution
                // system gives 0 phases, which no panel schedule matches.
                string phase = distributionSystem?.LookupParameter("Phase")?.AsValueString();
                int wires = distributionSystem?.LookupParameter("Wires")?.AsInteger() ?? 0;
                int phases = distributionSystem == null ? 0 : phase == "Three" ? 3 : wires >= 3 ? 2 : 1;
                int circuitCount = panel.LookupParameter("Max #1 Pole Breakers")?.AsInteger() ?? 0;

                // The window compares with the PartType names "PanelBoard" and "Switchboard"; the
                // family's Part Type parameter shows Panelboard as "Panelboard".
                string partType = (panel as FamilyInstance)?.Symbol?.Family?.LookupParameter("Part Type")?.AsValueString() ?? string.Empty;
                string displayType = string.Equals(partType, "Panelboard", StringComparison.OrdinalIgnoreCase) ? "PanelBoard" : partType;

                var panelCircuits = new Dictionary<int, Dictionary<string, string>>();
                foreach (Element circuit in circuits.Where(c => c.LookupParameter("Panel")?.AsString() == panelName))
                {
                    // A multi-pole circuit number such as "1,3,5" is placed at its first slot.
                    Match number = Regex.Match(circuit.LookupParameter("Circuit Number")?.AsString() ?? string.Empty, @"\d+");
                    if (number.Success)
                        panelCircuits[int.Parse(number.Value)] = GetParameterValues(circuit);
                }

                panelData.Add(panelName, new KeyValuePair<string, string>(displayType, circuitCount + ":" + phases));
                exportValues.Add(panelName, (values, panelCircuits));
            }

            if (panelData.Count == 0)
            {
                MessageBox.Show("There are no panels in this document to export.", ApplicationData.APPNAME);
                return;
            }

            string folder = string.IsNullOrEmpty(doc.PathName) ? Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments) : Path.GetDirectoryName(doc.PathName);
            ExportPanelSchedules window = new ExportPanelSchedules(panelData, configurations.Select(c => c.Name), settings.PanelInserts,
                settings.PanelSchedules, settings.SwitchboardSchedules, folder);
            // Only the window's Export button closes it with a true result; its rows are read here.
            if (window.ShowDialog() != true)
                return;

            int exported = 0;
            foreach (PanelExportData row in window.exportData.Where(x => x.Export))
            {
                ExcelExportConfiguration configuration = configurations.FirstOrDefault(c => c.Name == row.PanelConfigurationName);
                if (configuration == null)
                {
                    LogManager.Logger.WarnFormat("No export configuration named '{0}' for panel '{1}'.", row.PanelConfigurationName, row.PanelName);
                    continue;
                }

                string fileName = string.Join("_", row.PanelName.Split(Path.GetInvalidFileNameChars())) + ".xlsx";
                WritePanelSchedule(configuration, exportValues[row.PanelName].Panel, exportValues[row.PanelName].Circuits,
                    Path.Combine(window.Folder, fileName), LogManager.Logger);
                exported++;
            }

            MessageBox.Show(string.Format("{0} panel schedule(s) exported to \"{1}\".", exported, window.Folder), ApplicationData.APPNAME);
        }

        /// <summary>
        /// Makes each export template known: CommandSetup's extraction puts it into the Reporting
        /// folder when missing (never overwriting), and it gets a configuration with its default
        /// mappings, and is listed as an insert, panel schedule or switchboard schedule. Entries
        /// that already exist by name are left as they are.
        /// </summary>
        private static void AddTemplateConfigurations(RevitDependentSettings settings, IList<ExcelExportConfiguration> configurations)
        {
            string resourceFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), ApplicationData.COMPANYNAME, ApplicationData.APPNAME, "Reporting");
            CommandSetup.ExtractPanelExportTemplates();

            foreach (var template in PanelExportTemplates)
            {
                string name = Path.GetFileNameWithoutExtension(template.FileName);
                string path = Path.Combine(resourceFolder, template.FileName);

                if (!configurations.Any(c => c.Name == name))
                {
                    // Default mappings match the templates: panel values in B1:B3, circuit 1 in
                    // row 6 with each later circuit one row further down.
                    var configuration = new ExcelExportConfiguration { Name = name, ExcelTemplateFilePath = path };
                    configuration.PanelMappings.Add(new FieldMapping { Field = "Panel Name", Cell = "B1" });
                    configuration.PanelMappings.Add(new FieldMapping { Field = "Mains", Cell = "B2" });
                    configuration.PanelMappings.Add(new FieldMapping { Field = "DistributionSystem_Name", Cell = "B3" });
                    configuration.CircuitMappings.Add(new FieldMapping { Field = "Load Name", Cell = "B6" });
                    configuration.CircuitMappings.Add(new FieldMapping { Field = "Rating", Cell = "C6" });
                    configuration.CircuitMappings.Add(new FieldMapping { Field = "Number of Poles", Cell = "D6" });
                    for (int phase = 0; phase < int.Parse(template.Phases ?? "0"); phase++)
                    {
                        configuration.CircuitMappings.Add(new FieldMapping { Field = "Apparent Load Phase " + (char)('A' + phase), Cell = (char)('E' + phase) + "6" });
                    }
                    configurations.Add(configuration);
                }

                if (template.Phases != null)
                {
                    if (!settings.PanelSchedules.Any(s => s.ExportConfiguration == name))
                        settings.PanelSchedules.Add(new Schedule { ExportConfiguration = name, NumberOfCircuits = template.Circuits, NumberOfPhases = template.Phases });
                }
                else
                {
                    var inserts = template.FileName.Contains("Switchboard") ? settings.SwitchboardSchedules : settings.PanelInserts;
                    if (!inserts.Any(i => i.ExportConfiguration == name))
                        inserts.Add(new Insert { ExportConfiguration = name, NumberOfCircuits = template.Circuits });
                }
            }
        }

        /// <summary>
        /// Each parameter's displayed value by name; the first parameter of a name wins.
        /// </summary>
        private static Dictionary<string, string> GetParameterValues(Element element)
        {
            var values = new Dictionary<string, string>();
            foreach (Parameter parameter in element.Parameters)
            {
                if (!values.ContainsKey(parameter.Definition.Name))
                    values.Add(parameter.Definition.Name, parameter.StorageType == StorageType.String ? parameter.AsString() : parameter.AsValueString());
            }

            return values;
        }

        /// <summary>
        /// Copies the configuration's template to filePath (replacing a file there) and writes one
        /// panel into the copy's first worksheet. A panel mapping writes its field's value to its
        /// cell. A circuit mapping's cell is the row of circuit 1, and circuit n goes n - 1 rows
        /// below it. A mapping is skipped, leaving the template's cell as it was, when its cell is
        /// not a plain reference such as "B6" or its field has no value.
        /// </summary>
        internal static void WritePanelSchedule(ExcelExportConfiguration configuration, IDictionary<string, string> panelValues,
            IDictionary<int, Dictionary<string, string>> circuitValues, string filePath, ILogger logger)
        {
            File.Copy(configuration.ExcelTemplateFilePath, filePath, true);

            string worksheetName;
            using (SpreadsheetDocument document = SpreadsheetDocument.Open(filePath, false))
            {
                worksheetName = document.WorkbookPart.Workbook.Sheets.GetFirstChild<Sheet>().Name;
            }

            var data = new List<ExcelCellData>();
            AddMappedCells(data, worksheetName, configuration.PanelMappings, panelValues, 0);
            foreach (var circuit in circuitValues.Where(c => c.Key > 0))
            {
                AddMappedCells(data, worksheetName, configuration.CircuitMappings, circuit.Value, (uint)(circuit.Key - 1));
            }

            new ExcelDocumentWriter(logger).WriteDataToWorkbook(filePath, data);
        }

        private static void AddMappedCells(List<ExcelCellData> data, string worksheetName, IEnumerable<FieldMapping> mappings,
            IDictionary<string, string> values, uint rowOffset)
        {
            foreach (FieldMapping mapping in mappings)
            {
                Match cell = Regex.Match(mapping.Cell ?? string.Empty, @"^\s*([A-Za-z]+)(\d+)\s*$");
                if (!cell.Success || mapping.Field == null || !values.TryGetValue(mapping.Field, out string value) || value == null)
                    continue;

                data.Add(new ExcelCellData
                {
                    WorksheetName = worksheetName,
                    ColumnAlpha = cell.Groups[1].Value.ToUpperInvariant(),
                    RowIndex = uint.Parse(cell.Groups[2].Value) + rowOffset,
                    Data = value
                });
            }
        }
    }
}
