namespace Calrerel.Stratus.Works.Shared.Licensing.Web
{
    /// <summary>
    /// Container for the results of attempting to activate a license.
    /// </summary>
    public class LicenseActivationResult
    {
        /// <summary>
        /// The current <see cref="ActivationStatus"/>.
        /// </summary>
        public ActivationStatus ActivationStatus { get; set; }

        /// <summary>
        /// An error message associated with a failed activation attempt.
        /// </summary>
        public string ErrorMessage { get; set; } = string.Empty;
    }
}
