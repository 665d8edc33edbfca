using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using Calrerel.Stratus.Works.Revit.Data;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Helpers;
using Newtonsoft.Json;

namespace Calrerel.Stratus.Works.Revit.Models
{
  /// <summary>
  /// One worksheet of a catalog: the components of one type. Catalog is excluded from JSON and
  /// relinked by DeviceComponentCatalog.Clone.
  /// </summary>
  public class DeviceComponentSheet
  {
    [JsonIgnore]
    internal DeviceComponentCatalog Catalog { get; set; }

    public string Name { get; set; }

    public bool Enabled { get; set; }

    public bool Visible { get; set; }

    public bool IsReadOnly { get; set; }

    public DeviceComponentType ComponentType { get; set; }

    public ObservableCollection<DeviceComponent> Components { get; private set; }

    /// <summary>
    /// Raised when disabling a component is refused because it is the last enabled one.
    /// </summary>
    public event EventHandler SetComponentDisabledCancelled;

    public DeviceComponentSheet()
    {
      Components = new ObservableCollection<DeviceComponent>();
    }

    /// <summary>
    /// Adds one component per row of this sheet in the catalog's workbook. Every column is kept as
    /// a raw property; "Part Number" gives the name, and "Family", "Description" and "Cost" fill
    /// the properties of the same name. Rows without a part number are skipped. Without a
    /// workbook nothing is added.
    /// </summary>
    public void LoadFromResources()
    {
      EmbeddedResource resource = Catalog?.GetCatalogsResourceXLSX();
      if (resource == null)
        return;

      foreach (IDictionary<string, object> row in ExcelHelper.ExportSheetByName(resource, Name))
      {
        DeviceComponent component = new DeviceComponent() { ComponentType = ComponentType, Enabled = true };
        foreach (KeyValuePair<string, object> cell in row)
        {
          component.SetRawPropertyValue(cell.Key, cell.Value.ToString());
        }

        string value;
        if (!component.Properties.TryGetValue("Part Number", out value) || string.IsNullOrEmpty(value))
          continue;

        component.Name = value;
        if (component.Properties.TryGetValue("Family", out value))
          component.Family = value;
        if (component.Properties.TryGetValue("Description", out value))
          component.Description = value;
        double cost;
        if (component.Properties.TryGetValue("Cost", out value) && double.TryParse(value, NumberStyles.Any, CultureInfo.InvariantCulture, out cost))
          component.Cost = cost;

        component.Sheet = this;
        Components.Add(component);
      }
    }

    public void OnSetComponentDisabledCancelled()
    {
      SetComponentDisabledCancelled?.Invoke(this, EventArgs.Empty);
    }
  }
}
