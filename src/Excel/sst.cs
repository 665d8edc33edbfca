/*
 * Gives the XmlSerializer mapping for a shared string table root in the SpreadsheetML main
 * namespace. Each si element becomes a SharedString whose t field takes its plain text. Both
 * counts are kept as unparsed strings.
 */
using System;
using System.Xml.Serialization;

namespace Calrerel.Stratus.Works.Revit.Excel
{
    [Serializable]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://schemas.openxmlformats.org/spreadsheetml/2006/main")]
    [System.Xml.Serialization.XmlRootAttribute("sst", Namespace = "http://schemas.openxmlformats.org/spreadsheetml/2006/main")]
    public class sst
    {
        [System.Xml.Serialization.XmlAttribute]
        public string uniqueCount;

        [System.Xml.Serialization.XmlAttribute]
        public string count;

        [XmlElement("si")]
        public SharedString[] si;
    }

    /// <summary>
    /// An si that holds only rich-text runs leaves t null, because only a direct t element is
    /// mapped.
    /// </summary>
    public class SharedString
    {
        public string t;
    }
}
