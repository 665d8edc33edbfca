/*
 * Lets the user edit one conduit spacing matrix that every window shares through a static field,
 * which is created on first access. The constructor takes a copy before binding the grid to the
 * live ConduitSpacingData, so grid edits change the shared matrix directly. Cancel puts the copy
 * back into the static field, and Save keeps the edited instance.
 */
using Calrerel.Stratus.Works.Revit.Models;
using System.Windows;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for SpacingMatrixWindow.xaml
    /// </summary>
    public partial class SpacingMatrixWindow : System.Windows.Window
    {
        private static ConduitSpacingMatrix conduitSpacingMatrix { get; set; }
        public ConduitSpacingMatrix _conduitSpacingMatrix { 
            get 
            {
                if (conduitSpacingMatrix == null)
                {
                    conduitSpacingMatrix = new ConduitSpacingMatrix();
                }
                return conduitSpacingMatrix;
            }
        }

        private ConduitSpacingMatrix backupSpacingMatrix { get; set; }

        public SpacingMatrixWindow()
        {

            InitializeComponent();
            // The copy has to be taken before the grid is bound, so that it holds the values as
            // they were when the window opened.
            backupSpacingMatrix = _conduitSpacingMatrix.Clone();
            spacingMatrixDataGrid.ItemsSource = _conduitSpacingMatrix.ConduitSpacingData;

        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            conduitSpacingMatrix = this._conduitSpacingMatrix;
            this.Close();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            conduitSpacingMatrix = backupSpacingMatrix;
            this.Close();
        }
    }
}
