/*
 * Reads an Open XML workbook from disk and turns one sheet into either sparse lists of cells or a
 * DataTable. Each public entry opens the file read-only inside its own using blocks, so nothing
 * stays open between calls. ReadWorksheetData walks the sheet's Row and Cell elements into lists
 * that hold only the cells present. BuildColumnHeaderNames and BuildTwoRowColumnHeader turn one or
 * two header rows into column names, and ReadWorksheetAsDataTable lines later rows up against
 * those names by column number. GetLastNonEmptyRowIndex reuses the same row reading and header
 * check to find the last row with content in chosen columns.
 */
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Sheet = DocumentFormat.OpenXml.Spreadsheet.Sheet;

namespace Calrerel.Stratus.Works.Revit.Excel
{
    /// <summary>
    /// Holds no state between calls: every method that takes a path opens the file again.
    /// </summary>
    public class ExcelDocumentReader
    {
        /// <summary>
        /// Name of the DataTable's first column, which holds each data row's 1-based sheet row
        /// number rather than a cell value.
        /// </summary>
        public const string COLUMN_NAME_HIDDEN_ROW_INDEX = "^^^ROWINDEX^^^";
        public ExcelDocumentReader()
        {
        }

        /// <summary>
        /// Returns the names of each sheet in the workbook
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public List<string> ReadWorksheetNames(string filePath)
        {
            // FileShare.ReadWrite lets the file be opened even while another process holds it open
            // for writing.
            var workSheets = new List<string>();
            if (!File.Exists(filePath)) throw new ArgumentException(string.Format("The file {0} does not exist.", filePath));
            using (Stream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var spreadSheet = SpreadsheetDocument.Open(stream, false))
                {
                    // AddRange runs the lazy iterator to the end here, while the document is still
                    // open; enumerating it after the using blocks end would read a disposed
                    // package.
                    workSheets.AddRange(ReadWorksheetNames(spreadSheet.WorkbookPart));
                    spreadSheet.Close();
                }
            }
            return workSheets;
        }

        /// <summary>
        /// Returns one list per Row element, each holding only the cells that exist, so a list's
        /// position is not a column number. A sheet name that does not match gives an empty list
        /// rather than an exception.
        /// </summary>
        public List<List<ExcelCellData>> ReadWorksheetData(string filePath, string worksheetName, int maxRowCount = 0)
        {
            var rowData = new List<List<ExcelCellData>>();
            if (!File.Exists(filePath)) throw new ArgumentException(string.Format("The file {0} does not exist.", filePath));
            using (Stream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                using (var spreadSheet = SpreadsheetDocument.Open(stream, false))
                {
                    var workbookPart = spreadSheet.WorkbookPart;
                    var sharedStringManager = new SharedStringManager(workbookPart.SharedStringTablePart);

                    var sheetId = GetSheetIdFromName(workbookPart, worksheetName);
                    if (!string.IsNullOrEmpty(sheetId))
                    {
                        var workSheetPart = workbookPart.GetPartById(sheetId) as WorksheetPart;
                        if (workSheetPart != null)
                        {
                            var sheetData = workSheetPart.Worksheet.GetFirstChild<SheetData>();
                            if (sheetData != null)
                            {
                                int rowCounter = 0;
                                // A maxRowCount of 0 means no limit; otherwise the loop runs until
                                // rowCounter passes maxRowCount. The counter counts Row elements,
                                // and sheets usually omit empty rows, so it is not a sheet row
                                // number.
                                for (DocumentFormat.OpenXml.Spreadsheet.Row row = sheetData.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.Row>(); row != null && (maxRowCount == 0 || rowCounter <= maxRowCount); row = row.NextSibling<DocumentFormat.OpenXml.Spreadsheet.Row>(), rowCounter++)
                                {
                                    var rowDataResult = ExtractExcelData(worksheetName, row, sharedStringManager);
                                    if (rowDataResult != null)
                                    {
                                        rowData.Add(rowDataResult);
                                    }
                                }
                            }
                        }
                    }
                    spreadSheet.Close();
                }
            }
            return rowData;
        }
        /// <summary>
        /// Keeps cells in document order and drops any cell for which CreateFromCell returns null.
        /// Callers therefore find a column by ColumnNumber, not by index.
        /// </summary>
        private List<ExcelCellData> ExtractExcelData(string worksheetName, DocumentFormat.OpenXml.Spreadsheet.Row row, SharedStringManager sharedStringManager)
        {
            var rowCellList = new List<ExcelCellData>();
            for( DocumentFormat.OpenXml.Spreadsheet.Cell cell = row.GetFirstChild<DocumentFormat.OpenXml.Spreadsheet.Cell>();  cell != null; cell = cell.NextSibling<DocumentFormat.OpenXml.Spreadsheet.Cell>())
            {
                var rowCellData = ExcelCellData.CreateFromCell(worksheetName, cell, sharedStringManager);
                if( rowCellData != null) rowCellList.Add(rowCellData); 
            }
            return rowCellList;
        }

