/*
 * Holds one spreadsheet row read by XmlSerializer and spreads its sparse cells into a dense array
 * indexed by column.
 */
using System.Xml;
using System.Xml.Serialization;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml;
using Text = DocumentFormat.OpenXml.Spreadsheet.Text;
using DocumentFormat.OpenXml.Wordprocessing;
using DocumentFormat.OpenXml.Validation;
using Calrerel.Stratus.Works.Revit.Application;

namespace Calrerel.Stratus.Works.Revit.Excel
{
    public class Row
    {
        [XmlElement("c")]
        public Cell[] FilledCells;

        [XmlIgnore]
        public Cell[] Cells;

        /// <summary>
        /// Each filled cell goes to the slot given by its ColumnIndex. For example, cells with
        /// indexes 0 and 3 and NumberOfColumns 5 give [c0, null, null, c3, null]. An index of
        /// NumberOfColumns or more throws IndexOutOfRangeException.
        /// </summary>
        public void ExpandCells(int NumberOfColumns)
        {
            Cells = new Cell[NumberOfColumns];
            if (FilledCells != null)
                foreach (Cell c in FilledCells)
                    Cells[c.ColumnIndex] = c;
            // A second call on the same row leaves Cells all null, because FilledCells is then null.
            FilledCells = null;
        }
    }
}
