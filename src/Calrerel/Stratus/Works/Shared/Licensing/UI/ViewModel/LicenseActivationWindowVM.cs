/*
 * Holds the activation dialog's license ID and password with change notifications, together with
 * the product and two display strings built from its name.
 */
using System.ComponentModel;
using Calrerel.Stratus.Works.Shared.Licensing.Web;

namespace Calrerel.Stratus.Works.Shared.Licensing.UI.ViewModel
{
    public class LicenseActivationWindowVM : INotifyPropertyChanged
    {
        private int _licenseId;
        public int LicenseId 
        {
            get => _licenseId;
            set
            {
                // An equal value returns early, so no event fires for it. Password uses the same
                // check with string equality.
                if (_licenseId == value)
                    return;

                _licenseId = value;
                NotifyPropertyChanged("LicenseId");
            }
        }

        private string _password = string.Empty;
        public string Password 
        {
            get => _password;
            set
            {
                if (_password == value)
                    return;

                _password = value;
                NotifyPropertyChanged("Password");
            }
        }
        

        /// <summary>
        /// Defaults to an empty product so the strings below can be read before a real one is
        /// assigned. Product raises no notification, so bindings to ActivationInformation and
        /// WindowTitle keep the name they first read.
        /// </summary>
        public LicensedProduct Product { get; set; } = new LicensedProduct();



        public string ActivationInformation => "Please use the License ID and Password given to you to activate " + Product.ProductName + ". An Internet connection is required. If you encounter an error, please double-check that the License ID and Password are correct, and temporarily disable any personal firewalls you may have installed.";
        
        public string WindowTitle => Product.ProductName + " Activation";

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        #endregion    
    }
}
