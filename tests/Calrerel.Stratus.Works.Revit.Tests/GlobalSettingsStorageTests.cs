/*
 * Stores GlobalSettings in a Revit document inside a transaction and reads them back with
 * Retrieve. It checks that a fresh document gives null and that a second Store replaces the first.
 * It also checks that the scalar settings, the spacing matrix and the feeder configurations
 * survive the round trip as new objects.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.Schedules.Feeder;
using Calrerel.Stratus.Works.Revit.UserInterface.ViewModels;
using Xunit;

namespace Calrerel.Stratus.Works.Revit.Tests
{
    /// <summary>GlobalSettings stored as JSON in the project information's extensible storage and read back (Store, Retrieve).</summary>
    public class GlobalSettingsStorageTests
    {
        [Fact]
        public void StoredSettingsAreReadBackFromTheProjectAndLastStoreWins()
        {
            var document = new Document();
            var settings = new GlobalSettings { Rounding = 0.125M, DockScale = 1.5, SheetMapPath = @"C:\Sheets\map.xlsx", DefaultSpacingConuitType = "EMT" };
            var spacing = new SpacingMatrixVM { ConduitType = "EMT" };
            spacing.SpacingData.Add(new SpacingDataVM { DiameterDouble = 0.0625, MinimumHorizontalSpacing = 0.75 });
            settings.SpacingSettings = new Dictionary<string, SpacingMatrixVM> { ["EMT"] = spacing };
            var feeder = new ExcelImportConfiguration("B");
            settings.FeederConfigurations = new ObservableCollection<ExcelImportConfiguration> { new ExcelImportConfiguration("A"), feeder };
            // B is the second listed configuration, so the read-back check can tell it apart from
            // A.
            settings.SelectedFeederConfiguration = feeder;

            Assert.Null(GlobalSettings.Retrieve(document));
            using (var transaction = new Transaction(document, "Store Document Data"))
            {
                transaction.Start();
                // Stored first with DockScale 3. Reading back 1.5 shows that the later Store
                // replaced it.
                new GlobalSettings { DockScale = 3 }.Store(document);
                settings.Store(document);
                transaction.Commit();
            }
            GlobalSettings stored = GlobalSettings.Retrieve(document);

            // Retrieve is expected to build a new object from the stored data rather than hand
            // back the stored instance.
            Assert.NotSame(settings, stored);
            Assert.Equal((0.125M, 1.5, @"C:\Sheets\map.xlsx", "EMT"), (stored.Rounding, stored.DockScale, stored.SheetMapPath, stored.DefaultSpacingConuitType));
            // The diameter was stored as 0.0625 ft and is expected back as the label 3/4", since
            // 0.0625 × 12 = 0.75 inch.
            Assert.Equal("3/4\"", stored.SpacingSettings["EMT"].SpacingData[0].DiameterString);
            Assert.Equal(0.75, stored.SpacingSettings["EMT"].SpacingData[0].MinimumHorizontalSpacing);
            // The selected configuration comes back as a copy of the listed one, which stays the default.
            Assert.Equal("B", stored.GetDefaultFeederConfiguration()?.Name);
        }
    }
}
