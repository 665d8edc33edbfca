/*
 * Code-behind for the license status dialog: it binds to a LicenseStatusWindowVM and closes on
 * Done. The caller must fill the view model's dates, because this window sets none of them.
 */
using System.Windows;
using System.Windows.Controls;
using Calrerel.Stratus.Works.Shared.Licensing.UI.ViewModel;

namespace Calrerel.Stratus.Works.Shared.Licensing.UI.View
{
    /// <summary>
    /// Interaction logic for LicenseStatusWindow.xaml
    /// </summary>
    public partial class LicenseStatusWindow : Window
    {
        LicenseStatusWindowVM licenseStatusWindowVM;
        
        public LicenseStatusWindow(LicenseStatusWindowVM licenseStatusWindowVM)
        {
            this.licenseStatusWindowVM = licenseStatusWindowVM;
            this.DataContext = this.licenseStatusWindowVM;
            InitializeComponent();
        }

        private void btnDone_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
