using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;
using Calrerel.Stratus.Works.Revit.Logging;
using BooleanValue = DocumentFormat.OpenXml.BooleanValue;
using StringValue = DocumentFormat.OpenXml.StringValue;
using OpenXmlRow = DocumentFormat.OpenXml.Spreadsheet.Row;
using OpenXmlCell = DocumentFormat.OpenXml.Spreadsheet.Cell;

namespace Calrerel.Stratus.Works.Revit.Excel
{
    public class ExcelDocumentWriter
    {
        public ExcelDocumentWriter( ILogger logger )
        {
            _logger = logger;
        }

        public void WriteDataToWorkbook( string excelFilePath, List<ExcelCellData> data, bool forceRecalculation = false, List<ExcelMergeCellSet> cellsToMerge = null)
        {
            // Stream the file into memory to avoid file locking issues
            using ( var stream = new MemoryStream() )
            {
                // The whole file is loaded into memory and edited there, so the file is not held
                // open while the package is modified; it is overwritten only after the document is
                // closed and flushed into the stream.
                byte[] byteArray = File.ReadAllBytes(excelFilePath);
                stream.Write(byteArray, 0, byteArray.Length);

                // Open the document for editing
                using ( var document = SpreadsheetDocument.Open(stream, true) )
                {
                    UpdateDocument(document, data, cellsToMerge);

                    // Optionally forceRecalculation
                    if ( forceRecalculation )
                    {
                        // Both flags are needed so spreadsheet applications rebuild every formula
                        // result on open instead of trusting cached values the writer left stale;
                        // this assumes CalculationProperties already exists in the template.
                        document.WorkbookPart.Workbook.CalculationProperties.ForceFullCalculation = new BooleanValue(true);
                        document.WorkbookPart.Workbook.CalculationProperties.FullCalculationOnLoad = new BooleanValue(true);
                    }

                    // Close
                    document.Close();
                }

                // Write back to the file
                File.WriteAllBytes(excelFilePath, stream.ToArray());
            }
        }

        private void UpdateDocument( SpreadsheetDocument document, List<ExcelCellData> data, List<ExcelMergeCellSet> cellsToMerge = null)
        {
            var workbookPart = document.WorkbookPart;
            // One string manager serves every sheet, since the shared string table is
            // workbook-wide.
            var sharedStringManager = new SharedStringManager(workbookPart.SharedStringTablePart);

            // Each sheet is handled once with all of its items; unknown sheet names are logged and
            // their data skipped.
            foreach ( var worksheetName in data.Select(x => x.WorksheetName).Distinct() )
            {
                // Select all data for this worksheet
                var sheetId = GetSheetIdFromName(workbookPart, worksheetName);
                if ( sheetId == null )
                {
                    _logger.WarnFormat("Could not find Worksheet name '{0}' in excel file.", worksheetName);
                    continue;
                }

                var worksheetPart = ( WorksheetPart )workbookPart.GetPartById(sheetId);
                var worksheetData = data.Where(x => x.WorksheetName == worksheetName);
                UpdateWorksheet(worksheetPart, worksheetData, sharedStringManager, cellsToMerge);
            }
        }

