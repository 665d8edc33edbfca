/*
 * Tracks whether the add-in is licensed by validating a product description against an online
 * licensing service. CheckApplicationIsLicensed validates first, offers the activation dialog when
 * that fails, then validates again. DeactivateLicense releases the license and clears the state.
 * ValidateLicense is the one place the service status is read and mostly sets
 * ApplicationIsLicensed. After each check or successful deactivation, the result is pushed to the
 * dockable schematic and pull calculator so they reflect it.
 */
using System;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Logging;
using Calrerel.Stratus.Works.Shared.Licensing.UI;
using Calrerel.Stratus.Works.Shared.Licensing.Web;
using MessageBox = System.Windows.MessageBox;

namespace Calrerel.Stratus.Works.Revit.Application
{
    public class LicenseManager
    {
        /// <summary>
        /// Written by ValidateLicense, and cleared after a successful deactivation or an exception
        /// during a check.
        /// </summary>
        public bool ApplicationIsLicensed { get; set; }
        /// <summary>
        /// Set true after every CheckApplicationIsLicensed call whatever the outcome, and false
        /// after deactivation.
        /// </summary>
        public bool HaveCheckedForLicense { get; set; }
        public DateTime LicenseCheckTimeStamp { get; set; }
        /// <summary>
        /// Throttles the expiry warning to once per six hours; its default value lets the first
        /// warning show at once.
        /// </summary>
        public DateTime LastExpirationWarningDT { get; set; }

