using System.Collections.Generic;
using System.Linq;
using System.Text;
using Calrerel.Stratus.Works.Revit.Helpers;
using Newtonsoft.Json;

namespace Calrerel.Stratus.Works.Revit.Excel
{
    /// <summary>
    /// Describes a design calculation input or output property.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CalcPropertyDefinition
    {
        public CalcPropertyDefinition() { }

        /// <summary>
        /// The name of the calc entity.
        /// </summary>
        [JsonProperty]
        public string Name { get; set; }

        /// <summary>
        /// The sheet cell reference of the calc entity.
        /// </summary>
        public string SheetCell
        {
            get
            {
                return CellHelper.FromRowAndColumnIndexToCell(SheetRow, SheetColumn);
            }
            set
            {
                // Both indices are taken from the single parse, keeping row and column consistent
                // with the given reference.
                CellHelper.FromCellToRowAndColumnIndex(value, out int sheetRow, out int sheetCol);
                SheetColumn = sheetCol;
                SheetRow = sheetRow;
            }
        }

        /// <summary>
        /// The sheet column index of the calc entity.
        /// </summary>
        [JsonProperty]
        public int SheetColumn { get; set; }

        /// <summary>
        /// The sheet name of the calc entity.
        /// </summary>
        [JsonProperty]
        public string SheetName { get; set; }

        /// <summary>
        /// The sheet row index of the calc entity.
        /// </summary>
        [JsonProperty]
        public int SheetRow { get; set; }

        /// <summary>
        /// The value of the calc entity.
        /// </summary>
        [JsonProperty]
        public object Value { get; set; }
    }

    /// <summary>
    /// Describes a design calculation class.
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public class CalcPropertyDefinitions
    {
        public CalcPropertyDefinitions()
        {
            PropertyDefinitionList = new List<CalcPropertyDefinition>();
        }

        /// <summary>
        /// Returns an instance of the <see cref="CalcPropertyDefinitions"/> class loaded from a file stream.
        /// </summary>
        /// <param name="jsonDocStream">A file stream for the JSON document.</param>
        /// <returns></returns>
        public static CalcPropertyDefinitions GetCalcPropertyDefinitions(System.IO.Stream jsonDocStream)
        {
            using (var sr = new System.IO.StreamReader(jsonDocStream))
            {
                string jsonData = sr.ReadToEnd();

                // Any $type metadata in the file is not used to choose types, so Value comes back
                // as plain JSON values or objects.
                var settings = new JsonSerializerSettings
                {
                    TypeNameHandling = TypeNameHandling.None
                };

                return new CalcPropertyDefinitions
                {
                    PropertyDefinitionList = JsonConvert.DeserializeObject<List<CalcPropertyDefinition>>(jsonData, settings)
                };
            }
        }

        /// <summary>
        /// The list of design calculation properties.
        /// </summary>
        [JsonProperty]
        public List<CalcPropertyDefinition> PropertyDefinitionList { get; set; }

        /// <summary>
        /// Serializes this instance to a JSON file on the local machine.
        /// </summary>
        /// <param name="jsonDocPath"></param>
        public void SaveToFile(string jsonDocPath)
        {
            // Auto writes $type only where the runtime type differs from the declared one, as with
            // the object Value. The loader reads with None and does not use it.
            var settings = new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                TypeNameHandling = TypeNameHandling.Auto
            };

            var jsonData = JsonConvert.SerializeObject(PropertyDefinitionList, Formatting.Indented, settings);

            // File.Create overwrites an existing file.
            using (var fs = System.IO.File.Create(jsonDocPath))
            {
                using (var sw = new System.IO.StreamWriter(fs))
                {
                    sw.Write(jsonData);
                }
            }
        }

        /// <summary>
        /// Sorting by Name makes the code independent of list order. OrderBy is stable, so
        /// duplicate names keep their relative order. For example, "A:1 B:2 " is hashed, including
        /// the trailing space.
        /// </summary>
        public int GetUniqueCode()
        {
            var stringBuilderCalcs = new System.Text.StringBuilder();

            foreach (var property in this.PropertyDefinitionList.OrderBy(x => x.Name))
            {
                stringBuilderCalcs.AppendFormat("{0}:{1}", property.Name, property.Value);
                stringBuilderCalcs.Append(" ");
            }

            // string.GetHashCode can differ between runtimes and processes, so compare codes only
            // within one running process.
            return stringBuilderCalcs.ToString().GetHashCode();
        }
    }
}
