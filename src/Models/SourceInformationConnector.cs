/*
 * Holds the data for one feeder run on an equipment connector, taken either from a schedule record
 * or from the model, and turns it into wire, ground and circuit lengths. The record constructor
 * copies the record's fields, then resolves up to four wire groups through WireDatabase into
 * Wires. It adds them in a fixed order that GroundWireIndex and the length methods rely on to tell
 * the ground from the conductors. Each length multiplies the run length plus the owner's makeup
 * length by a quantity. A model-sourced entry whose own quantity is zero borrows it from the
 * owner's schedule entry with the same RunID. StatusForTooltip looks for the same RunID in the
 * owner's opposite list, and with no EquipmentConnector owner every length is zero.
 */
namespace Calrerel.Stratus.Works.Revit.Models
{
    using System.Collections.Generic;
    using System.Linq;

    using Calrerel.Stratus.Works.Revit.Base;
    using Calrerel.Stratus.Works.Revit.Enums;

    public class SourceInformationConnector : SourceInformationBase
    {
        public string RunID { get; set; }
        public double TotalLength { get; set; }
        public double MaximumPullLength { get; set; }
        public double TotalBendAngle { get; set; }
        public double MaximumBendAngle { get; set; }
        public string FromName { get; set; }
        public string FromLocation { get; set; }
        public string ToName { get; set; }
        public string ToLocation { get; set; }
        public string EquipmentSizeLabel { get; set; }
        public string PanelType { get; set; }
        public string Voltage { get; set; }
        public string PanelAicRating { get; set; }
        public string PanelFeedLocation { get; set; }
        public string FeederTag { get; set; }
        public int FeederSets { get; set; }
        public Schedules.Feeder.CarrierType CarrierType { get; set; }
        public double CarrierSize { get; set; }
        public string CarrierTypeString { get; set; }
        public string WireDatabaseLabel { get; set; }
        public int WireQuantity { get; set; }
        public string WireSizeLabel { get; set; }
        public string WireType { get; set; }
        public string WireInsulation { get; set; }
        public int PhaseWireQuantity { get; set; }
        public string PhaseWireSizeLabel { get; set; }
        public string PhaseWireType { get; set; }
        public string PhaseWireInsulation { get; set; }
        public int NeutralWireQuantity { get; set; }
        public string NeutralWireSizeLabel { get; set; }
        public string NeutralWireType { get; set; }
        public string NeutralWireInsulation { get; set; }
        public int GroundQuantity { get; set; }
        public string GroundSizeLabel { get; set; }
        public string GroundType { get; set; }
        public string GroundInsulation { get; set; }
        public string InstallationType { get; set; }
        public string Custom1 { get; set; }
        public string Custom2 { get; set; }
        public string Custom3 { get; set; }
        public string Custom4 { get; set; }
        public string Custom5 { get; set; }
        public string Custom6 { get; set; }
        public string Custom7 { get; set; }
        public string Custom8 { get; set; }
        public string Custom9 { get; set; }
        /// <summary>
        /// The setter is private, so outside code can change the list's contents but not replace
        /// it; the length methods read quantities from these entries rather than from the quantity
        /// properties above.
        /// </summary>
        public List<SourceInformationConnectorWire> Wires { get; private set; }

        /// <summary>
        /// Index of the ground in Wires, or -1. It is found from the stored wires, so it still holds
        /// after the project is loaded again.
        /// </summary>
        private int GroundWireIndex
        {
            get
            {
                // Example: Wires = [general, ground, phase] with the general spec matching
                // Wires[0] gives i = 1, and Wires[1] matching the ground spec returns 1; with no
                // general match, Wires = [ground, phase] gives i = 0 and returns 0.
                int i = this.Wires.Count > 0 && IsWireOf(this.Wires[0], this.WireType, this.WireSizeLabel, this.WireInsulation) ? 1 : 0;
                // Returns -1 when Wires is empty, when the ground spec is blank, or when the entry
                // at i is some other wire, so callers treat -1 as no ground to exclude.
                return i < this.Wires.Count && IsWireOf(this.Wires[i], this.GroundType, this.GroundSizeLabel, this.GroundInsulation) ? i : -1;
            }
        }

