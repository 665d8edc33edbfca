/*
 * Lets the user pick one equipment node by name while tolerating typos. Pressing Enter or the
 * search button compares the typed text, ignoring case, with the keys of the node dictionary. An
 * exact match closes the dialog and sets SelectedEquipmentNode; otherwise up to ten near matches
 * are listed. Picking a listed name copies it into the search box, and double-clicking a name
 * closes the dialog with that node selected. The caller reads SelectedEquipmentNode after the
 * window closes; it stays null if no node was chosen.
 */
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Models;

using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
    public partial class EquipmentSearchDialog : Window
    {
        private Dictionary<string, EquipmentNode> allEquipmentNodes;
        private ElectricalSchematicControl electricalSchematicControl;
        public EquipmentNode SelectedEquipmentNode;
        public EquipmentSearchDialog(Dictionary<string, EquipmentNode> allEquipmentNodes)
        {
            InitializeComponent();
            this.allEquipmentNodes = allEquipmentNodes;
            electricalSchematicControl = WorksApplication.DockableElectricalSchematic.SchematicControl;
            searchTextBox.Focus();
        }

        private void searchButton_Click(object sender, RoutedEventArgs e)
        {
            Dictionary<string, int> possibleOptions = new Dictionary<string, int>();
            string exactMatch = string.Empty;
            string currentString = searchTextBox.Text;

            foreach (var key in allEquipmentNodes.Keys)
            {
                // Edit distance on upper-cased text, so "lp1" against key "LP-1A" scores 2 (one
                // inserted '-', one inserted 'A') and is offered, while a distance of 4 or more is
                // dropped.
                int distance = currentString.ToUpper().GetLevenshteinDistance(key.ToUpper());

                if (distance == 0)
                {
                    exactMatch = key;
                    break;
                }
                else if (distance < 4)
                {
                    possibleOptions.Add(key, distance);
                }
            }

            if (string.IsNullOrEmpty(exactMatch))
            {
                if (possibleOptions.Count == 0)
                {
                    // A placeholder entry that the double-click handler refuses to select.
                    possibleOptions.Add("No Matches Found", 0);
                }

                // Closest names come first, and only the ten best are shown.
                possibilitiesListBox.ItemsSource = possibleOptions.OrderBy(x => x.Value).ToDictionary(valuePair => valuePair.Key, valuePair => valuePair.Value).Keys.Take(10);
            }
            else
            {
                Close();
                SelectedEquipmentNode = allEquipmentNodes[exactMatch];
            }
        }

        private void possibilitiesListBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!string.IsNullOrEmpty(possibilitiesListBox.SelectedItem as string) && possibilitiesListBox.SelectedItem as string != "No Matches Found")
            {
                Close();
                SelectedEquipmentNode = allEquipmentNodes[possibilitiesListBox.SelectedItem as string];
            }
        }

        private void possibilitiesListBox_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A picked name is copied into the search box, so the next search finds it as an exact
            // match and closes the dialog.
            if (string.IsNullOrEmpty(possibilitiesListBox.SelectedItem as string) || possibilitiesListBox.SelectedItem as string != "No Matches Found")
            {
                searchTextBox.Text = possibilitiesListBox.SelectedItem as string;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            // If the Key is Enter, then call the search
            if (e.Key == Key.Enter)
            {
                searchButton_Click(this, new RoutedEventArgs());
            }
        }
    }
}
