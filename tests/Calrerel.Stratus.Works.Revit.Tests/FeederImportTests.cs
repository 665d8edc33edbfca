/*
 * Supplies TestWorkbook, which writes sheets to a temporary xlsx, and uses it to test the feeder
 * schedule import. A test maps sheet columns to record properties in an ExcelImportConfiguration.
 * It checks that the required mappings are reported missing until all are set. It then reads
 * Record objects with ExcelImporter and checks which rows survive and how their text was parsed.
 * The aliases fix which Record, Cell, Row and Workbook the short names mean.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Calrerel.Stratus.Works.Revit.Excel;
using Calrerel.Stratus.Works.Revit.Schedules.Feeder;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;
using Record = Calrerel.Stratus.Works.Revit.Schedules.Feeder.Record;
using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;
using Row = DocumentFormat.OpenXml.Spreadsheet.Row;
using Workbook = DocumentFormat.OpenXml.Spreadsheet.Workbook;

namespace Calrerel.Stratus.Works.Revit.Tests
{
    /// <summary>Builds a one-sheet workbook: text as shared strings, numbers as numbers, null as no cell.</summary>
    internal static class TestWorkbook
    {
        /// <summary>
        /// Wraps one sheet name and its rows as a one-entry array for the general overload.
        /// </summary>
        public static string Create(string sheetName, params object[][] rows) => Create((sheetName, rows));

        /// <summary>An xlsx with one sheet per entry, in order.</summary>
        public static string Create(params (string Name, object[][] Rows)[] sheets)
        {
            // A random name in the temp folder, so parallel or repeated tests do not share a file;
            // callers delete it.
            string path = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xlsx");
            using (var document = SpreadsheetDocument.Create(path, DocumentFormat.OpenXml.SpreadsheetDocumentType.Workbook))
            {
                var workbookPart = document.AddWorkbookPart();
                // Each string cell appends its own shared-string item, with no reuse of equal
                // text, and points at it by the table's count minus one. The first string is 0 and
                // the second is 1. The count runs on across sheets, since all sheets share this
                // one table.
                var strings = workbookPart.AddNewPart<SharedStringTablePart>();
                strings.SharedStringTable = new SharedStringTable();
                // Sheets starts empty. Each worksheet is added with its part's relationship id and
                // a sheet id counting up from 1.
                workbookPart.Workbook = new Workbook(new Sheets());
                uint sheetId = 1;
                foreach (var (sheetName, rows) in sheets)
                {
                    var worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                    var sheetData = new SheetData();
                    for (int r = 0; r < rows.Length; r++)
                    {
                        // RowIndex is 1-based: rows[0] becomes sheet row 1.
                        var row = new Row { RowIndex = (uint)(r + 1) };
                        for (int c = 0; c < rows[r].Length; c++)
                        {
                            object value = rows[r][c];
                            // A null leaves a gap but still takes its column. In { null, "MDP" }
                            // the text lands in column B, and that row has no A cell.
                            if (value == null) continue;
                            // The column number passed is 1-based, so c = 0 with r = 0 gives a
                            // reference such as A1.
                            var cell = new Cell { CellReference = ExcelCellData.ConvertColumnNumberToColumnAlpha(c + 1) + (r + 1) };
                            if (value is string text)
                            {
                                strings.SharedStringTable.AppendChild(new SharedStringItem(new Text(text)));
                                cell.DataType = CellValues.SharedString;
                                cell.CellValue = new CellValue((strings.SharedStringTable.ChildElements.Count - 1).ToString());
                            }
                            else
                            {
                                // Numbers are written in invariant culture, so 12.5 stays 12.5
                                // whatever the current culture is.
                                cell.CellValue = new CellValue(Convert.ToString(value, CultureInfo.InvariantCulture));
                            }
                            row.AppendChild(cell);
                        }
                        sheetData.AppendChild(row);
                    }
                    worksheetPart.Worksheet = new Worksheet(sheetData);
                    workbookPart.Workbook.Sheets.AppendChild(new Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = sheetId++, Name = sheetName });
                }
            }
            return path;
        }
    }

    /// <summary>The feeder schedule read: ExcelDocumentReader and ExcelImporter over a mapped worksheet.</summary>
    public class FeederImportTests
    {
        private static void Map(ExcelImportConfiguration configuration, Action<WorksheetMap, Mapping> set, string property, int column, string header)
        {
            // Takes the mapping that ColumnHeaderMapper lists under this property name and sets
            // its target on the clone rather than on the listed entry. First throws if no mapping
            // carries that name.
            Mapping mapping = new ColumnHeaderMapper().ColumnHeaderMap.First(x => x.MappingProperty == property).Clone();
            // Column indexes here count from 0, so ID in sheet column A is mapped as 0.
            mapping.Target = new ColumnHeader { ColumnIndex = column, HeaderText = header };
            set(configuration.WorksheetMap, mapping);
        }

        [Fact]
        public void ReadsMappedRowsIntoRecordsAndDropsRowsWithoutOrigin()
        {
            // Row 3 has no ID and row 4 has no From cell. The test reads both gaps.
            string path = TestWorkbook.Create("Feeders",
                new object[] { "ID", "From", "To", "Sets", "Conduit Size", "Wire Qty", "Wire Size", "Wire Type", "Insulation" },
                new object[] { "F-1", "MDP", "LP-1", 1, "1-1/2\"", 4, "1/0 AWG", "Copper", "THHN" },
                new object[] { null, "MDP", "LP-2", 2, "CT 12", 3, "4/0 AWG", "Copper", "XHHW" },
                new object[] { "F-3", null, "LP-3", 1, "2\"", 4, "12 AWG", "Copper", "THHN" });
            var configuration = new ExcelImportConfiguration("Test");
            configuration.WorksheetMap.WorksheetName = "Feeders";
            Map(configuration, (m, x) => m.RunIDMapping = x, "RunIDColumn", 0, "ID");
            Map(configuration, (m, x) => m.EquipmentOriginMapping = x, "EquipmentOriginColumn", 1, "From");
            Map(configuration, (m, x) => m.EquipmentDestinationMapping = x, "EquipmentDestinationColumn", 2, "To");
            // Three mappings are not enough. The result must stay false until the remaining six
            // are mapped.
            Assert.False(configuration.HasRequiredMappings().Value);
            Map(configuration, (m, x) => m.FeederSetsMapping = x, "FeederSetsColumn", 3, "Sets");
            Map(configuration, (m, x) => m.CarrierSizeMapping = x, "CarrierSizeColumn", 4, "Conduit Size");
            Map(configuration, (m, x) => m.WireQuantityMapping = x, "WireQuantityColumn", 5, "Wire Qty");
            Map(configuration, (m, x) => m.WireSizeMapping = x, "WireSizeColumn", 6, "Wire Size");
            Map(configuration, (m, x) => m.WireTypeMapping = x, "WireTypeColumn", 7, "Wire Type");
            Map(configuration, (m, x) => m.WireInsulationMapping = x, "WireInsulationColumn", 8, "Insulation");
            Assert.True(configuration.HasRequiredMappings().Value);

            List<Record> records = new ExcelImporter(null).ReadFeederRecords(configuration.WorksheetMap, path, 0);
            File.Delete(path);

            // Row 4 lacks an origin and is dropped. Row 3 lacks an ID but is kept, with a RunID
            // built from the sheet name and its 1-based sheet row: S[Feeders]R[3].
            Assert.Equal(2, records.Count);
            Assert.Equal(new[] { "F-1", "S[Feeders]R[3]" }, records.Select(x => x.RunID));
            Assert.Equal(new[] { "MDP>LP-1", "MDP>LP-2" }, records.Select(x => x.EquipmentOrigin + ">" + x.EquipmentDestination));
            // The carrier type is expected to follow the size text: 1-1/2" gives Conduit with size
            // 1.5, while CT 12 gives CableTray.
            Assert.Equal(new[] { CarrierType.Conduit, CarrierType.CableTray }, records.Select(x => x.CarrierType).ToArray());
            Assert.Equal(1.5, records[0].CarrierSize);
            Assert.Equal(new[] { 1, 2 }, records.Select(x => x.FeederSets).ToArray());
            Assert.Equal(new[] { "4 1/0 AWG Copper THHN", "3 4/0 AWG Copper XHHW" },
                records.Select(x => x.WireQuantity + " " + x.WireSizeLabel + " " + x.WireType + " " + x.WireInsulation));
        }

        [Fact]
        public void MissingRequiredMappingsAreEachReported()
        {
            // A configuration with nothing mapped. Four warnings are expected, one for each
            // required mapping that is missing.
            var result = new ExcelImportConfiguration("Empty").HasRequiredMappings();

            Assert.False(result.Value);
            Assert.Equal(4, result.Warnings.Count);
        }
    }
}
