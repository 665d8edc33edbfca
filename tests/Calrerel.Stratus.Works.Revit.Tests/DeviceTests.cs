using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Data;
using Calrerel.Stratus.Works.Revit.Helpers;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Xunit;

namespace Calrerel.Stratus.Works.Revit.Tests
{
    /// <summary>The in-wall device helpers: catalogue sheets read by ExcelHelper, family types found by FamilyHelper.</summary>
    public class DeviceTests
    {
        /// <summary>An xlsx with one sheet per entry, each given as rows of cell values.</summary>
        static EmbeddedResource MakeWorkbook(params (string Name, object[][] Rows)[] sheets)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (SpreadsheetDocument document = SpreadsheetDocument.Create(stream, SpreadsheetDocumentType.Workbook))
                {
                    WorkbookPart workbookPart = document.AddWorkbookPart();
                    workbookPart.Workbook = new Workbook(new Sheets());
                    uint sheetId = 1;
                    foreach (var sheet in sheets)
                    {
                        WorksheetPart worksheetPart = workbookPart.AddNewPart<WorksheetPart>();
                        SheetData sheetData = new SheetData();
                        for (int r = 0; r < sheet.Rows.Length; r++)
                        {
                            Row row = new Row { RowIndex = (uint)r + 1 };
                            for (int c = 0; c < sheet.Rows[r].Length; c++)
                            {
                                object value = sheet.Rows[r][c];
                                Cell cell = value is double number
                                    ? new Cell { CellValue = new CellValue(number) }
                                    : new Cell { DataType = CellValues.InlineString, InlineString = new InlineString(new Text((string)value)) };
                                cell.CellReference = (char)('A' + c) + (r + 1).ToString();
                                row.Append(cell);
                            }
                            sheetData.Append(row);
                        }
                        worksheetPart.Worksheet = new Worksheet(sheetData);
                        workbookPart.Workbook.Sheets.Append(new Sheet { Id = workbookPart.GetIdOfPart(worksheetPart), SheetId = sheetId++, Name = sheet.Name });
                    }
                }
                return new EmbeddedResource(stream.ToArray(), "Catalog.xlsx");
            }
        }

        [Fact]
        public void ExcelHelperListsSheetsAndExportsRowsKeyedByHeader()
        {
            EmbeddedResource resource = MakeWorkbook(
                ("Box", new[] { new object[] { "Part Number", "Cost" }, new object[] { "B-1", 12.5 }, new object[] { "B-2", 3.0 } }),
                ("Cover", new[] { new object[] { "Part Number" }, new object[] { "C-1" } }));

            Assert.Equal(new[] { "Box", "Cover" }, ExcelHelper.GetWorksheetNames(resource));

            var rows = ExcelHelper.ExportSheetByName(resource, "Box");
            Assert.Equal(2, rows.Count);
            var row = rows.Find(x => ((IDictionary<string, object>)x)["Part Number"].ToString().Equals("B-1"));
            Assert.Equal(new[] { "Part Number", "Cost" }, row.Select(x => x.Key));
            Assert.Equal(12.5, ((IDictionary<string, object>)row)["Cost"]);
            Assert.Empty(ExcelHelper.ExportSheetByName(resource, "Bracket"));
        }

        [Fact]
        public void FamilyHelperFindsATypeByFamilyAndNameAndReportsAMissingOne()
        {
            Document document = new Document();
            FamilySymbol symbol = new FamilySymbol(new Family(document, "Receptacle", BuiltInCategory.OST_ElectricalFixtures), "Default");

            Assert.Same(symbol, FamilyHelper.GetFamilyType(document, BuiltInCategory.OST_ElectricalFixtures, "Receptacle", "Default"));
            Assert.True(FamilyHelper.DoesFamilyTypeExist(document, BuiltInCategory.OST_ElectricalFixtures, "Receptacle", "Default"));
            Assert.Same(symbol, FamilyHelper.GetDefaultFamilyType(document, "Receptacle"));
            Assert.Same(symbol, FamilyHelper.Activate(document, "Receptacle", "Default"));
            Assert.True(symbol.IsActive);

            Assert.Null(FamilyHelper.GetFamilyType(document, BuiltInCategory.OST_ElectricalFixtures, "Receptacle", "Duplex"));
            Assert.False(FamilyHelper.DoesFamilyTypeExist(document, BuiltInCategory.OST_ElectricalFixtures, "Cover", "Default"));
            Assert.Null(FamilyHelper.Activate(document, "Cover", "Default"));
        }
    }
}
