/*
 * Records which product version of help content has been extracted, as a JSON object with one
 * Version property. A new instance is stamped with the executing assembly's product version.
 * Serializing a fresh instance therefore stores the current version, and deserializing a stored
 * string returns the version written then, for comparison with CurrentVersion().
 */
using System;
using Newtonsoft.Json;

namespace Calrerel.Stratus.Works.Revit.Help
{
    class HelpExtracted
    {
        public string Version { get; set; }

        public HelpExtracted()         // just so it works for the serializer
        {
            Version = HelpExtracted.CurrentVersion();
        }

        public static string CurrentVersion()
        {
            string sVersion = "0.0.0.0";
            try
            {
                sVersion = System.Diagnostics.FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductVersion;
            }
            catch (Exception)
            {
                sVersion = "0.0.0.0";
            }
            return sVersion;
        }

        public static HelpExtracted CreateFromJsonString(string sJson)
        {
            JsonSerializerSettings sSettings = new JsonSerializerSettings()
            {
                TypeNameHandling = TypeNameHandling.Auto
            };
            // The serializer runs the parameterless constructor first, so JSON that lacks a
            // Version property reads back as the current version.
            HelpExtracted helpExtracted = JsonConvert.DeserializeObject<HelpExtracted>(sJson, sSettings);
            return helpExtracted;
        }

        public string GetJson(bool useIndentFormatting = false)
        {
            JsonSerializerSettings sSettings = new JsonSerializerSettings()
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                TypeNameHandling = TypeNameHandling.Auto                    // we use this to know which concrete type to deserialize
            };
            // The default is compact single-line JSON.
            var formatting = useIndentFormatting ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None;
            string json = JsonConvert.SerializeObject(this, formatting, sSettings);
            return json;
        }
    }
}
