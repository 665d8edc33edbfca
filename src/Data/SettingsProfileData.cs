/*
 * Holds one JSON string under its own schema; DocumentDataManager reads it from project
 * information as a list of SettingsProfile and then deletes it.
 */
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage.Attributes;
using Calrerel.Stratus.Works.Revit.Helpers.ExtensibleStorage.Interfaces;
using Calrerel.Stratus.Works.Revit.Models;

namespace Calrerel.Stratus.Works.Revit.Data
{
    [Schema(guid: "F74C6BC0-709E-49F0-A6E7-885CC59E0E02", name: "WorksSettingsData", Documentation = "Stratus Works Files Data to be stored.")]
    public class SettingsProfileData : IRevitEntity
    {
        [Field] public string Data { get; set; }
    }
}
