/*
 * Holds one report entry: an optional border colour string, null by default, and a named parameter
 * dictionary that starts empty so callers can add values directly.
 */
using Calrerel.Stratus.Works.Revit.Logging;
using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.Reporting
{
    public class ReportItem
    {
        public string BorderRgbColor { get; set; }
        public Dictionary<string, object> Parameters { get; set; }

        public ReportItem()
        {
            this.BorderRgbColor = null;
            this.Parameters = new Dictionary<string, object>();
        }
    }
}
