/*
 * Loads the WirePullResults.xlsx template embedded in the assembly that holds ExcelTableProcessor.
 * It fills the template through ProcessReportTemplateBytes with report items keyed by sheet name,
 * then parses the returned bytes with the Open XML SDK. ReadRows turns each sheet row into an
 * array of text, with shared strings resolved.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calrerel.Stratus.Works.Revit.Reporting;
using Calrerel.Stratus.Works.Revit.Reporting.Processors;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace Calrerel.Stratus.Works.Revit.Tests
{
    /// <summary>The pull-results report: the shipped template filled by ExcelTableProcessor.</summary>
    public class PullReportTests
    {
        /// <summary>
        /// First throws if no resource name contains the file name. Each call copies the stream
        /// into a new array.
        /// </summary>
        private static byte[] Template()
        {
            var assembly = typeof(ExcelTableProcessor).Assembly;
            string name = assembly.GetManifestResourceNames().First(x => x.Contains("WirePullResults.xlsx"));
            using (var stream = assembly.GetManifestResourceStream(name))
            using (var copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return copy.ToArray();
            }
        }

        /// <summary>
        /// Cells marked SharedString are replaced by their entry in the shared string table. Other
        /// cells give their CellValue text, or null when they have none. Only cells present in the
        /// XML are listed, so array positions are not column letters when cells are missing.
        /// </summary>
        private static List<string[]> ReadRows(byte[] xlsx, string sheetName)
        {
            using (var document = SpreadsheetDocument.Open(new MemoryStream(xlsx), false))
            {
                var workbookPart = document.WorkbookPart;
                var strings = workbookPart.SharedStringTablePart.SharedStringTable.Elements<SharedStringItem>().Select(x => x.InnerText).ToList();
                var sheet = workbookPart.Workbook.Sheets.Elements<Sheet>().First(x => x.Name == sheetName);
                var part = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
                return part.Worksheet.GetFirstChild<SheetData>().Elements<Row>()
                    .Select(r => r.Elements<Cell>().Select(c => c.DataType != null && c.DataType.Value == CellValues.SharedString
                        ? strings[int.Parse(c.CellValue.Text)] : c.CellValue?.Text).ToArray()).ToList();
            }
        }

        [Fact]
        public void FillsResultsSheetWithOneRowPerItemUnderTheOverriddenHeaders()
        {
            var processor = new ExcelTableProcessor();
            // These names are the header row expected in row 0 below.
            processor.SetColumnHeaderNameOverrides("Results", new[] { "ID", "From", "To", "Parts", "Type", "Length" });
            var run = new ReportItem();
            run.Parameters.Add("ID", "R-1");
            run.Parameters.Add("From", "LP-1");
            run.Parameters.Add("Parts", 2);
            var part = new ReportItem();
            // The assertion below strips "\r", so the value passes whichever line break the
            // written cell keeps.
            part.Parameters.Add("Type", "Conduit" + System.Environment.NewLine + "EMT");
            part.Parameters.Add("Length", 12.5);

            byte[] result = processor.ProcessReportTemplateBytes(Template(),
                new Dictionary<string, List<ReportItem>> { { "Results", new List<ReportItem> { run, part } } }, out string errors);

            var rows = ReadRows(result, "Results");
            Assert.Null(errors);
            // One header row, then one row per item: 1 + 2 = 3.
            Assert.Equal(3, rows.Count);
            Assert.Equal(new[] { "ID", "From", "To", "Parts", "Type", "Length" }, rows[0].Take(6));
            // Parameters an item lacks read back as empty text, and the integer 2 reads back as
            // "2".
            Assert.Equal(new[] { "R-1", "LP-1", "", "2", "", "" }, rows[1].Take(6));
            Assert.Equal("Conduit\nEMT", rows[2][4].Replace("\r", ""));
            Assert.Equal("12.5", rows[2][5]);
        }

        [Fact]
        public void SkipsSheetNamesWithNoWorksheetAndRejectsMissingTemplate()
        {
            var processor = new ExcelTableProcessor();
            var item = new ReportItem();
            item.Parameters.Add("ID", "R-1");

            byte[] result = processor.ProcessReportTemplateBytes(Template(),
                new Dictionary<string, List<ReportItem>> { { "Missing", new List<ReportItem> { item } } }, out _);

            // No sheet is named "Missing", so nothing is written and "Results" keeps only its
            // header row.
            Assert.Single(ReadRows(result, "Results"));
            Assert.Throws<System.ArgumentNullException>(() => processor.ProcessReportTemplateBytes(null, new Dictionary<string, List<ReportItem>>(), out _));
        }
    }
}
