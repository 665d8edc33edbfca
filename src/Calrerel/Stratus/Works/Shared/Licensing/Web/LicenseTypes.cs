namespace Calrerel.Stratus.Works.Shared.Licensing.Web
{
    /// <summary>
    /// Kind of licence, from the SoftwareKey product option type (OnlineLicensingService.DetermineLicenseType).
    /// </summary>
    public enum LicenseTypes
    {
        Unlicensed,
        FullNonExpiring,
        TimeLimited,
        TrialLicense
    }
}
