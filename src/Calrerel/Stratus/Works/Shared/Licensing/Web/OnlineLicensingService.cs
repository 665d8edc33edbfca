/*
 * Activates, deactivates and validates a product license through the SoftwareKey client library,
 * keeping the license in a local file whose path is built from the product name. Every public
 * method first builds a fresh License object from the product data, the author key and the machine
 * identifier algorithms, then reaches the web service through the shared WebServiceHelper.
 * Activation saves the server's license contents to the file, and deactivation loads that file,
 * deactivates at the server and then deletes it. Validation loads the file, checks expiry,
 * refreshes it from the server at intervals and runs a list of system checks. Outcomes are
 * reported through result objects that carry a status and a message.
 */
using System;
using System.Collections.Generic;
using System.IO;

using com.softwarekey.Client.Licensing;
using com.softwarekey.Client.Utils;
using com.softwarekey.Client.WebService.XmlActivationService;
using com.softwarekey.Client.WebService.XmlLicenseFileService;

using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Logging;

namespace Calrerel.Stratus.Works.Shared.Licensing.Web
{
    /// <summary>
    /// Service to handle license activation, deactivation and validation through the SoftwareKey licensing service.
    /// </summary>
    public class OnlineLicensingService : ILicensingService
    {
        #region Declarations

        /// <summary>
        /// Creates the activation and license-file service objects used for activation,
        /// deactivation and refresh.
        /// </summary>
        private readonly SoftwareKey.WebServiceHelper _webServiceHelper;

        /// <summary>
        /// Number of days that must pass after the license's signature date before validation tries
        /// a server refresh.
        /// </summary>
        private const int REFRESH_LICENSE_ATTEMPT_FREQUENCY_IN_DAYS = 7;

        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public OnlineLicensingService()
        {
            this._webServiceHelper = new SoftwareKey.WebServiceHelper();
        }

        #endregion

        #region ILicensingService Members

        /// <summary>
        /// Activates a license for a given product.
        /// </summary>
        /// <param name="product">A <see cref="LicensedProduct"/> instance.</param>
        /// <param name="licenseId">A valid SoftwareKey license ID.</param>
        /// <param name="password">The password to activate the license.</param>
        /// <returns>
        /// A <see cref="LicenseActivationResult"/> instance with an <see cref="ActivationStatus"/> and 
        /// an error message appropriate to the activation attempt.
        /// </returns>
        public LicenseActivationResult ActivateLicense(LicensedProduct product, int licenseId, string password)
        {
            //Construct a XmlActivationService object:
            XmlActivationService activationObject = this._webServiceHelper.CreateXmlActivationServiceObject();

            //Perform the activation
            string licenseContents = string.Empty;
            // A new License object is built on each call; nothing carries over between calls
            // except what is saved in the license file.
            License licenseService = this.GetLicenseService(product);

            // On success the server's license text is placed in licenseContents; on failure the
            // library's LastError becomes the error message.
            if (!licenseService.ActivateInstallationLicenseFile(licenseId, password, activationObject, ref licenseContents))
                return new LicenseActivationResult() { ActivationStatus = ActivationStatus.FailedAtServer, ErrorMessage = licenseService.LastError.ToString() };

            //Save the license file in the appropriate directory
            string errorMessage;
            // The license is already active at the server here, so a failure to save locally is
            // reported as FailedLocal, not as a server failure.
            if (!this.SaveLicenseContents(product, licenseContents, out errorMessage))
                return new LicenseActivationResult() { ActivationStatus = ActivationStatus.FailedLocal, ErrorMessage = errorMessage };

            return new LicenseActivationResult() { ActivationStatus = ActivationStatus.Succeeded, ErrorMessage = string.Empty };
        }


