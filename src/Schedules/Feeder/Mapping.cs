/*
 * Holds one bindable link between a named model property and a worksheet column header, plus an
 * optional parameter name and a flag for setting that parameter's value. Setters raise
 * PropertyChanged only on real changes and also announce the derived flags that depend on them, so
 * a bound view refreshes HasTarget, IsValid and the enable flags together. Clearing the target
 * cascades: ParameterName is emptied, which in turn switches SetParameterValue off. The derived
 * flags are marked JsonIgnore, so only the stored settings are serialized.
 */
namespace Calrerel.Stratus.Works.Revit.Schedules.Feeder
{
    using System.ComponentModel;
    using System.Linq;

    using Newtonsoft.Json;

    public class Mapping : INotifyPropertyChanged
    {
        /// <summary>
        /// Properties listed here can never be given a parameter name;
        /// IsParameterNameMappingAllowed compares MappingProperty against them by exact match.
        /// </summary>
        private static readonly string[] forbiddenParameterMappings = new string[] { "CarrierSizeColumn", "WireDatabaseColumn" };

        private string mappingDescription;
        private string mappingLabel;
        private string mappingProperty;
        private ColumnHeader target;
        private bool isRequired;
        private string parameterName;
        private bool setParameterValue;

        public string MappingDescription
        {
            get
            {
                return mappingDescription;
            }

            set
            {
                if (mappingDescription != value)
                {
                    mappingDescription = value;
                    OnPropertyChanged(nameof(MappingDescription));
                }
            }
        }

        public string MappingLabel
        {
            get
            {
                return mappingLabel;
            }

            set
            {
                if (mappingLabel != value)
                {
                    mappingLabel = value;
                    OnPropertyChanged(nameof(MappingLabel));
                }
            }
        }

        public string MappingProperty
        {
            get
            {
                return mappingProperty;
            }

            set
            {
                if (mappingProperty != value)
                {
                    mappingProperty = value;
                    OnPropertyChanged(nameof(MappingProperty));
                }
            }
        }

        public ColumnHeader Target
        {
            get
            {
                return target;
            }

            set
            {
                if (this.target != value)
                {
                    this.target = value;

                    // A target without header text counts as no target, so its parameter settings
                    // are dropped. The ParameterName setter runs first and raises its own change
                    // events before the ones below.
                    if(value == null || string.IsNullOrEmpty(value.HeaderText))
                    {
                        ParameterName = string.Empty;
                        SetParameterValue = false;
                    }

                    OnPropertyChanged(nameof(Target));
                    OnPropertyChanged(nameof(HasTarget));
                    OnPropertyChanged(nameof(IsValid));
                    OnPropertyChanged(nameof(IsParameterNameEnabled));
                    OnPropertyChanged(nameof(IsSetParameterValueEnabled));
                }
            }
        }

        [JsonIgnore]
        public bool HasTarget
        {
            get
            {
                return target != null && !string.IsNullOrEmpty(target.HeaderText);
            }
        }

        [JsonIgnore]
        public bool IsValid
        {
            get
            {
                // An optional mapping is always valid; a required one needs a target with header
                // text, the same test as HasTarget.
                return !isRequired || (isRequired && target != null && !string.IsNullOrEmpty(target.HeaderText));
            }
        }

        public bool IsRequired
        {
            get
            {
                return isRequired;
            }

            set
            {
                if (isRequired != value)
                {
                    isRequired = value;
                    OnPropertyChanged(nameof(IsRequired));
                    OnPropertyChanged(nameof(IsValid));
                }
            }
        }

        public string ParameterName
        {
            get
            {
                return parameterName;
            }

            set
            {
                if (parameterName != value)
                {
                    parameterName = value;

                    // An empty name cannot carry a value, so the flag is switched off here as
                    // well.
                    if(string.IsNullOrEmpty(value))
                    {
                        SetParameterValue = false;
                    }

                    OnPropertyChanged(nameof(ParameterName));
                    OnPropertyChanged(nameof(IsSetParameterValueEnabled));
                }
            }
        }

        [JsonIgnore]
        public bool IsParameterNameMappingAllowed
        {
            get
            {
                return !forbiddenParameterMappings.Contains(this.mappingProperty);
            }
        }

        [JsonIgnore]
        public bool IsParameterNameEnabled
        {
            get
            {
                return IsParameterNameMappingAllowed && target != null && !string.IsNullOrEmpty(target.HeaderText);
            }
        }

        public bool SetParameterValue
        {
            get
            {
                return setParameterValue;
            }

            set
            {
                if (setParameterValue != value)
                {
                    setParameterValue = value;
                    OnPropertyChanged(nameof(SetParameterValue));
                }
            }
        }

        [JsonIgnore]
        public bool IsSetParameterValueEnabled
        {
            get
            {
                // Needs an enabled parameter name that is also non-empty; e.g. a CarrierSizeColumn
                // mapping with a target stays false whatever its name.
                return IsParameterNameEnabled && !string.IsNullOrEmpty(this.parameterName);
            }
        }

        /// <summary>
        /// Fields are assigned directly, so construction raises no change events.
        /// </summary>
        public Mapping(string mappingProperty, string mappingLabel, string mappingDescription, bool isRequired)
        {
            this.mappingProperty = mappingProperty;
            this.mappingLabel = mappingLabel;
            this.mappingDescription = mappingDescription;
            this.target = null;
            this.isRequired = isRequired;
            this.parameterName = null;
            this.setParameterValue = false;
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(string propertyName)
        {
            // Skips raising the event when nobody is subscribed or the name is empty.
            if (this.PropertyChanged != null && !string.IsNullOrEmpty(propertyName))
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public Mapping Clone()
        {
            // Copies fields directly, so no events fire. The clone shares the same ColumnHeader
            // instance, and PropertyChanged subscribers are not carried over.
            return new Mapping(this.MappingProperty, this.MappingLabel, this.MappingDescription, this.IsRequired)
            {
                target = this.target,
                parameterName = this.parameterName,
                setParameterValue = this.setParameterValue,
            };
        }
    }
}
