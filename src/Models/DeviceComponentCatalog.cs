/*
 * Represents a named catalog of device component sheets loaded from embedded Excel resources, with
 * enabled and read-only flags. LoadFromResources reads the worksheet names of the catalog workbook
 * and creates one enabled, visible sheet per name, parsing the name as its DeviceComponentType. It
 * then asks each sheet to load its own rows. Clone makes a deep copy through a JSON round trip and
 * then reconnects the sheet and component back references.
 */
using System;
using Calrerel.Stratus.Works.Revit.Data;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Helpers;
using System.Collections;
using Newtonsoft.Json;
using Calrerel.Stratus.Works.Revit.Application;

namespace Calrerel.Stratus.Works.Revit.Models
{
  internal class DeviceComponentCatalog
  {
    public string Name { get; set; }

    private bool _Enabled;
    public bool Enabled
    {
      get
      {
        return _Enabled;
      }
      set
      {
        if (_Enabled != value)
        {
          _Enabled = value;
          OnPropertyChanged("Enabled");
        }
      }
    }

    /// <summary>
    /// The round trip yields independent sheets and components; DeviceComponent.Sheet is skipped by
    /// JSON, so the loops below point every copied sheet at the copy catalog and every copied
    /// component at its copied sheet.
    /// </summary>
    public DeviceComponentCatalog Clone()
    {
      string serializedString = JsonConvert.SerializeObject(this, new JsonSerializerSettings()
      {
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        TypeNameHandling = TypeNameHandling.Auto
      });

      DeviceComponentCatalog deviceComponentCatalog = JsonConvert.DeserializeObject<DeviceComponentCatalog>(serializedString, new JsonSerializerSettings()
      {
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        TypeNameHandling = TypeNameHandling.Auto
      });

      foreach (DeviceComponentSheet deviceComponentSheet in deviceComponentCatalog.Sheets)
      {
        deviceComponentSheet.Catalog = deviceComponentCatalog;
        foreach (DeviceComponent deviceComponent in deviceComponentSheet.Components)
        {
          deviceComponent.Sheet = deviceComponentSheet;
        }
      }

      return deviceComponentCatalog;
    }


    public ObservableCollection<DeviceComponentSheet> Sheets { get; private set; }

    public bool IsReadOnly { get; set; }

    public DeviceComponentCatalog()
    {
      Sheets = new ObservableCollection<DeviceComponentSheet>();
    }


    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    public DeviceComponentSheet GetDeviceComponentSheetNamed(string name)
    {
      return Sheets.FirstOrDefault(x => x.Name == name);
    }
    
    /// <summary>
    /// The resource name is built from the catalog name, so a catalog named X maps to
    /// "Calrerel.Electrical.Data.Catalogs.X.xlsx"; the types workbook uses the Types folder
    /// instead.
    /// </summary>
    public EmbeddedResource GetCatalogsResourceXLSX()
    {
      return EmbeddedResource.GetResourceByName("Calrerel.Electrical.Data.Catalogs." + Name + ".xlsx");
    }
    
    public EmbeddedResource GetTypesResourceXLSX()
    {
      return EmbeddedResource.GetResourceByName("Calrerel.Electrical.Data.Types." + Name + ".xlsx");
    }

    public void LoadFromResources()
    {
      // Without a catalog resource no sheets are added and nothing is loaded.
      if (this.GetCatalogsResourceXLSX() != null)
      {
        IEnumerable sheetNames = ExcelHelper.GetWorksheetNames(this.GetCatalogsResourceXLSX());
        foreach (string eachSheetName in sheetNames)
        {
          // A worksheet whose name is not a DeviceComponentType makes Enum.Parse throw; that sheet
          // is logged and skipped while the rest still load.
          try
          {
            // Sheets of the catalog named Generic are read-only, which turns on the
            // last-enabled-component guard in DeviceComponent.Enabled.
            this.Sheets.Add(new DeviceComponentSheet()
            {
              Catalog = this,
              Name = eachSheetName,
              Enabled = true,
              ComponentType = (DeviceComponentType)Enum.Parse(typeof(DeviceComponentType), eachSheetName),
              IsReadOnly = this.Name.Equals("Generic") ? true : false,
              Visible = true
            });
          }
          catch (Exception exception)
          {
            LogManager.Logger.Error(exception, "Error loading sheet from catalog: " + this.Name);
          }
        }

        // Row loading starts only after all sheets exist, and it also runs for any sheets already
        // present before this call.
        foreach (var eachDeviceComponentSheet in this.Sheets)
        {
          eachDeviceComponentSheet.LoadFromResources();
        }
      }
    }

    private void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }
    
  }
}
