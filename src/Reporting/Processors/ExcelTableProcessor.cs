/*
 * Fills the worksheets of an Excel template with report data and returns the edited workbook as
 * bytes. For each sheet named in the input, any header overrides are written first. The column
 * list is then read from the sheet's first table definition or, failing that, from its first row.
 * One row per report item is appended from row 2 on, and the table range is widened to cover the
 * new rows. Each cell looks up its value by header text in the item's parameters. One
 * SharedStringManager serves all sheets, so every string cell and header goes through the
 * workbook's single shared string table with cached indices.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Calrerel.Stratus.Works.Revit.Reporting.Processors
{
    public class ExcelTableProcessor : BaseTemplateProcessor
    {
        /// <summary>
        /// Header names keyed by sheet name, set by SetColumnHeaderNameOverrides and applied when
        /// that sheet is processed; a sheet without an entry keeps its template headers.
        /// </summary>
        private Dictionary<string, IEnumerable<string>> columnHeaderNameOverrides;

        public ExcelTableProcessor()
        {
            this.columnHeaderNameOverrides = new Dictionary<string, IEnumerable<string>>();
        }

        /// <summary>
        /// Processes the report template.
        /// </summary>
        /// <param name="reportTemplate">The report template.</param>
        /// <param name="reportItemSet">The report items by sheet name.</param>
        /// <returns></returns>
        public override byte[] ProcessReportTemplateBytes(byte[] reportTemplate,
            Dictionary<string, List<ReportItem>> reportItemSet, out string validationErrors)
        {
            if (reportTemplate == null)
            {
                throw new ArgumentNullException("reportTemplate");
            }

            validationErrors = null;

            using (MemoryStream outputStream = new MemoryStream())
            {
                // The template is copied into an expandable MemoryStream so the package can be
                // opened for editing without touching the caller's array.
                outputStream.Write(reportTemplate, 0, reportTemplate.Length);

                using (SpreadsheetDocument document = SpreadsheetDocument.Open(outputStream, true))
                {
                    WorkbookPart workbookPart = document.WorkbookPart;
                    // The manager reads the shared string table in its constructor, so the
                    // workbook needs a shared string table part here.
                    SharedStringManager sharedStringManager = new SharedStringManager(workbookPart.SharedStringTablePart);

                    foreach (string sheetName in reportItemSet.Keys)
                    {
                        // The name is resolved to the sheet's relationship id, which is what
                        // GetPartById takes; a name with no matching sheet is skipped without
                        // error.
                        string sheetId = GetSheetIdFromName(workbookPart, sheetName);

                        if (!String.IsNullOrEmpty(sheetId))
                        {
                            WorksheetPart worksheetPart = workbookPart.GetPartById(sheetId) as WorksheetPart;

                            if (worksheetPart != null)
                            {
                                // Overrides are applied before GetTableInfo so the renamed
                                // headers, not the template's, become the keys used to look up
                                // item parameters.
                                SetWorksheetOverrides(sheetName, worksheetPart, sharedStringManager);

                                List<TableInfo> tableInfoInfoList = GetTableInfo(worksheetPart, sharedStringManager);
                                SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();

                                // Row 1 holds the headers, and the pre-increment below makes the
                                // first item row 2. After the loop rowNumber is the last written
                                // row: 4 items leave it at 5, and no items leave it at 1.
                                uint rowNumber = 1;
                                foreach (ReportItem reportItem in reportItemSet[sheetName])
                                {
                                    Row row = BuildSpreadsheetRowForRecord(reportItem, tableInfoInfoList, ++rowNumber, sharedStringManager);
                                    // Rows are appended after whatever rows the template's
                                    // SheetData already holds.
                                    sheetData.Append(row);
                                }

                                SetTableExtents(worksheetPart, (int)rowNumber, tableInfoInfoList.Count);

                                worksheetPart.Worksheet.Save();
                            }
                        }
                    }

                    workbookPart.Workbook.Save();
                    // Closing the document writes the package into outputStream; ToArray runs only
                    // after this using block ends, so the saved content is included.
                    document.Close();
                }

                return outputStream.ToArray();
            }
        }

        /// <summary>
        /// Registers header names for a sheet and must be called before ProcessReportTemplateBytes
        /// to take effect; a second call for the same sheet replaces the first. The sequence is
        /// enumerated twice during processing, once for the header cells and once for the table
        /// columns.
        /// </summary>
        public void SetColumnHeaderNameOverrides(string sheetName, IEnumerable<string> columnNames)
        {
            if (String.IsNullOrEmpty(sheetName))
            {
                throw new ArgumentNullException("sheetName");
            }

            if (columnNames == null)
            {
                throw new ArgumentNullException("columnNames");
            }

            this.columnHeaderNameOverrides[sheetName] = columnNames;
        }

        /// <summary>
        /// Builds one row with one cell per entry of tableInfoList, in list order, taking each
        /// value from the item's parameters by header text; a missing key gives an empty text cell.
        /// </summary>
        private Row BuildSpreadsheetRowForRecord(ReportItem reportItem,
            List<TableInfo> tableInfoList, uint rowNumber, SharedStringManager sharedStringManager)
        {
            Row sheetRow = new Row() { RowIndex = rowNumber };

            for (int columnNumber = 1; columnNumber <= tableInfoList.Count; ++columnNumber)
            {
                TableInfo tableInfo = tableInfoList[columnNumber - 1];
                object cellValue = String.Empty;

                if (reportItem.Parameters.ContainsKey(tableInfo.ColumnHeaderText))
                {
                    cellValue = reportItem.Parameters[tableInfo.ColumnHeaderText];
                }

                UInt32Value cellStyleIndex = null;

                if (tableInfo.ColumnStyleIndex.HasValue)
                {
                    cellStyleIndex = new UInt32Value(tableInfo.ColumnStyleIndex.Value);
                }

                Cell cell = null;

                // Only double, int and float are written as numbers; other numeric types such as
                // decimal or long fall through to the text branch below.
                if (cellValue is double || cellValue is int || cellValue is float)
                {
                    // The value is written with the invariant culture, so the decimal separator is
                    // always a point in the stored value.
                    cell = new Cell() { DataType = CellValues.Number, CellValue = new CellValue(Convert.ToString(cellValue, CultureInfo.InvariantCulture)), StyleIndex = cellStyleIndex };
                }
                else if (cellValue is DateTime)
                {
                    DateTime dateTimeValue = (DateTime)cellValue;
                    // ToOADate gives the serial day number that Excel uses. The cell has no
                    // DataType, so it is numeric and shows as a date only if the column style
                    // formats it that way.
                    string nonTextCellValue = dateTimeValue.ToOADate().ToString(CultureInfo.InvariantCulture);
                    cell = new Cell() { CellValue = new CellValue(nonTextCellValue), StyleIndex = cellStyleIndex };
                }
                else
                {
                    string textCellValue = "";
                    UInt32Value tableStyleIndex = cellStyleIndex;

                    if (cellValue != null)
                    {
                        textCellValue = cellValue.ToString();
                        // The line count is the number of Environment.NewLine occurrences plus
                        // one; a value with two line breaks gives 3, so the row gets a custom
                        // height of 45 points.
                        int newLines = Regex.Matches(textCellValue, System.Environment.NewLine).Count + 1;
                        if (newLines > 1)
                        {
                            sheetRow.CustomHeight = true;
                            sheetRow.Height =  newLines * 15;
                            // For multi-line text this style index takes the place of any column
                            // style.
                            tableStyleIndex = Convert.ToUInt32(17);
                        }
                    }

                    // A null value arrives here as an empty string, which is still stored as a
                    // shared string entry.
                    cell = new Cell() { DataType = CellValues.SharedString, CellValue = new CellValue(sharedStringManager.GetSharedStringIndex(textCellValue)), StyleIndex = tableStyleIndex };
                }

                // Gives the A1-style address; column 3 of row 5 becomes C5.
                cell.CellReference = String.Format("{0}{1}", ConvertColumnNumberToColumnAlpha(columnNumber), rowNumber);

                sheetRow.AppendChild<Cell>(cell);
            }

            return sheetRow;
        }

        /// <summary>
        /// Builds the ordered column list that drives row building. Names come from the first table
        /// definition if the sheet has one, otherwise from the cells of the first row. Column
        /// styles are attached afterwards.
        /// </summary>
        private List<TableInfo> GetTableInfo(WorksheetPart worksheetPart, SharedStringManager sharedStringManager)
        {
            List<TableInfo> tableInfoList = new List<TableInfo>();
            TableDefinitionPart tableDefinitionPart = worksheetPart.TableDefinitionParts.FirstOrDefault();

            if (tableDefinitionPart != null)
            {
                foreach (TableColumn tableColumn in tableDefinitionPart.Table.TableColumns)
                {
                    tableInfoList.Add(new TableInfo() { ColumnHeaderText = tableColumn.Name });
                }
            }
            else
            {
                Row headerRow = worksheetPart.Worksheet.GetFirstChild<SheetData>().GetFirstChild<Row>();

                if (headerRow != null)
                {
                    for (Cell headerCell = headerRow.GetFirstChild<Cell>(); headerCell != null; headerCell = headerCell.NextSibling<Cell>())
                    {
                        // Only shared-string and inline-string header cells add an entry; numeric,
                        // formula or empty cells are skipped, so the list can hold fewer entries
                        // than the row has cells.
                        if (headerCell.DataType != null && headerCell.DataType == CellValues.SharedString)
                        {
                            tableInfoList.Add(new TableInfo() { ColumnHeaderText = sharedStringManager.GetSharedStringValue(headerCell.CellValue) });

                        }
                        else if (headerCell.InlineString != null && headerCell.InlineString.Text != null && !string.IsNullOrEmpty(headerCell.InlineString.Text.InnerText))
                        {
                            tableInfoList.Add(new TableInfo() { ColumnHeaderText = headerCell.InlineString.Text.InnerText });
                        }
                    }
                }
            }

            // Styles are matched by position: the nth Column element sets the style of the nth
            // entry, whatever Min and Max range it declares. Column elements past the end of the
            // list are ignored.
            Columns columns = worksheetPart.Worksheet.GetFirstChild<Columns>();

            if (columns != null)
            {
                int index = 0;
                foreach (Column column in columns)
                {
                    if (index < tableInfoList.Count && tableInfoList[index] != null)
                    {
                        if (column.Style != null && column.Style.HasValue)
                        {
                            tableInfoList[index].ColumnStyleIndex = column.Style.Value;
                        }
                        else
                        {
                            tableInfoList[index].ColumnStyleIndex = null;
                        }
                    }
                    index++;
                }
            }

            return tableInfoList;
        }

        /// <summary>
        /// Walks the workbook's Sheet elements in order and returns the relationship id of the
        /// first one whose name matches exactly (case-sensitive), or null if none does.
        /// </summary>
        private string GetSheetIdFromName(WorkbookPart workbookPart, string name)
        {
            for (Sheet sheet = workbookPart.Workbook.Sheets.GetFirstChild<Sheet>(); sheet != null; sheet = sheet.NextSibling<Sheet>())
            {
                if (sheet.Name == name)
                {
                    return sheet.Id.Value;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets the first table's range to run from A1 to the last column and row written; 3
        /// columns with rowNumber 6 give A1:C6. The table's AutoFilter, if any, gets the same range
        /// so filtering covers the new rows. A sheet without a table definition is left unchanged.
        /// </summary>
        private void SetTableExtents(WorksheetPart worksheetPart, int tableRowCount, int tableColumnCount)
        {
            TableDefinitionPart tableDefinitionPart = worksheetPart.TableDefinitionParts.FirstOrDefault();

            if (tableDefinitionPart != null)
            {
                string tableExtent = String.Format("A1:{0}{1}", ConvertColumnNumberToColumnAlpha(tableColumnCount), tableRowCount);
                Table table = tableDefinitionPart.Table;
                table.Reference = tableExtent;

                AutoFilter autoFilter = table.GetFirstChild<AutoFilter>();

                if (autoFilter != null)
                {
                    autoFilter.Reference = tableExtent;
                }
            }
        }

        /// <summary>
        /// Converts a 1-based column number to letters in bijective base 26. Tracing 28: (28-1)%26
        /// = 1 gives B and dividend becomes (28-1)/26 = 1; then (1-1)%26 = 0 gives A, so the result
        /// is AB. Zero or negative input yields an empty string.
        /// </summary>
        private string ConvertColumnNumberToColumnAlpha(int columnNumber)
        {
            //Ref: http://stackoverflow.com/questions/181596/how-to-convert-a-column-number-eg-127-into-an-excel-column-eg-aa

            int dividend = columnNumber;
            string columnName = String.Empty;

            while (dividend > 0)
            {
                int modulo = (dividend - 1) % 26;

                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;

                dividend = (dividend - modulo) / 26;
            }

            return columnName;
        }

        /// <summary>
        /// Writes the registered names into the first row's cells in order, adding cells when the
        /// row has fewer, and creates an empty header row if SheetData has none. It then renames
        /// the first table's columns the same way. Header cells beyond the number of names keep
        /// their old values.
        /// </summary>
        private void SetWorksheetOverrides(string worksheetName, WorksheetPart worksheetPart, SharedStringManager sharedStringManager)
        {
            if (this.columnHeaderNameOverrides.ContainsKey(worksheetName))
            {
                IEnumerable<string> columnNames = this.columnHeaderNameOverrides[worksheetName];

                //Replace header values
                SheetData sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();
                Row headerRow = sheetData.GetFirstChild<Row>();

                if (headerRow == null)
                {
                    headerRow = new Row();
                    sheetData.AppendChild<Row>(headerRow);
                }

                Cell currentCell = headerRow.GetFirstChild<Cell>();

                foreach (string columnName in columnNames)
                {
                    if (currentCell == null)
                    {
                        currentCell = new Cell();
                        headerRow.AppendChild<Cell>(currentCell);
                    }

                    // Every overridden header cell becomes a shared-string cell, whatever it held
                    // before, so GetTableInfo can read it back.
                    currentCell.DataType = CellValues.SharedString;
                    currentCell.CellValue = new CellValue(sharedStringManager.GetSharedStringIndex(columnName));

                    currentCell = currentCell.NextSibling<Cell>();
                }

                //Replace table column names
                TableDefinitionPart tableDefinitionPart = worksheetPart.TableDefinitionParts.FirstOrDefault();

                if (tableDefinitionPart != null)
                {
                    TableColumn currentTableColumn = tableDefinitionPart.Table.TableColumns.GetFirstChild<TableColumn>();

                    // Table columns are renumbered 1 to n in name order, and the column count is
                    // set to n, the number of names.
                    uint columnId = 1;
                    foreach (string columnName in columnNames)
                    {
                        if (currentTableColumn == null)
                        {
                            currentTableColumn = new TableColumn();
                            tableDefinitionPart.Table.TableColumns.AppendChild<TableColumn>(currentTableColumn);
                        }

                        currentTableColumn.Id = new UInt32Value(columnId);
                        currentTableColumn.Name = columnName;

                        currentTableColumn = currentTableColumn.NextSibling<TableColumn>();
                        columnId++;
                    }

                    tableDefinitionPart.Table.TableColumns.Count = columnId - 1;
                }
            }
        }

        /// <summary>
        /// Pairs a column's header text, which serves as the parameter key, with the style index of
        /// the worksheet Column at the same position, or null when that column has no style.
        /// </summary>
        private class TableInfo
        {
            public string ColumnHeaderText
            {
                get;
                set;
            }

            public uint? ColumnStyleIndex
            {
                get;
                set;
            }
        }
    }

    /// <summary>
    /// Finds and adds entries in a workbook's shared string table and returns indices as text ready
    /// for CellValue. Each index found or added is cached per string, so repeated values skip the
    /// linear scan.
    /// </summary>
    internal class SharedStringManager
    {
        private Dictionary<string, int> foundStrings;
        private SharedStringTable sharedStringTable;

        public SharedStringManager(SharedStringTablePart sharedStringTablePart)
        {
            this.foundStrings = new Dictionary<string, int>();
            this.sharedStringTable = sharedStringTablePart.SharedStringTable;
        }

        /// <summary>
        /// Returns the zero-based position of the first item whose plain text equals value. When
        /// none matches it appends a new item, whose index equals the number of items scanned, that
        /// is, the old item count.
        /// </summary>
        public string GetSharedStringIndex(string value)
        {
            if (this.foundStrings.ContainsKey(value))
            {
                return this.foundStrings[value].ToString();
            }

            int index = 0;
            SharedStringItem sharedStringItem = this.sharedStringTable.GetFirstChild<SharedStringItem>();

            while (sharedStringItem != null)
            {
                // Items made only of rich-text runs have no single Text child, so the Text
                // property is null and such items are skipped.
                if (sharedStringItem.Text != null && sharedStringItem.Text.Text == value)
                {
                    this.foundStrings[value] = index;

                    return index.ToString();
                }

                sharedStringItem = sharedStringItem.NextSibling<SharedStringItem>();

                ++index;
            }

            sharedStringItem = new SharedStringItem();
            sharedStringItem.Text = new Text(value);
            this.sharedStringTable.AppendChild<SharedStringItem>(sharedStringItem);

            this.foundStrings[value] = index;

            return index.ToString();
        }

        /// <summary>
        /// Walks the table's children in order and returns the text of the one at index; a
        /// rich-text item returns its concatenated inner text. An index past the end returns null.
        /// </summary>
        public string GetSharedStringValue(int index)
        {
            int currentIndex = 0;
            foreach (SharedStringItem sharedStringItem in sharedStringTable)
            {
                if (currentIndex == index)
                {
                    return sharedStringItem.Text != null ? sharedStringItem.Text.InnerText : sharedStringItem.InnerText;
                }

                currentIndex++;
            }

            return null;
        }

        public string GetSharedStringValue(CellValue cellValue)
        {
            int index;
            // A cell value that is not an integer gives an empty string rather than an error.
            if (Int32.TryParse(cellValue.Text, out index))
            {
                return GetSharedStringValue(index);
            }
            else
            {
                return String.Empty;
            }
        }
    }
}
