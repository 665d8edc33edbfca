using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Calrerel.Stratus.Works.Revit.Data;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Models;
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
            // The six strings map to six fields in constructor order, as the assert below checks.
            var settings = new SettingsData("studio", "local", "spacing", "setup document", "data setup", "profiles");

            using (var transaction = new Transaction(document, "Store settings"))
            {
                transaction.Start();
                element.SetEntity(settings);
                transaction.Commit();
            }
            SettingsData stored = element.GetEntity<SettingsData>();

            // GetEntity builds a new instance from the stored entity.
            Assert.NotSame(settings, stored);
            Assert.Equal(new[] { "studio", "local", "spacing", "setup document", "data setup", "profiles" },
                new[] { stored.ConduitStudioSettingsData, stored.LocalSetupData, stored.SpacingMatrixData, stored.SetupDocumentData, stored.DataSetupData, stored.ProfilesData });
            // An element with no stored entity gives null.
            Assert.Null(new Document().ProjectInformation.GetEntity<SettingsData>());

            using (var transaction = new Transaction(document, "Delete settings"))
            {
                transaction.Start();
                // Returns true because an entity was there to delete.
                Assert.True(element.DeleteEntity<SettingsData>());
                transaction.Commit();
            }
            Assert.Null(element.GetEntity<SettingsData>());
        }

        [Fact]
        public void AttachmentRecordThatFailsToReadIsNotOverwritten()
        {
            var document = new Document();
            var element = new Level(document, "Level 1", 0);
            // The schema lookup below relies on this call having created the attachment schema.
            AttachmentExtensibleStorage.GetPreviousLocation(element);
            Schema schema = Schema.Lookup(new Guid("B1BC693E-7D03-49E6-A91F-BD8C45F7ADC7"));
            // Deliberately malformed JSON, so reading the record fails.
            const string saved = "{ not json";
            using (var transaction = new Transaction(document, "Attachment"))
            {
                transaction.Start();
                var entity = new Entity(schema);
                entity.Set(schema.GetField("JSON"), saved);
                element.SetEntity(entity);
                // The existing record cannot be read, so the add leaves it as it was, which the
                // final assert checks.
                AttachmentExtensibleStorage.AddCutoffElevationElements(element, new List<Element> { element });
                transaction.Commit();
            }

            Assert.Equal(saved, element.GetEntity(schema).Get<string>("JSON"));
        }
    }
}
