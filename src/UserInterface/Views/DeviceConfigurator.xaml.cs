/*
 * Code-behind for a WPF window with an optional circuiting section, where a pole count of 1 to 3
 * picks how many phase input panels are visible. Checking the circuiting box grows the window and
 * its second grid row by 150 and fills the pole list. Unchecking shrinks them back. The save
 * button only closes the window.
 */
using Calrerel.Stratus.Works.Revit.Application;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for DeviceConfigurator.xaml
    /// </summary>
    public partial class DeviceConfigurator : Window
    {
        public DeviceConfigurator()
        {
            InitializeComponent();
        }

        private void circuitingCheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // The window grows by the same 150 that row 1 receives, so the other rows keep their
            // size. The unchecked handler undoes both steps, so the two events must alternate for
            // the height to return to its start.
            this.Height = this.Height + 150;
            mainGrid.RowDefinitions[1].Height = new GridLength(150);
            // The pole list is rebuilt on every check, and that resets the selection to "1".
            buildPoleCountList();
        }

        private void circuitingCheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            this.Height = this.Height - 150;
            // Row 1 is set to 1 rather than 0, so a thin strip of the circuiting section stays in
            // the layout.
            mainGrid.RowDefinitions[1].Height = new GridLength(1);
        }

        private void poleCountComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = sender as ComboBox;
            // The null-conditional guards against SelectedItem being null, which happens while
            // ItemsSource is being replaced. A null value matches no case and leaves the panels
            // unchanged.
            String value = combo.SelectedItem?.ToString();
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

        /// <summary>
        /// Builds a list holding one entry per phase text box that parses as a number. Empty boxes
        /// are skipped, and so are unparsable ones after their exception is logged. The list can
        /// therefore be shorter than the pole count, and later phases shift forward: if phase 1 is
        /// "abc" and phase 2 is "500", the result is [500].
        /// </summary>
        private List<double> GetApparentLoadList()
        {
            List<double> apparentLoadList = new List<double>();

            if (!String.IsNullOrEmpty(phase1TextBox.Text))
            {
                try
                {
                    apparentLoadList.Add(Convert.ToDouble(phase1TextBox.Text));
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
                    apparentLoadList.Add(Convert.ToDouble(phase2TextBox.Text));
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
                    apparentLoadList.Add(Convert.ToDouble(phase3TextBox.Text));
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error(ex, ex.Message);
                }
            }

            return apparentLoadList;
        }

        private void saveButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        #region Helper Methods
        private void buildPoleCountList()
        {
            List<string> poleCountList = new List<string>()
            {
                "1",
                "2",
                "3"
            };

            poleCountComboBox.ItemsSource = poleCountList;
            // Setting SelectedIndex raises SelectionChanged, so the phase panels are put into the
            // one-pole state straight away.
            poleCountComboBox.SelectedIndex = 0;
        }

        private void showPhase2Info()
        {
            // The phase panels are shown and hidden by switching their width between 110 and 0, so
            // they keep their place in the layout.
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



        #endregion Helper Methods
    }
}
