/*
 * Maps a document title to a setup file path and records when the entry was last written.
 */
using Newtonsoft.Json;
using System;

namespace Calrerel.Stratus.Works.Revit.DocumentManager.Mappings
{
    public class SetupFileMapping
    {
        public string FileName { get; set; }
        public string SetupFileLocation { get; set; }

        public DateTime TimeStamp { get; set; }


    }
}
