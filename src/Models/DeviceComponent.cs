/*
 * Models one component in a sheet of a device catalog, with cost, labor, description, family, a
 * free-form property map and nested child components. Each component holds a back reference to its
 * sheet that JSON skips, so the owner must set it after loading or cloning. FamilyTypeName and the
 * guard in Enabled both depend on that reference.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Calrerel.Stratus.Works.Revit.Enums;
using Newtonsoft.Json;

namespace Calrerel.Stratus.Works.Revit.Models
{
  public class DeviceComponent : INotifyPropertyChanged
  {
    [JsonIgnore]
    public DeviceComponentSheet Sheet { get; set; }

    public ObservableCollection<DeviceComponent> Components { get; private set; }

    private bool _Enabled;
    public bool Enabled
    {
      get
      {
        return _Enabled;
      }
      set
      {
        // On a read-only sheet a component cannot be switched off while it is the only enabled
        // one: the flag starts true and is cleared as soon as another enabled component is found.
        if (!value && Sheet != null && Sheet.IsReadOnly)
        {
          bool atLeastOneEnabled = true;
          foreach (DeviceComponent component in Sheet.Components)
          {
            if (component != this)
            {
              if (component.Enabled)
              {
                atLeastOneEnabled = false;
                break;
              }
            }
          }

          if (atLeastOneEnabled)
          {
            // The old value is kept, but the notification is still raised so a bound control shows
            // the unchanged state, and the sheet is told the change was cancelled.
            OnPropertyChanged("Enabled");
            Sheet.OnSetComponentDisabledCancelled();
            return;
          }
        }

        _Enabled = value;
        OnPropertyChanged("Enabled");
      }
    }

    public string Name { get; set; }

    public double Cost { get; set; }

    public double ShopLabor { get; set; }

    public double FieldLabor { get; set; }

    public string Description { get; set; }

    [JsonIgnore]
    public string FamilyTypeName
    {
      get
      {
        // Empty unless sheet, catalog name, component name and a known type are all present; for
        // type T, catalog C and name N the result is "T - C - N".
        if (Sheet != null && Sheet.Catalog != null && !string.IsNullOrEmpty(Sheet.Catalog.Name) && !string.IsNullOrEmpty(Name) && this.ComponentType != DeviceComponentType.Unknown)
        {
          return this.ComponentType.ToString() + " - " + Sheet.Catalog.Name + " - " + Name;
        }

        return "";
      }
    }

    [JsonProperty]
    public Dictionary<string, string> Properties { get; set; }

    public DeviceComponent()
    {
      Properties = new Dictionary<string, string>();
    }

    /// <summary>
    /// Adds the entry or overwrites an existing one; a null or empty name is ignored.
    /// </summary>
    internal void SetRawPropertyValue(string propertyName, string propertyValue)
    {
      if (!string.IsNullOrEmpty(propertyName))
      {
        if (this.Properties.ContainsKey(propertyName))
        {
          this.Properties[propertyName] = propertyValue;
        }
        else
        {
          this.Properties.Add(propertyName, propertyValue);
        }
      }
    }

    public string Family { get; set; }

    public DeviceComponent GetHangerComponentNamed(string name)
    {
      return this.Components.FirstOrDefault(x => x.Name == name);
    }

    public DeviceComponentType ComponentType { get; set; }

    public event PropertyChangedEventHandler PropertyChanged;

    private void OnPropertyChanged(string propertyName)
    {
      if (PropertyChanged != null)
        PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
    }

  }
}
