using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calrerel.Stratus.Works.Revit.Excel;
using Xunit;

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

            Assert.Equal(3, rows.Count);
            Assert.Equal(new object[] { "F-1", "MDP", 125.5, "Done" }, rows[1].Select(x => x.Data));
            Assert.Equal(new object[] { "F-2", "MDP", 40, "New" }, rows[2].Select(x => x.Data));
        }
    }
}
