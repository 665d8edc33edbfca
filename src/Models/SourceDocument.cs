/*
 * Describes a source document by name and last saved time, with the Excel import configuration
 * used for it.
 */
using Calrerel.Stratus.Works.Revit.Schedules.Feeder;
using System;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class SourceDocument
    {
        public string Name { get; set; }

        public DateTime LastSavedDateTime { get; set; }

        public ExcelImportConfiguration Configuration { get; set; }
    }
}
