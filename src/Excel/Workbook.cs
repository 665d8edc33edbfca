using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Serialization;

namespace Calrerel.Stratus.Works.Revit.Excel
{
    /// <summary>
    /// Reads an .xlsx package with the XmlSerializer classes sst, worksheet, Row and Cell. Not the
    /// OpenXml SDK's Workbook.
    /// </summary>
    public static class Workbook
    {
        /// <summary>
        /// Shared strings of the workbook read last. Cell.Text looks shared strings up here.
        /// </summary>
        public static sst SharedStrings;

        /// <summary>
        /// Yields every worksheet part in sheet-number order, with Rows expanded to dense Cells
        /// arrays as wide as the sheet's right-most cell. The stream is left open.
        /// </summary>
        public static IEnumerable<worksheet> Worksheets(Stream stream)
        {
            using (ZipArchive package = new ZipArchive(stream, ZipArchiveMode.Read, true))
            {
                using (Stream entryStream = package.GetEntry("xl/sharedStrings.xml").Open())
                    SharedStrings = (sst)new XmlSerializer(typeof(sst)).Deserialize(entryStream);

                XmlSerializer worksheetSerializer = new XmlSerializer(typeof(worksheet));
                IEnumerable<ZipArchiveEntry> sheetEntries = package.Entries
                    .Where(e => e.FullName.StartsWith("xl/worksheets/sheet", StringComparison.OrdinalIgnoreCase) && e.FullName.EndsWith(".xml", StringComparison.OrdinalIgnoreCase))
                    .OrderBy(e => int.TryParse(Path.GetFileNameWithoutExtension(e.Name).Substring(5), out int n) ? n : int.MaxValue)
                    .ToList();

                foreach (ZipArchiveEntry entry in sheetEntries)
                {
                    // MaxColumnIndex is static: reset it so each sheet gets its own width.
                    worksheet.MaxColumnIndex = -1;
                    worksheet sheet;
                    using (Stream entryStream = entry.Open())
                        sheet = (worksheet)worksheetSerializer.Deserialize(entryStream);

                    sheet.NumberOfColumns = worksheet.MaxColumnIndex + 1;
                    sheet.ExpandRows();
                    yield return sheet;
                }
            }
        }
    }
}
