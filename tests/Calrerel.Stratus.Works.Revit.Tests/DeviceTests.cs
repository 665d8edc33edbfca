/*
 * Tests how DeviceComponentCatalog loads a workbook of component sheets, and how DeviceSettingsVM
 * looks things up over loaded catalogues. Each test builds an xlsx with TestWorkbook and wraps its
 * bytes as an EmbeddedResource. It then plants that resource by reflection in EmbeddedResource's
 * private static cache under a name tied to the catalogue, so LoadFromResources finds it without a
 * resource assembly. The cache is static, so planted entries outlive the test, and each test uses
 * its own key.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using Calrerel.Stratus.Works.Revit.Data;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.UserInterface.ViewModels;
using Xunit;

namespace Calrerel.Stratus.Works.Revit.Tests
{
    /// <summary>The in-wall device catalogue read from its workbook (DeviceComponentCatalog).</summary>
    public class DeviceTests
    {
        /// <summary>
        /// Reads the temporary workbook into memory and deletes the file in finally, so the file
        /// goes even if reading throws. The resource keeps only the bytes.
        /// </summary>
        static EmbeddedResource MakeWorkbook(params (string Name, object[][] Rows)[] sheets)
        {
            string path = TestWorkbook.Create(sheets);
            try
            {
                return new EmbeddedResource(File.ReadAllBytes(path), "Catalog.xlsx");
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void CatalogueLoadsEachComponentSheetAndSkipsOtherSheets()
        {
            // The catalogue workbooks are hidden resources of the maker's data assemblies; this one
            // is put in EmbeddedResource's cache under the name the catalogue asks for.
            var cache = (Dictionary<string, EmbeddedResource>)typeof(EmbeddedResource).GetField("CachedResources", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            // The key carries the catalogue Name set below. The third Box row has an empty part
            // number, and the assertions expect that row to be dropped. They also expect the Notes
            // sheet to be skipped while Cover loads.
            cache["Calrerel.Electrical.Data.Catalogs.Test.xlsx"] = MakeWorkbook(
                ("Box", new[] { new object[] { "Part Number", "Family", "Cost" }, new object[] { "B-1", "Back Box", 12.5 }, new object[] { "", "Back Box", 1.0 }, new object[] { "B-2", "Back Box", 3.0 } }),
                ("Notes", new[] { new object[] { "Part Number" }, new object[] { "N-1" } }),
                ("Cover", new[] { new object[] { "Part Number" }, new object[] { "C-1" } }));
            var catalog = new DeviceComponentCatalog { Name = "Test" };

            catalog.LoadFromResources();

            Assert.Equal(new[] { "Box", "Cover" }, catalog.Sheets.Select(x => x.Name));
            DeviceComponentSheet box = catalog.GetDeviceComponentSheetNamed("Box");
            Assert.Equal(DeviceComponentType.Box, box.ComponentType);
            // Only B-1 and B-2 remain, because the empty-part row between them is left out.
            Assert.Equal(new[] { "B-1 Back Box 12.5", "B-2 Back Box 3" }, box.Components.Select(x => $"{x.Name} {x.Family} {x.Cost}"));
            Assert.Same(box, box.Components[0].Sheet);
            Assert.Equal("C-1", catalog.GetDeviceComponentSheetNamed("Cover").Components.Single().Name);
        }

        [Fact]
        public void ComponentIsFoundByItsListedNameWhenPartsHoldUnderscores()
        {
            var cache = (Dictionary<string, EmbeddedResource>)typeof(EmbeddedResource).GetField("CachedResources", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            cache["Calrerel.Electrical.Data.Catalogs.My_Std.xlsx"] = MakeWorkbook(("Box", new[] { new object[] { "Part Number" }, new object[] { "B_1" } }));
            var catalog = new DeviceComponentCatalog { Name = "My_Std", Enabled = true };
            catalog.LoadFromResources();
            var settings = new DeviceSettingsVM();
            // Swaps the view model's catalogue list by reflection, so its lookups see only this
            // one loaded catalogue.
            typeof(DeviceSettingsVM).GetField("_Catalogs", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(settings, new ObservableCollection<DeviceComponentCatalog> { catalog });

            // The single listed name for the Box sheet must map back to part B_1, even though both
            // the catalogue name and the part hold underscores. An unknown name must give null.
            string name = settings.GetFamilyNameList("Box").Single();

            Assert.Equal("B_1", settings.GetDeviceComponent(name).Name);
            Assert.Null(settings.GetDeviceComponent("None"));
        }
    }
}