        private void UpdateWorksheet( WorksheetPart worksheetPart, IEnumerable<ExcelCellData> worksheetData, SharedStringManager sharedStringManager, List<ExcelMergeCellSet> cellsToMerge = null)
        {
            var sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();

            // Process worksheet data by row
            var rowList = new List<ExcelCellData>(from x in worksheetData orderby x.RowIndex, x.ColumnNumber select x);
            foreach ( var rowData in rowList.GroupBy(x => x.RowIndex) )
            {
                var rowNumber = rowData.Key;

                // See if we can find an existing row
                var row = FindRow(sheetData, x => x.RowIndex.Value == rowNumber);
                if ( row != null )
                {
                    UpdateRow(row, rowData, sharedStringManager);
                }
                else
                {
                    // No row exists. Find the first row with data (i.e. not the row with the headings)
                    // and use that as a template row to create a new row
                    OpenXmlRow firstNonEmptyRow = FindRow(sheetData, x => x.RowIndex.Value > 2);
                    if ( firstNonEmptyRow == null )
                    {
                        firstNonEmptyRow = FindRow(sheetData, x => x.RowIndex.Value > 1);
                    }

                    if ( firstNonEmptyRow == null )
                    {
                        firstNonEmptyRow = FindRow(sheetData, x => x.RowIndex.Value != 0);
                    }

                    if ( firstNonEmptyRow != null )
                    {
                        // The clone is filled before insertion so its copied values and formulas
                        // are already cleared.
                        var newRow = CloneRow(firstNonEmptyRow, rowNumber);
                        UpdateRow(newRow, rowData, sharedStringManager);
                        InsertNewRow(sheetData, newRow);
                    }
                }
            }

            // New merges go into the existing MergeCells element when there is one; otherwise a
            // new element is built and inserted only if it ended up with at least one child.
            if ( cellsToMerge != null )
            {
                // See if there's already a merge cells element in the worksheet
                MergeCells prevMergeCells = null;
                var currMergeCells = worksheetPart.Worksheet.GetFirstChild<MergeCells>();
                if ( currMergeCells != null )
                {
                    prevMergeCells = currMergeCells;
                }
                else
                {
                    prevMergeCells = new MergeCells();
                }

                foreach ( var mergeCellSet in cellsToMerge )
                {
                    // An existing merge counts as a match only when one of its ends equals a
                    // reference exactly.

                    // The caller's list is read as given, so First() is the start reference and
                    // Last() the end reference.
                    var startRange = currMergeCells?.Elements<MergeCell>().FirstOrDefault(x => x.Reference.Value.Split(':').Contains(mergeCellSet.CellsToMerge.First()));
                    var endRange = currMergeCells?.Elements<MergeCell>().FirstOrDefault(x => x.Reference.Value.Split(':').Contains(mergeCellSet.CellsToMerge.Last()) && !x.Equals(startRange));
                    var centerRange = mergeCellSet.CellsToMerge.Count == 3 && currMergeCells != null ? currMergeCells.Elements<MergeCell>().FirstOrDefault(x => x.Reference.Value.Split(':').Contains(mergeCellSet.CellsToMerge[1])) : null;

                    // When both ends are already ends of existing merges, those merges are replaced
                    // by one spanning from the start of the first to the end of the second; the
                    // middle merge is removed only when the set has exactly three references.
                    if ( startRange != null && endRange != null )
                    {
                        string startRangeRef = startRange.Reference.Value.Split(':')[ 0 ];
                        string endRangeRef = endRange.Reference.Value.Split(':')[ 1 ];

                        prevMergeCells.Append(new MergeCell()
                        {
                            Reference = new StringValue(string.Concat(startRangeRef, ":", endRangeRef))
                        });

                        startRange.Remove();
                        endRange.Remove();
                        centerRange?.Remove();
                    }
                    else if ( startRange == null && endRange == null )
                    {
                        var mergeCellRange = mergeCellSet.CellsToMerge.First() + ":" + mergeCellSet.CellsToMerge.Last();
                        prevMergeCells.Append(new MergeCell()
                        {
                            Reference = new StringValue(mergeCellRange)
                        });
                    }
                }

                // Worksheet children must follow the schema order, so the new MergeCells goes
                // right after the latest-ordered element present among those that come before it,
                // falling back to right after SheetData.
                if ( currMergeCells == null && prevMergeCells.ChildElements.Count > 0 )
                {
                    
                    // Checked MSDN and based on pattern in location of existing elements, this seems to be the correct order
                    var worksheet = worksheetPart.Worksheet;

                    if ( worksheet.Elements<CustomSheetViews>().Count() > 0 )
                    {
                        worksheet.InsertAfter(prevMergeCells, worksheet.Elements<CustomSheetViews>().First());
                    }
                    else if ( worksheet.Elements<DataConsolidate>().Count() > 0 )
                    {
                        worksheet.InsertAfter(prevMergeCells, worksheet.Elements<DataConsolidate>().First());
                    }
                    else if ( worksheet.Elements<SortState>().Count() > 0 )
                    {
                        worksheet.InsertAfter(prevMergeCells, worksheet.Elements<SortState>().First());
                    }
                    else if ( worksheet.Elements<AutoFilter>().Count() > 0 )
                    {
                        worksheet.InsertAfter(prevMergeCells, worksheet.Elements<AutoFilter>().First());
                    }
                    else if ( worksheet.Elements<Scenarios>().Count() > 0 )
                    {
                        worksheet.InsertAfter(prevMergeCells, worksheet.Elements<Scenarios>().First());
                    }
                    else if ( worksheet.Elements<ProtectedRanges>().Count() > 0 )
                    {
                        worksheet.InsertAfter(prevMergeCells, worksheet.Elements<ProtectedRanges>().First());
                    }
                    else if ( worksheet.Elements<SheetProtection>().Count() > 0 )
                    {
                        worksheet.InsertAfter(prevMergeCells, worksheet.Elements<SheetProtection>().First());
                    }
                    else if ( worksheet.Elements<SheetCalculationProperties>().Count() > 0 )
                    {
                        worksheet.InsertAfter(prevMergeCells, worksheet.Elements<SheetCalculationProperties>().First());
                    }
                    else
                    {
                        worksheet.InsertAfter(prevMergeCells, worksheet.Elements<SheetData>().First());
                    }
                }
            }
        }

