/*
 * Wraps a single SettingsData instance in a serializable holder; the constructor just stores the
 * reference it is given.
 */
using System;

namespace Calrerel.Stratus.Works.Revit.Data.DTO
{
    [Serializable]
    public class SettingsDataDto
    {
        public SettingsDataDto(SettingsData settingsData)
        {
            this.SettingsData = settingsData;
        }

        public SettingsData SettingsData { get; set; }
    }
}