        /// <summary>
        /// Deactivates a license for a given product.
        /// </summary>
        /// <param name="product">A <see cref="LicensedProduct"/> instance.</param>
        /// <returns>
        /// A <see cref="LicenseDeactivationResult"/> instance with an <see cref="DeactivationStatus"/> and 
        /// an error message appropriate to the deactivation attempt.
        /// </returns>
        public LicenseDeactivationResult DeactivateLicense(LicensedProduct product)
        {
            //Construct a XmlActivationService object:
            XmlActivationService activationObject = this._webServiceHelper.CreateXmlActivationServiceObject();

            //load the license file
            License licenseService = this.GetLicenseService(product);

            // Deactivation works from the saved file, so a missing or unreadable file stops here
            // before any server call.
            if (!licenseService.LoadFile(this.GetLicenseFileInfo(product).FullName))
                return new LicenseDeactivationResult() { DeactivationStatus = DeactivationStatus.FailedToLoadLicenseFile, ErrorMessage = licenseService.LastError.ToString() };

            //deactivate the license
            if (!licenseService.DeactivateInstallation(activationObject))
                return new LicenseDeactivationResult() { DeactivationStatus = DeactivationStatus.FailedAtServer, ErrorMessage = licenseService.LastError.ToString() };

            //delete the local license once we've deactivated it...
            string errorMessage;
            // The local file is deleted only after the server accepts the deactivation; a failed
            // delete yields FailedLocal.
            if (!RemoveLocalLicense(product, out errorMessage))
                return new LicenseDeactivationResult() { DeactivationStatus = DeactivationStatus.FailedLocal, ErrorMessage = errorMessage };

            return new LicenseDeactivationResult() { DeactivationStatus = DeactivationStatus.Succeeded, ErrorMessage = string.Empty };
        }

        /// <summary>
        /// Validates the license for a given product.
        /// </summary>
        /// <param name="product">A <see cref="LicensedProduct"/> instance.</param>
        /// <returns>
        /// A <see cref="LicenseValidationResult"/> instance with an <see cref="LicenseStatus"/> and 
        /// an error message appropriate to the validation attempt.
        /// </returns>
        public LicenseValidationResult ValidateLicense(LicensedProduct product)
        {
            // Stays null unless the license is of the days-left type, so callers get an expiration
            // date only for those licenses.
            Nullable<DateTime> expirationDate = null;
            
            License licenseService = this.GetLicenseService(product);

            try
            {
                //load the license file.
                if (!licenseService.LoadFile(this.GetLicenseFileInfo(product).FullName))
                    return new LicenseValidationResult() { LicenseStatus = LicenseStatus.FailedToLoadLicenseFile, ExpirationDate = expirationDate, Message = licenseService.LastError.ToString() };

                //check the effective end date if it is a timelimited license
                if (licenseService.ProductOption.OptionType == LicenseProductOption.ProductOptionType.ActivationCodeWithDaysLeft)
                {
                    expirationDate = licenseService.EffectiveEndDate;

                    // An end date equal to DateTime.Today already counts as expired, because the
                    // comparison is less-than-or-equal.
                    if (licenseService.EffectiveEndDate <= DateTime.Today)
                        return new LicenseValidationResult() { LicenseStatus = LicenseStatus.Expired, ExpirationDate = expirationDate, Message = "Effective end date: " + expirationDate.Value.ToLongDateString() };
                }

                //if it doesn't look like it's been a week or more, then give it a try
                if (this.IsRefreshLicenseAttemptDue(licenseService.SignatureDate) &&
                    licenseService.ProductOption.OptionType != LicenseProductOption.ProductOptionType.VolumeLicense)
                {
                    //refresh the license
                    XmlLicenseFileService refreshObject = this._webServiceHelper.CreateXmlLicenseFileServiceObject();
                    string licenseContents = string.Empty;
                    // Reached only when more than seven days have passed since signing and the
                    // license is not a volume license; a successful refresh rewrites the license
                    // file.
                    if (licenseService.RefreshLicense(refreshObject, ref licenseContents))
                    {
                        //Save the license file in the appropriate directory
                        string errorMessage;
                        // A failed save does not fail validation; its message is logged as a
                        // warning and the checks continue.
                        this.SaveLicenseContents(product, licenseContents, out errorMessage);
                        
                        if (!string.IsNullOrEmpty(errorMessage))
                        {
                            LogManager.Logger.Warn(errorMessage);
                        }                        
                    }
                    else
                    {
                        // When RefreshLicense returns false the local license file is deleted, so
                        // later validations fail at LoadFile until the license is activated again.
                        this.GetLicenseFileInfo(product).Delete();
                        return new LicenseValidationResult() { LicenseStatus = LicenseStatus.FailedToValidateWithServer, ExpirationDate = expirationDate, Message = licenseService.LastError.ToString() };
                    }
                }

                //validate the license
                List<SystemValidation> licenseValidationList = this.BuildLicenseValidationList(product, licenseService);

                // Checks run in list order, and the first one that fails returns Invalid with the
                // library's LastError message.
                foreach (SystemValidation validationObject in licenseValidationList)
                {
                    bool validated = true;

                    // Machine identifiers are compared here: NIC identifiers only need one match
                    // among them, while an identifier of any other type with no match found sets
                    // validated to false.
                    if (validationObject is SystemIdentifierValidation)
                    {
                        int nicValidation = 0;
                        SystemIdentifier currentMatch = null;
                        SystemIdentifierValidation siValidation = validationObject as SystemIdentifierValidation;

                        foreach (SystemIdentifier authorizedIdentifier in siValidation.AuthorizedIdentifiers)
                        {
                            foreach (SystemIdentifier currentIdentifiers in siValidation.CurrentIdentifiers)
                            {
                                if (currentIdentifiers == authorizedIdentifier)
                                {
                                    currentMatch = currentIdentifiers;
                                    break;
                                }
                            }

                            if (authorizedIdentifier.Type == "NicIdentifier")
                            {
                                if (currentMatch != null)
                                    nicValidation++;
                            }
                            else
                            {
                                if (currentMatch == null)
                                    validated = false;
                            }
                        }

                        // If no NIC identifier matched, for example when the authorized
                        // identifiers contain no NicIdentifier entry at all, nicValidation stays 0
                        // and validation fails.
                        if (nicValidation == 0)
                            validated = false;
                    }
                    else
                    {
                        // The clock, product and effective-date checks use their own Validate
                        // method.
                        validated = validationObject.Validate();
                    }

                    if (!validated)
                        return new LicenseValidationResult() { LicenseStatus = LicenseStatus.Invalid, ExpirationDate = expirationDate, Message = licenseService.LastError.ToString() };
                }
                
                return new LicenseValidationResult() { LicenseStatus = LicenseStatus.Valid, ExpirationDate = expirationDate, Message = string.Empty };
            }
            catch (Exception ex)
            {
                // Any exception during loading, refreshing or checking yields status None with the
                // exception's message.
                return new LicenseValidationResult() { LicenseStatus = LicenseStatus.None, ExpirationDate = expirationDate, Message = ex.Message };
            }
        }