        private OpenXmlRow CloneRow( OpenXmlRow row, uint rowIndex )
        {
            // Captured before RowIndex is changed; used to rewrite each cell reference.
            string oldRowIndex = row.RowIndex;
            var newRow = (OpenXmlRow)row.Clone();
            newRow.RowIndex = rowIndex;

            for ( var cell = newRow.GetFirstChild<OpenXmlCell>(); cell != null; cell = cell.NextSibling<OpenXmlCell>())
            {
                if ( cell.CellReference != null )
                {
                    string cellReference = cell.CellReference.Value;
                    // The row number is swapped by plain text replacement, so a reference whose
                    // column letters look like the digits is safe but an old index of 1 in "A11"
                    // would be replaced in both places.
                    cell.CellReference.Value = cellReference.Replace(oldRowIndex, rowIndex.ToString());
                    // Values are emptied so no template data leaks into the new row.
                    cell.CellValue = new CellValue();

                    // Clear any formula since we always override these cells with data from Revit
                    cell.CellFormula = null;
                }
            }

            return newRow;
        }

        private void UpdateRow( OpenXmlRow row, IEnumerable<ExcelCellData> rowData, SharedStringManager sharedStringManager )
        {
            // Items without a column letter have no target cell and are skipped.
            foreach ( var item in rowData.Where(x => !string.IsNullOrEmpty(x.ColumnAlpha)) )
            {
                // See if cell already exists
                var cell = FindCell(row, x => x.CellReference.Value == item.CellReference);
                if ( cell != null )
                {
                    SetCellValue( cell, item, sharedStringManager );
                }
                else
                {
                    // Cell doesn't exist. Create one and insert into corrrect place in the row
                    OpenXmlCell newCell = new OpenXmlCell
                    {
                        CellReference = item.CellReference
                    };
                    SetCellValue( newCell, item, sharedStringManager );
                    // Cells must stay in column order within a row, so new cells are placed by
                    // column number rather than appended.
                    InsertNewCell(row, newCell);
                }
            }
        }

        private OpenXmlCell FindCell( OpenXmlRow row, Func<OpenXmlCell, bool> predicate )
        {
            for ( var cell = row.GetFirstChild<OpenXmlCell>(); cell != null; cell = cell.NextSibling<OpenXmlCell>() )
            {
                if ( predicate( cell ) )
                {
                    return cell;
                }
            }

            return null;
        }

        private OpenXmlRow FindRow( SheetData sheet, Func<OpenXmlRow, bool> predicate )
        {
            for ( var row = sheet.GetFirstChild<OpenXmlRow>(); row != null; row = row.NextSibling<OpenXmlRow>() )
            {
                if ( predicate( row ) )
                {
                    return row;
                }
            }

            return null;
        }


        private void InsertNewCell( OpenXmlRow row, OpenXmlCell newCell )
        {
            var newColumnNumber = GetColumnNumber(newCell);

            for ( var cell = row.GetFirstChild<OpenXmlCell>(); cell != null; cell = cell.NextSibling<OpenXmlCell>() )
            {
                // Pattern: Want to insert the new cell before the first cell in the row that has an index
                // greater than the new cell's index

                if ( GetColumnNumber( cell ) > newColumnNumber )
                {
                    row.InsertBefore(newCell, cell);
                    newCell = null;
                    break;
                }

                // Flip-side of the coin. If there's a new cell and we don't find one that's bigger,
                // that means the new cell goes at the end of the row
                var nextCell = cell.NextSibling<OpenXmlCell>();
                if ( nextCell != null && GetColumnNumber( nextCell ) > newColumnNumber )
                {
                    row.InsertBefore(newCell, nextCell);
                    newCell = null;
                    break;
                }
            }

            // If the new cell wasn't inserted, it goes at the end of the row
            if ( newCell != null )
            {
                row.AppendChild(newCell);
            }
        }

