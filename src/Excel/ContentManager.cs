/*
 * Loads and caches the definition documents and workbooks that the calculation code reads, so each
 * resource or file is parsed once per process. Every getter follows the same pattern: check its
 * static dictionary for the key, on a miss wrap the bytes or open the file as a stream, parse it
 * and add the result, then return the cached entry. The key is the embedded resource's Name or the
 * file path exactly as passed, so two spellings of one path load twice. Nothing is ever evicted,
 * so a file edited after its first load is not re-read.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using ExcelDataReader;
using SpreadsheetGear;
using Calrerel.Stratus.Works.Revit.Data;
using DocumentFormat.OpenXml.ExtendedProperties;
using DocumentFormat.OpenXml;

namespace Calrerel.Stratus.Works.Revit.Excel
{
    /// <summary>
    /// Provides content for use in the application from JSON documents (exports.json, inputs.json, outputs.json) and XLS
    /// workbooks.
    /// </summary>
    public static class ContentManager
    {
        #region Fields

        /// <summary>
        /// There is one cache per content kind. Resource names and file paths share the same
        /// dictionary, so a resource whose Name equals a path passed to the string overload returns
        /// the other's entry. Callers receive the cached instance itself, so any change they make
        /// to it is seen by every later caller.
        /// </summary>
        private static Dictionary<string, ExportDefinitions> exportDefinitionsDictionary = new Dictionary<string, ExportDefinitions>();
        private static Dictionary<string, CalcPropertyDefinitions> inputPropertyDefinitionsDictionary = new Dictionary<string, CalcPropertyDefinitions>();
        private static Dictionary<string, CalcPropertyDefinitions> outputPropertyDefinitionsDictionary = new Dictionary<string, CalcPropertyDefinitions>();
        private static Dictionary<string, IWorkbook> spreadsheetgearWorkbookDictionary = new Dictionary<string, IWorkbook>();

        #endregion

        #region Methods

        /// <summary>
        /// A null Name throws from ContainsKey before any loading. If parsing throws, nothing is
        /// added, so the next call tries again.
        /// </summary>
        public static ExportDefinitions GetExportDefinitions(EmbeddedResource jsonExportsResource)
        {
            if (!exportDefinitionsDictionary.ContainsKey(jsonExportsResource.Name))
            {
                using (var ms = new MemoryStream(jsonExportsResource.ByteArray))
                {
                    exportDefinitionsDictionary.Add(jsonExportsResource.Name, ExportDefinitions.GetExportDefinitions(ms));
                }
            }

            return exportDefinitionsDictionary[jsonExportsResource.Name];
        }

        public static ExportDefinitions GetExportDefinitions(string jsonFilePath)
        {
            if (!exportDefinitionsDictionary.ContainsKey(jsonFilePath))
            {
                // FileShare.ReadWrite lets the file be read while another process holds it open
                // for writing.
                using (var fs = File.Open(jsonFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    exportDefinitionsDictionary.Add(jsonFilePath, ExportDefinitions.GetExportDefinitions(fs));
                }
            }

            return exportDefinitionsDictionary[jsonFilePath];
        }

        public static CalcPropertyDefinitions GetInputPropertyDefinitions(EmbeddedResource jsonInputsResource)
        {
            if (!inputPropertyDefinitionsDictionary.ContainsKey(jsonInputsResource.Name))
            {
                using (var ms = new MemoryStream(jsonInputsResource.ByteArray))
                {
                    // The parser reads the whole stream into a string and deserializes a JSON
                    // array of property definitions with type-name handling off; disposing its
                    // reader closes the stream before this using block ends.
                    inputPropertyDefinitionsDictionary.Add(jsonInputsResource.Name, CalcPropertyDefinitions.GetCalcPropertyDefinitions(ms));
                }
            }

            return inputPropertyDefinitionsDictionary[jsonInputsResource.Name];
        }

        public static CalcPropertyDefinitions GetInputPropertyDefinitions(string jsonFilePath)
        {
            if (!inputPropertyDefinitionsDictionary.ContainsKey(jsonFilePath))
            {
                using (var fs = File.Open(jsonFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    inputPropertyDefinitionsDictionary.Add(jsonFilePath, CalcPropertyDefinitions.GetCalcPropertyDefinitions(fs));
                }
            }

            return inputPropertyDefinitionsDictionary[jsonFilePath];
        }

        /// <summary>
        /// Output definitions are cached apart from inputs, so the same resource name can hold a
        /// different document in each.
        /// </summary>
        public static CalcPropertyDefinitions GetOutputPropertyDefinitions(EmbeddedResource jsonOutputsResource)
        {
            if (!outputPropertyDefinitionsDictionary.ContainsKey(jsonOutputsResource.Name))
            {
                using (var ms = new MemoryStream(jsonOutputsResource.ByteArray))
                {
                    outputPropertyDefinitionsDictionary.Add(jsonOutputsResource.Name, CalcPropertyDefinitions.GetCalcPropertyDefinitions(ms));
                }
            }

            return outputPropertyDefinitionsDictionary[jsonOutputsResource.Name];
        }

        public static CalcPropertyDefinitions GetOutputPropertyDefinitions(string jsonFilePath)
        {
            if (!outputPropertyDefinitionsDictionary.ContainsKey(jsonFilePath))
            {
                using (var fs = File.Open(jsonFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    outputPropertyDefinitionsDictionary.Add(jsonFilePath, CalcPropertyDefinitions.GetCalcPropertyDefinitions(fs));
                }
            }

            return outputPropertyDefinitionsDictionary[jsonFilePath];
        }

        /// <summary>
        /// The workbook is opened from the in-memory bytes, and the resulting IWorkbook is kept for
        /// the rest of the process.
        /// </summary>
        public static IWorkbook GetWorkbook(EmbeddedResource xlsResource)
        {
            if (!spreadsheetgearWorkbookDictionary.ContainsKey(xlsResource.Name))
            {
                using (var ms = new MemoryStream(xlsResource.ByteArray))
                {
                    spreadsheetgearWorkbookDictionary.Add(xlsResource.Name, Factory.GetWorkbookSet().Workbooks.OpenFromStream(ms));
                }
            }

            return spreadsheetgearWorkbookDictionary[xlsResource.Name];
        }

        public static IWorkbook GetWorkbook(string xlsFilePath)
        {
            if (!spreadsheetgearWorkbookDictionary.ContainsKey(xlsFilePath))
            {
                using (var fs = File.Open(xlsFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    // The workbook is opened from the path itself, and the cache key is that same
                    // path string.
                    spreadsheetgearWorkbookDictionary.Add(xlsFilePath, Factory.GetWorkbookSet().Workbooks.Open(xlsFilePath));
                }
            }

            return spreadsheetgearWorkbookDictionary[xlsFilePath];
        }

        #endregion
    }
}