        /// <summary>
        /// Returns true only when the service reports Succeeded. Any other result returns false
        /// with errorMessage taken from the result. A null result leaves the message empty, and an
        /// exception is logged and shown instead.
        /// </summary>
        internal bool DeactivateLicense(out string errorMessage)
        {
            errorMessage = string.Empty;

            try
            {
                ILicensingService onlineLicensingService = new OnlineLicensingService();
                var product = GetLicensedProduct();
                var deactivationResult = onlineLicensingService.DeactivateLicense(product);

                if (deactivationResult != null)
                {
                    if (deactivationResult.DeactivationStatus == DeactivationStatus.Succeeded)
                    {
                        ApplicationIsLicensed = false;
                        HaveCheckedForLicense = false;

                        //update the dockable schematic so it reflects license issues.
                        WorksApplication.DockableElectricalSchematic?.UpdateLicense(ApplicationIsLicensed);
                        //update the dockable pull calculator so it reflects license issues.
                        if (WorksApplication.DockablePullCalculator != null)
                            WorksApplication.DockablePullCalculator.IsEnabled = ApplicationIsLicensed;

                        //unregister for events
                        WorksApplication.RevitEventHandlers.Unregister(WorksApplication.UIControlledApplication);

                        return true;

                    }
                    errorMessage = deactivationResult.ErrorMessage;
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Exception deactivating software license.");
                MessageBox.Show($"Exception deactivating software license.\n{ex}", "Stratus Works", System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }
            return false;
        }

        /// <summary>
        /// Pass false to check without offering the activation dialog.
        /// </summary>
        public bool CheckApplicationIsLicensed(bool tryActivateLicense = true)
        {
            try
            {
                var onlineValidation = new OnlineLicensingService();
                var product = GetLicensedProduct();
                ValidateLicense(onlineValidation, product);

                //if license check fails, try to activate a license
                if (!ApplicationIsLicensed)
                {
                    if (tryActivateLicense)
                    {
                        // The dialog validates again itself, so validation runs twice after
                        // activation; the second run decides between the success log and the error
                        // message.
                        DisplayLicenseDialogBox();

                        //now check if license is valid
                        ValidateLicense(onlineValidation, product);

                        if (ApplicationIsLicensed)
                        {
                            LoggerExtensions.Info(LogManager.Logger, Messages.LICENSE_ACTIVATED);
                        }
                        else
                        {
                            DisplayErrorDialogBox();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception counts as unlicensed.
                ApplicationIsLicensed = false;
                LogManager.Logger.Error(ex, "Exception accessing software license.");
                MessageBox.Show($"Exception accessing software license.\n{ex}", ApplicationData.APPNAME, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
            }

            // These run after the try block on both the success and exception paths, so the panes
            // match the last result.
            HaveCheckedForLicense = true;
            LicenseCheckTimeStamp = System.DateTime.Now;
            WorksApplication.DockableElectricalSchematic?.UpdateLicense(ApplicationIsLicensed);
            if (WorksApplication.DockablePullCalculator != null)
                WorksApplication.DockablePullCalculator.IsEnabled = ApplicationIsLicensed;

			return ApplicationIsLicensed;
		}

		private Calrerel.Stratus.Works.Shared.Licensing.Web.LicensedProduct GetLicensedProduct()
		{
			LicensedProduct licensedProduct = new LicensedProduct
			{
				ProductId = 0,
                ProductName = "Revit Electrical",
				ProductVersion = "1.0.0.0"
			};
			// The Revit user name is attached only when an active document, its application and a
			// non-empty user name are all present; otherwise the product is sent without it.
			if (null == WorksApplication.ActiveRevitDocument || null == WorksApplication.ActiveRevitDocument.Application || string.IsNullOrEmpty(WorksApplication.ActiveRevitDocument.Application.Username))
			{
				return licensedProduct;
			}

			licensedProduct.RevitUserName = WorksApplication.ActiveRevitDocument.Application.Username;

			return licensedProduct;
		}
		public void DisplayLicenseDialogBox()
		{
			var onlineLicensingService = new OnlineLicensingService();
			var licensingUI = new LicensingUI(onlineLicensingService);
			var product = GetLicensedProduct();
			licensingUI.ShowLicenseActivationDialog(product, null);
			ValidateLicense(onlineLicensingService, GetLicensedProduct());
		}

		public void DisplayErrorDialogBox()
		{
			MessageBox.Show("License not found.  Contact Fabrikam Labs for assistance activating your software.  www.fabrikam.example", ApplicationData.APPNAME, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
		}

		private void ValidateLicense(ILicensingService licensingService, LicensedProduct product)
		{
			//validate license
			LicenseValidationResult validationResult = licensingService.ValidateLicense(product); //expired status invalidates this validation
			// Statuses not listed here leave ApplicationIsLicensed unchanged.
			switch (validationResult.LicenseStatus)
			{
				case LicenseStatus.Valid:
					ApplicationIsLicensed = true;
					// Warns when the expiry date is ten days or fewer away, past dates included,
					// and more than six hours have passed since the last warning. For example,
					// expiry in 7 days with the last warning 8 hours ago shows the message and
					// resets the timer.
					if (validationResult.ExpirationDate != null && validationResult.ExpirationDate.HasValue 
                        && (validationResult.ExpirationDate.Value - DateTime.Today).Days <= 10 
                        && System.DateTime.Now.CompareTo(LastExpirationWarningDT.AddHours(6.0D))>0)
                    {
                        LastExpirationWarningDT = System.DateTime.Now;
                        MessageBox.Show("License expires on " + $"{validationResult.ExpirationDate.Value:d}." + Environment.NewLine + Environment.NewLine +
                            "If you have recently renewed your license" + Environment.NewLine + Environment.NewLine +
                            "please select Setup from the Add-Ins ribbon and" + Environment.NewLine + Environment.NewLine +
                            "click the Deactivate License button to update.",
							ApplicationData.APPNAME, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
					}
					break;
				// Shows a message only; ApplicationIsLicensed keeps the value it had.
				case LicenseStatus.Expired:
					MessageBox.Show("License has expired.", ApplicationData.APPNAME, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
					break;
				case LicenseStatus.FailedToLoadLicenseFile:
					ApplicationIsLicensed = false;
					break;
			}
		}

	}
}
