namespace Calrerel.Stratus.Works.Shared.Licensing.Web
{
    /// <summary>
    /// Outcome of a deactivation. Succeeded is not the default value, so an unset result does not
    /// read as a success.
    /// </summary>
    public enum DeactivationStatus
    {
        FailedToLoadLicenseFile,
        FailedAtServer,
        FailedLocal,
        Succeeded
    }
}
