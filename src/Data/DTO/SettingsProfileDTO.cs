/*
 * Serializable holder for a list of settings profiles; the constructor sets only
 * SettingsProfileCollection, so SettingsProfileDataCollection stays null until a caller assigns
 * it.
 */
using Calrerel.Stratus.Works.Revit.Models;
using System;
using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.Data.DTO
{
    [Serializable]
    public class SettingsProfileDTO
    {
        public SettingsProfileDTO(List<SettingsProfile> settingsProfileCollection)
        {
            SettingsProfileCollection = settingsProfileCollection;
        }

        public List<SettingsProfile> SettingsProfileCollection { get; set; }
        public List<SettingsProfileData> SettingsProfileDataCollection { get; set; }
    }
}
