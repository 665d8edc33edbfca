namespace Calrerel.Stratus.Works.Shared.Licensing.Web
{
    /// <summary>
    /// Container for the results of attempting to deactivate a license.
    /// </summary>
    public class LicenseDeactivationResult
    {
        /// <summary>
        /// The current <see cref="DeactivationStatus"/>.
        /// </summary>
        public DeactivationStatus DeactivationStatus { get; set; }

        /// <summary>
        /// An error message associated with a failed deactivation attempt.
        /// </summary>
        public string ErrorMessage { get; set; } = string.Empty;
    }
}