        /// <summary>
        /// The match WireDatabase.GetRecordByWireData made when the wire was added.
        /// </summary>
        private static bool IsWireOf(SourceInformationConnectorWire wire, string material, string gauge, string insulation)
        {
            // A blank material, gauge or insulation on the spec side never matches; both sides are
            // trimmed before comparing, and a null wire field never equals a spec value.
            return !string.IsNullOrEmpty(material) && !string.IsNullOrEmpty(gauge) && !string.IsNullOrEmpty(insulation)
                && wire.Material?.Trim() == material.Trim() && wire.Gauge?.Trim() == gauge.Trim() && wire.Insulation?.Trim() == insulation.Trim();
        }

        public SourceInformationConnector() : this(null)
        {
        }

        /// <summary>
        /// Leaves all four quantities at zero and Wires empty, so TotalWireLength falls through to
        /// its quantity fallback and TotalGroundLength to GroundQuantity.
        /// </summary>
        public SourceInformationConnector(EquipmentConnector owner)
        {
            this.Owner = owner;
            this.WireQuantity = 0; this.PhaseWireQuantity = 0; this.NeutralWireQuantity = 0; this.GroundQuantity = 0;
            this.Wires = new List<SourceInformationConnectorWire>();
        }

        /// <summary>
        /// Builds a schedule-sourced entry: the owner and the from and to names come from the
        /// caller, and every other field comes from the record.
        /// </summary>
        public SourceInformationConnector(EquipmentConnector owner, Schedules.Feeder.Record r, string fromName, string toName)
        {
            this.Owner = owner;
            this.RunID = r.RunID;
            this.FromName = fromName;
            this.FromLocation = r.OriginLocation;
            this.ToName = toName;
            this.ToLocation = r.DestinationLocation;
            this.EquipmentSizeLabel = r.EquipmentSizeLabel;
            this.PanelAicRating = r.PanelAicRating;
            this.PanelFeedLocation = r.PanelFeedLocation;
            this.PanelType = r.PanelType;
            this.Voltage = r.Voltage;
            this.CarrierSize = r.CarrierSize;
            this.CarrierType = r.CarrierType;
            this.CarrierTypeString = r.CarrierTypeString;
            this.FeederSets = r.FeederSets;
            this.FeederTag = r.FeederTag;
            this.WireDatabaseLabel = r.WireDatabaseLabel;
            this.WireQuantity = r.WireQuantity;
            // Spec strings are coalesced to empty so the database lookups and IsWireOf never see
            // null; quantities and the other text fields are copied as they are.
            this.WireSizeLabel = r.WireSizeLabel ?? string.Empty;
            this.WireType = r.WireType ?? string.Empty;
            this.WireInsulation = r.WireInsulation ?? string.Empty;
            this.PhaseWireQuantity = r.PhaseWireQuantity;
            this.PhaseWireSizeLabel = r.PhaseWireSizeLabel ?? string.Empty;
            this.PhaseWireType = r.PhaseWireType ?? string.Empty;
            this.PhaseWireInsulation = r.PhaseWireInsulation ?? string.Empty;
            this.NeutralWireQuantity = r.NeutralWireQuantity;
            this.NeutralWireSizeLabel = r.NeutralWireSizeLabel ?? string.Empty;
            this.NeutralWireType = r.NeutralWireType ?? string.Empty;
            this.NeutralWireInsulation = r.NeutralWireInsulation ?? string.Empty;
            this.GroundQuantity = r.GroundQuantity;
            this.GroundSizeLabel = r.GroundSizeLabel ?? string.Empty;
            this.GroundType = r.GroundType ?? string.Empty;
            this.GroundInsulation = r.GroundInsulation ?? string.Empty;
            this.InstallationType = r.InstallationType;
            this.Custom1 = r.Custom1;
            this.Custom2 = r.Custom2;
            this.Custom3 = r.Custom3;
            this.Custom4 = r.Custom4;
            this.Custom5 = r.Custom5;
            this.Custom6 = r.Custom6;
            this.Custom7 = r.Custom7;
            this.Custom8 = r.Custom8;
            this.Custom9 = r.Custom9;
            // Marks the entry as schedule-sourced, so StatusForTooltip searches the owner's Revit
            // list and the length methods skip the RunID fallback that only model-sourced entries
            // use.
            this.SourceType = SourceType.Excel;
            this.SourceDocumentIndex = r.SourceDocumentIndex;
            // For a schedule entry, UniqueIds holds only the record's index.
            this.UniqueIds = new List<string>() { r.RecordIndex };
            this.Wires = new List<SourceInformationConnectorWire>();
            // Wires are added in the order general, ground, phase, neutral, and a group is skipped
            // when the database has no match. The two-wire branches in the totals below take
            // index 0 as the general wire and index 1 as the ground, unless the ground came first.
            var wire = WireDatabase.GetRecordByWireData(this.WireDatabaseLabel, this.WireType, this.WireSizeLabel,
                this.WireInsulation);
            // Each resolved wire carries its own group's quantity from the record, and reel
            // tension starts at zero.
            if (wire != null) { this.Wires.Add(new SourceInformationConnectorWire(wire, this.WireQuantity, 0.0)); }
            var ground = WireDatabase.GetRecordByWireData(this.WireDatabaseLabel, this.GroundType, this.GroundSizeLabel,
                this.GroundInsulation);
            if (ground != null) { this.Wires.Add(new SourceInformationConnectorWire(ground, this.GroundQuantity, 0.0)); }
            var phase = WireDatabase.GetRecordByWireData(this.WireDatabaseLabel, this.PhaseWireType,
                this.PhaseWireSizeLabel, this.PhaseWireInsulation);
            if (phase != null) { this.Wires.Add(new SourceInformationConnectorWire(phase, this.PhaseWireQuantity, 0.0)); }
            var neutral = WireDatabase.GetRecordByWireData(this.WireDatabaseLabel, this.NeutralWireType,
                this.NeutralWireSizeLabel, this.NeutralWireInsulation);
            if (neutral != null) { this.Wires.Add(new SourceInformationConnectorWire(neutral, this.NeutralWireQuantity, 0.0)); }
        }

