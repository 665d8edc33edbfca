/*
 * Each test calls OnlineLicensingService once with a product that has no licence file, and checks
 * the status it returns: validation and deactivation stop at loading the file, and activation
 * reports the server's refusal with a non-empty error message.
 */
using Calrerel.Stratus.Works.Shared.Licensing.Web;
using Xunit;

namespace Calrerel.Stratus.Works.Revit.Tests
{
    /// <summary>Licensing through OnlineLicensingService; the licence server always refuses.</summary>
    public class LicensingTests
    {
        private static LicensedProduct Product() => new LicensedProduct { ProductId = 1, ProductName = "Tests Without Licence", ProductVersion = "1.0" };

        [Fact]
        public void ValidationWithoutLicenceFileIsNotValid()
        {
            LicenseValidationResult result = new OnlineLicensingService().ValidateLicense(Product());

            // A failed validation still carries a message for the user.
            Assert.Equal(LicenseStatus.FailedToLoadLicenseFile, result.LicenseStatus);
            Assert.False(string.IsNullOrEmpty(result.Message));
        }

        [Fact]
        public void ActivationIsRefusedAtServerWithItsError()
        {
            LicenseActivationResult result = new OnlineLicensingService().ActivateLicense(Product(), 123, "password");

            Assert.Equal(ActivationStatus.FailedAtServer, result.ActivationStatus);
            Assert.False(string.IsNullOrEmpty(result.ErrorMessage));
        }

        [Fact]
        public void DeactivationWithoutLicenceFileFailsToLoadIt()
        {
            LicenseDeactivationResult result = new OnlineLicensingService().DeactivateLicense(Product());

            Assert.Equal(DeactivationStatus.FailedToLoadLicenseFile, result.DeactivationStatus);
        }
    }
}
