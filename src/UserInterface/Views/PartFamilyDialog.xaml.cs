/*
 * Modal window for picking a part family from a Revit document and handing the choice back to the
 * caller. The constructor builds a PartFamilyVM from the document and sets it as DataContext. The
 * search button replaces the view model's FilteredPartFamilies. OK copies the view model's
 * SelectedPartFamily into PartFamilyDataToPlace, sets a flag on the shared settings view model and
 * closes with DialogResult true. Cancel clears the property and closes with false.
 */
using Calrerel.Stratus.Works.Revit.UserInterface.ViewModels;
using Syncfusion.Data.Extensions;
using System.Linq;
using System.Windows;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
    public partial class PartFamilyDialog : Window
    {

        private PartFamilyVM _partFamilyVM;

        public PartFamilyDialog(Autodesk.Revit.DB.Document doc)
        {
            InitializeComponent();
            _partFamilyVM = new PartFamilyVM(doc);
            DataContext = _partFamilyVM; // Set DataContext for data binding
        }

        /// <summary>
        /// The caller reads this after the dialog returns. It stays null after Cancel, or when the
        /// window is closed any other way before OK.
        /// </summary>
        public Data.PartFamilyData PartFamilyDataToPlace { get; set; }

        private void ButtonOKClick(object sender, RoutedEventArgs e)
        {
            PartFamilyDataToPlace = _partFamilyVM.SelectedPartFamily;

            // Set DialogResult and close the window
            DialogResult = true;

            WorksApplication.SettingsViewModel.RevitDependentSettings.InPlacePartCommand = true;

            Close();
        }

        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            PartFamilyDataToPlace = null;
            DialogResult = false;
            Close();
        }

        private void searchButton_Click(object sender, RoutedEventArgs e)
        {
            // Both the input and each name are lowercased, so the match ignores case: "box"
            // matches a family named "JBOX". Text is not trimmed, so input of only spaces still
            // filters.
            string searchText = searchTextBox.Text.ToLower();
            if (!string.IsNullOrEmpty(searchText))
            {
                // Filter the PartFamily data by input string
                var filteredIems =  _partFamilyVM.AvailablePartFamilies
                .Where(x => x.FamilyName.ToLower().Contains(searchText) || x.SymbolName.ToLower().Contains(searchText))
                .OrderBy(x => x.FamilyName).ToObservableCollection();

                _partFamilyVM.FilteredPartFamilies = filteredIems;
            }
            else
            {
                // Empty input assigns the full AvailablePartFamilies collection itself, unsorted,
                // rather than a filtered copy.
                _partFamilyVM.FilteredPartFamilies = _partFamilyVM.AvailablePartFamilies;
            }
        }
    }
}
