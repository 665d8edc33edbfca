/*
 * A WPF dialog that edits the list of wires for a set of Revit conduit elements and writes that
 * list back to them when OK is pressed. The constructor wraps the conduit elements in a root Wire
 * object that serves as the data context, and its Wires collection holds one row per wire. Add and
 * Delete change that collection. OK checks every row and writes to the document only if all rows
 * pass. It then stores the first row's values in Wire's static defaults, which the next dialog's
 * first added row starts from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using Autodesk.Revit.DB;
using Calrerel.Electrical.WPF.Styles.WindowControl.Calrerel;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Interfaces;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.UserInterface.ViewModels;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views.WirePull
{
    /// <summary>
    /// Interaction logic for WireDialog.xaml
    /// </summary>
    public partial class WireDialog : CalrerelWindow
    {
        #region Fields.

        /// <summary>
        /// Document passed to ApplyToElements when OK is pressed.
        /// </summary>
        private Document _Document;

        /// <summary>
        /// The conduits whose wires are edited; used both to build WireData and as the target of
        /// ApplyToElements.
        /// </summary>
        private List<Element> _ConduitElements;

        /// <summary>
        /// Handed to every Wire created here, including rows added later.
        /// </summary>
        private WorkSharingFailuresPreprocessor _WorkSharingFailuresPreprocessor;

        #endregion

        #region Properties.

        /// <summary>
        /// Root object bound as the data context; its Wires collection holds the rows the user
        /// edits.
        /// </summary>
        private Wire WireData { get; set; }

        #endregion

        #region Constructors / destructors.

        /// <summary>
        /// Constructor.
        /// </summary>
        public WireDialog(Document document, List<Element> conduitElements, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            // Save a reference to the Revit document.
            _Document = document;

            // Save a reference to the list of conduit elements.
            _ConduitElements = conduitElements;

            // Save a reference to the work sharing preprocessor.
            _WorkSharingFailuresPreprocessor = workSharingFailuresPreprocessor;

            // Set the data object for use in the UI.
            WireData = new Wire(_ConduitElements, workSharingFailuresPreprocessor);

            // Set the UI's view model.
            DataContext = WireData;

            // DataContext is assigned before this call, so the XAML bindings see WireData when
            // they are first set up.
            InitializeComponent();
        }

        #endregion

        #region Event handlers.

        /// <summary>
        /// Delegate for the Add button.
        /// </summary>
        private void ButtonAddClick(object sender, RoutedEventArgs e)
        {
            // With no rows yet, the new row takes the static defaults left by an earlier OK;
            // otherwise it copies the last row so repeated entries keep the same choices.
            if (WireData.Wires.Count == 0)
            {
                WireData.Wires.Add(new Wire(null, _WorkSharingFailuresPreprocessor)
                {
                    QuantityString = "1",
                    Database = Wire.DefaultDatabase,
                    Material = Wire.DefaultMaterial,
                    Gauge = Wire.DefaultGauge,
                    Insulation = Wire.DefaultInsulation,
                    ReelTensionString = Wire.DefaultReelTension
                });
            }
            else
            {
                // Only quantity is reset to "1"; the ID is not copied and must be entered before
                // OK will pass.
                WireData.Wires.Add(new Wire(null, _WorkSharingFailuresPreprocessor)
                {
                    QuantityString = "1",
                    Database = WireData.Wires[WireData.Wires.Count - 1].Database,
                    Material = WireData.Wires[WireData.Wires.Count - 1].Material,
                    Gauge = WireData.Wires[WireData.Wires.Count - 1].Gauge,
                    Insulation = WireData.Wires[WireData.Wires.Count - 1].Insulation,
                    ReelTensionString = (WireData.Wires[WireData.Wires.Count - 1] as Wire).ReelTensionString
                });
            }
        }

        /// <summary>
        /// Delegate for the Delete button.
        /// </summary>
        private void ButtonRemoveClick(object sender, RoutedEventArgs e)
        {
            // SelectedIndex is -1 when no row is selected, and the range check then skips the
            // removal; the index is used directly on Wires, so grid order must match the
            // collection.
            int index = DataGridWires.SelectedIndex;
            if (-1 < index && index < WireData.Wires.Count)
            {
                WireData.Wires.RemoveAt(index);
            }
        }

        /// <summary>
        /// Delegate for the OK button.
        /// </summary>
        private void ButtonOKClick(object sender, RoutedEventArgs e)
        {
            // Validate the Wire data.
            foreach (Wire wire in WireData.Wires)
            {
                // Fields are checked in a fixed order, and the first failure in any row shows one
                // message and returns. No element is changed until every row passes.
                if (string.IsNullOrEmpty(wire.Database))
                {
                    MessageBox.Show("A Wire Database must be specified.", ApplicationData.APPNAME);
                    return;
                }

                if (string.IsNullOrEmpty(wire.Material))
                {
                    MessageBox.Show("A Wire Material must be specified.", ApplicationData.APPNAME);
                    return;
                }

                if (string.IsNullOrEmpty(wire.Gauge))
                {
                    MessageBox.Show("A Wire Gauge must be specified.", ApplicationData.APPNAME);
                    return;
                }

                if (string.IsNullOrEmpty(wire.Insulation))
                {
                    MessageBox.Show("A Wire Insulation must be specified.", ApplicationData.APPNAME);
                    return;
                }

                if (string.IsNullOrEmpty(wire.ID))
                {
                    MessageBox.Show("A Wire ID must be specified.", ApplicationData.APPNAME);
                    return;
                }

                int quantity;
                // Checks that the text parses as an integer; the range is checked separately
                // below.
                if (string.IsNullOrEmpty(wire.QuantityString) || !int.TryParse(wire.QuantityString, out quantity))
                {
                    MessageBox.Show("The Wire Quantity must be an integer between 0 and 100.", ApplicationData.APPNAME);
                    return;
                }
                else if (quantity < 0 || 100 < quantity)
                {
                    // The bounds are inclusive, so "0" and "100" pass and "101" or "-1" fail.
                    MessageBox.Show("The Wire Quantity must be an integer between 0 and 100.", ApplicationData.APPNAME);
                    return;
                }

                double reelTensionValue;
                // Only parsing is checked here, so any value that parses, including negative ones,
                // passes.
                if (string.IsNullOrEmpty(wire.ReelTensionString) || !double.TryParse(wire.ReelTensionString, out reelTensionValue))
                {
                    MessageBox.Show("The Wire Reel Tension must be a numeric value.", ApplicationData.APPNAME);
                    return;
                }
            }

            // Runs only after every row has passed the checks above.
            WireData.ApplyToElements(_Document, _ConduitElements, false);

            // If the list is empty the defaults are left as they were, since there is no first row
            // to copy.
            if (WireData.Wires.Count > 0)
            {
                Wire.DefaultDatabase = WireData.Wires[0].Database;
                Wire.DefaultMaterial = WireData.Wires[0].Material;
                Wire.DefaultGauge = WireData.Wires[0].Gauge;
                Wire.DefaultInsulation = WireData.Wires[0].Insulation;
                Wire.DefaultReelTension = (WireData.Wires[0] as Wire).ReelTensionString;
            }

            // Close this dialog.
            DialogResult = true;
            // DialogResult true tells the caller that the wires were applied.
            Close();
        }

        /// <summary>
        /// Delegate for the Cancel button.
        /// </summary>
        private void ButtonCancelClick(object sender, RoutedEventArgs e)
        {
            // Nothing has been written to the document here; the edited rows are discarded.
            DialogResult = false;
            Close();
        }

        #endregion
    }
}
