using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Models;

namespace Calrerel.Stratus.Works.Revit.Utility
{
    /// <summary>
    /// Holds the device component catalogs, loaded once from the embedded catalog workbooks on
    /// first use. A catalog whose workbook is absent stays empty.
    /// </summary>
    internal class DeviceComponentCatalogManager
    {
        private static DeviceComponentCatalogManager _Instance;

        public static DeviceComponentCatalogManager Instance
        {
            get
            {
                if (_Instance == null)
                {
                    _Instance = new DeviceComponentCatalogManager();
                }

                return _Instance;
            }
        }

        public ObservableCollection<DeviceComponentCatalog> DeviceComponentCatalogs { get; private set; }

        private DeviceComponentCatalogManager()
        {
            DeviceComponentCatalogs = new ObservableCollection<DeviceComponentCatalog>();
            DeviceComponentCatalog catalog = new DeviceComponentCatalog() { Name = "Generic", Enabled = true, IsReadOnly = true };
            catalog.LoadFromResources();
            DeviceComponentCatalogs.Add(catalog);
        }

        /// <summary>
        /// Every component of the type in all catalogs. No overrides are stored apart from the
        /// catalogs, so the components are returned as loaded.
        /// </summary>
        public IEnumerable<DeviceComponent> GetAllComponentsWithOverridesAppliedOfType(DeviceComponentType deviceComponentType)
        {
            return DeviceComponentCatalogs
                .SelectMany(catalog => catalog.Sheets)
                .Where(sheet => sheet.ComponentType == deviceComponentType)
                .SelectMany(sheet => sheet.Components);
        }
    }
}
