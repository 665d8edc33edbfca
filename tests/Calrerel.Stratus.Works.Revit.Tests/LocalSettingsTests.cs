using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Models;
using Xunit;

namespace Calrerel.Stratus.Works.Revit.Tests
{
    /// <summary>
    /// The local settings JSON that Save writes and Load reads (LocalSettingsExtension). Save and
    /// Load themselves are not called: Save writes only to the fixed LocalSettings.Json under
    /// Common Documents, and Load names WorksApplication, which Mono can't load.
    /// </summary>
    public class LocalSettingsTests
    {
        [Fact]
        public void SerializedSettingsDeserializeToTheSameValues()
        {
            var settings = new LocalSettings { IsImperial = false, Rounding = 0.125M, MaxBends = 3, MinLength = 2.5, DefaultFolderPath = @"C:\Jobs", SelectedGroupBy = "Level", AutoNumber = true };

            var saved = settings.Serialize();
            var loaded = new LocalSettings().Deserialize(saved.Value);

            Assert.Equal(MethodResultStatus.Success, saved.Status);
            Assert.Equal(MethodResultStatus.Success, loaded.Status);
            LocalSettings value = loaded.Value;
            Assert.Equal(new object[] { false, 0.125M, 3, 2.5, @"C:\Jobs", "Level", true, 10.0 },
                new object[] { value.IsImperial, value.Rounding, value.MaxBends, value.MinLength, value.DefaultFolderPath, value.SelectedGroupBy, value.AutoNumber, value.MaxLength });
        }

        [Fact]
        public void EmptyOrBrokenDataIsNotASuccessSoLoadKeepsNoValue()
        {
            var empty = new LocalSettings().Deserialize("");
            var broken = new LocalSettings().Deserialize("{\"IsImperial\": maybe");

            Assert.Equal(MethodResultStatus.FailedWithErrors, empty.Status);
            Assert.Single(empty.Errors);
            Assert.Equal(MethodResultStatus.FailedWithExceptions, broken.Status);
            Assert.Single(broken.ExceptionMessages);
            Assert.Null(broken.Value);
        }
    }
}
