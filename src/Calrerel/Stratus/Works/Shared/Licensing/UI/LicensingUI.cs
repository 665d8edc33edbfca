/*
 * Shows licensing prompts for a licensed product. It opens a modal activation window whose license
 * ID and password are prefilled from the current user's registry, and it shows one-time warnings
 * as a license's expiration date draws near. Each warning is matched against a per-product log
 * file in the temp folder: a warning is shown only when its threshold is not yet in the file, and
 * the threshold is appended once the box closes. After a successful activation, the activation
 * window calls UpdateRegistryFromLicenseIDandPassword, so the saved values prefill the next
 * dialog. Registry and log-file errors inside the try blocks are swallowed, so they end in no
 * prefill, unsaved credentials or a warning that is shown again.
 */
using System;
using System.IO;
using System.Windows;

using Calrerel.Stratus.Works.Shared.Licensing.Web;


namespace Calrerel.Stratus.Works.Shared.Licensing.UI
{
    public class LicensingUI
    {
        /// <summary>
        /// Passed on to every activation window this class opens; this class makes no call on it
        /// itself.
        /// </summary>
        private ILicensingService licensingService;
        public LicensingUI(ILicensingService licensingService)
        {
            this.licensingService = licensingService;
        }


        /// <summary>
        /// Shows the license activation dialog.
        /// </summary>
        /// <param name="ownerWindow">The parent window that will own the license activation window. This can be NULL if there is no parent window.</param>
        public void ShowLicenseActivationDialog(LicensedProduct product, Window ownerWindow = null)
        {
            // Product must be set before the registry read, because that read looks up the subkey
            // named by Product.ProductName and does nothing when the name is null or empty.
            var vm = new ViewModel.LicenseActivationWindowVM(){Product=product};

            InitializeLicenseIDandPasswordFromRegistry(vm);

            var window = new View.LicenseActivationWindow(vm, licensingService);
            if (ownerWindow != null)
            {
                window.Owner = ownerWindow;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;                
            }
            else
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            }
            // ShowDialog blocks the caller until the window closes, which happens either after a
            // successful activation or through the window's close button.
            window.ShowDialog();
        }

        //! Warns the user if their license is close to expiring.
        public void WarnAboutApproachingExpiration(DateTime? expirationDate, LicensedProduct product, string messageBoxTitle)
        {
            // A null date shows nothing. Otherwise DateTime.Today is midnight, so an expiration
            // later today gives a positive span of zero whole days, and only a date before today
            // gives negative ticks.
            if (expirationDate.HasValue && expirationDate.HasValue)
            {
                TimeSpan daysLeft = expirationDate.Value - DateTime.Today;
                if (daysLeft.Ticks < 0) //license expired!
                {
                    // The value -1 is the log marker for the expired warning, so the expired box
                    // appears once for as long as the log file keeps that line.
                    if (!HasUserBeenWarnedAboutExpiration(-1, product))
                    {
                        MessageBox.Show("Your license has expired.", messageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Warning);                        
                        SetUserWarnedAboutExpirationFile(-1, product);   
                    }
                }//license hasn't expired
                else
                {
                    // The bands pick the tightest threshold that applies: 20 days left gives 30,
                    // 10 days gives 14 and 5 days gives 5, while more than 30 days keeps
                    // int.MaxValue and nothing is shown. The 30 and 14 thresholds are each shown
                    // once across their band, but in the last week each day is its own threshold,
                    // so a warning can appear every day.
                    int numDaysToExpiration = daysLeft.Days;
                    int numDaysThreshToWarnUser = int.MaxValue; //begin by assuming that user will not be warned

                    //if license expires within 30 days, warn user that their license is expiring soon!
                    if (numDaysToExpiration <= 30)
                    {
                        numDaysThreshToWarnUser = 30;
                    }
                    if (numDaysToExpiration <= 14)
                    {
                        numDaysThreshToWarnUser = 14;
                    }
                    if (numDaysToExpiration <= 7)
                    {
                        numDaysThreshToWarnUser = numDaysToExpiration;
                    }

                    if (numDaysThreshToWarnUser < int.MaxValue) //if true, it means that user should be warned about expiration (but only warn them if they haven't been warned already)
                    {
                        if (!HasUserBeenWarnedAboutExpiration(numDaysThreshToWarnUser, product))
                        {
                            // The message shows the actual days remaining, not the threshold: at
                            // 20 days with threshold 30 it reads "expires in 20 days". The word
                            // "day" is singular only for exactly 1.
                            if (numDaysThreshToWarnUser > 0)
                            {
                                string expirationDateString = expirationDate.Value.ToLongDateString();
                                MessageBox.Show(string.Format("Your license expires in {0} day{1} on {2}.", numDaysToExpiration,
                                    (numDaysToExpiration == 1) ? "" : "s",
                                    expirationDateString),                                     
                                    messageBoxTitle,
                                    MessageBoxButton.OK, MessageBoxImage.Information);
                            }
                            else if (numDaysThreshToWarnUser == 0) //if the license expires today
                            {
                                MessageBox.Show("Your license expires today.", messageBoxTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                            }


                            // Days here come from a non-negative span, so every threshold reaching
                            // this line is 0 or more, and one of the two boxes above has just been
                            // shown before the threshold is logged.
                            SetUserWarnedAboutExpirationFile(numDaysThreshToWarnUser, product);  
                        }
                    }

                }
            }
        }
        
        #region license expiration alerts

        /// <summary>
        /// Vendor key under HKEY_CURRENT_USER; each product's license values are kept in a subkey
        /// named after ProductName.
        /// </summary>
        const string GTPSOFTWARE_REGISTRY_KEY = @"SOFTWARE\VALRELIO Services";
        private string GetAlertLogFilePath(LicensedProduct product)
        {
            // One log per product under the user's temp folder. Deleting the file or clearing that
            // folder makes every threshold eligible to be shown again.
            return System.IO.Path.Combine(System.IO.Path.GetTempPath(), product.ProductName, @"LicenseExpirationAlerts.log");
        }
        /// <summary>
        /// Returns true only when the first tab-separated column of some line equals the number as
        /// text, so a line "14&lt;TAB&gt;..." matches 14 but not -1. A missing or unreadable file
        /// counts as not warned.
        /// </summary>
        private bool HasUserBeenWarnedAboutExpiration(int daysToExpiration, LicensedProduct product)
        {
            string alertLogFilePath = GetAlertLogFilePath(product);
            FileInfo alertLogFileInfo = new FileInfo(alertLogFilePath);
            if (alertLogFileInfo.Exists)
            {
                try
                {
                    //each line of the log file is of format: daysToExpiration<TAB>dateTime
                    //
                    //the date time doesn't matter for our purposes, only the first value on the line
                    var lines = File.ReadAllText(alertLogFilePath).Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string line in lines)
                    {
                        var columns = line.Split(new char[] { '\t' }, StringSplitOptions.RemoveEmptyEntries);
                        if (columns.Length > 0)
                        {
                            if (columns[0] == daysToExpiration.ToString())
                            {
                                return true;
                            }
                        }
                    }
                }
                catch (Exception) { }
            }
            return false;
        }
        private void SetUserWarnedAboutExpirationFile(int daysToExpiration, LicensedProduct product)
        {
            string alertLogFilePath = GetAlertLogFilePath(product);
            FileInfo alertLogFileInfo = new FileInfo(alertLogFilePath);
            // The product folder may not exist on first use, so it is created before the append.
            // This creation runs outside the try, so an error here reaches the caller of
            // WarnAboutApproachingExpiration.
            if (!alertLogFileInfo.Directory.Exists)
            {
                alertLogFileInfo.Directory.Create();
            }
            try
            {
                // Appends one line of "threshold<TAB>current time", the format the reader splits
                // on. Earlier lines are kept, so the file only grows.
                File.AppendAllText(alertLogFilePath, string.Format("{0}\t{1}{2}", daysToExpiration, DateTime.Now, Environment.NewLine));
            }
            catch (Exception) { }
        }

