/*
 * A WPF window that builds an in-wall prefab device configuration inside a Revit document.
 * Choosing a bracket family reads its "Box Positions" value (1 to 3) and resizes the window to
 * show that many position columns. For each position the user picks a box, optional mud and
 * extension rings, and devices for two slots through a modal DeviceSelector. Most handlers write
 * their choice straight into the InWallPrefabDevice held by the window, finding the position by
 * stripping a prefix from the control name, so those control names must keep their trailing digit.
 * The generate button then hands the document to CreateAndLoadFamilyType and closes the window.
 */
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.UserInterface.ViewModels;
using Calrerel.Stratus.Works.Revit.Models;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using Calrerel.Stratus.Works.Revit.Helpers;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for InWallDeviceDialog.xaml
    /// </summary>
    public partial class InWallDeviceDialog : Window
    {
        /// <summary>
        /// Revit document from the constructor, used only when the finished configuration is turned
        /// into a family type.
        /// </summary>
        Document document; 
        DeviceSettingsVM deviceSettingsVM;

        /// <summary>
        /// Holds the configuration being built. It is created after the bracket list is bound and
        /// is replaced only by constructing a new dialog.
        /// </summary>
        InWallPrefabDevice prefabDevice;
        public InWallPrefabDevice PrefabDevice {get { return prefabDevice;} }

        /// <summary>
        /// Set at the end of the constructor and reset to null by Window_Closed. With two dialogs
        /// open, closing either one clears it even though the other is still open.
        /// </summary>
        static InWallDeviceDialog _Instance;
        public static InWallDeviceDialog Instance { get { return _Instance; } }

        /// <summary>
        /// InitializeComponent must run before any named control is touched. The view model must
        /// exist before BuildBracketList, because that method reads family names from it.
        /// </summary>
        public InWallDeviceDialog(Document document)
        {
            this.document = document;
            InitializeComponent();
            deviceSettingsVM = new DeviceSettingsVM();
            DataContext = deviceSettingsVM;
            BuildBracketList();
            prefabDevice = new InWallPrefabDevice();
            SetInitialVisibilityAndWindowSettings();
            _Instance = this;
        }

        /// <summary>
        /// Maps a position string to its column grid: "1" gives positionGrid1, up to "3". Any other
        /// string, including null, returns null.
        /// </summary>
        public Grid GetGridFromBracketPostion(string bracketPosition)
        {
            switch (bracketPosition)
            {
                case "1":
                    return positionGrid1;
                case "2":
                    return positionGrid2;
                case "3":
                    return positionGrid3;
                default:
                    return null;
            }   
        }

        /// <summary>
        /// The bracket position picks the trailing digit of the control name, and the device
        /// position picks the middle digit. For example, ("2","1") returns boxPosition1TextBlock2
        /// and ("3","2") returns boxPosition2TextBlock3. Any unknown value at either level returns
        /// null.
        /// </summary>
        public TextBlock GetTextBlockFromBracketAndDevicePosition(string bracketPosition, string devicePosition)
        {
            switch (bracketPosition)
            {
                case "1":
                    switch (devicePosition)
                    {
                        case "1":
                            return boxPosition1TextBlock1;
                        case "2":
                            return boxPosition2TextBlock1;
                        default:
                            return null;
                    }
                case "2":
                    switch (devicePosition)
                    {
                        case "1":
                            return boxPosition1TextBlock2;
                        case "2":
                            return boxPosition2TextBlock2;
                        default:
                            return null;
                    }
                case "3":
                    switch (devicePosition)
                    {
                        case "1":
                            return boxPosition1TextBlock3;
                        case "2":
                            return boxPosition2TextBlock3;
                        default:
                            return null;
                    }
                default:
                    return null;
            }
        }

        /// <summary>
        /// Fills the bracket picker with the family names the view model returns for the "Bracket"
        /// category.
        /// </summary>
        void BuildBracketList()
        {
            bracketComboBox.ItemsSource = deviceSettingsVM.GetFamilyNameList("Bracket");
        }

        /// <summary>
        /// All three box pickers share one list instance. This runs on every bracket change, so the
        /// lists are re-read from the view model each time.
        /// </summary>
        void BuildBoxList()
        {
            List<string> deviceComponentFamilyNames = deviceSettingsVM.GetFamilyNameList("Box");
            boxComboBox1.ItemsSource = deviceComponentFamilyNames;
            boxComboBox2.ItemsSource = deviceComponentFamilyNames;
            boxComboBox3.ItemsSource = deviceComponentFamilyNames;
        }

        /// <summary>
        /// When checked, binds the extension ring names to the combo for that position and shows
        /// it. When unchecked, writes an empty ring name for the position and hides the combo. An
        /// unrecognised position changes no control, but on uncheck its ring data is still blanked.
        /// </summary>
        void BuildExtensionRingList(string position, bool checkState)
        {
            if (checkState == true)
            {
                List<string> deviceComponentFamilyNames = deviceSettingsVM.GetFamilyNameList("ExtensionRing");
                switch (position)
                {
                    case "1":
                        extensionRingComboBox1.ItemsSource = deviceComponentFamilyNames;
                        extensionRingComboBox1.Visibility = Visibility.Visible;
                        break;
                    case "2":
                        extensionRingComboBox2.ItemsSource = deviceComponentFamilyNames;
                        extensionRingComboBox2.Visibility = Visibility.Visible;
                        break;
                    case "3":
                        extensionRingComboBox3.ItemsSource = deviceComponentFamilyNames;
                        extensionRingComboBox3.Visibility = Visibility.Visible;
                        break;
                }
            }
            else
            {
                // The ring choice is blanked before the combo is hidden, so a ring selected
                // earlier is not carried into the generated family.
                prefabDevice.UpdateExtensionRingData(position, string.Empty);
                switch (position)
                {
                    case "1":
                        extensionRingComboBox1.Visibility = Visibility.Hidden;
                        break;
                    case "2":
                        extensionRingComboBox2.Visibility = Visibility.Hidden;
                        break;
                    case "3":
                        extensionRingComboBox3.Visibility = Visibility.Hidden;
                        break;
                }
            }
        }

        /// <summary>
        /// Same pattern as BuildExtensionRingList, with one difference on uncheck: the mud ring
        /// combo is hidden only while the extension ring box at that position is also unchecked.
        /// While that box is checked, the combo stays visible even though its data has been
        /// blanked.
        /// </summary>
        void BuildMudRingList(string position, bool checkState)
        {
            if (checkState == true)
            {
                List<string> deviceComponentFamilyNames = deviceSettingsVM.GetFamilyNameList("MudRing");
                switch (position)
                {
                    case "1":
                        mudRingComboBox1.ItemsSource = deviceComponentFamilyNames;
                        mudRingComboBox1.Visibility = Visibility.Visible;
                        break;
                    case "2":
                        mudRingComboBox2.ItemsSource = deviceComponentFamilyNames;
                        mudRingComboBox2.Visibility = Visibility.Visible;
                        break;
                    case "3":
                        mudRingComboBox3.ItemsSource = deviceComponentFamilyNames;
                        mudRingComboBox3.Visibility = Visibility.Visible;
                        break;
                }
            }
            else
            {
                prefabDevice.UpdateMudRingData(position, string.Empty);
                switch (position)
                {
                    case "1":
                        // Reading IsChecked.Value expects a two-state checkbox, because Value
                        // throws when IsChecked is null.
                        if(extensionRingCheckBox1.IsChecked.Value == false)
                        {
                            mudRingComboBox1.Visibility = Visibility.Hidden;
                        }
                        break;
                    case "2":
                        if (extensionRingCheckBox2.IsChecked.Value == false)
                        {
                            mudRingComboBox2.Visibility = Visibility.Hidden;
                        }
                        break;
                    case "3":
                        if (extensionRingCheckBox3.IsChecked.Value == false)
                        {
                            mudRingComboBox3.Visibility = Visibility.Hidden;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Shrinks the window to its minimum size and gives all three columns zero width. The ring
        /// checkboxes and device buttons stay hidden until a box other than "None" is chosen for
        /// their position.
        /// </summary>
        void SetInitialVisibilityAndWindowSettings()
        {
            this.Width = this.MinWidth;
            this.Height = this.MinHeight;
            position1.Width = 0;
            position2.Width = 0;
            position3.Width = 0;

            mudRingCheckBox1.Visibility = Visibility.Hidden;
            mudRingCheckBox2.Visibility = Visibility.Hidden;
            mudRingCheckBox3.Visibility = Visibility.Hidden;

            extensionRingCheckBox1.Visibility = Visibility.Hidden;
            extensionRingCheckBox2.Visibility = Visibility.Hidden;
            extensionRingCheckBox3.Visibility = Visibility.Hidden;

            boxPosition1Button1.Visibility = Visibility.Hidden;
            boxPosition1Button2.Visibility = Visibility.Hidden;
            boxPosition1Button3.Visibility = Visibility.Hidden;

            boxPosition2Button1.Visibility = Visibility.Hidden;
            boxPosition2Button2.Visibility = Visibility.Hidden;
            boxPosition2Button3.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Adds one entry per position, numbered "1" to positionCount as strings, each starting
        /// with box type "None". For example, 2 adds entries "1" and "2".
        /// </summary>
        void CreateBracketPositions(int positionCount)
        {
            for (int i = 1; i <= positionCount; i++)
            {
                BracketPositionData bracketPositionData = new BracketPositionData{ positionNumber = i.ToString() };
                bracketPositionData.SetBoxType("None");
                prefabDevice.AddBracketPositionData(bracketPositionData);
            }
        }

        /// <summary>
        /// Each shown column is 275 px wide and unused columns get 0. The minimum and current width
        /// become 375, 600 or 875 for 1, 2 or 3 positions. Any other count changes no width and
        /// creates no position data.
        /// </summary>
        private void ShowPositions(int positionCount)
        {
            switch (positionCount)
            {
                case 1:
                    position1.Width = 275;
                    position2.Width = 0;
                    position3.Width = 0;
                    this.MinWidth = 375;
                    this.Width = 375;
                    CreateBracketPositions(1);

                    break;
                case 2:
                    position1.Width = 275;
                    position2.Width = 275;
                    position3.Width = 0;
                    this.MinWidth = 600;
                    this.Width = 600;
                    CreateBracketPositions(2);

                    break;
                case 3:
                    position1.Width = 275;
                    position2.Width = 275;
                    position3.Width = 275;
                    this.MinWidth = 875;
                    this.Width = 875;
                    CreateBracketPositions(3);

                    break;
            }

            // The height is raised only while MinHeight is below 420, so this runs at most once
            // per window, and it then fixes the middle row at 250 px.
            if(this.MinHeight < 420)
            {
                this.MinHeight = 420;
                this.Height = 420;
                mainGrid.RowDefinitions[1].Height = new GridLength(250, GridUnitType.Pixel);
            }
        }

        /// <summary>
        /// Moves every box picker to its first entry. When that changes the selection,
        /// boxComboBox_SelectionChanged fires and pushes that entry into prefabDevice for the
        /// position.
        /// </summary>
        private void clearPositionData()
        {
            boxComboBox1.SelectedIndex = 0;
            boxComboBox2.SelectedIndex = 0;
            boxComboBox3.SelectedIndex = 0;
        }

        void Clear()
        {
            _Instance = null;
        }

        /// <summary>
        /// With no positions recorded yet, this only refreshes the box lists. Otherwise the user is
        /// asked whether to reset. Yes clears the stored positions, refreshes the lists and resets
        /// the pickers. No refreshes the lists and keeps the stored data. Whatever the answer, the
        /// new bracket's position count is then applied and new position entries are added through
        /// ShowPositions.
        /// </summary>
        void bracketComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (prefabDevice.bracketPositionDictionaryIsEmpty())
            {
                //The bracket positon dictionary is empty, no need to clear positions
                BuildBoxList();  //Rebuild the combo boxes data in case it changed 
                
            }
            else
            {
                if (MessageBox.Show("Reset Bracket Positions?"
                                     , "Bracket Changed"
                                     , MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    //Reset all bracket positions and position data
                    prefabDevice.ClearBracketPositionDictionary();
                    BuildBoxList();  //Rebuild the combo boxes data in case it changed 
                    clearPositionData();
                }
                else
                {
                    BuildBoxList();  //Rebuild the combo boxes data in case it changed 
                }
            }

            // Expects a selected item, because ToString on a null selection throws.
            string familyName = (sender as ComboBox).SelectedItem.ToString();
            var iWOC = deviceSettingsVM.GetDeviceComponent(familyName);

            // The bracket's "Box Positions" property must be the string "1", "2" or "3". Any other
            // value leaves the layout and position data as they are.
            switch (iWOC.Properties["Box Positions"])
            {
                case "1":
                    ShowPositions(1);
                    break;
                case "2":
                    ShowPositions(2);
                    break;
                case "3":
                    ShowPositions(3);
                    break;
            }

            // The bracket name is recorded last, after the layout and position data match the new
            // bracket.
            PrefabDevice.UpdateBracketName((string)bracketComboBox.SelectedItem);
        }

        void boxPositionButton_Click(object sender, RoutedEventArgs e)
        {
            var button = (Button)sender;
            // Both prefixes are stripped, so only the trailing digit remains. For example,
            // "boxPosition2Button3" gives "3", which is the column or bracket position rather than
            // the slot within the box.
            var devicePositionNumber = button.Name.Replace("boxPosition1Button", "").Replace("boxPosition2Button", "");

            // The button caption is passed along with the position, and the selector is shown
            // modally over the Revit application window.
            DeviceSelector deviceSelectorDialog = new DeviceSelector(devicePositionNumber, button.Content.ToString());
            WindowOwnerHelper.SetOwnerToApplicationWindow(deviceSelectorDialog);
            deviceSelectorDialog.ShowDialog();

            // A blank DeviceID means nothing was chosen, so the stored data for the position is
            // left untouched.
            if (!string.IsNullOrEmpty(deviceSelectorDialog.DeviceID))
            {
                prefabDevice.AddDevicePositionData(devicePositionNumber, deviceSelectorDialog.positionData);
            }
        }

        void generateFamilyButton_Click(object sender, RoutedEventArgs e)
        {
            
            // Both a bracket and a device name are required before the family is created and
            // loaded.
            if (!string.IsNullOrEmpty((string)bracketComboBox.SelectedItem) && !string.IsNullOrEmpty(deviceNameTextBox.Text))
            {
                  prefabDevice.CreateAndLoadFamilyType(document);
                this.Close();
            }
            else
            {
                // If either is missing, the user can close without saving. Answering No keeps the
                // dialog open.
                if (MessageBox.Show("Configuration is missing Device Name or Bracket.\nClose without saving?", "Missing Data Error", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                {
                    this.Close();
                }
            }
        }

        /// <summary>
        /// Passes the current IsChecked value, so this handler covers both checking and unchecking.
        /// For example, the name "mudRingCheckBox2" gives position "2".
        /// </summary>
        void mudRingCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;

            var position = checkBox.Name.Replace("mudRingCheckBox", "");
            this.BuildMudRingList(position, checkBox.IsChecked.Value);
        }

        /// <summary>
        /// Same as the mud ring handler, for the extension ring checkbox and combo of the position.
        /// </summary>
        void extensionRingCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            var checkBox = sender as CheckBox;

            var position = checkBox.Name.Replace("extensionRingCheckBox", "");
            this.BuildExtensionRingList(position, checkBox.IsChecked.Value);
        }

        void deviceNameTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The device name is pushed on every text change, not only when generation runs.
            prefabDevice.UpdatePrefabeDeviceName((sender as TextBox).Text);
        }

        /// <summary>
        /// The position is the digit left after the "boxComboBox" prefix is removed. "None" records
        /// the box, blanks the device data for that position and hides its device buttons and ring
        /// checkboxes. Any other box records the choice and shows those controls. Positions other
        /// than "1" to "3" are ignored.
        /// </summary>
        void boxComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            var position = comboBox.Name.Replace("boxComboBox","");
            // Expects a selected item, because ToString on a null selection throws.
            if(comboBox.SelectedItem.ToString() == "None")
            {
                 switch(position)
                 {
                    case "1":
                        prefabDevice.UpdateBoxData("1", comboBox.SelectedItem.ToString());
                        //Blank out the positions for this box
                        prefabDevice.SetDevicePositionDataToBlank("1");
                        boxPosition1Button1.Visibility = Visibility.Hidden;
                        boxPosition2Button1.Visibility = Visibility.Hidden;
                        mudRingCheckBox1.Visibility = Visibility.Hidden;
                        extensionRingCheckBox1.Visibility = Visibility.Hidden;
                        break;
                    case "2":
                        prefabDevice.UpdateBoxData("2", comboBox.SelectedItem.ToString());
                        //Blank out the positions for this box
                        prefabDevice.SetDevicePositionDataToBlank("2");
                        boxPosition1Button2.Visibility = Visibility.Hidden;
                        boxPosition2Button2.Visibility = Visibility.Hidden;
                        mudRingCheckBox2.Visibility = Visibility.Hidden;
                        extensionRingCheckBox2.Visibility = Visibility.Hidden;
                        break;
                    case "3":
                        prefabDevice.UpdateBoxData("3", comboBox.SelectedItem.ToString());
                        //Blank out the positions for this box
                        prefabDevice.SetDevicePositionDataToBlank("3");
                        boxPosition1Button3.Visibility = Visibility.Hidden;
                        boxPosition2Button3.Visibility = Visibility.Hidden;
                        mudRingCheckBox3.Visibility = Visibility.Hidden;
                        extensionRingCheckBox3.Visibility = Visibility.Hidden;
                        break;
                }
            }
            else
            {
                switch (position)
                {
                    case "1":
                        prefabDevice.UpdateBoxData("1", comboBox.SelectedItem.ToString());
                        boxPosition1Button1.Visibility = Visibility.Visible;
                        boxPosition2Button1.Visibility = Visibility.Visible;
                        mudRingCheckBox1.Visibility = Visibility.Visible;
                        extensionRingCheckBox1.Visibility = Visibility.Visible;
                        break;
                    case "2":
                        prefabDevice.UpdateBoxData("2", comboBox.SelectedItem.ToString());
                        boxPosition1Button2.Visibility = Visibility.Visible;
                        boxPosition2Button2.Visibility = Visibility.Visible;
                        mudRingCheckBox2.Visibility = Visibility.Visible;
                        extensionRingCheckBox2.Visibility = Visibility.Visible;
                        break;
                    case "3":
                        prefabDevice.UpdateBoxData("3", comboBox.SelectedItem.ToString());
                        boxPosition1Button3.Visibility = Visibility.Visible;
                        boxPosition2Button3.Visibility = Visibility.Visible;
                        mudRingCheckBox3.Visibility = Visibility.Visible;
                        extensionRingCheckBox3.Visibility = Visibility.Visible;
                        break;
                }
            }
        }

        void mudRingComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            var position = comboBox.Name.Replace("mudRingComboBox", "");
            // Records the chosen mud ring family name for the position taken from the combo name,
            // for example "mudRingComboBox3" gives "3".
            prefabDevice.UpdateMudRingData(position, comboBox.SelectedItem.ToString());
        }

        void extensionRingComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            var position = comboBox.Name.Replace("extensionRingComboBox", "");
            // Records the chosen extension ring family name for the position taken from the combo
            // name.
            prefabDevice.UpdateExtensionRingData(position, comboBox.SelectedItem.ToString());
        }

        void Window_Closed(object sender, System.EventArgs e)
        {
            // Releases the static Instance reference so the closed window is no longer exposed.
            Clear();
        }

        void catalogsButton_Click(object sender, RoutedEventArgs e)
        {
            // Opens the catalog dialog modally over the Revit window. Its result is not read, and
            // the configuration is not changed here.
            CatalogDialog catalogDialog = new CatalogDialog();

            WindowOwnerHelper.SetOwnerToApplicationWindow(catalogDialog);

            catalogDialog.ShowDialog();
        }
    }
}
