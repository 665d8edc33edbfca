using System;
using System.Globalization;
using System.Xml.Serialization;

namespace Calrerel.Stratus.Works.Revit.Excel
{
    /// <summary>
    /// XmlSerializer mapping of a worksheet cell (&lt;c r="B3" t="s"&gt;&lt;v&gt;0&lt;/v&gt;&lt;/c&gt;). Not the
    /// OpenXml SDK's Cell; files in this namespace that mean the SDK's cell name it in full.
    /// </summary>
    public class Cell
    {
        private string _cellReference;

        /// <summary>
        /// The cell reference, such as "B3". Setting it fixes ColumnIndex and raises
        /// worksheet.MaxColumnIndex when this column lies further right.
        /// </summary>
        [XmlAttribute("r")]
        public string CellReference
        {
            get { return _cellReference; }
            set
            {
                _cellReference = value;
                ColumnIndex = GetColumnIndex(value);
                if (ColumnIndex > worksheet.MaxColumnIndex)
                    worksheet.MaxColumnIndex = ColumnIndex;
            }
        }

        /// <summary>
        /// Cell type: "s" for a shared string, "inlineStr", "str", "b", "e", or absent for a number.
        /// </summary>
        [XmlAttribute("t")]
        public string Type;

        [XmlElement("v")]
        public string Value;

        [XmlElement("is")]
        public SharedString InlineString;

        /// <summary>
        /// Zero-based column index taken from the reference: A is 0, Z is 25, AA is 26.
        /// </summary>
        [XmlIgnore]
        public int ColumnIndex;

        /// <summary>
        /// The cell text, with shared strings looked up in the workbook's shared-string table.
        /// </summary>
        [XmlIgnore]
        public string Text
        {
            get
            {
                if (Type == "s")
                    return Workbook.SharedStrings.si[int.Parse(Value, CultureInfo.InvariantCulture)].t;
                if (Type == "inlineStr")
                    return InlineString?.t;
                return Value;
            }
        }

        /// <summary>
        /// The cell value as a number. Throws FormatException when the value is not numeric.
        /// </summary>
        [XmlIgnore]
        public double Amount
        {
            get { return double.Parse(Text, NumberStyles.Float, CultureInfo.InvariantCulture); }
        }

        private static int GetColumnIndex(string cellReference)
        {
            int index = 0;
            foreach (char c in cellReference ?? string.Empty)
            {
                if (!char.IsLetter(c))
                    break;
                index = index * 26 + (char.ToUpperInvariant(c) - 'A' + 1);
            }
            return index - 1;
        }
    }
}
