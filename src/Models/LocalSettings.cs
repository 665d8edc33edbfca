using System.Runtime.CompilerServices;

namespace Calrerel.Stratus.Works.Revit.Models
{
    /// <summary>
    /// Per-user add-in preferences; defaults apply when a stored value is absent.
    /// </summary>
    [System.Serializable()]
    public class LocalSettings
    {
        public bool AlignMultiCouplings { get; set; } = false;
        public bool AutomaticChangeConduitDisplayToFittings { get; set; }
        public bool AutomaticConduitRunCleanup { get; set; }
        public bool AutomaticElectricalSchematicUpdates { get; set; }
        public bool AutomaticSchematicNodeDetection { get; set; } = false;
        public bool AutomaticWirePullCalculations { get; set; }
        public bool AutoNumber { get; set; }
        public bool FixRunAfterChangeType { get; set; } = false;
        public bool IsImperial { get; set; } = true;
        public bool LimitSelection { get; set; } = false;
        public bool LimitSelectionToConduits { get; set; } = false;
        public bool MultiAlignCouplings { get; set; } = false;
        public bool WarnAboutRunIDChange { get; set; } = false;
        public double RoundConduitLengths { get; set; }
        public double RoundLengths { get; set; }
        /// <summary>
        /// Default rounding step is 0.625 as a decimal, so the value is held exactly with no binary
        /// fraction error.
        /// </summary>
        public decimal Rounding { get; set; } = 0.625M;

        /// <summary>
        /// The maximum number of bends allowed for the instances being drawn by this command.
        /// </summary>
        public int MaxBends { get; set; }

        /// <summary>
        /// The maximum total conduit run length on one tap for the instances being drawn by this command.
        /// </summary>
        public double MaxLength { get; set; } = 10.00;

        /// <summary>
        /// The minimum conduit run length on the home run for the instances being drawn by this command.
        /// </summary>
        public double MinLength { get; set; } = 5.00;
        /// <summary>
        /// Null means no default folder has been chosen.
        /// </summary>
        public string? DefaultFolderPath { get; set; } = null;
        /// <summary>
        /// Empty string means no grouping has been selected yet.
        /// </summary>
        public string SelectedGroupBy { get; set; } = string.Empty;
    }
}
