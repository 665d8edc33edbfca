using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Data;
using Calrerel.Stratus.Works.Revit.Extensions;
using Xunit;

namespace Calrerel.Stratus.Works.Revit.Tests
{
    /// <summary>SettingsData mapped to extensible storage by SchemaCreator and EntityConverter.</summary>
    public class SettingsDataStorageTests
    {
        [Fact]
        public void StoredSettingsReadBackEqualAndDeleteRemovesThem()
        {
            var document = new Document();
            Element element = document.ProjectInformation;
            var settings = new SettingsData("studio", "local", "spacing", "setup document", "data setup", "profiles");

            using (var transaction = new Transaction(document, "Store settings"))
            {
                transaction.Start();
                element.SetEntity(settings);
                transaction.Commit();
            }
            SettingsData stored = element.GetEntity<SettingsData>();

            Assert.NotSame(settings, stored);
            Assert.Equal(new[] { "studio", "local", "spacing", "setup document", "data setup", "profiles" },
                new[] { stored.ConduitStudioSettingsData, stored.LocalSetupData, stored.SpacingMatrixData, stored.SetupDocumentData, stored.DataSetupData, stored.ProfilesData });
            Assert.Null(new Document().ProjectInformation.GetEntity<SettingsData>());

            using (var transaction = new Transaction(document, "Delete settings"))
            {
                transaction.Start();
                Assert.True(element.DeleteEntity<SettingsData>());
                transaction.Commit();
            }
            Assert.Null(element.GetEntity<SettingsData>());
        }
    }
}
