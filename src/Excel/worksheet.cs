using System;
using System.Xml.Serialization;

namespace Calrerel.Stratus.Works.Revit.Excel
{

    /// <summary>
    /// XmlSerializer mapping of a worksheet part, limited to the rows in sheetData.
    /// </summary>
    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.openxmlformats.org/spreadsheetml/2006/main")]
    [System.Xml.Serialization.XmlRootAttribute("worksheet", Namespace = "http://schemas.openxmlformats.org/spreadsheetml/2006/main")]
    public class worksheet
    {
        [XmlArray("sheetData")]
        [XmlArrayItem("row")]
        public Row[] Rows;

        /// <summary>
        /// Not in the XML and must be set before ExpandRows. It fixes every row's Cells length.
        /// </summary>
        [XmlIgnore]
        public int NumberOfColumns;
        /// <summary>
        /// Static, so one value is shared by all instances, and XmlSerializer skips it.
        /// </summary>
        public static int MaxColumnIndex;

        /// <summary>
        /// Call once per instance. ExpandCells clears FilledCells, so a repeat call leaves every
        /// row's Cells all null.
        /// </summary>
        public void ExpandRows()
        {
            foreach (Row r in this.Rows)
                r.ExpandCells(this.NumberOfColumns);
        }
    }
}
