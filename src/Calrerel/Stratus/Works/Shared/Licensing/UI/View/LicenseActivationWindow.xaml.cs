/*
 * Code-behind for the activation dialog. The view model becomes the data context, and the Activate
 * handler sends its product, license ID and password to the licensing service. Only a successful
 * result saves the credentials through LicensingUI and closes the window; failures show a message
 * and leave the window open so the user can try again.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Calrerel.Stratus.Works;
using Calrerel.Stratus.Works.Shared.Licensing.UI.ViewModel;
using Calrerel.Stratus.Works.Shared.Licensing.UI;
using Calrerel.Stratus.Works.Shared.Licensing.Web;

namespace Calrerel.Stratus.Works.Shared.Licensing.UI.View
{
    /// <summary>
    /// Interaction logic for LicenseActivationWindow.xaml
    /// </summary>
    public partial class LicenseActivationWindow : Window
    {
        LicenseActivationWindowVM model;
        ILicensingService licensingService;

        public LicenseActivationWindow(LicenseActivationWindowVM model, ILicensingService licensingService)
        {
            this.licensingService = licensingService;            
            this.model = model;
            this.DataContext = model;
            InitializeComponent();
        }

        private void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Any exception thrown by the service or by the handling below lands in the catch
                // and is shown as "Error: " plus its message, with the window left open.
                LicenseActivationResult result = licensingService.ActivateLicense(model.Product, model.LicenseId, model.Password);
                switch (result.ActivationStatus)
                {
                    case ActivationStatus.Succeeded:
                        // This is the only branch that writes the registry, so the next dialog for
                        // this product is prefilled with values that have activated.
                        LicensingUI.UpdateRegistryFromLicenseIDandPassword(model);
                        ShowMessageBox("License activation was successful.");
                        Close();
                        break;
                    case ActivationStatus.FailedAtServer:
                        string remoteServerErrorMessage = result.ErrorMessage;
                        // When the server's message contains "5013", it is replaced with a longer
                        // explanation about activations being used up; any other server text is
                        // shown as it is.
                        if (remoteServerErrorMessage.Contains("5013"))
                        {
                            remoteServerErrorMessage = "There are no available activations left on the license server under your requested license ID. Please purchase another license, deactivate from a licensed machine, or remotely deactivate the license through the WireWorks License Portal. Instructions can be found at the address below: \n\rhttps://license-help.example/wiki/License+Portal+Guide";
                        }
                        ShowMessageBox("License activation failed remotely.\n\r" + remoteServerErrorMessage);
                        break;
                    case ActivationStatus.FailedLocal:
                        ShowMessageBox("License activation failed.\n\r" + result.ErrorMessage);
                        break;
                    // None and any unlisted status leave the window open without a message.
                    case ActivationStatus.None:
                    default:
                        //no action
                        break;
                }
            }
            catch (Exception er)
            {
                ShowMessageBox("Error: " + er.Message);
            }

        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }


        /// <summary>
        /// Titles each box with the model's WindowTitle, which is the product name followed by "
        /// Activation".
        /// </summary>
        private void ShowMessageBox(string message)
        {
            MessageBox.Show(message, model.WindowTitle);
        }
    }
}
