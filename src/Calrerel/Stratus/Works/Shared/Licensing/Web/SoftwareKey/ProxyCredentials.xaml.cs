/*
 * Shows a WPF dialog that collects a proxy user name and password and exposes them as a
 * NetworkCredential. The window uses a ProxyCredentialsVM instance as its data context. The OK
 * handler closes the dialog only after both text boxes hold text, while Cancel closes it at once.
 * After the dialog closes, the caller reads Credentials, which is built from the view model's
 * current values.
 */
using System;
using System.Net;
using System.Windows;


namespace Calrerel.Stratus.Works.Shared.Licensing.Web.SoftwareKey
{
    /// <summary>
    /// Interaction logic for ProxyCredentials.xaml
    /// </summary>
    public partial class ProxyCredentials : Window, IDisposable
    {
        #region Declarations

        /// <summary>
        /// Created along with the window and set as DataContext before InitializeComponent, so it
        /// is already in place when the XAML content is built.
        /// </summary>
        internal ProxyCredentialsVM UserCredentials = new ProxyCredentialsVM();
        
        #endregion

        #region Constructor

        /// <summary>
        /// Default constructor.
        /// </summary>
        public ProxyCredentials()
        {
            this.DataContext = UserCredentials;
            this.InitializeComponent();
        }

        #endregion


        #region IDisposable Members

        public void Dispose()
        {         
        }

        #endregion


        #region Public Methods

        public void Commit()
        {
        }


        #endregion

        #region Private Methods

        /// <summary>
        /// Checks the user name first, then the password; an empty box shows a message, focuses
        /// that box and leaves the window open.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtUsername.Text))
            {
                MessageBox.Show("Please enter your username.");
                this.txtUsername.Focus();
                return;
            }

            if (string.IsNullOrEmpty(txtPassword.Text))
            {
                MessageBox.Show("Please enter your password.");
                this.txtPassword.Focus();
                return;
            }

            this.Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #endregion

        #region Properties

        public NetworkCredential Credentials
        {
            get
            {
                // A new NetworkCredential is built on each read, so it reflects the view model's
                // values at the moment of the call.
                return new NetworkCredential(this.UserCredentials.UsrName, this.UserCredentials.Password);
            }
        }
        #endregion
    }

    internal class ProxyCredentialsVM : System.ComponentModel.INotifyPropertyChanged
    {
        private string _usrName = "";

        public string UsrName
        {
            get
            {
                return _usrName;
            }
            set
            {
                // PropertyChanged fires only when the value actually changes; the string passed
                // must match the property name for bindings to update.
                if (_usrName != value)
                {
                    _usrName = value;
                    this.NotifyPropertyChanged("UsrName");
                }
            }
        }

        private string _password = "";

        public string Password
        {
            get { return _password; }

            set
            {
                if (_password != value)
                {
                    _password = value;
                    this.NotifyPropertyChanged("Password");
                }
            }
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
    }
}
