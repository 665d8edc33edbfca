using DocumentFormat.OpenXml.Spreadsheet;
using System;
using System.Globalization;
using System.Linq;

namespace Calrerel.Stratus.Works.Revit.Excel
{
    /// <summary>
    /// Represents data extracted from an Excel workbook.
    /// </summary>
    public class ExcelCellData
    {
        /// <summary>
        /// The column alpha.
        /// </summary>
        private string _columnAlpha;

        /// <summary>
        /// The column number.
        /// </summary>
        private int _columnNumber;

        /// <summary>
        /// Gets or sets the column alpha.
        /// </summary>
        /// <value>
        /// The column alpha.
        /// </value>
        public string ColumnAlpha
        {
            get
            {
                return _columnAlpha;
            }

            set
            {
                if (_columnAlpha != value)
                {
                    _columnAlpha = value;
                    _columnNumber = ConvertColumnAlphaToColumnNumber(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the column number.
        /// </summary>
        /// <value>
        /// The column number.
        /// </value>
        public int ColumnNumber
        {
            get
            {
                return _columnNumber;
            }

            set
            {
                if (_columnNumber != value)
                {
                    _columnNumber = value;
                    _columnAlpha = ConvertColumnNumberToColumnAlpha(value);
                }
            }
        }

        /// <summary>
        /// Gets or sets the index of the row.
        /// </summary>
        /// <value>
        /// The index of the row.
        /// </value>
        public uint RowIndex { get; set; }

        /// <summary>
        /// Gets or sets the name of the worksheet.
        /// </summary>
        /// <value>
        /// The name of the worksheet.
        /// </value>
        public string WorksheetName { get; set; }

        /// <summary>
        /// Gets or sets the data.
        /// </summary>
        /// <value>
        /// The data.
        /// </value>
        public object Data { get; set; }

        /// <summary>
        /// Gets the data as string.
        /// </summary>
        /// <value>
        /// The data as string.
        /// </value>
        public string DataAsString
        {
            get
            {
                if (this.Data != null)
                {
                    return this.Data.ToString();
                }

                return null;
            }
        }

        /// <summary>
        /// Gets the cell reference.
        /// </summary>
        /// <value>
        /// The cell reference.
        /// </value>
        public string CellReference
        {
            get
            {
                return string.Format("{0}{1}", this.ColumnAlpha, this.RowIndex);
            }
        }

        /// <summary>
        /// Converts the column alpha to the number of the column.
        /// </summary>
        /// <param name="columnAlpha">The column alpha.</param>
        /// <returns>
        /// The column number.
        /// </returns>
        public static int ConvertColumnAlphaToColumnNumber(string columnAlpha)
        {
            char[] cArray = columnAlpha.ToUpperInvariant().ToCharArray();

            int columnNumber = 0;

            for (int i = 0; i < cArray.Length; ++i)
            {
                columnNumber *= 26;
                // Characters outside A–Z give out-of-range values.
                columnNumber += (cArray[i] - 65) + 1;
            }

            return columnNumber;
        }

        /// <summary>
        /// For example, 28 gives "AB", 26 gives "Z" and 27 gives "AA". Zero or negative input gives
        /// an empty string.
        /// </summary>
        public static string ConvertColumnNumberToColumnAlpha(int columnNumber)
        {
            var dividend = columnNumber;

            var columnName = string.Empty;

            while (dividend > 0)
            {
                // Subtracting 1 first maps 1..26 onto A..Z, because there is no zero digit.
                var modulo = ((dividend - 1) % 26);
                columnName = Convert.ToChar(65 + modulo).ToString() + columnName;
                dividend = ((dividend - modulo) / 26);
            }

            return columnName;
        }
        /// <summary>
        /// Returns null for a null cell or a reference lacking a row or column part. A cell with
        /// neither a CellValue nor an inline string is still returned, with Data null.
        /// </summary>
        internal static ExcelCellData CreateFromCell(string worksheetName, DocumentFormat.OpenXml.Spreadsheet.Cell cell, SharedStringManager sharedStringManager)
        {
            if (cell != null && TryParseCellReference(cell, out uint rowIndex, out string columnAlpha))
            {
                var excelCellData = new ExcelCellData
                {
                    RowIndex = rowIndex,
                    ColumnAlpha = columnAlpha,
                    WorksheetName = worksheetName
                };

                if (cell.CellValue != null)
                {
                    // With no data type, the raw text is kept as a string.
                    if (cell.DataType == null)
                    {
                        excelCellData.Data = cell.CellValue.InnerText;
                    }
                    else
                    {
                        switch (cell.DataType.Value)
                        {
                            case CellValues.Boolean:
                                // Only "0" maps to false. Any other text maps to true.
                                if (cell.CellValue.InnerText == "0")
                                {
                                    excelCellData.Data = false;
                                }
                                else
                                {
                                    excelCellData.Data = true;
                                }
                                break;
                            case CellValues.Date:
                                // Parsed with the invariant culture as an OLE Automation date.
                                // Unparsable text leaves Data null.
                                if (double.TryParse(cell.CellValue.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out double oaDate))
                                {
                                    excelCellData.Data = DateTime.FromOADate(oaDate);
                                }
                                break;
                            case CellValues.Number:
                                // An integer is preferred, with double as the fallback. For
                                // example, "42" gives int 42 and "42.5" gives a double. The
                                // integer parse uses the current culture and the double parse
                                // the invariant culture.
                                if (int.TryParse(cell.CellValue.InnerText, out int intValue))
                                {
                                    excelCellData.Data = intValue;
                                }
                                else if (double.TryParse(cell.CellValue.InnerText, NumberStyles.Float, CultureInfo.InvariantCulture, out double doubleValue))
                                {
                                    excelCellData.Data = doubleValue;
                                }
                                break;
                            case CellValues.SharedString:
                                excelCellData.Data = sharedStringManager.GetSharedStringValue(cell.CellValue).Trim();
                                break;
                            case CellValues.String:
                                excelCellData.Data = (cell.CellValue.InnerText).Trim();
                                break;
                            case CellValues.InlineString:
                                excelCellData.Data = (cell.CellValue.InnerText).Trim();
                                break;
                        }
                    }
                }
                else if (cell.InlineString != null)
                {
                    excelCellData.Data = cell.InlineString.InnerText.Trim();
                }

                return excelCellData;
            }

            return null;
        }

        /// <summary>
        /// Tries the parse cell reference.
        /// </summary>
        /// <param name="cell">The cell.</param>
        /// <param name="rowIndex">Index of the row.</param>
        /// <param name="columnAlpha">The column alpha.</param>
        /// <returns>
        ///   <c>true</c> if parsed; otherwise <c>false</c>.
        /// </returns>
        internal static bool TryParseCellReference(DocumentFormat.OpenXml.Spreadsheet.Cell cell, out uint rowIndex, out string columnAlpha)
        {
            // On failure the outputs stay at 0 and empty.
            rowIndex = 0;
            columnAlpha = string.Empty;

            if (cell != null && cell.CellReference != null && !string.IsNullOrEmpty(cell.CellReference.Value))
            {
                var columnRef = string.Empty;
                var rowRef = string.Empty;
                var cellReference = cell.CellReference.Value;

                for (var i = 0; i < cellReference.Length; i++)
                {
                    var ch = cellReference[i];

                    if (char.IsDigit(ch))
                    {
                        rowRef += ch.ToString();
                    }
                    else
                    {
                        columnRef += ch.ToString();
                    }
                }

                if (!string.IsNullOrEmpty(rowRef) && !string.IsNullOrEmpty(columnRef))
                {
                    columnAlpha = columnRef;
                    // A digit run beyond the uint range throws OverflowException.
                    rowIndex = uint.Parse(rowRef);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// For example, "B12" gives row 12 and column 2. Letters must come before digits. Fewer
        /// than two runs throws IndexOutOfRangeException, and an unparsable row leaves rowIndex at
        /// 0.
        /// </summary>
        public static void FromCellToRowAndColumnIndex(string cell, out int rowIndex, out int columnIndex)
        {
            var result = System.Text.RegularExpressions.Regex.Matches(cell, @"[0-9]+|[^0-9]+").Cast<System.Text.RegularExpressions.Match>().Select(match => match.Value).ToArray();
            int.TryParse(result[1], out rowIndex);
            columnIndex = result[0].ToUpper().Aggregate(0, (column, letter) => (26 * column) + letter - 65 + 1);
        }
    }
}
