/*
 * Holds a named settings profile with an id, state flags and its GlobalSettings; only assigning a
 * different GlobalSettings raises NotifyPropertyChanged, and the other properties raise no
 * notification.
 */
using System;

namespace Calrerel.Stratus.Works.Revit.Models
{
    [Serializable]
    public class SettingsProfile : ModelBase
    {
        #region Global Settings
        private GlobalSettings globalSettings;

        public Guid Id { get; set; }

        public string Name { get; set; }

        public bool IsInActive { get; set; }

        public bool IsDefault { get; set; }

        public bool IsSelected { get; set; }

        public GlobalSettings GlobalSettings
        {
            get
            {
                return globalSettings;
            }
            set
            {
                if (value != globalSettings)
                {
                    globalSettings = value;
                    NotifyPropertyChanged("GlobalSettings");
                }
            }
        }
        #endregion

    }
}
