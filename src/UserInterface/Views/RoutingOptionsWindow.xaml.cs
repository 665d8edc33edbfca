/*
 * Collects conduit routing inputs for one routing command inside Revit and exposes them as public
 * properties for the caller. The constructor configures the window for the command: it sets which
 * inputs are visible, the direction choices and the title, loads angle choices from global
 * settings and conduit type names from the document, prefills any supplied values, and then
 * re-applies the caller's draw-by flags. EngagedDimensions records which of angle, rise, run and
 * length were most recently engaged, and a newly engaged one evicts the oldest once two are held.
 * On OK, ValidateData copies only the visible inputs back into the properties and approved is set,
 * so the caller reads approved and the properties after the window closes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Models;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for RoutingOptionsWindow.xaml
    /// </summary>
    public partial class RoutingOptionsWindow
    {
        /// <summary>
        /// Result for the caller: true only when OK was pressed and ValidateData passed, false
        /// after Cancel or a failed validation.
        /// </summary>
        public bool approved;

        /// <summary>
        /// Queried by BuildConduitTypeList, so it is assigned before that call in the constructor.
        /// </summary>
        private Document _document;

        /// <summary>
        /// Kept so ValidateData can require a length for PlaceVerticalStub, even though that
        /// command hides the length radio button.
        /// </summary>
        private RoutingCommand _routingCommand;


        /// <summary>
        /// The double inputs use NaN to mean no value was supplied, and conduitTypeName and
        /// direction use null or empty; in those cases the control keeps its XAML default and the
        /// property keeps its default.
        /// </summary>
        public RoutingOptionsWindow(RoutingCommand routingCommand, Document doc, UIDocument uiDocument, string direction, bool drawByAngle,
            bool drawByRise, bool drawByRun, bool drawByLength, double rise, double run, double angle, double length, double elevation, string conduitTypeName = "")
        {
            _document = doc;
            _routingCommand = routingCommand;
            // Must run before the setup calls below, since every one of them touches named
            // controls.
            InitializeComponent();
            // Runs first because ValidateData later decides which inputs to read purely from
            // control visibility.
            SetVisibility(routingCommand);
            BuildDirectionList(routingCommand);
            SetWindowTitle(routingCommand);
            BuildAngleList();
            BuildConduitTypeList();

            EngagedDimensions = new List<string>();

            // Preselection is by exact string, so the name must equal one of the conduit type
            // names collected by BuildConduitTypeList.
            if (!string.IsNullOrEmpty(conduitTypeName))
            {
                ConduitTypeName = conduitTypeName;
                conduitTypeComboBox.SelectedItem = ConduitTypeName;
            }

            if (!string.IsNullOrEmpty(direction))
            {
                Direction = direction;
                directionComboBox.SelectedItem = direction;
            }

            // If the TextChanged handlers are attached, setting Text here also engages dimensions;
            // those side effects are discarded by the reset further down.
            if (!double.IsNaN(length))
            {
                Length = length;
                lengthTextBox.Text = length.ToString();
            }

            if (!double.IsNaN(angle))
            {
                Angle = angle;
                // The angle is matched as text, so 30 becomes "30" and is selected only if a
                // settings BendAngleString reads exactly "30".
                angleComboBox.SelectedItem = angle.ToString();
            }

            if (!double.IsNaN(rise))
            {
                Rise = rise;
                riseTextBox.Text = rise.ToString();
            }

            if (!double.IsNaN(run))
            {
                Run = run;
                runTextBox.Text = run.ToString();
            }

            if (!double.IsNaN(elevation))
            {
                Elevation = elevation;
                elevationTextBox.Text = elevation.ToString();
            }

            // Drops engagement recorded by the prefill events above, so the list reflects only the
            // draw-by flags applied next.
            EngagedDimensions.Clear();
            IsValueChangeEvent = false;
            // Unchecking every button first makes each flag set to true below a false-to-true
            // change, which raises Checked so the Checked handlers record the dimension.
            angleRadioButton.IsChecked = false;
            riseRadioButton.IsChecked = false;
            runRadioButton.IsChecked = false;
            lengthRadioButton.IsChecked = false;

            // Order decides what survives. With all four flags true: Angle gives [Angle], Rise
            // gives [Angle, Rise], Run evicts Angle giving [Rise, Run], and Length evicts Rise
            // giving [Run, Length].
            angleRadioButton.IsChecked = drawByAngle;
            riseRadioButton.IsChecked = drawByRise;
            runRadioButton.IsChecked = drawByRun;
            lengthRadioButton.IsChecked = drawByLength;
            // Makes Revit's main window the owner of this WPF window, so it stays above Revit and
            // minimizes with it.
            new System.Windows.Interop.WindowInteropHelper(this).Owner = uiDocument.Application.MainWindowHandle;
        }

        /// <summary>
        /// Re-entrancy guard: while true, the Checked handlers do nothing, so a button checked in
        /// code by a handler that has already updated EngagedDimensions is not recorded twice.
        /// </summary>
        private bool IsValueChangeEvent { get; set; }

        #region Public Properties

        /// <summary>
        /// Set or get selected Name in conduit Type combo box
        /// </summary>
        public string ConduitTypeName { get; set; }
        /// <summary>
        /// Set or get Text in conduit Run Id text box
        /// </summary>
        public string ConduitRunId { get; set; }
        /// <summary>
        /// Set or get Text in Angle text box
        /// </summary>
        public double Angle { get; set; }
        /// <summary>
        /// Set or get Text in Length text box
        /// </summary>
        public double Length { get; set; }
        /// <summary>
        /// Set or get Text in Rise text box
        /// </summary>
        public double Rise { get; set; }
        /// <summary>
        /// Set or get Text in Run text box
        /// </summary>
        public double Run { get; set; }
        /// <summary>
        /// Set or get Text in elevation text box
        /// </summary>
        public double Elevation { get; set; }
        /// <summary>
        /// Set or get selected Item in Direction combo box
        /// </summary>
        public string Direction { get; set; }
        /// <summary>
        /// Engaged dimensions, oldest first. Every handler that adds an entry first evicts the
        /// oldest when two are present, so the handlers keep two entries or fewer.
        /// </summary>
        public List<string> EngagedDimensions { get; set; }

        #endregion

        #region Private Void Methods

        /// <summary>
        /// Build Direction list based on routingCommand
        /// </summary>
        private void BuildDirectionList(RoutingCommand routingCommand)
        {
            // ConnectOffset gets no items because SetVisibility hides its direction combo box, so
            // ValidateData never reads a direction for it. A command not listed leaves ItemsSource
            // unchanged.
            switch (routingCommand)
            {
                case RoutingCommand.ConnectOffset:
                    {
                        directionComboBox.ItemsSource = null;
                        break;
                    }
                case RoutingCommand.ConnectKick:
                    {
                        directionComboBox.ItemsSource = new List<string>() { "Vertical", "Horizontal" };
                        break;
                    }
                case RoutingCommand.DrawOffset:
                    {
                        directionComboBox.ItemsSource = new List<string>() { "Up", "Down", "Left", "Right" };
                        break;
                    }
                case RoutingCommand.DrawKick:
                    {
                        // Each entry names a first and a second direction; the chosen string is
                        // passed back unchanged through Direction.
                        directionComboBox.ItemsSource = new List<string>()
                        {
                            "Up - Left", "Up - Right", "Down - Left", "Down - Right", "Left - Up", "Left - Down", "Right - Up", "Right - Down"
                        };
                        break;
                    }
                case RoutingCommand.PlaceVerticalStub:
                    {
                        directionComboBox.ItemsSource = new List<string>() { "Up", "Down" };
                        break;
                    }

            }
        }

        /// <summary>
        /// Set window title based on routingCommand
        /// </summary>
        private void SetWindowTitle(RoutingCommand routingCommand)
        {
            // A command not listed keeps the title from the XAML.
            switch (routingCommand)
            {
                case RoutingCommand.ConnectOffset:
                    {
                        Title = "Connect Offset";
                        break;
                    }
                case RoutingCommand.ConnectKick:
                    {
                        Title = "Connect Kick";
                        break;
                    }
                case RoutingCommand.DrawKick:
                    {
                        Title = "Draw Kick";
                        break;
                    }
                case RoutingCommand.DrawOffset:
                    {
                        Title = "Draw Offset";
                        break;
                    }
                case RoutingCommand.PlaceVerticalStub:
                    {
                        Title = "Draw Vertical Stub";
                        break;
                    }
            }
        }

        /// <summary>
        /// build angle list
        /// </summary>
        private void BuildAngleList()
        {
            // Items are the BendAngleString values of the standard offset and kick angles in
            // global settings; ValidateData later converts the selected string back to a double.
            angleComboBox.ItemsSource = WorksApplication.SettingsViewModel.GlobalSettings.StandardOffsetAndKickAngles.Select(x => x.BendAngleString);
        }

        /// <summary>
        /// build conduit type list
        /// </summary>
        private void BuildConduitTypeList()
        {
            // The category and class filters combine, so only conduit type elements are
            // enumerated. Their names fill the combo box, which is why conduit types are
            // preselected and returned by name.
            FilteredElementCollector coll = new FilteredElementCollector(_document);
            coll.OfCategory(BuiltInCategory.OST_Conduit);
            coll.OfClass(typeof(ConduitType));
            List<string> confItems = new List<string>();
            foreach (Element item in coll)
            {
                confItems.Add(item.Name);
            }
            conduitTypeComboBox.ItemsSource = confItems;
        }

        /// <summary>
        /// set radio button
        /// </summary>
        /// <param name="radioButtonName"></param>
        /// <param name="state"></param>
        private void SetRadioButton(string radioButtonName, bool state)
        {
            // Names match those stored in EngagedDimensions; an unrecognized name is ignored.
            switch (radioButtonName)
            {
                case "Run":
                    runRadioButton.IsChecked = state;
                    break;
                case "Rise":
                    riseRadioButton.IsChecked = state;
                    break;
                case "Length":
                    {
                        lengthRadioButton.IsChecked = state;
                        break;
                    }
                case "Angle":
                    {
                        angleRadioButton.IsChecked = state;
                        break;
                    }
            }
        }

        /// <summary>
        /// set visibility based on routingCommand
        /// </summary>
        private void SetVisibility(RoutingCommand routingCommand)
        {
            // Visibility set here drives ValidateData, so hiding a control also removes its value
            // from validation. PlaceVerticalStub is the only command that shows conduit type, run
            // id and elevation, and the only one that shows the length box without its radio
            // button.
            switch (routingCommand)
            {
                case RoutingCommand.ConnectOffset:
                    {
                        conduitTypeLabel.Visibility = Visibility.Collapsed;
                        conduitTypeComboBox.Visibility = Visibility.Collapsed;
                        conduitRunIdLabel.Visibility = Visibility.Collapsed;
                        conduitRunIdTextBox.Visibility = Visibility.Collapsed;
                        directionLabel.Visibility = Visibility.Collapsed;
                        directionComboBox.Visibility = Visibility.Collapsed;
                        angleLabel.Visibility = Visibility.Visible;
                        angleComboBox.Visibility = Visibility.Visible;
                        angleRadioButton.Visibility = Visibility.Visible;
                        riseLabel.Visibility = Visibility.Collapsed;
                        riseRadioButton.Visibility = Visibility.Collapsed;
                        riseTextBox.Visibility = Visibility.Collapsed;
                        runLabel.Visibility = Visibility.Collapsed;
                        runRadioButton.Visibility = Visibility.Collapsed;
                        runTextBox.Visibility = Visibility.Collapsed;
                        lengthLabel.Visibility = Visibility.Collapsed;
                        lengthRadioButton.Visibility = Visibility.Collapsed;
                        lengthTextBox.Visibility = Visibility.Collapsed;
                        elevationLabel.Visibility = Visibility.Collapsed;
                        elevationTextBox.Visibility = Visibility.Collapsed;
                        break;
                    }
                case RoutingCommand.ConnectKick:
                    {
                        conduitTypeLabel.Visibility = Visibility.Collapsed;
                        conduitTypeComboBox.Visibility = Visibility.Collapsed;
                        conduitRunIdLabel.Visibility = Visibility.Collapsed;
                        conduitRunIdTextBox.Visibility = Visibility.Collapsed;
                        directionLabel.Visibility = Visibility.Visible;
                        directionComboBox.Visibility = Visibility.Visible;
                        angleLabel.Visibility = Visibility.Visible;
                        angleComboBox.Visibility = Visibility.Visible;
                        riseLabel.Visibility = Visibility.Visible;
                        riseRadioButton.Visibility = Visibility.Visible;
                        riseTextBox.Visibility = Visibility.Visible;
                        runLabel.Visibility = Visibility.Visible;
                        runRadioButton.Visibility = Visibility.Visible;
                        runTextBox.Visibility = Visibility.Visible;
                        lengthLabel.Visibility = Visibility.Collapsed;
                        lengthRadioButton.Visibility = Visibility.Collapsed;
                        lengthTextBox.Visibility = Visibility.Collapsed;
                        elevationLabel.Visibility = Visibility.Collapsed;
                        elevationTextBox.Visibility = Visibility.Collapsed;
                        break;
                    }
                case RoutingCommand.DrawOffset:
                case RoutingCommand.DrawKick:
                    {
                        conduitTypeLabel.Visibility = Visibility.Collapsed;
                        conduitTypeComboBox.Visibility = Visibility.Collapsed;
                        conduitRunIdLabel.Visibility = Visibility.Collapsed;
                        conduitRunIdTextBox.Visibility = Visibility.Collapsed;

                        directionLabel.Visibility = Visibility.Visible;
                        directionComboBox.Visibility = Visibility.Visible;
                        angleLabel.Visibility = Visibility.Visible;
                        angleComboBox.Visibility = Visibility.Visible;
                        riseLabel.Visibility = Visibility.Visible;
                        riseRadioButton.Visibility = Visibility.Visible;
                        riseTextBox.Visibility = Visibility.Visible;
                        runLabel.Visibility = Visibility.Visible;
                        runRadioButton.Visibility = Visibility.Visible;
                        runTextBox.Visibility = Visibility.Visible;
                        lengthLabel.Visibility = Visibility.Visible;
                        lengthRadioButton.Visibility = Visibility.Visible;
                        lengthTextBox.Visibility = Visibility.Visible;
                        elevationLabel.Visibility = Visibility.Collapsed;
                        elevationTextBox.Visibility = Visibility.Collapsed;
                        break;
                    }
                case RoutingCommand.PlaceVerticalStub:
                    {
                        conduitTypeLabel.Visibility = Visibility.Visible;
                        conduitTypeComboBox.Visibility = Visibility.Visible;
                        // The run id inputs appear only if global settings list at least one
                        // run-id parameter.
                        conduitRunIdLabel.Visibility = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersRunId.Any() ? Visibility.Visible : Visibility.Collapsed;
                        conduitRunIdTextBox.Visibility = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersRunId.Any() ? Visibility.Visible : Visibility.Collapsed;
                        directionLabel.Visibility = Visibility.Visible;
                        directionComboBox.Visibility = Visibility.Visible;
                        angleLabel.Visibility = Visibility.Collapsed;
                        angleComboBox.Visibility = Visibility.Collapsed;
                        angleRadioButton.Visibility = Visibility.Collapsed;
                        riseLabel.Visibility = Visibility.Collapsed;
                        riseRadioButton.Visibility = Visibility.Collapsed;
                        riseTextBox.Visibility = Visibility.Collapsed;
                        runLabel.Visibility = Visibility.Collapsed;
                        runRadioButton.Visibility = Visibility.Collapsed;
                        runTextBox.Visibility = Visibility.Collapsed;
                        lengthLabel.Visibility = Visibility.Visible;
                        // With this radio button hidden, ValidateData relies on the command check
                        // to require a length for the stub.
                        lengthRadioButton.Visibility = Visibility.Collapsed;
                        lengthTextBox.Visibility = Visibility.Visible;
                        elevationLabel.Visibility = Visibility.Visible;
                        elevationTextBox.Visibility = Visibility.Visible;
                        break;
                    }

            }
        }

        /// <summary>
        /// re-validate data
        /// </summary>
        /// <returns></returns>
        private bool ValidateData()
        {
            // Shared out target for each TryParse below.
            double parseDoubleResult;

            // Each block runs only for an input that is shown. The method returns false at the
            // first failure, and properties assigned by earlier blocks keep their new values.
            if (conduitTypeComboBox.Visibility == Visibility.Visible)
            {
                if (conduitTypeComboBox.SelectedIndex == -1)
                {
                    return false;
                }

                ConduitTypeName = conduitTypeComboBox.SelectedItem.ToString();
            }

            if (conduitRunIdTextBox.Visibility == Visibility.Visible)
            {
                ConduitRunId = conduitRunIdTextBox.Text;
            }

            if (directionComboBox.Visibility == Visibility.Visible)
            {
                if (directionComboBox.SelectedIndex == -1)
                {
                    return false;
                }

                Direction = directionComboBox.SelectedItem.ToString();
            }

            if (angleComboBox.Visibility == Visibility.Visible)
            {
                if (angleRadioButton.IsChecked == true)
                {
                    if (angleComboBox.SelectedIndex == -1)
                    {
                        return false;
                    }

                    Angle = Convert.ToDouble(angleComboBox.SelectedItem.ToString());
                }
            }

            // Length is required for PlaceVerticalStub, or whenever its radio button is shown and
            // checked.
            if (_routingCommand == RoutingCommand.PlaceVerticalStub ||
                (lengthRadioButton.Visibility == Visibility.Visible && lengthRadioButton.IsChecked == true))
            {

                // Empty, unparsable or zero text fails, and negative numbers pass. For example "0"
                // returns false and "12.5" sets Length to 12.5.
                if (!string.IsNullOrEmpty(lengthTextBox.Text) && double.TryParse(lengthTextBox.Text, out parseDoubleResult))
                {
                    if (parseDoubleResult == 0)
                        return false;
                    Length = parseDoubleResult;
                }
                else
                {
                    return false;
                }
            }

            // Rise follows the same rule as Length: when its radio button is shown and checked,
            // the text must parse and be nonzero.
            if (riseRadioButton.Visibility == Visibility.Visible && riseRadioButton.IsChecked == true)
            {
                if (!string.IsNullOrEmpty(riseTextBox.Text) && double.TryParse(riseTextBox.Text, out parseDoubleResult))
                {
                    if (parseDoubleResult == 0)
                        return false;
                    Rise = parseDoubleResult;
                }
                else
                {
                    return false;
                }
            }

            // Run follows the same rule; in every command SetVisibility shows or hides the run
            // text box and the run radio button together.
            if (runTextBox.Visibility == Visibility.Visible && runRadioButton.IsChecked == true)
            {
                if (!string.IsNullOrEmpty(runTextBox.Text) && double.TryParse(runTextBox.Text, out parseDoubleResult))
                {
                    if (parseDoubleResult == 0)
                        return false;
                    Run = parseDoubleResult;
                }
                else
                {
                    return false;
                }
            }

            if (elevationTextBox.Visibility == Visibility.Visible)
            {
                if (!string.IsNullOrEmpty(elevationTextBox.Text))
                {
                    try
                    {
                        Elevation = Convert.ToDouble(elevationTextBox.Text);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Logger.Error(ex, ex.Message);
                        return false;
                    }
                }
            }

            return true;
        }

        #endregion

        #region Event Control

        private void Window_Closed(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// When two dimensions are engaged, the oldest is unchecked and removed before Length is
        /// recorded. For example [Rise, Angle] becomes [Angle, Length]. The SetRadioButton call on
        /// the button that raised the event leaves it checked.
        /// </summary>
        private void LengthRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsValueChangeEvent)
            {
                if (EngagedDimensions.Count > 1)
                {
                    SetRadioButton(EngagedDimensions[0], false);
                    EngagedDimensions.RemoveAt(0);
                }

                SetRadioButton("Length", true);
                EngagedDimensions.Add("Length");
            }
        }

        /// <summary>
        /// Same eviction rule as the Length handler, recording Run.
        /// </summary>
        private void RunRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsValueChangeEvent)
            {
                if (EngagedDimensions.Count > 1)
                {
                    SetRadioButton(EngagedDimensions[0], false);
                    EngagedDimensions.RemoveAt(0);
                }

                SetRadioButton("Run", true);
                EngagedDimensions.Add("Run");
            }
        }

        /// <summary>
        /// Same eviction rule as the Length handler, recording Rise.
        /// </summary>
        private void RiseRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsValueChangeEvent)
            {
                if (EngagedDimensions.Count > 1)
                {
                    SetRadioButton(EngagedDimensions[0], false);
                    EngagedDimensions.RemoveAt(0);
                }

                SetRadioButton("Rise", true);
                EngagedDimensions.Add("Rise");
            }
        }

        /// <summary>
        /// Unlike the other Checked handlers, this one raises the guard around its own changes, so
        /// any Checked event raised while it runs is ignored.
        /// </summary>
        private void AngleRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            if (!IsValueChangeEvent)
            {
                IsValueChangeEvent = true;
                if (EngagedDimensions.Count > 1)
                {
                    SetRadioButton(EngagedDimensions[0], false);
                    EngagedDimensions.RemoveAt(0);
                }

                EngagedDimensions.Add("Angle");
                SetRadioButton("Angle", true);
                IsValueChangeEvent = false;
            }
        }

        /// <summary>
        /// Typing engages Run only if it is not already engaged. The guard is needed because Run is
        /// added here: without it, RunRadioButton_Checked would see [Rise, Run], evict Rise and add
        /// Run again, leaving [Run, Run]. With it, [Rise] simply becomes [Rise, Run].
        /// </summary>
        private void RunTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (EngagedDimensions.IndexOf("Run") == -1)
            {
                IsValueChangeEvent = true;
                if (EngagedDimensions.Count > 1)
                {
                    SetRadioButton(EngagedDimensions[0], false);
                    EngagedDimensions.RemoveAt(0);
                }

                EngagedDimensions.Add("Run");
                SetRadioButton("Run", true);
                IsValueChangeEvent = false;
            }
        }

        /// <summary>
        /// Same as the run text handler, engaging Rise and suppressing the duplicate from
        /// RiseRadioButton_Checked.
        /// </summary>
        private void RiseTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (EngagedDimensions.IndexOf("Rise") == -1)
            {
                IsValueChangeEvent = true;
                if (EngagedDimensions.Count > 1)
                {
                    SetRadioButton(EngagedDimensions[0], false);
                    EngagedDimensions.RemoveAt(0);
                }

                EngagedDimensions.Add("Rise");
                SetRadioButton("Rise", true);
                IsValueChangeEvent = false;
            }
        }

        /// <summary>
        /// Same as the run text handler, engaging Length; it also fires when the constructor
        /// prefills the length text.
        /// </summary>
        private void LengthTextBox_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            if (EngagedDimensions.IndexOf("Length") == -1)
            {
                IsValueChangeEvent = true;
                if (EngagedDimensions.Count > 1)
                {
                    SetRadioButton(EngagedDimensions[0], false);
                    EngagedDimensions.RemoveAt(0);
                }

                EngagedDimensions.Add("Length");
                SetRadioButton("Length", true);
                IsValueChangeEvent = false;
            }
        }

        /// <summary>
        /// Selecting an angle engages Angle the same way, including the selection made by the
        /// constructor's prefill.
        /// </summary>
        private void AngleComboBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (EngagedDimensions.IndexOf("Angle") == -1)
            {
                IsValueChangeEvent = true;
                if (EngagedDimensions.Count > 1)
                {
                    SetRadioButton(EngagedDimensions[0], false);
                    EngagedDimensions.RemoveAt(0);
                }

                EngagedDimensions.Add("Angle");
                SetRadioButton("Angle", true);
                IsValueChangeEvent = false;
            }
        }

        /// <summary>
        /// Both outcomes close the window, and the caller tells them apart through approved. After
        /// a failure, properties read before the failing input still hold their new values.
        /// </summary>
        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            if (ValidateData())
            {
                approved = true;
                Close();
            }
            else
            {
                MessageBox.Show("One of the values input was not able to be converted", "Invalid Input", MessageBoxButton.OK);
                approved = false;
                Close();
            }
        }

        /// <summary>
        /// Closes without reading any input, leaving approved false.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            approved = false;
            Close();
        }
        #endregion
    }
}
