namespace Calrerel.Stratus.Works.Shared.Licensing.Web
{
    public enum LicenseStatus
    {
        /// <summary>
        /// None is the default (zero) value of an unset status.
        /// </summary>
        None,
        Valid,
        Expired,
        Invalid,
        FailedToLoadLicenseFile,
        FailedToValidateWithServer
    }
}
