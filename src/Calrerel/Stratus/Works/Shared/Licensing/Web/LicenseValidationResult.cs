using System;

namespace Calrerel.Stratus.Works.Shared.Licensing.Web
{
    /// <summary>
    /// Container for the results of attempting to validate a license.
    /// </summary>
    public class LicenseValidationResult
    {
        /// <summary>
        /// The current <see cref="LicenseStatus"/>.
        /// </summary>
        public LicenseStatus LicenseStatus { get; set; }
        
        /// <summary>
        /// The expiration date of the license if it is a time-limited license.
        /// </summary>
        public Nullable<DateTime> ExpirationDate { get; set; }

        /// <summary>
        /// An error message associated with a failed validation attempt.
        /// </summary>
        public string Message { get; set; } = string.Empty;
    }
}