        /// <summary>
        /// Rows must stay ordered by RowIndex inside SheetData; the new row goes before the first
        /// row with a larger index, or at the end.
        /// </summary>
        private void InsertNewRow( SheetData sheetData, OpenXmlRow newRow)
        {
            // Pattern: Want to insert the new row before the first row in the sheet that has an index
            // greater than the new row's index
            uint newRowIndex = newRow.RowIndex.Value;

            for ( var row = sheetData.GetFirstChild<OpenXmlRow>(); row != null; row = row.NextSibling<OpenXmlRow>() )
            {
                if ( row.RowIndex.Value > newRowIndex )
                {
                    sheetData.InsertBefore(newRow, row);
                    newRow = null;
                    break;
                }
                
                // Flip-side of the coin. If there's a new row and we don't find one that's bigger,
                // that means the new row goes at the end of the sheet
                var nextRow = row.NextSibling<OpenXmlRow>();
                if ( nextRow != null && nextRow.RowIndex.Value > newRowIndex)
                {
                    sheetData.InsertBefore(newRow, nextRow);
                    newRow = null;
                    break;
                }
            }

            // If the new row wasn't inserted, it goes at the end of the sheet
            if ( newRow != null )
            {
                sheetData.AppendChild(newRow);
            }
        }

        /// <summary>
        /// Returns -1 when the reference cannot be parsed, which places such cells before any valid
        /// column.
        /// </summary>
        private int GetColumnNumber( OpenXmlCell cell )
        {
            uint rowNumber;
            string columnAlpha;
            if ( cell != null && ExcelCellData.TryParseCellReference( cell, out rowNumber, out columnAlpha ) )
            {
                return ExcelCellData.ConvertColumnAlphaToColumnNumber( columnAlpha );
            }

            return -1;
        }

        private static void SetCellValue( OpenXmlCell cell, ExcelCellData item, SharedStringManager sharedStringManager )
        {
            // Formula cells keep their formula and cached value; the item's data is ignored for
            // them.
            if ( cell.CellFormula != null )
            {
                // Do not set a cell value for cells with a formula. Because we are using a template file, there
                // could be many cells with formula in them
                return;
            }

            // Null data writes an empty value but leaves the existing DataType in place.
            if ( item.Data == null )
            {
                cell.CellValue = new CellValue();
            }
            else if ( item.Data is double )
            {
                // Set the Cell DataType to a number type even though we send XML data as a string with the decimal value. This will
                // make sure items are stored as a number, but without our change here, the item would get formatted into a general number (i.e. 1.00E-03)
                cell.DataType = CellValues.Number;
                cell.CellValue = new CellValue(((double)item.Data).ToString(CultureInfo.InvariantCulture));
            }
            else if ( item.Data is int )
            {
                // Set the Cell DataType to a number type even though we send XML data as a string with just the decimal value.
                // This will make sure items are stored as a number, but doesn't add the extra decimal point in the end
                cell.DataType = CellValues.Number;
                cell.CellValue = new CellValue(item.DataAsString);
            }
            else
            {
                // Every other datatype is converted into a shared string and put into the string table
                cell.DataType = CellValues.SharedString;
                // Strings are stored once in the shared string table and the cell holds only the
                // index.
                cell.CellValue = new CellValue(sharedStringManager.GetSharedStringIndex(item.DataAsString));
            }
        }


        /// <summary>
        /// Returns the relationship id of the sheet, not its numeric sheet id, since that is what
        /// GetPartById expects; null when no sheet has that name.
        /// </summary>
        private string GetSheetIdFromName( WorkbookPart workbookPart, string name )
        {
            // Get the first sheet
            var sheet = workbookPart.Workbook.Sheets.GetFirstChild<Sheet>();

            // Iterate through looking for a sheet with a match name
            while ( sheet != null )
            {
                if ( sheet.Name == name )
                {
                    return sheet.Id.Value;
                }

                sheet = sheet.NextSibling<Sheet>();
            }

            return null;
        }

        /// <summary>
        /// References are listed in order from start to end; two or three entries are handled.
        /// </summary>
        public class ExcelMergeCellSet
        {
            public List<string> CellsToMerge = new List<string>();
        }

        private ILogger _logger;
    }
}
