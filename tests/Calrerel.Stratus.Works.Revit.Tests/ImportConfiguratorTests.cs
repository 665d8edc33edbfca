/*
 * Builds an import configurator over a temporary workbook from TestWorkbook.Create, picks the
 * worksheet and calls BuildWorksheetMap, then compares each mapping as an "index:header:parameter"
 * string. The workbook is deleted right after the build, so every read of the file must come
 * first. The last test builds a map, edits it, hands it to a second configurator through
 * LoadWorksheetMap and builds again to see which edits survive.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Calrerel.Stratus.Works.Revit.Logging;
using Calrerel.Stratus.Works.Revit.Schedules.Feeder;
using Calrerel.Stratus.Works.Revit.UserInterface.ViewModels;
using Xunit;

namespace Calrerel.Stratus.Works.Revit.Tests
{
    /// <summary>The import configurator's worksheet map, built from a workbook's headers and loaded back (ImportConfiguratorVM).</summary>
    public class ImportConfiguratorTests
    {
        /// <summary>
        /// The expected strings in the first test pair the Run ID mapping with "Run", origin with
        /// "Origin" and destination with "Destination", the three names these lists supply.
        /// </summary>
        private static ImportConfiguratorVM Configurator(string path)
        {
            // As SetupDialog.DefineImportConfigurationModel and EditFeederConfigurationButton_Click set it up.
            var configurator = new ImportConfiguratorVM(new List<string> { "Run", "Origin", "Destination" }, new List<string> { "Origin" },
                new List<string> { "Destination" }, new List<string> { "Run" }, new Log4netLogger(log4net.LogManager.GetLogger(typeof(ImportConfiguratorTests))))
            {
                // Set in the initializer, so it is already true when ExcelFilePath is assigned
                // below.
                IsViewLoaded = true
            };
            configurator.ExcelFilePath = path;
            return configurator;
        }

        /// <summary>
        /// Returns null for an unmapped target. Otherwise the header "ID" at index 0 under
        /// parameter "Run" gives "0:ID:Run", and a target with index -1, no header and no parameter
        /// gives "-1::".
        /// </summary>
        private static string Column(Mapping mapping) => mapping.Target == null ? null : mapping.Target.ColumnIndex + ":" + mapping.Target.HeaderText + ":" + mapping.ParameterName;

        [Fact]
        public void HeadersAreMatchedByNameAndAliasAndOneColumnGoesToOneMapping()
        {
            // One header row and one data row. "Insulation" sits at index 8, between "Wire Type"
            // and "Status".
            string path = TestWorkbook.Create("Feeders",
                new object[] { "ID", "From", "To", "Sets", "Conduit Size", "Wire Qty", "Wire Size", "Wire Type", "Insulation", "Status" },
                new object[] { "F-1", "MDP", "LP-1", 1, "1-1/2\"", 4, "1/0 AWG", "Copper", "THHN", "" });
            var configurator = Configurator(path);
            configurator.CurrentWorksheetName = "Feeders";

            WorksheetMap map = configurator.BuildWorksheetMap();
            File.Delete(path);

            // The "<Select All>" entry is listed ahead of the workbook's own sheet names.
            Assert.Equal(new[] { "<Select All>", "Feeders" }, configurator.WorksheetNames);
            Assert.Equal(("Feeders", 1, 1), (map.WorksheetName, map.ColumnHeaderRowCount, map.ColumnHeaderStartRow));
            // Index 8 is missing from this list: no mapping takes the "Insulation" column in this
            // case.
            Assert.Equal(new[] { "0:ID:Run", "1:From:Origin", "2:To:Destination", "3:Sets:", "4:Conduit Size:", "5:Wire Qty:", "6:Wire Size:", "7:Wire Type:", "9:Status:" },
                new[] { map.RunIDMapping, map.EquipmentOriginMapping, map.EquipmentDestinationMapping, map.FeederSetsMapping, map.CarrierSizeMapping,
                    map.WireQuantityMapping, map.WireSizeMapping, map.WireTypeMapping, map.StatusMapping }.Select(Column));
            // "Panel Type" first took the "Wire Type" column, then gave it up to the closer match.
            Assert.Equal("-1::", Column(map.PanelTypeMapping));
            Assert.Null(map.WireInsulationMapping.Target);
            // The map's Run ID mapping is a different object from the configurator's first
            // MappingList entry.
            Assert.NotSame(configurator.MappingList[0], map.RunIDMapping);
        }

        [Fact]
        public void NameMatchDoesNotTakeAColumnAnAliasClaimed()
        {
            // Only five headers, with no "Status" column.
            string path = TestWorkbook.Create("Feeders", new object[] { "ID", "From", "To", "Sets", "Conduit Size" }, new object[] { "F-1", "MDP", "LP-1", 1, "1\"" });
            var configurator = Configurator(path);
            configurator.CurrentWorksheetName = "Feeders";

            WorksheetMap map = configurator.BuildWorksheetMap();
            File.Delete(path);

            // "Status" is within four edits of "Sets", which the Feeder Sets alias took first.
            Assert.Equal("3:Sets:", Column(map.FeederSetsMapping));
            Assert.Null(map.StatusMapping.Target);
        }

        [Fact]
        public void SavedMapIsRestoredByColumnIndexWhenTheConfigurationIsEdited()
        {
            string path = TestWorkbook.Create("Feeders", new object[] { "ID", "From", "To", "Sets", "Insulation", "Status" }, new object[] { "F-1", "MDP", "LP-1", 1, "THHN", "" });
            var first = Configurator(path);
            first.CurrentWorksheetName = "Feeders";
            // Built from the same file as the second configurator, so the saved indexes match its
            // headers.
            WorksheetMap saved = first.BuildWorksheetMap();
            // The Insulation column is assigned by hand, because the build left it unmatched.
            saved.WireInsulationMapping.Target = new ColumnHeader { ColumnIndex = 4, HeaderText = "Insulation" };
            saved.WireInsulationMapping.ParameterName = "Insulation Type";
            saved.RunIDMapping.ParameterName = "Feeder Name";

            // No CurrentWorksheetName is set on this configurator. Only LoadWorksheetMap(saved)
            // comes before its build.
            var second = Configurator(path);
            second.LoadWorksheetMap(saved);
            WorksheetMap reloaded = second.BuildWorksheetMap();
            File.Delete(path);

            Assert.Equal(new[] { "4:Insulation:Insulation Type", "0:ID:Feeder Name", "3:Sets:" },
                new[] { reloaded.WireInsulationMapping, reloaded.RunIDMapping, reloaded.FeederSetsMapping }.Select(Column));
            // The restored target is found among the headers read from the file.
            Assert.Contains(reloaded.WireInsulationMapping.Target, second.WorksheetColumnHeaders);
        }
    }
}
