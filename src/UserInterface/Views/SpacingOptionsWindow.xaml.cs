/*
 * Shows the conduit selection tiers in a grid for editing and reports OK or Cancel through
 * DialogResult. A context menu stacks two selected tiers back to back. The tier with the lower
 * index becomes the master, referenced from its bottom. The other tier is referenced from its top
 * and moved to sit under the master, lowered by the tray thickness named in the menu label.
 */
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Helpers;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for SpacingOptionsWindow.xaml
    /// </summary>
    public partial class SpacingOptionsWindow : Window
    {
        private List<ConduitSelectionTier> _selectionTiers;

        public SpacingOptionsWindow(ConduitSelection conduitSelection, Autodesk.Revit.UI.UIDocument uiDocument)
        {
            InitializeComponent();
            dataGrid.ItemsSource = conduitSelection.SelectionTiers;
            ElevationReferenceComboBox.ItemsSource = conduitSelection.VerticalOrientationOptions;
       
            _selectionTiers = conduitSelection.SelectionTiers;

            WindowInteropHelper helper = new WindowInteropHelper(this);
            // Making Revit's main window the owner ties this dialog to it, so it stays above Revit
            // and minimizes with it.
            helper.Owner = uiDocument.Application.MainWindowHandle;
        }

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        private void ContextMenuButton_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as MenuItem;
            object header = button.Header;

            IList items = this.dataGrid.SelectedItems;

            if (items.Count == 2)
            {
                ConduitSelectionTier masterTier = items[0] as ConduitSelectionTier;
                ConduitSelectionTier slaveTier = items[1] as ConduitSelectionTier;

                // The tier with the lower Index is the master whatever order the two rows were
                // selected in.
                if (masterTier.Index > slaveTier.Index)
                {
                    masterTier = items[1] as ConduitSelectionTier;
                    slaveTier = items[0] as ConduitSelectionTier;
                }

                masterTier.ElevationReference = "Bottom";
                slaveTier.ElevationReference = "Top";

                double trayThickness = 0;
                // The labels give the thickness in inches, and dividing by 12 gives feet. Any
                // other label leaves the thickness at 0, so the slave is moved to the master's own
                // elevation.
                switch (header)
                {
                    case "Back to Back - 1 5/8":
                        trayThickness = 1.625 / 12;
                        break;
                    case "Back to Back - 3 1/4":
                        trayThickness = 3.25 / 12;
                        break;
                    case "Back to Back - 6 1/2":
                        trayThickness = 6.5 / 12;
                        break;
                    default:
                        break;
                }

                // Overlap is worked out before the slave's elevation is overwritten. Example:
                // master at 10, slave at 9.95, thickness 1.625/12 ≈ 0.1354. The target is 9.8646
                // and the overlap ≈ 0.0854, and the slave's LowestElevation drops by that same
                // 0.0854.
                var overlap = slaveTier.Elevation - (masterTier.Elevation - trayThickness);

                slaveTier.Elevation = masterTier.Elevation - trayThickness;

                slaveTier.HighestElevation = masterTier.Elevation - trayThickness;
                slaveTier.LowestElevation = slaveTier.LowestElevation - overlap;

                // Refresh re-reads every row, so the grid shows the new elevations and references.
                dataGrid.Items.Refresh();

            }
            else
            {
                MessageBox.Show("Vertical Spacing works with 2 tiers selected", "Spacing Tools", MessageBoxButton.OK);
            }

        }
    }
}
