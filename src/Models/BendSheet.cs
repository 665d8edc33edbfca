/*
 * Holds the values for one bend sheet: project and assembly details, conduit data as text, cut and
 * segment lengths, a length error message with its flag, and the bend options. Only
 * ConduitLengthError has a default, an empty string; BendOptions and the other strings start null.
 */
using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class BendSheet
    {
        public string FilePath { get; set; }
        public string ProjectNumber { get; set; }
        public string ProjectName { get; set; }
        public string AssemblyName { get; set; }
        public string PipeIdentification { get; set; }
        public string ConduitType { get; set; }
        public string ConduitSize { get; set; }
        public string Units { get; set; }
        public string CutLength { get; set; }
        public string SegmentBefore { get; set; }
        public string SegmentAfter { get; set; }
        public string ConduitLengthError { get; set; } = string.Empty;
        public List<BendOption> BendOptions { get; set; }
        public string BendProfile { get; set; }
        public bool ConduitLengthException { get; set; }
    }
}
