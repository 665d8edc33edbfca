using System.Collections.Generic;
using System.IO;
using Calrerel.Stratus.Works.Revit.Helpers;
using Newtonsoft.Json;

namespace Calrerel.Stratus.Works.Revit.Excel
{
    /// <summary>
    /// Only members marked JsonProperty are written or read, so the range strings are not stored;
    /// they are derived from the four indices.
    /// </summary>
    [JsonObject( MemberSerialization.OptIn )]
    public class ExportDefinitions
    {
        public ExportDefinitions()
        {
            ExportDefinitionList = new List<ExportDefinition>();
        }

        /// <summary>
        /// The ending cell (exclusive) for all data will be written to the Excel file.
        /// </summary>
        [JsonProperty]
        public int EndColumnIndex { get; set; }

        /// <summary>
        /// Reading and writing this string goes through the stored row and column indices, so it
        /// always agrees with them.
        /// </summary>
        public string EndingCellRange
        {
            get { return CellHelper.FromRowAndColumnIndexToCell( EndRowIndex, EndColumnIndex ); }
            set
            {
                int rowIndex;
                int colIndex;
                CellHelper.FromCellToRowAndColumnIndex( value, out rowIndex, out colIndex );
                EndColumnIndex = colIndex;
                EndRowIndex = rowIndex;
            }
        }

        /// <summary>
        /// The ending cell (exclusive) for all data will be written to the Excel file.
        /// </summary>
        [JsonProperty]
        public int EndRowIndex { get; set; }

        [JsonProperty]
        public List<ExportDefinition> ExportDefinitionList { get; set; }

        [JsonProperty]
        public string SheetName { get; set; }

        /// <summary>
        /// The starting cell (exclusive) for all data will be written to the Excel file.
        /// </summary>
        [JsonProperty]
        public int StartColumnIndex { get; set; }

        /// <summary>
        /// The starting cell (exclusive) for all data will be written to the Excel file.
        /// </summary>
        [JsonProperty]
        public int StartRowIndex { get; set; }

        public void SaveToFile( string jsonDocPath )
        {
            var serializerSettings = new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                TypeNameHandling = TypeNameHandling.Auto
            };

            // Auto type names are written only where a runtime type differs from the declared one.
            var jsonOutput = JsonConvert.SerializeObject( this, Formatting.Indented, serializerSettings );

            using ( var sw = new StreamWriter( File.Create( jsonDocPath ) ) )
            {
                sw.Write( jsonOutput );
            }
        }

        public string StartingCellRange
        {
            get { return CellHelper.FromRowAndColumnIndexToCell( StartRowIndex, StartColumnIndex ); }
            set
            {
                int rowIndex;
                int colIndex;
                CellHelper.FromCellToRowAndColumnIndex( value, out rowIndex, out colIndex );
                StartColumnIndex = colIndex;
                StartRowIndex = rowIndex;
            }
        }

        /// <summary>
        /// Type names in the JSON are ignored on load, so only the declared types are built from
        /// the file; the stream is disposed by the reader.
        /// </summary>
        public static ExportDefinitions GetExportDefinitions( Stream jsonDocStream )
        {
            using ( var sr = new StreamReader( jsonDocStream ) )
            {
                var json = sr.ReadToEnd();
                var serializerSettings = new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.None
                };
                return JsonConvert.DeserializeObject<ExportDefinitions>( json, serializerSettings );
            }
        }
    }
}