        #endregion

        #region Private Methods


        /// <summary>
        /// Builds a License for the product's ID and version, using the author key and the
        /// identifier algorithms; InstallationName is set from RevitUserName.
        /// </summary>
        private License GetLicenseService(LicensedProduct product)
        {
            AuthorEncryptionKey authorEncryptionKey = this.GetAuthorEncryptionKey();
            List<SystemIdentifierAlgorithm> identifierAlgorithms = this.GetIdentifierAlgorithms();

            return new License(authorEncryptionKey, true, true, product.ProductId, product.ProductVersion, identifierAlgorithms)
            {
                InstallationName = product.RevitUserName
            };
        }

        /// <summary>
        /// Creates the license folder if it is missing and overwrites the file; any exception is
        /// returned as false plus a message instead of being thrown.
        /// </summary>
        private bool SaveLicenseContents(LicensedProduct product, string licenseContents, out string errorMessage)
        {
            FileInfo licenseFile = this.GetLicenseFileInfo(product);
            errorMessage = string.Empty;

            try
            {
                if (!licenseFile.Directory.Exists)
                    licenseFile.Directory.Create();

                File.WriteAllText(licenseFile.FullName, licenseContents);
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = "Could not save license. " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Any exception from File.Delete is returned as false plus a message instead of being
        /// thrown.
        /// </summary>
        private bool RemoveLocalLicense(LicensedProduct product, out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                File.Delete(this.GetLicenseFileInfo(product).FullName);
                return true;
            }
            catch (Exception ex)
            {
                errorMessage = "Could not delete license. " + ex.Message;
                return false;
            }
        }


        /// <summary>
        /// The single source of the license file path: CommonApplicationData, a fixed folder, the
        /// product name, then License.lfx. Products with different ProductName values therefore use
        /// separate files.
        /// </summary>
        private FileInfo GetLicenseFileInfo(LicensedProduct license)
        {
            return new FileInfo(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Northwind Licensing", license.ProductName, "License.lfx"));
        }

        /// <summary>
        /// Always includes the clock, product and identifier checks; the effective-date check is
        /// added only when DetermineLicenseType returns TimeLimited.
        /// </summary>
        private List<SystemValidation> BuildLicenseValidationList(LicensedProduct product, License licenseService)
        {
            List<SystemValidation> licenseValidationList = new List<SystemValidation>(new SystemValidation[]
            {
                new SystemClockValidation(),
                new LicenseProductValidation(licenseService, product.ProductId)
            });

            List<SystemIdentifier> currentIdentifiers = licenseService.CurrentIdentifiers;

            // Volume licenses are compared against identifiers derived from the license ID instead
            // of this machine's identifiers, so the identifier check does not depend on the
            // machine.
            if (licenseService.ProductOption.OptionType == LicenseProductOption.ProductOptionType.VolumeLicense)
            {
                LicenseIDIdentifierAlgorithm licenseIdAlgorithm = new LicenseIDIdentifierAlgorithm();
                currentIdentifiers = licenseIdAlgorithm.GetIdentifier(licenseService.LicenseID);
            }

            licenseValidationList.Add(new SystemIdentifierValidation(licenseService.AuthorizedIdentifiers, currentIdentifiers, -1));

            if (this.DetermineLicenseType(licenseService) == LicenseTypes.TimeLimited)
                licenseValidationList.Add(new LicenseEffectiveDateValidation(licenseService));

            return licenseValidationList;
        }

        /// <summary>
        /// The span runs from signatureDate to UtcNow. A signature 8 days old gives 8 &gt; 7 and
        /// returns true, while exactly 7 days returns false because the comparison is strict.
        /// </summary>
        private bool IsRefreshLicenseAttemptDue(DateTime signatureDate)
        {
            TimeSpan span = DateTime.UtcNow.Subtract(signatureDate);
            if (span.TotalDays > REFRESH_LICENSE_ATTEMPT_FREQUENCY_IN_DAYS)
                return true;

            return false;
        }

        /// <summary>
        /// Supplies the author key pair that is passed to every License object.
        /// </summary>
        private AuthorEncryptionKey GetAuthorEncryptionKey()
        {
            return new AuthorEncryptionKey("<AUTHOR_ENCRYPTION_KEY_ID>",
                                           "<AUTHOR_ENCRYPTION_KEY>");
        }

        /// <summary>
        /// The same three algorithms are returned on every platform, and only their order differs:
        /// the NIC algorithm comes first on Win32NT and the volume-serial algorithm comes first
        /// elsewhere.
        /// </summary>
        private List<SystemIdentifierAlgorithm> GetIdentifierAlgorithms()
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
            {
                return new List<SystemIdentifierAlgorithm>(new SystemIdentifierAlgorithm[]
                {
                    new NicIdentifierAlgorithm(),
                    new HardDiskVolumeSerialIdentifierAlgorithm(HardDiskVolumeSerialFilterType.OperatingSystemRootVolume),
                    new ComputerNameIdentifierAlgorithm()
                });
            }

            return new List<SystemIdentifierAlgorithm>(new SystemIdentifierAlgorithm[]
            {
                new HardDiskVolumeSerialIdentifierAlgorithm(HardDiskVolumeSerialFilterType.OperatingSystemRootVolume),
                new NicIdentifierAlgorithm(),
                new ComputerNameIdentifierAlgorithm()
            });
        }

        /// <summary>
        /// Maps TriggerCode to a LicenseTypes value; codes not listed become Unlicensed, so they
        /// never get the effective-date check.
        /// </summary>
        private LicenseTypes DetermineLicenseType(License licenseService)
        {
            switch (licenseService.TriggerCode)
            {
                case 1:
                case 6:
                case 18:
                case 28:
                    return LicenseTypes.FullNonExpiring;

                case 3:
                    return LicenseTypes.TrialLicense;
                    
                case 10:
                case 11:
                case 29:
                    return LicenseTypes.TimeLimited;

                default:
                    return LicenseTypes.Unlicensed;
            }
        }

        #endregion
    }
}
