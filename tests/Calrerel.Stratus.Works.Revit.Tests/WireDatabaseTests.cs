/*
 * Checks the xlsx-backed wire databases: loading the shipped default database into the
 * process-wide list and finding its records by ID and by wire data, creating an empty database
 * file from the template, and reading a worksheet row that has no cells.
 */
using System.IO;
using System.Linq;
using Calrerel.Stratus.Works.Revit.Models;
using Xunit;

namespace Calrerel.Stratus.Works.Revit.Tests
{
    /// <summary>The wire databases read from xlsx through Excel.Workbook.</summary>
    public class WireDatabaseTests
    {
        [Fact]
        public void DefaultDatabaseLoadsTheShippedWorkbookAndFindsRecordsById()
        {
            // Clears the list that other tests fill; calling add twice then checks that the
            // default database is not listed twice, which Single would reject.
            WireDatabase.ResetGlobalWireDatabases();
            WireDatabase.AddWireWorksDefaultDatabaseToGlobalDatabases();
            WireDatabase.AddWireWorksDefaultDatabaseToGlobalDatabases();

            WireDatabase works = WireDatabase.GlobalWireDatabases.Single();
            Assert.Equal("Works", works.Name);
            Assert.Equal(22, works.WireRecords.Count);

            WireRecord wire = works.GetRecordById("THHN-CU-12");
            Assert.Equal(new object[] { "Works", "Copper", "12 AWG", "THHN", 0.130, 0.024, 52.0, 500.0 },
                new object[] { wire.Database, wire.Material, wire.Gauge, wire.Insulation, wire.Diameter, wire.WeightPerFoot, wire.TensileStrength, wire.SidewallStrength });
            Assert.Same(wire, WireDatabase.GetRecordByDatabaseAndId("Works", "THHN-CU-12"));
            // The record is found by material, gauge and insulation even with the database name
            // Other and a leading space in the gauge.
            Assert.Same(wire, WireDatabase.GetRecordByWireData("Other", "Copper", " 12 AWG", "THHN"));
            Assert.Equal(0.943, works.GetRecordById("THHN-CU-500").Diameter);

            Assert.Null(works.GetRecordById("NO-SUCH-WIRE"));
            Assert.Null(WireDatabase.GetRecordByDatabaseAndId("Works", "NO-SUCH-WIRE"));
            // A Works ID is not found under a database name that is not loaded.
            Assert.Null(WireDatabase.GetRecordByDatabaseAndId("Other", "THHN-CU-12"));
            WireDatabase.ResetGlobalWireDatabases();
        }

        [Fact]
        public void NewDatabaseFileFromTheTemplateHasNoRecords()
        {
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
            WireDatabase.CreateNewWireDatabaseFile(path);

            Assert.Empty(new WireDatabase("New", path).WireRecords);
            File.Delete(path);
        }

        [Fact]
        public void RowWithoutCellsReadsAsEmptyCells()
        {
            // A header column, then a row with no cells, then a data row.
            string path = TestWorkbook.Create("Wires", new object[] { "ID" }, new object[0], new object[] { "W-1" });
            Calrerel.Stratus.Works.Revit.Excel.worksheet sheet;
            using (var stream = File.OpenRead(path))
                sheet = Calrerel.Stratus.Works.Revit.Excel.Workbook.Worksheets(stream).Single();
            File.Delete(path);

            // The cell-less row reads as one entry without text, and the data row after it keeps
            // index 2.
            Assert.Equal(new string[] { null }, sheet.Rows[1].Cells.Select(c => c?.Text));
            Assert.Equal("W-1", sheet.Rows[2].Cells[0].Text);
        }
    }
}
