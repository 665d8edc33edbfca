using System.Windows;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
    /// <summary>
    /// Asks for one text value and, on OK, stores it in the setting named by the key. The caller
    /// does not read the result, so the window writes the setting itself.
    /// </summary>
    public partial class frmStringValue : Window
    {
        private readonly string _key;

        /// <param name="key">"sheetpath": the parameter the bend sheet path is written to
        /// (GlobalSettings.SheetMapPath).</param>
        public frmStringValue(string title, string prompt, string key)
        {
            InitializeComponent();

            Title = title;
            txtPrompt.Text = prompt;
            _key = key;
            txtValue.Text = Value;
            txtValue.Focus();
        }

        /// <summary>
        /// The setting the key names.
        /// </summary>
        public string Value
        {
            get
            {
                switch (_key)
                {
                    case "sheetpath": return WorksApplication.SettingsViewModel.GlobalSettings.SheetMapPath;
                    default: return string.Empty;
                }
            }
            private set
            {
                switch (_key)
                {
                    case "sheetpath": WorksApplication.SettingsViewModel.GlobalSettings.SheetMapPath = value; break;
                    default: break;
                }
            }
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Value = txtValue.Text.Trim();
            DialogResult = true;
            Close();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
