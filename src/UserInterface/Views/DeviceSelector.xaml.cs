/*
 * Code-behind for a WPF window that configures one device slot in a bracket of the
 * InWallDeviceDialog. The constructor fills the device and cover combo boxes from DeviceSettingsVM
 * family names. Picking a device fills the voltage, pole count and three apparent load boxes from
 * that device component's properties. Save needs both a device and a cover. It then packs the
 * inputs into a DevicePositionData and writes its description into the matching text block of the
 * shared dialog instance. It also builds a device ID from bracket and position and closes the
 * window. Callers read positionData and DeviceID after the window closes.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Calrerel.Stratus.Works.Revit.UserInterface.ViewModels;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Helpers;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for DeviceSelector.xaml
    /// </summary>
    public partial class DeviceSelector: Window
    {
        /// <summary>
        /// Stays null unless Save succeeded, so a null value after closing means the user left
        /// without saving.
        /// </summary>
        public DevicePositionData positionData;
        DeviceSettingsVM deviceSettingsVM;
        private String deviceID { get; set; }
        private String bracketPosition { get; set; }
        private String devicePosition { get; set; }
        /// <summary>
        /// Set only when a device is picked in the combo box, and exposed through DeviceName. In
        /// saveButton_Click a local of the same name shadows it.
        /// </summary>
        private String deviceName { get; set; }

        public String DeviceName
        {
            get { return deviceName; }
        }

        public String DeviceID
        {
            get { return deviceID; }
        }

        /// <summary>
        /// BracketPosition must parse as a 16-bit integer, because Save converts it with
        /// Convert.ToInt16. PositionName is shown on the label and is expected to look like
        /// "Position 3".
        /// </summary>
        public DeviceSelector(String BracketPosition, string PositionName)
        {
            InitializeComponent();
            bracketPosition = BracketPosition;
            boxPositionLabel.Content = PositionName;
            devicePosition = PositionName;
            deviceSettingsVM = new DeviceSettingsVM();
            buildDeviceList();
            buildCoverList();
        }

        private void buildDeviceList()
        {
            deviceComboBox.ItemsSource = deviceSettingsVM.GetFamilyNameList("Device");
        }

        private void buildCoverList()
        {
            coverComboBox.ItemsSource = deviceSettingsVM.GetFamilyNameList("Cover");
        }

        private void showPhase2Info()
        {
            phase2StackPanel.Width = 110;
        }

        private void showPhase3Info()
        {
            phase3StackPanel.Width = 110;
        }

        private void hidePhase2Info()
        {
            phase2StackPanel.Width = 0;
        }

        private void hidePhase3Info()
        {
            phase3StackPanel.Width = 0;
        }

        /// <summary>
        /// Nothing happens unless both the bracket and the position are non-empty. The text block
        /// is found by the bracket and by the position with its "Position " prefix removed. Row 3
        /// of the bracket's grid gets a star height so the description has room.
        /// </summary>
        private void UpdateDeviceDescription(String deviceDescription)
        {
            if (!String.IsNullOrEmpty(bracketPosition) && !String.IsNullOrEmpty(devicePosition))
            {
                InWallDeviceDialog dialog;
                // Works on the shared singleton dialog, not a new window, so the change shows in
                // the dialog that is already open.
                dialog = InWallDeviceDialog.Instance;
                dialog.Height = 600;
                dialog.MinHeight = 600;
                TextBlock textBlock = dialog.GetTextBlockFromBracketAndDevicePosition(bracketPosition, devicePosition.Replace("Position ", ""));
                Grid grid = dialog.GetGridFromBracketPostion(bracketPosition);
                grid.RowDefinitions[3].Height = new GridLength(100, GridUnitType.Star);
                textBlock.Text = deviceDescription;
            }
        }

        private List<double> GetApparentLoadList()
        {
            List<double> apparentLoadList = new List<double>();

            if (!String.IsNullOrEmpty(phase1TextBox.Text))
            {
                try
                {
                    apparentLoadList.Add(Convert.ToDouble(phase1TextBox.Text.Replace(" VA", "")));
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error(ex, ex.Message);
                }
            }

            if (!String.IsNullOrEmpty(phase2TextBox.Text))
            {
                try
                {
                    apparentLoadList.Add(Convert.ToDouble(phase2TextBox.Text.Replace(" VA", "")));
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error(ex, ex.Message);
                }
            }

            if (!String.IsNullOrEmpty(phase3TextBox.Text))
            {
                try
                {
                    apparentLoadList.Add(Convert.ToDouble(phase3TextBox.Text.Replace(" VA", "")));
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error(ex, ex.Message);
                }
            }

            return apparentLoadList;
        }


        private void circuitingCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            this.Height = this.Height + 150;
            // The window and row 1 change by the same 150 amount, as in DeviceConfigurator. Unlike
            // that window, this one does not rebuild a pole list here.
            mainGrid.RowDefinitions[1].Height = new GridLength(150);
        }

        private void circuitingCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.Height = this.Height - 150;
            mainGrid.RowDefinitions[1].Height = new GridLength(1);
        }

        private void poleCountComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            String value = combo.SelectedItem.ToString();
            switch (value)
            {
                case "1":
                    hidePhase2Info();
                    hidePhase3Info();
                    break;

                case "2":
                    showPhase2Info();
                    hidePhase3Info();
                    break;

                case "3":
                    showPhase2Info();
                    showPhase3Info();
                    break;
            }
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            // The "as String" casts give null for a missing selection, so a missing device or a
            // missing cover both lead to the error message.
            if (!String.IsNullOrEmpty(deviceComboBox.SelectedItem as String) && !String.IsNullOrEmpty(coverComboBox.SelectedItem as String))
            {
                String coverName = coverComboBox.SelectedItem.ToString();
                String deviceName = deviceComboBox.SelectedItem.ToString();
                int poleCount;
                if (String.IsNullOrEmpty(poleCountTextBox.Text))
                {
                    poleCount = 0;
                }
                else
                {
                    // poleCountTextBox gets the raw "Number of Poles" property with no unit
                    // suffix, so it parses as is. Non-numeric text throws out of this handler.
                    poleCount = Convert.ToInt16(poleCountTextBox.Text);
                }

                String voltage;
                if (String.IsNullOrEmpty(voltageTextBox.Text))
                {
                    voltage = "";
                }
                else
                {
                    voltage = voltageTextBox.Text;
                }

                List<double> apparentLoadList = GetApparentLoadList();

                // Gives the bracket and the numeric position joined by a dash: bracket "2" and
                // "Position 3" give "2-3".
                deviceID = bracketPosition + "-" + devicePosition.Replace("Position ", "");

                positionData = new DevicePositionData(
                    deviceName,
                    coverName,
                    Convert.ToInt16(bracketPosition),
                    DeviceID,     //device id
                    (bool)circuitingCheckBox.IsChecked,
                    poleCount,
                    voltage,
                    apparentLoadList
                );
                UpdateDeviceDescription(positionData.DeviceDescription);
                this.Close();
            }
            else
            {
                MessageBox.Show("Make sure both device and cover are selected", "Device Configuration Error", MessageBoxButton.OK);
            }
        }

        private void customizeButton_Click(object sender, RoutedEventArgs e)
        {
            DeviceConfigurator deviceConfigurator = new DeviceConfigurator();
            // The configurator is owned by the application window, not by this selector, and
            // ShowDialog blocks until it closes. Nothing is read back from it.
            WindowOwnerHelper.SetOwnerToApplicationWindow(deviceConfigurator);
            deviceConfigurator.ShowDialog();
        }

        private void deviceComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!String.IsNullOrEmpty(deviceComboBox.SelectedItem as String))
            {
                DeviceComponent deviceComponentTag = deviceSettingsVM.GetDeviceComponent(deviceComboBox.SelectedItem.ToString());
                // Each key is looked up on the selected component's Properties, so a component
                // without one of these keys cannot fill the boxes. The unit suffixes added here
                // are what GetApparentLoadList strips later.
                voltageTextBox.Text = deviceComponentTag.Properties["Voltage"] + " V";
                poleCountTextBox.Text = deviceComponentTag.Properties["Number of Poles"];
                phase1TextBox.Text = deviceComponentTag.Properties["Apparent Load Phase 1"] + " VA";
                phase2TextBox.Text = deviceComponentTag.Properties["Apparent Load Phase 2"] + " VA";
                phase3TextBox.Text = deviceComponentTag.Properties["Apparent Load Phase 3"] + " VA";
                deviceName = deviceComboBox.SelectedItem as String;
            }
        }
    }
}
