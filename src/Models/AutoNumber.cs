/*
 * Holds auto-numbering settings; the text settings default to empty strings and the flags to
 * false.
 */
namespace Calrerel.Stratus.Works.Revit.Models
{
    public class AutoNumber
    {
        public bool AutoNumberRun { get; set; }
        public bool KeepLastUsedNumber { get; set; }
        public string Prefix { get; set; } = string.Empty;
        public string StartingNumber { get; set; } = string.Empty;
        public string TargetParameter { get; set; } = string.Empty;
    }
}
