/*
 * Each test makes a template workbook with a "Schedule" sheet and writes a panel and its circuits
 * through CommandExportPanelSchedules.WritePanelSchedule into a new temporary file. The file is
 * read back as a map from cell reference to value and then deleted. Panel fields land in fixed
 * cells. Circuit fields are keyed by circuit number.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calrerel.Stratus.Works.Revit.Excel;
using Calrerel.Stratus.Works.Revit.ExternalCommands;
using Calrerel.Stratus.Works.Revit.Schedules.Panel;
using Xunit;

namespace Calrerel.Stratus.Works.Revit.Tests
{
    /// <summary>CommandExportPanelSchedules.WritePanelSchedule writes one panel into a copy of its configuration's template.</summary>
    public class PanelScheduleExportTests
    {
        /// <summary>
        /// The circuit cells are those of circuit 1. The test below puts circuit 3's "Load Name" in
        /// B6, so circuit n goes n − 1 rows below: 4 + (3 − 1) = 6.
        /// </summary>
        private static ExcelExportConfiguration Configuration(string template)
        {
            var configuration = new ExcelExportConfiguration { Name = "Test", ExcelTemplateFilePath = template };
            configuration.PanelMappings.Add(new FieldMapping { Field = "Panel Name", Cell = "B1" });
            configuration.PanelMappings.Add(new FieldMapping { Field = "Mains", Cell = "B2" });
            configuration.CircuitMappings.Add(new FieldMapping { Field = "Load Name", Cell = "B4" });
            configuration.CircuitMappings.Add(new FieldMapping { Field = "Rating", Cell = "C4" });
            return configuration;
        }

        private static Dictionary<string, object> Written(ExcelExportConfiguration configuration, Dictionary<string, string> panel,
            Dictionary<int, Dictionary<string, string>> circuits)
        {
            // A random name under the temp folder keeps the output apart from the template, which
            // must stay unchanged.
            string target = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
            CommandExportPanelSchedules.WritePanelSchedule(configuration, panel, circuits, target, null);
            // Rows are flattened into one dictionary, keyed by each cell's reference.
            var cells = new ExcelDocumentReader().ReadWorksheetData(target, "Schedule").SelectMany(r => r).ToDictionary(c => c.CellReference, c => c.Data);
            File.Delete(target);
            return cells;
        }

        [Fact]
        public void EachMappedFieldGoesToItsCell()
        {
            string template = TestWorkbook.Create("Schedule",
                new object[] { "Panel", "" }, new object[] { "Mains", "" }, new object[] { "Ckt", "Load", "Rating" },
                new object[] { 1, "", "" }, new object[] { 2, "", "" }, new object[] { 3, "", "" });

            var cells = Written(Configuration(template),
                new Dictionary<string, string> { ["Panel Name"] = "LP-1", ["Mains"] = "225 A" },
                new Dictionary<int, Dictionary<string, string>>
                {
                    [1] = new Dictionary<string, string> { ["Load Name"] = "Lighting", ["Rating"] = "20 A" },
                    [3] = new Dictionary<string, string> { ["Load Name"] = "Receptacles", ["Rating"] = "20 A" },
                });
            // Reads the template again after the export, to show that its B1 was not filled.
            object templateB1 = new ExcelDocumentReader().ReadWorksheetData(template, "Schedule")[0][1].Data;
            File.Delete(template);

            Assert.Equal("LP-1", cells["B1"]);
            Assert.Equal("225 A", cells["B2"]);
            Assert.Equal("Lighting", cells["B4"]);
            Assert.Equal("20 A", cells["C4"]);
            // Circuit 2 has no entry, so row 5 keeps the template's values.
            Assert.Equal("Receptacles", cells["B6"]);
            // Template text in unmapped cells is carried into the output.
            Assert.Equal("Ckt", cells["A3"]);
            Assert.Equal("", templateB1);
        }

        [Fact]
        public void MappingWithoutValueOrPlainCellLeavesTemplateCell()
        {
            string template = TestWorkbook.Create("Schedule",
                new object[] { "Panel", "keep" }, new object[] { "Mains", "keep" }, new object[] { "Ckt", "Load", "Rating" },
                new object[] { 1, "keep", "keep" });
            ExcelExportConfiguration configuration = Configuration(template);
            // "Panel!" is not a plain cell reference.
            configuration.PanelMappings[0].Cell = "Panel!";

            var cells = Written(configuration,
                new Dictionary<string, string> { ["Panel Name"] = "LP-1" },
                new Dictionary<int, Dictionary<string, string>> { [1] = new Dictionary<string, string> { ["Rating"] = "30 A" } });
            File.Delete(template);

            // B1 keeps the template text because its mapping now names "Panel!". B2 keeps it
            // because the panel has no "Mains" value.
            Assert.Equal("keep", cells["B1"]);
            Assert.Equal("keep", cells["B2"]);
            // Circuit 1 has no "Load Name" value, so B4 keeps the template text, while its
            // "Rating" is written to C4.
            Assert.Equal("keep", cells["B4"]);
            Assert.Equal("30 A", cells["C4"]);
        }
    }
}
