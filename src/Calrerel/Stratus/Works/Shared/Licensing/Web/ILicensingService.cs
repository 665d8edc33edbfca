namespace Calrerel.Stratus.Works.Shared.Licensing.Web
{
    /// <summary>
    /// Licence activation, deactivation and validation; OnlineLicensingService implements it.
    /// </summary>
    public interface ILicensingService
    {
        LicenseActivationResult ActivateLicense(LicensedProduct product, int licenseId, string password);

        LicenseDeactivationResult DeactivateLicense(LicensedProduct product);

        LicenseValidationResult ValidateLicense(LicensedProduct product);
    }
}
