using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using Calrerel.Stratus.Works.Revit.Data;
using ExcelDataReader;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    /// <summary>
    /// Reads workbooks held as embedded resources with ExcelDataReader.
    /// </summary>
    public static class ExcelHelper
    {
        /// <summary>
        /// The worksheet names in workbook order.
        /// </summary>
        public static IEnumerable<string> GetWorksheetNames(EmbeddedResource resource)
        {
            List<string> worksheetNames = new List<string>();
            using (MemoryStream stream = new MemoryStream(resource.ByteArray))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    worksheetNames.Add(reader.Name);
                }
                while (reader.NextResult());
            }

            return worksheetNames;
        }

        /// <summary>
        /// One object per row below the header row of the named sheet, keyed by the header texts
        /// (columns with an empty header are skipped). Empty cells read as DBNull, as in a
        /// DataTable. A missing sheet gives an empty list.
        /// </summary>
        public static List<ExpandoObject> ExportSheetByName(EmbeddedResource resource, string sheetName)
        {
            List<ExpandoObject> rows = new List<ExpandoObject>();
            using (MemoryStream stream = new MemoryStream(resource.ByteArray))
            using (IExcelDataReader reader = ExcelReaderFactory.CreateReader(stream))
            {
                do
                {
                    if (reader.Name != sheetName || !reader.Read())
                        continue;

                    string[] headers = new string[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        headers[i] = reader.GetValue(i)?.ToString();
                    }

                    while (reader.Read())
                    {
                        IDictionary<string, object> row = new ExpandoObject();
                        for (int i = 0; i < headers.Length; i++)
                        {
                            if (!string.IsNullOrEmpty(headers[i]))
                                row[headers[i]] = reader.GetValue(i) ?? DBNull.Value;
                        }

                        rows.Add((ExpandoObject)row);
                    }

                    break;
                }
                while (reader.NextResult());
            }

            return rows;
        }
    }
}