        #endregion

        #region license ID and password

        /// <summary>
        /// Fills the view model only when the vendor key, the product subkey and a LicenseID value
        /// that parses as an integer all exist; otherwise LicenseId stays 0 and Password stays
        /// empty. A missing Password value becomes an empty string.
        /// </summary>
        private static void InitializeLicenseIDandPasswordFromRegistry(ViewModel.LicenseActivationWindowVM vm)
        {
            try
            {
                if (vm != null && vm.Product != null && !string.IsNullOrEmpty(vm.Product.ProductName))
                {
                    if (Microsoft.Win32.Registry.CurrentUser.OpenSubKey(GTPSOFTWARE_REGISTRY_KEY) != null)
                    {
                        string productKey = GTPSOFTWARE_REGISTRY_KEY + @"\" + vm.Product.ProductName;
                        var settings = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(productKey);
                        int licenseId;
                        // A missing LicenseID falls back to "", which int.TryParse rejects, so
                        // neither field is set in that case.
                        if ((settings != null) && (int.TryParse(settings.GetValue("LicenseID", "").ToString(), out licenseId)))
                        {
                            vm.LicenseId = licenseId;
                            vm.Password = settings.GetValue("Password", "").ToString();
                        }
                    }
                }
            }
            catch (Exception)
            {}
        }
        /// <summary>
        /// Called by the activation window after a successful activation. It creates the vendor key
        /// and the product subkey when they are absent, then writes LicenseID as text, which the
        /// reader above parses back to an integer, along with Password.
        /// </summary>
        internal static void UpdateRegistryFromLicenseIDandPassword(ViewModel.LicenseActivationWindowVM vm)
        {
            // Update the current user registry with the license information
            try
            {
                if (vm != null && vm.Product != null && !string.IsNullOrEmpty(vm.Product.ProductName))
                {
                    var valrelioSoftwareRegistryKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(GTPSOFTWARE_REGISTRY_KEY);
                    if (valrelioSoftwareRegistryKey == null) //! Only create the vendor registry key if it doesn't already exist
                    {
                        valrelioSoftwareRegistryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(GTPSOFTWARE_REGISTRY_KEY);
                    }
                    if (valrelioSoftwareRegistryKey != null)
                    {
                        //--create key for specific product (nested within the vendor key)
                        string productKey = GTPSOFTWARE_REGISTRY_KEY + @"\" + vm.Product.ProductName; //nest product key inside of the vendor key
                        // The subkey is opened writable; a read-only handle would make SetValue
                        // throw, and the catch below would then drop the write without any notice.
                        var productRegKey = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(productKey, true);
                        if (productRegKey == null)
                        {
                            productRegKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(productKey);
                        }

                        if (productRegKey != null)
                        {
                            //--store license information in HKEY_CURRENT_USER registry
                            productRegKey.SetValue("LicenseID", vm.LicenseId.ToString());
                            productRegKey.SetValue("Password", vm.Password);
                        }
                    }
                }
            }
            catch (Exception)
            {}
        }
        #endregion
    }
}
