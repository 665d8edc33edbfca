/*
 * Sets a newly created DeviceSettingsVM as this window's data context when the window is built. It
 * also handles catalog selection changes, save clicks and the start of grid cell edits, where it
 * refuses edits on rows tagged as read-only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Calrerel.Stratus.Works.Revit.UserInterface.ViewModels;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for CatalogDialog.xaml
    /// </summary>
    public partial class CatalogDialog : Window
    {
        public CatalogDialog()
        {
            InitializeComponent();
            DeviceSettingsVM model = new DeviceSettingsVM();
            DataContext = model;

            buildCatalogList();
        }

        void buildCatalogList()
        {
           

        }

        
        void catalogComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string comboItem = ((ComboBox)sender).SelectedItem.ToString();
        }

        void DataGridCatalogs_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
           DataGridRow r = e.Row;
          // Only a row whose Tag equals the string "ReadOnly" is locked; a null row or null tag
          // lets the edit go ahead.
          if (r != null && r.Tag != null && r.Tag.Equals("ReadOnly"))
            {
                e.Cancel = true;
            }
        }

        void saveButton_Click(object sender, RoutedEventArgs e)
        {
            

        }

    }
}
