/*
 * Carries one cell edit: a row index, a column index and new text.
 */
using System.Runtime.CompilerServices;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class FeederUpdate
    {
        public int RowIndex { get; set; }
        public int ColumnIndex { get; set; }
        public string NewValue { get; set; }
    }
}