        /// <summary>
        /// Total conductor length over all wire groups except the ground, or a single run when
        /// bForOneWireOnly is set.
        /// </summary>
        public double TotalWireLength(bool bForOneWireOnly = false)
        {
            double total = 0.0;
            var owner = this.Owner as EquipmentConnector;
            if (owner != null)
            {
                // The makeup length is looked up with the names the owner hands back from
                // validation, not with FromName and ToName as stored.
                owner.ValidateSicFromAndToNames(this, out string fromName, out string toName);
                double makeup = owner.GetTotalWireMakeupLength(fromName, toName);
                // GroundWireIndex recomputes from Wires on each access, so it is read once here
                // and reused by the branches below.
                int groundIndex = this.GroundWireIndex;
                // One run is run length plus makeup with no quantity, e.g. 100 and 10 give 110.
                // With exactly two wires and the ground not first, only Wires[0] counts: [general
                // x4, ground x1] gives 110 * 4 = 440. A two-wire list starting with the ground
                // goes to the loop below instead.
                if (bForOneWireOnly) { total = this.TotalLength + makeup; }
                else if (this.Wires.Count == 2 && groundIndex != 0) { total += (this.TotalLength + makeup) * this.Wires[0].Quantity; }
                else if (this.Wires.Count > 0)
                {
                    // Sums every wire but the ground; with index -1 nothing is excluded. Example:
                    // run 110 and Wires [general x3, ground x1, phase x2] give 110 * 3 + 110 * 2 =
                    // 550.
                    foreach (var wire in this.Wires.Where((w, i) => i != groundIndex)) { total += (this.TotalLength + makeup) * wire.Quantity; }
                }
                else
                {
                    // With no resolved wires, a model-sourced entry borrows the wire quantity from
                    // the schedule entry with the same RunID when its own is zero.
                    SourceInformationConnector sic = null;
                    if (this.SourceType == SourceType.Revit)
                    {
                        sic = owner.ExcelSourceInformation.FirstOrDefault(x => (x as SourceInformationConnector)?.RunID == this.RunID) as SourceInformationConnector;
                    }
                    int qty = this.WireQuantity;
                    // The schedule quantity only replaces a zero, and only when it is positive.
                    if (qty == 0 && sic != null && sic.WireQuantity > 0) { qty = sic.WireQuantity; }
                    // Quantity never drops below 1 here, so a run with no wire data still counts
                    // as one conductor: a run of 110 with no quantity anywhere gives 110.
                    if (qty == 0) { qty = 1; }
                    total = (this.TotalLength + makeup) * qty;
                }
            }
            return total;
        }

