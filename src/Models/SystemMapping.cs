/*
 * Describes how one system and fitting type map to a family, a material and a list of parameter
 * mappings, and reports through INotifyPropertyChanged whether that mapping is complete. IsValid
 * is computed on each read, so views bound to it refresh only when RaiseIsValidNotification is
 * called after the mappings change. Runtime links to a mapping manager and a Revit element are
 * kept out of JSON and serve only to list materials, and Clone copies the mapping through a JSON
 * round trip.
 */
namespace Calrerel.Stratus.Works.Revit.Models
{
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;

    using Autodesk.Revit.DB;

    using Calrerel.Stratus.Works.Revit.Enums;
    using Calrerel.Stratus.Works.Revit.Interfaces;

    using Newtonsoft.Json;

    public class SystemMapping : INotifyPropertyChanged
    {
        public SystemType System { get; set; }
        public FittingType Fitting { get; set; }
        public string Family { get; set; }
        public string Material { get; set; }
        public List<ParameterMapping> ParameterMappings { get; private set; }
        public bool IsValid
        {
            get
            {
                if (this.System == SystemType.Conduit && this.Fitting == FittingType.Straight)
                {
                    // Straight conduit may leave the Conduit Length field unmapped; every other
                    // mapping needs a non-empty Parameter, and an empty list counts as valid.
                    return !this.ParameterMappings.Where(x => !x.Field.Equals("Conduit Length"))
                        .Any(m => string.IsNullOrEmpty(m.Parameter));
                }
                else { return !this.ParameterMappings.Any(m => string.IsNullOrEmpty(m.Parameter)); }
            }
        }
        public void RaiseIsValidNotification()
        {
            this.OnPropertyChanged("IsValid");
        }

        [JsonIgnore] public ISystemMappingManager SystemMappingManager { get; set; }
        [JsonIgnore] public Element Element { get; set; }
        [JsonIgnore]
        public List<string> Materials
        {
            get
            {
                // The object cast makes this a plain reference check; without a manager or element
                // the list is empty, and a new list is built on every read.
                if (this.SystemMappingManager != null && (object)this.Element != null)
                {
                    return this.SystemMappingManager.GetMaterialSpecificationNamesForType(this.System, this.Family,
                        this.Element);
                }
                return new List<string>();
            }
        }

        public SystemMapping()
        {
            this.ParameterMappings = new List<ParameterMapping>();
        }

        public SystemMapping Clone()
        {
            // JsonIgnore members are not written, so the clone has no manager or element;
            // TypeNameHandling.Auto records type names where they differ from the declared type so
            // those objects come back as the same type.
            string s = JsonConvert.SerializeObject(this, new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                TypeNameHandling = TypeNameHandling.Auto
            });
            return JsonConvert.DeserializeObject<SystemMapping>(s, new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                TypeNameHandling = TypeNameHandling.Auto
            });
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // Empty property names are ignored rather than raised.
            if (this.PropertyChanged != null && !string.IsNullOrEmpty(propertyName))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
