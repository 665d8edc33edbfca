using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using ExcelDataReader;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.Utility;

namespace Calrerel.Stratus.Works.Revit.UserInterface.ViewModels
{
    /// <summary>
    /// Works on clones of the catalogs from DeviceComponentCatalogManager, so edits here leave the
    /// manager's catalogs unchanged.
    /// </summary>
    internal class DeviceSettingsVM : INotifyPropertyChanged
    {
        #region Fields.

        private ObservableCollection<DeviceComponentCatalog> _Catalogs;

        public static Autodesk.Revit.DB.Document document;

        #endregion

        #region Constructor.

        /// <summary>
        /// Constructor.
        /// </summary>
        public DeviceSettingsVM()
        {
        }

        #endregion

        #region Properties.

        /// <summary>
        /// Get a collection of device component catalogs.
        /// </summary>
        public ObservableCollection<DeviceComponentCatalog> Catalogs
        {
            get
            {
                // Built lazily on first access and then reused, so manager changes made later are
                // not seen by this instance.
                if (_Catalogs == null)
                {
                    _Catalogs = new ObservableCollection<DeviceComponentCatalog>();
                    foreach (DeviceComponentCatalog catalog in DeviceComponentCatalogManager.Instance.DeviceComponentCatalogs)
                    {
                        // Create a clone of the catalog.
                        _Catalogs.Add(catalog.Clone());
                    }

                    foreach (DeviceComponentCatalog catalog in _Catalogs)
                    {
                        foreach (DeviceComponentSheet sheet in catalog.Sheets)
                        {
                            // Removing before adding keeps each sheet subscribed once, so one
                            // cancel shows one message.
                            sheet.SetComponentDisabledCancelled -= Sheet_SetComponentDisabledCancelled;
                            sheet.SetComponentDisabledCancelled += Sheet_SetComponentDisabledCancelled;
                        }
                    }
                }

                return _Catalogs;
            }
        }

        #endregion

        #region Event handlers.

        /// <summary>
        /// Handler for when a sheet's SetComponentDisabledCancelled event is called.
        /// </summary>
        private void Sheet_SetComponentDisabledCancelled(object sender, EventArgs e)
        {
            string message = "At least one component must be enabled for this sheet.";
            DeviceComponentSheet sheet = sender as DeviceComponentSheet;
            // Falls back to the generic text when the sender is not a sheet or has no catalog.
            if (sheet != null && sheet.Catalog != null)
            {
                message = string.Format("At least one component must be enabled for Catalog '{0}' Sheet '{1}'.", sheet.Catalog.Name, sheet.Name);
            }

            MessageBox.Show(message, "Support Layout Tools", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        #endregion

        #region Methods.

        /// <summary>
        /// Retrieve a list of components from the sheets in the catalogs whose names match the specified name.
        /// Return only enabled components within enabled catalogs.
        /// </summary>
        public List<string> GetFamilyNameList(string componentTypeName)
        {
            List<string> familyAndTypeNameList = new List<string>();
            foreach (DeviceComponentCatalog catalog in Catalogs)
            {
                if (catalog.Enabled)
                {
                    // Sheet names match with case-sensitive, ordinal-style Equals; disabled
                    // catalogs are skipped before the lookup.
                    DeviceComponentSheet sheet = catalog.Sheets.FirstOrDefault(c => c.Name.Equals(componentTypeName));
                    if (sheet == null)
                        continue;

                    foreach (DeviceComponent component in sheet.Components)
                    {
                        if (component.Enabled)
                        {
                            // Builds "Sheet_Catalog_Component"; for sheet "Box", catalog "Std",
                            // component "A1" the entry is "Box_Std_A1". GetDeviceComponent matches
                            // this joined form, so underscores inside a part are fine.
                            familyAndTypeNameList.Add(component.Sheet.Name + "_" + sheet.Catalog.Name + "_" + component.Name);
                        }
                    }
                }
            }

            return familyAndTypeNameList;
        }

        /// <summary>
        /// Get a device component by name.
        /// </summary>
        public DeviceComponent GetDeviceComponent(string componentName)
        {
            // Compares against the joined "Sheet_Catalog_Component" form built by GetFamilyNameList,
            // so underscores inside a part still match.
            // Searches all catalogs, enabled or not, unlike GetFamilyNameList.
            foreach (DeviceComponentCatalog catalog in Catalogs)
            {
                foreach (DeviceComponentSheet sheet in catalog.Sheets)
                {
                    DeviceComponent component = sheet.Components.FirstOrDefault(c => (sheet.Name + "_" + catalog.Name + "_" + c.Name).Equals(componentName));
                    if (component != null)
                    {
                        return component;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Get the name for the catalog from which a component originates based on the component's part number.
        /// </summary>
        internal static void GetCatalogNameAndPartNumber(string typeName, out DeviceComponentType deviceComponentType, out string catalogName, out string partNumber)
        {
            // Initialize output values.
            deviceComponentType = DeviceComponentType.Unknown;
            catalogName = string.Empty;
            partNumber = string.Empty;

            // Get the device component settings.
            try
            {
                // A new instance loads fresh clones on every call, so each lookup rebuilds the
                // whole catalog list.
                DeviceSettingsVM viewModel = new DeviceSettingsVM();

                // Look through the catalogs in the settings for one that contains a component that matches the type name.
                foreach (DeviceComponentCatalog catalog in viewModel.Catalogs)
                {
                    foreach (DeviceComponentSheet sheet in catalog.Sheets)
                    {
                        // typeName is compared with the bare component name, not the joined
                        // Sheet_Catalog_Component form.
                        DeviceComponent component = sheet.Components.FirstOrDefault(x => x.Name.Equals(typeName));
                        if (component != null)
                        {
                            // Get the output values.
                            deviceComponentType = component.ComponentType;
                            catalogName = catalog.Name;
                            partNumber = component.Name;
                            // break leaves only the sheet loop; the check below ends the catalog
                            // loop, so the first match in catalog then sheet order wins.
                            break;
                        }
                    }

                    // A match always has a non-empty part number unless the component name itself
                    // is empty.
                    if (!string.IsNullOrEmpty(partNumber))
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Retrieve a device component based on a component name.
        /// </summary>
        internal static DeviceComponent GetDeviceComponentFromName(string componentName)
        {
            // Get the catalog name and part number from the name.
            string catalogName;
            string partNumber;
            DeviceComponentType deviceComponentType;
            // With no match the type stays Unknown and both names are empty, so the query below
            // usually returns null.
            GetCatalogNameAndPartNumber(componentName, out deviceComponentType, out catalogName, out partNumber);

            // Find the component based on the catalog name and part number.
            return DeviceComponentCatalogManager.Instance.GetAllComponentsWithOverridesAppliedOfType(deviceComponentType)
                .FirstOrDefault(c => c.Sheet.Catalog.Name.Equals(catalogName) && c.Name.Equals(partNumber));
        }

        #endregion

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        public void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null && !string.IsNullOrEmpty(propertyName))
            {
                PropertyChanged.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion
    }
}