        /// <summary>
        /// Takes the first sheet whose name matches exactly, with case counting, and returns its
        /// relationship id for GetPartById; returns null when none matches.
        /// </summary>
        public string GetSheetIdFromName(WorkbookPart workbookPart, string name)
        {
            for (Sheet sheet = workbookPart.Workbook.Sheets.GetFirstChild<Sheet>(); sheet != null; sheet = sheet.NextSibling<Sheet>())
            {
                if (sheet.Name == name) return sheet.Id.Value;
            }
            return null;
        }


        private IEnumerable<string> ReadWorksheetNames(WorkbookPart workbookPart)
        {
            Sheet sheet = workbookPart.Workbook.Sheets.GetFirstChild<Sheet>();
            while (sheet != null)
            {
                var worksheetName = sheet.Name;
                // Moves to the next sheet before yielding, so the loop does not depend on the
                // caller's pace.
                sheet = sheet.NextSibling<Sheet>();
                yield return worksheetName;
            }
        }
        /// <summary>
        /// Returns a System.Data.DataTable object that represents the contents of the worksheet named assigned to
        /// the worksheetName parameter.
        /// </summary>
        /// <param name="filePath"></param>
        /// <param name="worksheetName"></param>
        /// <param name="headerRowCount"></param>
        /// <param name="headerRowStartNumber"></param>
        /// <param name="maxRowCount"></param>
        /// <returns></returns>
        public DataTable ReadWorksheetAsDataTable(string filePath, string worksheetName, int headerRowCount, int headerRowStartNumber, int maxRowCount = 0)
        {
            // Column 0 of the result is always the hidden row-index column; sheet columns follow
            // in header order.
            var dataTable = new DataTable();
            var workSheet = this.ReadWorksheetData(filePath, worksheetName, maxRowCount); 
            if (workSheet.Any())
            {
                var columnHeaders = this.BuildColumnHeaderNames(workSheet, headerRowCount, headerRowStartNumber, out int lastHeaderRowIndex);

                int colCount = 1;
                foreach (var columnHeader in columnHeaders)
                {
                    var hasDuplicate = false;
                    var columnAdded = false;
                    try
                    {
                        // DataTable column names are unique regardless of case, so "Qty" and "QTY"
                        // also clash. An empty header makes Add assign a default name such as
                        // "Column1".
                        dataTable.Columns.Add(columnHeader);
                        columnAdded = true;
                    }
                    catch (DuplicateNameException)
                    {
                        hasDuplicate = true;
                    }
                    if( !columnAdded && hasDuplicate)
                    {
                        // colCount starts at 1 for the hidden column, so the header at list
                        // position k gets the letter for k+1.
                        var colAlpha = ExcelCellData.ConvertColumnNumberToColumnAlpha(colCount);
                        dataTable.Columns.Add(string.Format("{0} ({1})", columnHeader, colAlpha));
                    }
                    colCount++;
                }
                //Add the rows
                foreach (var rowData in workSheet)
                {
                    var firstCell = rowData.FirstOrDefault();
                    // Skips empty rows and every row up to the last header row. If no header row
                    // was found, lastHeaderRowIndex stays -1 and every row is kept.
                    if (firstCell != null && firstCell.RowIndex > lastHeaderRowIndex)
                    {
                        var rowItems = new List<object>();
                        rowItems.Insert(0, firstCell.RowIndex);
                        // Each value is looked up by ColumnNumber, with null for missing cells.
                        // For example, headers [hidden, "Name", "Qty"] and a row 5 holding only
                        // column 2 = 7 give the row {5, null, 7}. Cells beyond the last header
                        // column are dropped.
                        for (int i = 1; i < columnHeaders.Count; i++)
                        {
                            firstCell = rowData.FirstOrDefault(x => x.ColumnNumber == i);
                            if (firstCell != null)
                            {
                                rowItems.Add(firstCell.Data);
                            }
                            else
                            {
                                rowItems.Add(null);
                            }
                        }
                        dataTable.Rows.Add(rowItems.ToArray());
                    }
                }
            }
            return dataTable;
        }
        /// <summary>
        /// Rejects a header count other than 1 or 2 and a start row below 1. It also needs at least
        /// twice headerRowCount row lists. The start row is matched against each list's first
        /// RowIndex, the sheet's row number, not its list position.
        /// </summary>
        private List<string> BuildColumnHeaderNames(List<List<ExcelCellData>> rowData, int headerRowCount, int headerStartRow, out int lastHeaderRowIndex)
        {
            //The only supported values for headerRowCount are 1 and 2.
            if (headerRowCount < 1 || headerRowCount > 2) throw new ArgumentOutOfRangeException("The only valid values for columnHeaderRowCount are 1 and 2.");
            if (headerStartRow < 1) throw new ArgumentOutOfRangeException("headerStartRow must be greater than zero. It is a 1-based index to the first column header row.");
            if (rowData.Count < headerRowCount + headerRowCount) throw new ArgumentOutOfRangeException("There are not enough rows in data.  Verify headerRowCount and headerStartRow");

            lastHeaderRowIndex = -1;
            var columnHeaders = new List<string>{COLUMN_NAME_HIDDEN_ROW_INDEX};
            //find the row that starts the header list.
            for (int i = 0; i < rowData.Count; i++)
            {
                if (rowData[i].Count == 0) continue;
                var firstCol = rowData[i][0];
                var rowIteratorIndex = (int)firstCol.RowIndex;
                if (rowIteratorIndex == headerStartRow)
                {
                    //this is the row that began the data.
                    if (headerRowCount == 1)
                    {
                        //Each column is named by just this single value
                        lastHeaderRowIndex = rowIteratorIndex;
                        // The last cell is taken as the row's highest column because cells stay in
                        // sheet order. Gaps up to it become empty names, so the list stays aligned
                        // with column numbers.
                        var lastCol = rowData[i].Last().ColumnNumber;
                        for (int j = 1; j <= lastCol; j++)
                        {
                            var col = rowData[i].FirstOrDefault(x => x.ColumnNumber == j);
                            if (col != null)
                            {
                                columnHeaders.Add(CleanString(col.DataAsString));
                            }
                            else
                            {
                                columnHeaders.Add(string.Empty);
                            }

                        }
                        return columnHeaders;
                    }
                    else if (headerRowCount == 2)
                    {
                        var topHeaderRow = rowData[i];
                        // The bottom row is the next row list, which is the next non-empty row in
                        // the sheet, not necessarily sheet row headerStartRow + 1.
                        var bottomHeaderRow = rowData[i + 1];
                        lastHeaderRowIndex = (int)bottomHeaderRow[0].RowIndex;
                        columnHeaders.AddRange(BuildTwoRowColumnHeader(topHeaderRow, bottomHeaderRow));
                        return columnHeaders;

                    }
                }
            }
            // Reached only when no row starts at headerStartRow. The result then holds just the
            // hidden column, and lastHeaderRowIndex is -1.
            return columnHeaders;
        }
        /// <summary>
        /// Merged grouping cells keep their value only in the first cell of the range, so a missing
        /// grouping value carries the previous column's value forward. For example, a grouping row
        /// with A="Size" and C="Weight" over a bottom row with A="W", B="H" and C="Kg" gives
        /// "Size^^^W", "Size^^^H" and "Weight^^^Kg".
        /// </summary>
        private List<string> BuildTwoRowColumnHeader(List<ExcelCellData> groupingRow, List<ExcelCellData> columnHeaderRow)
        {
            var columnHeaders = new List<string>();
            var lastCol = groupingRow.Last().ColumnNumber;
            // The wider of the two rows sets the column count, so bottom-row columns beyond the
            // last grouping cell still get names.
            if (columnHeaderRow.Count > 0 && columnHeaderRow.Last().ColumnNumber > lastCol) lastCol = columnHeaderRow.Last().ColumnNumber;
            string lastMerged = null;
            for (int j = 1; j <= lastCol; j++)
            {
                string mergedHeaderName = null;
                foreach (var item in groupingRow)
                {
                    if (item.ColumnNumber == j)
                    {
                        mergedHeaderName = item.DataAsString;
                        break;
                    }
                }
                // Only a column with no grouping cell at all inherits the previous value; a
                // grouping cell holding an empty string ends the carry-forward for later columns.
                if (mergedHeaderName == null) mergedHeaderName = lastMerged;

                string mergedColumnName = null;
                foreach (var item in columnHeaderRow)
                {
                    if (item.ColumnNumber == j)
                    {
                        mergedColumnName = item.DataAsString;
                        break;
                    }
                }
                if (mergedColumnName == null) mergedColumnName = string.Empty;

                if (!string.IsNullOrEmpty(mergedHeaderName) && !string.IsNullOrEmpty(mergedColumnName))
                {
                    columnHeaders.Add(CleanString(string.Format("{0}^^^{1}", mergedHeaderName, mergedColumnName)));
                }
                else
                {
                    if (string.IsNullOrEmpty(mergedHeaderName) && !string.IsNullOrEmpty(mergedColumnName))
                    {
                        columnHeaders.Add(CleanString(mergedColumnName));
                    }
                    else
                    {
                        // Covers a grouping value with an empty bottom cell, and also both values
                        // empty, which CleanString turns into an empty name.
                        columnHeaders.Add(CleanString(mergedHeaderName));
                    }
                }
                lastMerged = mergedHeaderName;
            }
            return columnHeaders;
        }