        /// <summary>
        /// Ground length. With two wires it uses the ground wire's quantity; otherwise it uses
        /// GroundQuantity, falling back to the schedule quantity, and unlike wire length it may
        /// stay zero.
        /// </summary>
        public double TotalGroundLength()
        {
            double total = 0.0;
            var owner = this.Owner as EquipmentConnector;
            if (owner != null)
            {
                owner.ValidateSicFromAndToNames(this, out string fromName, out string toName);
                double makeup = owner.GetTotalWireMakeupLength(fromName, toName);
                switch (this.Wires.Count)
                {
                    case 2:
                        // A GroundWireIndex of 0 means the ground sits first; for 1 or -1 index 1
                        // is used. Example: [general x4, ground x2] with a run of 110 gives 220.
                        total += (this.TotalLength + makeup) * this.Wires[this.GroundWireIndex == 0 ? 0 : 1].Quantity;
                        break;
                    default:
                        SourceInformationConnector sic = null;
                        if (this.SourceType == SourceType.Revit)
                        {
                            sic = owner.ExcelSourceInformation.FirstOrDefault(x => (x as SourceInformationConnector)?.RunID == this.RunID) as SourceInformationConnector;
                        }
                        // Any wire count other than two, including none or three, ignores Wires
                        // and uses GroundQuantity.
                        int qty = this.GroundQuantity;
                        if (qty == 0 && sic != null && sic.GroundQuantity > 0) { qty = sic.GroundQuantity; }
                        total = (this.TotalLength + makeup) * qty;
                        break;
                }
            }
            return total;
        }

        /// <summary>
        /// Single run length plus makeup with no quantity, the same value TotalWireLength(true)
        /// returns.
        /// </summary>
        public double TotalCircuitLength()
        {
            double total = 0.0;
            var owner = this.Owner as EquipmentConnector;
            if (owner != null)
            {
                owner.ValidateSicFromAndToNames(this, out string fromName, out string toName);
                double makeup = owner.GetTotalWireMakeupLength(fromName, toName);
                total = this.TotalLength + makeup;
            }
            return total;
        }

        /// <summary>
        /// Null when the owner isn't an EquipmentConnector.
        /// </summary>
        public string Status => (this.Owner as EquipmentConnector)?.Status;

        public string StatusForTooltip
        {
            get
            {
                var value = "";
                if ((this.Owner as EquipmentConnector) is EquipmentConnector ec)
                {
                    // Each source looks for its counterpart in the other list by RunID; any other
                    // SourceType, or a missing owner, leaves the empty string.
                    switch (this.SourceType)
                    {
                        case SourceType.Revit:
                            value = ec.ExcelSourceInformation
                                .FirstOrDefault(x => (x as SourceInformationConnector).RunID == this.RunID) is
                                SourceInformationConnector
                                ? "Found"
                                : "Not in Excel";
                            break;
                        case SourceType.Excel:
                            value = ec.RevitSourceInformation
                                .FirstOrDefault(x => (x as SourceInformationConnector).RunID == this.RunID) is
                                SourceInformationConnector
                                ? "Found"
                                : "Not in Revit";
                            break;
                    }
                }
                return value;
            }
        }
    }
}
