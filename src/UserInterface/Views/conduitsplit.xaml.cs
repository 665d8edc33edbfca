/*
 * A dockable Revit page for conduit split settings: minimum, maximum and rounding lengths, a bend
 * limit and three check boxes. Each length has a feet-and-inches box and a millimetre box, and
 * only one set is visible at a time. Leaving a box cleans its text and calls SetSplitSettings.
 * That method reads the feet boxes, first converting from the millimetre boxes when those are
 * visible, checks the values, stores decimal feet in
 * WorksApplication.SettingsViewModel.LocalSettings and saves. The command buttons send their
 * request to the shared RequestHandler and raise the ExternalEvent only after SetSplitSettings
 * returns true.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.EventHandlers;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Models;
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Results;
using System.Text.RegularExpressions;
using WpfColors = System.Windows.Media.Colors;
using WpfBrush = System.Windows.Media.SolidColorBrush;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for ConduitSplit.xaml
    /// </summary>
    public sealed partial class ConduitSplit : System.Windows.Controls.Page, IDockablePaneProvider
    {
        /// <summary>
        /// Fixed pane id, passed to RegisterDockablePane as the DockablePaneId.
        /// </summary>
        Guid identity = new Guid("{AE523F31-0A43-4F33-8526-EE86DFAEE7B4}");
        private ExternalEvent m_ExEvent;           // external event object
        private RequestHandler m_Handler;          // custom UI event handler		
        private Guid m_targetGuid;                 // target dockable Guid
        /// <summary>
        /// Dock position and floating rectangle bounds used by SetupDockablePane when Revit asks
        /// this page for its initial pane state.
        /// </summary>
        DockPosition m_position = DockPosition.Right;
        int m_left = 1;
        int m_right = 1;
        int m_top = 1;
        int m_bottom = 1;
        /// <summary>
        /// Starts from the static RequestHandler.ConduitInfo when the page is constructed; the
        /// public conduitInfo property reads and replaces this value.
        /// </summary>
        private ConduitInfo _conduitInfo { get; set; } = RequestHandler.ConduitInfo;

        public ConduitSplit(ExternalEvent exEvent, RequestHandler handler)
        {
            // Set before InitializeComponent so that bindings created while the XAML loads resolve
            // against this page's own properties.
            DataContext = this;
            InitializeComponent();
            m_ExEvent = exEvent;
            m_Handler = handler;
        }
        public ConduitInfo conduitInfo
        {
            get { return _conduitInfo; }
            set
            {
                _conduitInfo = value;
                // Raises PropertyChanged with the literal name "conduitInfo", so the name must
                // keep matching the property's name for bindings to update.
                NotifyPropertyChanged("conduitInfo");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns the fallback for null or empty text. Callers pass "0' 0\"" or "0mm", so a blank
        /// box is parsed as zero instead of an empty string.
        /// </summary>
        private string Nz(string dbl, string nullValue)
        {
            if (string.IsNullOrEmpty(dbl))
            {
                return nullValue;
            }

            return dbl;
        }

        public void RegisterAsDockablePane()
        {

            // Builds a fresh page instance bound to the application's shared external event and
            // request handler, and stores it on WorksApplication for later use.
            WorksApplication.ConduitSplitPage = new ConduitSplit(WorksApplication.LFTExternalEvent, WorksApplication.LFTRequestHandler);
            DockablePaneState state = new DockablePaneState();
            DockablePaneProviderData data = new DockablePaneProviderData();
            data.FrameworkElement = (FrameworkElement)WorksApplication.ConduitSplitPage;
            data.InitialState = state;

            data.InitialState.DockPosition = DockPosition.Tabbed;
            data.InitialState.TabBehind = DockablePanes.BuiltInDockablePanes.ProjectBrowser;

            DockablePaneId id = new DockablePaneId(identity);

            // The page passed here is the IDockablePaneProvider, so Revit calls that instance's
            // SetupDockablePane to get the pane's content and initial state.
            WorksApplication.UIControlledApplication.RegisterDockablePane(id, Constants.ApplicationData.APPNAME + " | Conduit Split Settings", WorksApplication.ConduitSplitPage);
        }


        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox textBox = sender as TextBox;
            // Handles only the Enter key; any other key leaves default text box behaviour alone.
            if (textBox == null || e.Key != Key.Enter || e.Key != Key.Enter)
            {
                return;
            }

            // Moving focus away fires the box's LostFocus handler, so pressing Enter normalises
            // and saves the value just as tabbing out does.
            textBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
        }

        private void txtMinLength_ft_LostFocus(object sender, RoutedEventArgs e)
        {
            // Rewrites the typed text through Utilities.ProcessLength before SetSplitSettings
            // parses the feet box.
            txtMinLength_ft.Text = Utilities.ProcessLength(txtMinLength_ft.Text);
            SetSplitSettings();
        }

        private void txtMinLength_ft_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Validates each edit of the feet box through Utilities.textValidate_in; saving waits
            // until focus leaves the box.
            Utilities.textValidate_in(sender as TextBox);
        }

        private void txtMinLength_mm_LostFocus(object sender, RoutedEventArgs e)
        {
            // Keeps only the first run of digits, so "1200.5 mm" becomes "1200mm" and the decimal
            // part is dropped.
            string num = Regex.Match(txtMinLength_mm.Text, @"\d+").Value;
            txtMinLength_mm.Text = num + "mm";
            SetSplitSettings();
        }

        private void txtMinLength_mm_TextChanged(object sender, TextChangedEventArgs e)
        {
            Utilities.textValidate_mm(sender as TextBox);
        }

        private void txtMaxLength_ft_LostFocus(object sender, RoutedEventArgs e)
        {
            txtMaxLength_ft.Text = Utilities.ProcessLength(txtMaxLength_ft.Text);
            SetSplitSettings();
        }

        private void txtMaxLength_ft_TextChanged(object sender, TextChangedEventArgs e)
        {
            Utilities.textValidate_in(sender as TextBox);
        }

        private void txtMaxLength_mm_LostFocus(object sender, RoutedEventArgs e)
        {
            string num = Regex.Match(txtMaxLength_mm.Text, @"\d+").Value;
            txtMaxLength_mm.Text = num + "mm";
            SetSplitSettings();
        }

        private void txtMaxLength_mm_TextChanged(object sender, TextChangedEventArgs e)
        {
            Utilities.textValidate_mm(sender as TextBox);
        }

        private void txtRoundLength_ft_LostFocus(object sender, RoutedEventArgs e)
        {
            txtRoundLength_ft.Text = Utilities.ProcessLength(txtRoundLength_ft.Text);
            SetSplitSettings();
        }

        private void txtRoundLength_ft_TextChanged(object sender, TextChangedEventArgs e)
        {
            Utilities.textValidate_in(sender as TextBox);
        }

        private void txtRoundLength_mm_LostFocus(object sender, RoutedEventArgs e)
        {
            string num = Regex.Match(txtRoundLength_mm.Text, @"\d+").Value;
            txtRoundLength_mm.Text = num + "mm";
            SetSplitSettings();
        }

        private void txtRoundLength_mm_TextChanged(object sender, TextChangedEventArgs e)
        {
            Utilities.textValidate_mm(sender as TextBox);
        }

        private void txtMaxBends_LostFocus(object sender, RoutedEventArgs e)
        {
            // Keeps the first run of digits, so "3 bends" becomes "3". Text with no digits becomes
            // "", which makes Convert.ToInt32 in SetSplitSettings throw, and the outer catch then
            // reports it.
            string num = Regex.Match(txtMaxBends.Text, @"\d+").Value;
            txtMaxBends.Text = num;
            SetSplitSettings();
        }

        /// <summary>
        /// Returns true only when every value parses and passes the range checks. Each button
        /// handler needs that true before it sends a request.
        /// </summary>
        private bool SetSplitSettings()
        {
            try
            {
                // In metric mode the millimetre boxes are copied into the feet boxes first,
                // because only the feet boxes are read below.
                if (txtMinLength_mm.Visibility == Visibility.Visible)
                {
                    ConvertToImperial();
                }

                // All three lengths are stored in decimal feet. If a check below rejects them,
                // they stay assigned here and only the Save further down is skipped.
                WorksApplication.SettingsViewModel.LocalSettings.MinLength = Utilities.ImperialToDecimalFeet(Nz(txtMinLength_ft.Text, "0' 0\""));
                WorksApplication.SettingsViewModel.LocalSettings.MaxLength = Utilities.ImperialToDecimalFeet(Nz(txtMaxLength_ft.Text, "0' 0\""));
                WorksApplication.SettingsViewModel.LocalSettings.RoundLengths = Utilities.ImperialToDecimalFeet(Nz(txtRoundLength_ft.Text, "0' 0\""));

                // Values are compared after rounding to three decimals, so equal lengths are
                // rejected. Example: min 10' 0" (10.0) and max 10' 0" (10.0) fail, while min 10'
                // 0" and max 20' 0" pass.
                if (Math.Round(WorksApplication.SettingsViewModel.LocalSettings.MinLength, 3) >= Math.Round(WorksApplication.SettingsViewModel.LocalSettings.MaxLength, 3))
                {
                    TaskDialog.Show("Settings", "Minimum Length must be less than Maximum Length.");
                    return false;
                }

                // The rounding length must also be below the maximum. A round length of 20' 0"
                // with a maximum of 20' 0" is rejected.
                if (Math.Round(WorksApplication.SettingsViewModel.LocalSettings.RoundLengths, 3) >= Math.Round(WorksApplication.SettingsViewModel.LocalSettings.MaxLength, 3))
                {
                    TaskDialog.Show("Settings", "Round Length must be less than Maximum Length.");
                    return false;
                }


                //always imperial
                WorksApplication.SettingsViewModel.LocalSettings.IsImperial = true;

                // IsChecked.Value throws if the check box state is null; that exception ends in
                // the outer catch.
                WorksApplication.SettingsViewModel.LocalSettings.AutoNumber = chkAutoNumber.IsChecked.Value;

                if (WorksApplication.SettingsViewModel.LocalSettings.AutoNumber)
                {
                    // Auto-numbering without a starting number or target parameter only sets the
                    // OpenAutoNumberSettings flag. It does not stop the save or the request.
                    if (WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions == null ||
                        string.IsNullOrEmpty(WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.StartingNumber) ||
                        string.IsNullOrEmpty(WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.TargetParameter))
                    {
                        WorksApplication.SettingsViewModel.GlobalSettings.OpenAutoNumberSettings = true;
                    }
                }

                WorksApplication.SettingsViewModel.LocalSettings.AlignMultiCouplings = chkAlign.IsChecked.Value;

                WorksApplication.SettingsViewModel.LocalSettings.LimitSelection = chkLimitSelection.IsChecked.Value;

                // Reads the text that txtMaxBends_LostFocus reduced to digits.
                WorksApplication.SettingsViewModel.LocalSettings.MaxBends = Convert.ToInt32(txtMaxBends.Text);

                // A save failure is logged and swallowed, so the method still returns true and the
                // requested operation still runs.
                try
                {
                    WorksApplication.SettingsViewModel.LocalSettings.Save();

                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error(ex, ex.Message);

                }
            }
            catch
            {
                // Any parse, conversion or check box exception above lands here. The method shows
                // one generic message and returns false, so no request is sent.
                TaskDialog.Show("Settings", "Conduit Length Values are Invalid.");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Switches the visible boxes and then copies the millimetre values into the feet boxes.
        /// Nothing is saved until a box loses focus or a button is pressed.
        /// </summary>
        private void opt_btn1_Checked(object sender, RoutedEventArgs e)
        {
            ModeSplitImperial();
            ConvertToImperial();
        }

        private void opt_btn2_Checked(object sender, RoutedEventArgs e)
        {
            ModeSplitMetric();
            ConvertToMetric();

        }

        private void ModeSplitImperial()
        {
            // Also sets the global project standard. The visibility of txtMinLength_mm is what
            // SetSplitSettings checks to choose a conversion.
            WorksApplication.SettingsViewModel.GlobalSettings.ProjStandard = "Imperial";
            txtMinLength_ft.Visibility = Visibility.Visible;
            txtMaxLength_ft.Visibility = Visibility.Visible;
            txtRoundLength_ft.Visibility = Visibility.Visible;
            // Hidden, not Collapsed, so the unused boxes keep their layout space.
            txtMinLength_mm.Visibility = Visibility.Hidden;
            txtMaxLength_mm.Visibility = Visibility.Hidden;
            txtRoundLength_mm.Visibility = Visibility.Hidden;
        }

        private void ModeSplitMetric()
        {
            WorksApplication.SettingsViewModel.GlobalSettings.ProjStandard = "Metric";
            txtMinLength_ft.Visibility = Visibility.Hidden;
            txtMaxLength_ft.Visibility = Visibility.Hidden;
            txtRoundLength_ft.Visibility = Visibility.Hidden;
            txtMinLength_mm.Visibility = Visibility.Visible;
            txtMaxLength_mm.Visibility = Visibility.Visible;
            txtRoundLength_mm.Visibility = Visibility.Visible;
        }

        private void ConvertToImperial()
        {
            // Millimetres are divided by 25.4 and then 12 to give feet. The next lines multiply by
            // 12 again and round to whole inches.
            var minLenToDecimalMM = Utilities.MetricToDecimalMM(Nz(txtMinLength_mm.Text, "0mm")) / 25.4 / 12;
            var maxLenToDecimalMM = Utilities.MetricToDecimalMM(Nz(txtMaxLength_mm.Text, "0mm")) / 25.4 / 12;
            // Rounds to whole inches. Example: 1000mm → 39.37 → 39", which is 990.6mm, so values
            // do not round-trip exactly.
            txtMinLength_ft.Text = Utilities.ProcessLength(Math.Round(minLenToDecimalMM * 12, 0).ToString() + "\"");
            txtMaxLength_ft.Text = Utilities.ProcessLength(Math.Round(maxLenToDecimalMM * 12, 0).ToString() + "\"");
            // Goes straight from millimetres to inches. Example: 150mm / 25.4 = 5.9 → 6".
            txtRoundLength_ft.Text = Utilities.ProcessLength(Math.Round(Utilities.MetricToDecimalMM(Nz(txtRoundLength_mm.Text, "0mm")) / 25.4, 0).ToString() + "\"");

        }

        private void ConvertToMetric()
        {
            var minLenToDecimalFeet = Utilities.ImperialToDecimalFeet(Nz(txtMinLength_ft.Text, "0' 0\""));
            var maxLenToDecimalFeet = Utilities.ImperialToDecimalFeet(Nz(txtMaxLength_ft.Text, "0' 0\""));
            // Feet × 12 × 25.4 gives millimetres, rounded to 2 places. The regex then keeps the
            // integer digits: 3.25 ft → 990.6 → "990". This also works where the culture's decimal
            // separator is a comma.
            string minLen = Regex.Match(Math.Round(minLenToDecimalFeet * 12 * 25.4, 2).ToString(), @"\d+").Value;
            txtMinLength_mm.Text = minLen + "mm";

            string maxLen = Regex.Match(Math.Round(maxLenToDecimalFeet * 12 * 25.4, 2).ToString(), @"\d+").Value;
            txtMaxLength_mm.Text = maxLen + "mm";

            var roundLenToDecimalFeet = Utilities.ImperialToDecimalFeet(Nz(txtRoundLength_ft.Text, "0' 0\""));
            string roundLen = Regex.Match(Math.Round(roundLenToDecimalFeet * 12 * 25.4, 2).ToString(), @"\d+").Value;
            txtRoundLength_mm.Text = roundLen + "mm";
        }

        private void btnRefreshLengths_Click(object sender, RoutedEventArgs e)
        {
            // Sends DisplaySelection without calling SetSplitSettings, so this button neither
            // validates nor saves.
            Task.Run(() => MakeRequest(RequestHandler.RequestId.DisplaySelection));
        }


        private async void btnSingleSplit_Click(object sender, RoutedEventArgs e)
        {
            if (!SetSplitSettings())
            {
                return;
            }
            // Awaiting waits only for the request to be queued and the event raised, not for Revit
            // to finish the split.
            await Task.Run(() => MakeRequest(RequestHandler.RequestId.SingleSplit));
        }

        private void btnSplitRun_Click(object sender, RoutedEventArgs e)
        {
            if (!SetSplitSettings())
            {
                return;
            }
            Task.Run(() => MakeRequest(RequestHandler.RequestId.SplitRun));
        }


        private void btnSplitToFitting_Click(object sender, RoutedEventArgs e)
        {

            if (!SetSplitSettings())
            {
                return;
            }
            Task.Run(() => MakeRequest(RequestHandler.RequestId.SplitToFitting));
        }

        private void btnSplitMultipleToFitting_Click(object sender, RoutedEventArgs e)
        {
            if (!SetSplitSettings())
            {
                return;
            }

            // The Align check box decides between the aligned and unaligned fitting variants of
            // this command.
            if (!chkAlign.IsChecked.Value)
            {
                Task.Run(() => MakeRequest(RequestHandler.RequestId.SplitRunMultipleToFitting));
            }
            else
            {
                Task.Run(() => MakeRequest(RequestHandler.RequestId.SplitRunMultipleToFittingAligned));
            }
        }

        private void btnSplitMultipleAligned_Click(object sender, RoutedEventArgs e)
        {
            if (!SetSplitSettings())
            {
                return;
            }

            // Always sends the aligned request, whatever the Align check box shows.
            Task.Run(() => MakeRequest(RequestHandler.RequestId.MultiSplitAligned));
        }

        private void btnSplitMultiple_Click(object sender, RoutedEventArgs e)
        {
            if (!SetSplitSettings())
            {
                return;
            }

            // The same Align check box choice as above, between MultiSplit and MultiSplitAligned.
            if (!chkAlign.IsChecked.Value)
            {
                Task.Run(() => MakeRequest(RequestHandler.RequestId.MultiSplit));
            }
            else
            {
                Task.Run(() => MakeRequest(RequestHandler.RequestId.MultiSplitAligned));
            }
        }

        private void btnAlignCouplings_Click(object sender, RoutedEventArgs e)
        {
            if (!SetSplitSettings())
            {
                return;
            }
            Task.Run(() => MakeRequest(RequestHandler.RequestId.AlignCouplings));
        }

        private void btnDecoupleRun_Click(object sender, RoutedEventArgs e)
        {
            if (!SetSplitSettings())
            {
                return;
            }
            Task.Run(() => MakeRequest(RequestHandler.RequestId.DecoupleRun));
        }

        private void btnSplitRunMultiple_Click(object sender, RoutedEventArgs e)
        {
            if (!SetSplitSettings())
            {
                return;
            }

            // Align check box choice between SplitRunMultiple and SplitRunMultipleAligned.
            if (!chkAlign.IsChecked.Value)
            {
                Task.Run(() => MakeRequest(RequestHandler.RequestId.SplitRunMultiple));
            }
            else
            {
                Task.Run(() => MakeRequest(RequestHandler.RequestId.SplitRunMultipleAligned));
            }
        }
        private void btnSplitRunMultipleAligned_Click(object sender, RoutedEventArgs e)
        {
            if (!SetSplitSettings())
            {
                return;
            }

            Task.Run(() => MakeRequest(RequestHandler.RequestId.SplitRunMultipleAligned));
        }

        private void SaveLocalSettings(object sender, RoutedEventArgs e)
        {
            // Validates and saves. The result is ignored, so invalid input only shows the dialog.
            SetSplitSettings();
        }

        private void MakeRequest(RequestHandler.RequestId request)
        {
            // The request id must be stored before Raise. Revit later runs the handler in its API
            // context, and the handler reads the id stored here. This runs on a Task.Run thread,
            // which is why the work goes through the ExternalEvent instead of calling the Revit
            // API directly.
            m_Handler.Request.Make(request);
            m_ExEvent.Raise();
        }

        private void PopulateSettings()
        {
            if (WorksApplication.SettingsViewModel.LocalSettings == null)
            {
                MethodResult<LocalSettings> localsettinglResult = WorksApplication.SettingsViewModel.LocalSettings
                                            .Load(LocalFilePaths.WorksLocalSettingsFile);

                // Success replaces LocalSettings, and FinishedWithErrors only shows a message. Any
                // other status leaves the value as it was.
                if (localsettinglResult.Status == MethodResultStatus.Success)
                {
                    WorksApplication.SettingsViewModel.LocalSettings = localsettinglResult.Value;
                }
                else if (localsettinglResult.Status == MethodResultStatus.FinishedWithErrors)
                {
                    MessageBox.Show("Failed to load settings. Please check the log for more information.");
                }
            }

            //populate with saved imperial
            txtMinLength_ft.Text = Utilities.ProcessLength(Math.Round(WorksApplication.SettingsViewModel.LocalSettings.MinLength * 12, 0).ToString() + "\"");
            // Stored decimal feet become whole inches before formatting. Example: MaxLength 2.5 →
            // 30" → ProcessLength.
            txtMaxLength_ft.Text = Utilities.ProcessLength(Math.Round(WorksApplication.SettingsViewModel.LocalSettings.MaxLength * 12, 0).ToString() + "\"");

            //popuate with converted metric
            var minLenToDecimalMM = Math.Round(WorksApplication.SettingsViewModel.LocalSettings.MinLength * 12 * 25.4, 2);
            // The millimetre boxes are filled from the same stored feet. 2.5 ft → 762mm, and any
            // fractional millimetres are cut off by the regex below.
            var maxLenToDecimalMM = Math.Round(WorksApplication.SettingsViewModel.LocalSettings.MaxLength * 12 * 25.4, 2);
            txtMinLength_mm.Text = Regex.Match(minLenToDecimalMM.ToString(), @"\d+").Value + "mm";
            txtMaxLength_mm.Text = Regex.Match(maxLenToDecimalMM.ToString(), @"\d+").Value + "mm";

            //pupulate with round lenghts to nearest
            txtRoundLength_ft.Text = Utilities.ProcessLength(Math.Round(WorksApplication.SettingsViewModel.LocalSettings.RoundLengths * 12, 0).ToString() + "\"");
            // The rounding length gets both feet and millimetre text, just like the minimum and
            // maximum.
            var roundLenToDecimalMM = Math.Round((WorksApplication.SettingsViewModel.LocalSettings.RoundLengths * 12 * 25.4), 2);
            txtRoundLength_mm.Text = Regex.Match(roundLenToDecimalMM.ToString(), @"\d+").Value + "mm";

            // The bend count is shown as a plain integer, matching the digits-only text that
            // txtMaxBends_LostFocus produces.
            txtMaxBends.Text = WorksApplication.SettingsViewModel.LocalSettings.MaxBends.ToString();
            //set the UI
            ModeSplitImperial();


            // Check boxes are set after the text boxes and after the switch to imperial mode, and
            // they mirror the saved flags.
            chkAutoNumber.IsChecked = WorksApplication.SettingsViewModel.LocalSettings.AutoNumber;
            chkAlign.IsChecked = WorksApplication.SettingsViewModel.LocalSettings.AlignMultiCouplings;
            chkLimitSelection.IsChecked = WorksApplication.SettingsViewModel.LocalSettings.LimitSelection;
        }

        /// <summary>
        /// Required by the IDockablePaneProvider interface
        /// </summary>
        /// <param name="data"></param>
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            // The page itself becomes the pane content. Revit reads the returned state once, when
            // the pane is registered.
            data.FrameworkElement = this;
            DockablePaneProviderData state = new DockablePaneProviderData();
            // The dock position comes from m_position, which is Right unless changed before Revit
            // calls this method.
            data.InitialState = new DockablePaneState() { DockPosition = m_position };

            DockablePaneId dpID;
            // An empty target id gives no DockablePaneId, so no pane to tab behind.
            if (m_targetGuid == Guid.Empty)
                dpID = null;
            else
                dpID = new DockablePaneId(m_targetGuid);

            // TabBehind is set only in Tabbed mode, and Floating mode takes its rectangle from the
            // m_left, m_top, m_right and m_bottom fields.
            if (m_position == DockPosition.Tabbed)
                data.InitialState.TabBehind = dpID;

            if (m_position == DockPosition.Floating)
                data.InitialState.SetFloatingRectangle(new Autodesk.Revit.DB.Rectangle(m_left, m_top, m_right, m_bottom));

            // Minimum width of the pane, in the units Revit uses for dockable pane state.
            data.InitialState.MinimumWidth = 500;
        }
        /// <summary>
        /// Runs when the page loads and fills the boxes only if the settings view model already
        /// exists. Otherwise the controls keep their XAML defaults.
        /// </summary>
        private void ConduitSplit_OnLoaded(object sender, RoutedEventArgs e)
        {
            //This is needed to get the databindings to populate on window loading
            if (WorksApplication.SettingsViewModel != null)
                PopulateSettings();
        }
    }
}
