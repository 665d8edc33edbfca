/*
 * Decides whether the add-in is licensed and records the answer in the shared
 * WorksApplication.LicenseManager.ApplicationIsLicensed flag, which every method here reads or
 * writes. CheckLicense first validates silently through the online licensing service. It shows the
 * activation dialog only if that leaves the flag false, then validates once more. ValidateLicense
 * maps each validation status onto the flag and may warn about near expiry, throttled by a static
 * timestamp. DeactivateLicense releases the same product and clears the flag on success. Failures
 * are logged and shown in message boxes rather than thrown.
 */
using System;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Shared.Licensing.Web;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Logging;
using Calrerel.Stratus.Works.Shared.Licensing.UI;


namespace Calrerel.Stratus.Works.Revit.Helpers
{
    public static class LFTConnect
    {
        /// <summary>
        /// Time of the last near-expiry warning. Because it starts at MinValue, the first
        /// qualifying validation always warns. It is static, so the throttle spans all calls in the
        /// process.
        /// </summary>
        static DateTime LastExpirationWarningDT = DateTime.MinValue;

        public static bool CheckLicense()
        {
            // With a debugger attached, the flag is set to true and returned without contacting
            // the licensing service.
            if(System.Diagnostics.Debugger.IsAttached)
            {
                WorksApplication.LicenseManager.ApplicationIsLicensed = true;
                return WorksApplication.LicenseManager.ApplicationIsLicensed;
            }

            try
            {
                ILicensingService licensingService = new OnlineLicensingService();

                LicensedProduct product = new LicensedProduct()
                {
                    ProductId = 356464,
                    ProductName = "Revit Electrical",
                    ProductVersion = "1.0.0.0"
                };

                //try to authenticate with no user dialog - LFT connects to the internet under the hood
                ValidateLicense(licensingService, product);

                //if LFT fails, show the user the license activation dialog
                if (!WorksApplication.LicenseManager.ApplicationIsLicensed)
                {
                    // The same service instance is passed to the dialog and used for the second
                    // validation.
                    LicensingUI licensingUI = new LicensingUI(licensingService);
                    licensingUI.ShowLicenseActivationDialog(product, null);

                    //try license validation with user dialog (re-authenticate)
                    ValidateLicense(licensingService, product);
                }
            }
            //stop Utility execution if LFT throws
            catch (Exception ex)
            {
                // Any exception from the service or the dialog leaves the add-in unlicensed. The
                // full exception text is both logged and shown to the user.
                WorksApplication.LicenseManager.ApplicationIsLicensed = false;
                LogManager.Logger.Error(ex, "Exception accessing software license.");
                MessageBox.Show("Exception accessing software license.\n" + ex.ToString(), ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            if (!WorksApplication.LicenseManager.ApplicationIsLicensed)
                LogManager.Logger.Warn("Unable to authenticate software license");

            return WorksApplication.LicenseManager.ApplicationIsLicensed;
        }

        private static void ValidateLicense(ILicensingService licensingService, LicensedProduct product)
        {
            LicenseValidationResult licenseValidationResult = licensingService.ValidateLicense(product);
            switch (licenseValidationResult.LicenseStatus)
            {
                case LicenseStatus.Valid:
                    WorksApplication.LicenseManager.ApplicationIsLicensed = true;
                    
                    // Warns when expiry is ten or fewer whole days away and more than six hours
                    // have passed since the last warning. For example, with expiry seven days out
                    // and the last warning five hours ago, nothing is shown; a call two hours
                    // later shows the message and resets the timestamp.
                    if (licenseValidationResult.ExpirationDate.HasValue && (licenseValidationResult.ExpirationDate.Value - DateTime.Today).Days <= 10 && DateTime.Now.CompareTo(LastExpirationWarningDT.AddHours(6)) > 0)
                    {
                        LastExpirationWarningDT = DateTime.Now;
                        MessageBox.Show(("License expires on " + licenseValidationResult.ExpirationDate.Value.ToShortDateString() + ".") + System.Environment.NewLine + System.Environment.NewLine +
                                        "If you have recently renewed your license" + System.Environment.NewLine + System.Environment.NewLine +
                                        "please select Setup from the Add-Ins ribbon and" + System.Environment.NewLine + System.Environment.NewLine +
                                        "click the Deactivate License button to update.", ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    break;
                // Expired only shows a message and leaves the flag as it was; statuses other than
                // the three handled here also leave it unchanged.
                case LicenseStatus.Expired:
                    MessageBox.Show("License has expired.", ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning);
                    break;
                case LicenseStatus.FailedToLoadLicenseFile:
                    WorksApplication.LicenseManager.ApplicationIsLicensed = false;
                    break;
            }
        }

        public static bool DeactivateLicense(out string errorMessage)
        {
            // Stays empty on success, when the service returns null, or when an exception is
            // thrown; it is set only from a non-successful result.
            errorMessage = string.Empty;

            try
            {
                OnlineLicensingService licensingService = new OnlineLicensingService();
                LicensedProduct product = new LicensedProduct()
                {
                    ProductId = 356464,
                    ProductName = "Revit Electrical",
                    ProductVersion = "1.0.0.0"
                };

                LicenseDeactivationResult deactivationResult = licensingService.DeactivateLicense(product);
                if (deactivationResult != null)
                {
                    if (deactivationResult.DeactivationStatus == DeactivationStatus.Succeeded)
                    {
                        // Only a successful deactivation clears the flag and returns true; every
                        // other outcome returns false.
                        WorksApplication.LicenseManager.ApplicationIsLicensed = false;
                        return true;
                    }
                    else
                        errorMessage = deactivationResult.ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Exception deactivating software license.");
                MessageBox.Show("Exception deactivating software license.\n" + ex.ToString(), ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            return false;
        }
    }
}
