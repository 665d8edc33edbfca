/*
 * Round-trips cells through ExcelDocumentWriter and ExcelDocumentReader on workbooks that
 * TestWorkbook builds in the temp folder. The tests cover overwriting cells, adding cells and
 * whole rows, and reading numbers back while the current culture uses a decimal comma. They also
 * read an inline-string cell and check the reference a new merge is written with. Each test
 * deletes its file once it has read it.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Calrerel.Stratus.Works.Revit.Excel;
using Xunit;
using OpenXml = DocumentFormat.OpenXml.Spreadsheet;

namespace Calrerel.Stratus.Works.Revit.Tests
{
    /// <summary>ExcelDocumentWriter writes cells into an existing workbook; ExcelDocumentReader reads them back.</summary>
    public class ExcelDocumentWriterTests
    {
        [Fact]
        public void WrittenValuesReadBack()
        {
            string path = TestWorkbook.Create("Feeders",
                new object[] { "ID", "From", "Length" },
                new object[] { "F-1", "MDP", 1 });

            // Row 2 already holds A, B and C. Here C is overwritten (1 becomes 125.5) and D is
            // added. Row 3 does not exist yet, so all four of its cells must be created.
            new ExcelDocumentWriter(null).WriteDataToWorkbook(path, new List<ExcelCellData>
            {
                new ExcelCellData { WorksheetName = "Feeders", RowIndex = 2, ColumnAlpha = "C", Data = 125.5 },
                new ExcelCellData { WorksheetName = "Feeders", RowIndex = 2, ColumnAlpha = "D", Data = "Done" },
                new ExcelCellData { WorksheetName = "Feeders", RowIndex = 3, ColumnAlpha = "A", Data = "F-2" },
                new ExcelCellData { WorksheetName = "Feeders", RowIndex = 3, ColumnAlpha = "B", Data = "MDP" },
                new ExcelCellData { WorksheetName = "Feeders", RowIndex = 3, ColumnAlpha = "C", Data = 40 },
                new ExcelCellData { WorksheetName = "Feeders", RowIndex = 3, ColumnAlpha = "D", Data = "New" },
            });
            var rows = new ExcelDocumentReader().ReadWorksheetData(path, "Feeders");
            File.Delete(path);

            // A header row plus two data rows. Rows come back indexed from 0, so rows[1] is sheet
            // row 2.
            Assert.Equal(3, rows.Count);
            Assert.Equal(new object[] { "F-1", "MDP", 125.5, "Done" }, rows[1].Select(x => x.Data));
            // Object equality is used here, so the whole number 40 must come back as the int 40
            // while 125.5 comes back as a double.
            Assert.Equal(new object[] { "F-2", "MDP", 40, "New" }, rows[2].Select(x => x.Data));
        }

        [Fact]
        public void DecimalsAndInlineTextReadBackUnderACommaCulture()
        {
            string path = TestWorkbook.Create("Feeders", new object[] { "ID", "From", "Length" });
            CultureInfo culture = CultureInfo.CurrentCulture;
            // de-DE writes 125.5 as 125,5. The assertion fails if the writer or reader formats or
            // parses numbers by the current culture. The original culture is restored in finally.
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                new ExcelDocumentWriter(null).WriteDataToWorkbook(path, new List<ExcelCellData> { new ExcelCellData { WorksheetName = "Feeders", RowIndex = 2, ColumnAlpha = "C", Data = 125.5 } });
                Assert.Equal(125.5, new ExcelDocumentReader().ReadWorksheetData(path, "Feeders")[1].Single(x => x.ColumnAlpha == "C").Data);
                // A hand-built inline-string cell, a kind TestWorkbook never writes. It is read
                // with null as the third argument of CreateFromCell.
                var inline = new OpenXml.Cell { CellReference = "A2", DataType = OpenXml.CellValues.InlineString, InlineString = new OpenXml.InlineString(new OpenXml.Text("F-1")) };
                Assert.Equal("F-1", ExcelCellData.CreateFromCell("Feeders", inline, null).Data);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                File.Delete(path);
            }
        }

        [Fact]
        public void NewMergeRunsFromItsFirstToItsLastReference()
        {
            string path = TestWorkbook.Create("Feeders", new object[] { "ID", "From", "Length" });
            var merge = new ExcelDocumentWriter.ExcelMergeCellSet();
            // Only the first and last references are listed; the written range is expected to span
            // from one to the other, A1:C1.
            merge.CellsToMerge.AddRange(new[] { "A1", "C1" });

            new ExcelDocumentWriter(null).WriteDataToWorkbook(path, new List<ExcelCellData> { new ExcelCellData { WorksheetName = "Feeders", RowIndex = 1, ColumnAlpha = "A", Data = "ID" } }, false, new List<ExcelDocumentWriter.ExcelMergeCellSet> { merge });
            string reference;
            // Opened read-only once the writer is done. The merge is read as the single MergeCell
            // under the sheet's MergeCells element.
            using (var document = DocumentFormat.OpenXml.Packaging.SpreadsheetDocument.Open(path, false))
                reference = document.WorkbookPart.WorksheetParts.Single().Worksheet.GetFirstChild<OpenXml.MergeCells>().Elements<OpenXml.MergeCell>().Single().Reference.Value;
            File.Delete(path);

            Assert.Equal("A1:C1", reference);
        }
    }
}
