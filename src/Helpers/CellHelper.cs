using System.Linq;
using System.Text.RegularExpressions;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    internal static class CellHelper
    {
        /// <summary>
        /// Splits into digit and non-digit runs, so "B3" gives tokens "B" and "3": row 3, column 2.
        /// Expects letters first and a digit run present, otherwise tokens[1] throws.
        /// </summary>
        public static void FromCellToRowAndColumnIndex(string cell, out int rowIndex, out int columnIndex)
        {
            /*
             * DevNotes:    This takes a spreadsheet cell name like A32 or B3 and turns them into ints,
             *              where 32 is the rowIndex and A = 1 and B=2 from the column index.
             *  
            */

            string[] tokens = Regex.Matches(cell, "[0-9]+|[^0-9]+").Cast<Match>().Select(match => match.Value).ToArray();
            // An unparsable row leaves rowIndex at 0.
            int.TryParse(tokens[1], out rowIndex);
            // Base-26 without a zero digit: "AA" is 26*1 + 1 = 27.
            columnIndex = tokens[0].ToUpper()
                .Aggregate(0, (column, letter) => 26 * column + letter - 'A' + 1);
        }

        /// <summary>
        /// Inverse of FromCellToRowAndColumnIndex for columns from 1 up: column 28 gives "AB", so
        /// (3, 28) becomes "AB3".
        /// </summary>
        public static string FromRowAndColumnIndexToCell(int rowIndex, int columnIndex)
        {
            /*
             * DevNotes:    This takes the ints of the row and column index to the spreadsheet cell name like A32 or B3,
             *              where 32 is the rowIndex and A = 1, B=2, C=3,..., Z=26 from the column index.
             *  
            */

            columnIndex -= 1;
            string s = "";
            while (true)
            {
                // 65 is 'A', so a remainder of 0 to 25 maps to A to Z.
                int n = columnIndex % 26 + 65;
                columnIndex /= 26;
                s = ((char)n).ToString() + s;
                if (columnIndex > 0)
                {
                    // The extra decrement accounts for the missing zero digit: 27 becomes 26, then
                    // 0 after division, giving "AA".
                    columnIndex -= 1;
                }
                else if (columnIndex == 0)
                {
                    break;
                }
            }

            return s + rowIndex.ToString();
        }
    }
}