        /// <summary>
        /// Replaces only "\n" with a space, so "\r\n" leaves a trailing "\r"; null becomes an empty
        /// string.
        /// </summary>
        public string CleanString(string value)
        {
            if (value == null) return string.Empty;
            return value.Replace("\n", " ");
        }

        /// <summary>
        /// Scans upward from the last row list and returns the sheet row number of the first row
        /// with non-empty text in any of the given column numbers. Header rows are included in the
        /// scan.
        /// </summary>
        internal int GetLastNonEmptyRowIndex(string excelFilePath, string worksheetName, int headerRowCount, int headerRowStartNumber, int[] columnIndices)
        {
            var allRows = this.ReadWorksheetData(excelFilePath, worksheetName);
            if (allRows.Count > 0)
            {
                int headerEndRow;
                // Building the header names applies the same ArgumentOutOfRangeException checks as
                // ReadWorksheetAsDataTable, so bad header arguments fail here too.
                BuildColumnHeaderNames(allRows, headerRowCount, headerRowStartNumber, out headerEndRow);

                for (int i = allRows.Count - 1; i >= 0; i--)
                {
                    var currentRow = allRows[i];
                    foreach (var cell in currentRow.Where(x => columnIndices.Contains(x.ColumnNumber)))
                    {
                        if (!string.IsNullOrEmpty(cell.DataAsString))
                        {
                            return (int)cell.RowIndex; // we've found the last row that has any column of any significance.
                        }
                    }
                }
            }
            // With no rows or no match, the result is headerRowCount itself, a count rather than a
            // found row number.
            return headerRowCount;
        }
    }
}
