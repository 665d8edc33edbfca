/*
 * Builds wire length report rows from a project's equipment connectors, then joins rows that
 * continue through junction boxes. Each connector source entry becomes one row per listed wire.
 * Entries without a wire list become a single wire row plus an optional ground row. Junction box
 * names are swapped for element ids and splice flags from the supplied dictionary. Rows of the
 * same connector that match in run and wire properties and meet at an unspliced junction box are
 * merged, summing their lengths and counts.
 */
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Logging;
using Calrerel.Stratus.Works.Revit.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Stratus.Works.Revit.Schedules.Feeder
{
    public class WireLengthReportGenerator
    {
        private ILogger logger;

        public WireLengthReportGenerator(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// Returns rows in connector order. Merging happens only among rows of one equipment
        /// connector, never across connectors. An empty AllEquipmentConnectors gives an empty list.
        /// </summary>
        public IEnumerable<WireLengthReportItem> GenerateItems(Project project, Dictionary<string, JunctionBoxData> junctionBoxElementInfo)
        {
            List<WireLengthReportItem> feederResultItems = new List<WireLengthReportItem>();
            int runCounter = 0;
            foreach (var equipmentConnector in project.AllEquipmentConnectors.Values)
            {
                // The counter is incremented before use, so the first connector is run 1. It is
                // only used as a Run value when an entry without a wire list has a blank RunID.
                runCounter++;
                List<WireLengthReportItem> equipmentConnectorReportItems = new List<WireLengthReportItem>();

                foreach (var feederInfo in equipmentConnector.RevitSourceInformation.OfType<SourceInformationConnector>())
                {
                    // GetTotalWireMakeupLength always receives these names, not the ids
                    // substituted below.
                    equipmentConnector.ValidateSicFromAndToNames(feederInfo, out string fromName, out string toName);
                    string fromId = fromName;
                    string toId = toName;
                    // Ends that are not known junction boxes keep their name and count as spliced,
                    // non-junction ends. That keeps them from ever matching in
                    // WiresAreCompatibleAndConnectedAtJunction.
                    bool fromIsSpliced = true;
                    bool toIsSpliced = true;
                    bool fromIsJbox = false;
                    bool toIsJbox = false;

                    // fix from edge case
                    if (Project.IsJBoxName(fromName) && junctionBoxElementInfo.ContainsKey(fromName))
                    {
                        fromId = junctionBoxElementInfo[fromName].ElementId;
                        fromIsSpliced = junctionBoxElementInfo[fromName].IsSpliced;
                        fromIsJbox = true;
                    }

                    // fix to edge case
                    if (Project.IsJBoxName(toName) && junctionBoxElementInfo.ContainsKey(toName))
                    {
                        toId = junctionBoxElementInfo[toName].ElementId;
                        toIsSpliced = junctionBoxElementInfo[toName].IsSpliced;
                        toIsJbox = true;
                    }

                    // Entries with a wire list produce one row per wire and skip the single-wire
                    // and ground rows below.
                    if (feederInfo.Wires.Count > 0)
                    {
                        int wireCounter = 0;

                        // wires
                        foreach (var wire in feederInfo.Wires)
                        {
                            // Conduit couplings are floor((length - 0.001) / 10): a length of 25
                            // gives 2, and exactly 10 gives 0. WireLength adds the owner's makeup
                            // length for these from/to names, and TotalWireLength multiplies that
                            // by the wire quantity, e.g. (100 + 6) * 3 = 318. Ground is "Yes" only
                            // for the wire at index 1, the second in the list. Run is copied as is
                            // here, with no fallback to the counter.
                            WireLengthReportItem item = new WireLengthReportItem
                            {
                                Run = feederInfo.RunID,
                                Carrier = feederInfo.CarrierType.ToString(),
                                Type = feederInfo.CarrierTypeString,
                                Length = feederInfo.TotalLength,
                                Size = feederInfo.CarrierSize,
                                From = fromId,
                                To = toId,
                                Couplings = feederInfo.CarrierType == CarrierType.Conduit ? Convert.ToInt32(Math.Floor((feederInfo.TotalLength - 0.001) / 10)) : 0,
                                Connectors = equipmentConnector.Owner.GetTotalConnectors(),
                                WireLength = feederInfo.TotalLength + equipmentConnector.Owner.GetTotalWireMakeupLength(fromName, toName),
                                WireMaterial = wire.Material,
                                WireInsulation = wire.Insulation,
                                WireSize = wire.Gauge,
                                WireQuantity = wire.Quantity,
                                WireDatabase = wire.Database,
                                WireType = wire.WireType.ToString(),
                                TotalWireLength = (feederInfo.TotalLength + equipmentConnector.Owner.GetTotalWireMakeupLength(fromName, toName)) * wire.Quantity,
                                Ground = wireCounter == 1 ? "Yes" : "No",
                                Status = equipmentConnector.Status,
                                IsSplicedFrom = fromIsSpliced,
                                IsSplicedTo = toIsSpliced,
                                IsJBoxFrom = fromIsJbox,
                                IsJBoxTo = toIsJbox,
                                JunctionsVisited = string.Empty
                            };
                            equipmentConnectorReportItems.Add(item);
                            wireCounter++;
                        }
                        // The continue skips the single-wire and ground rows for this entry.
                        continue;
                    }

                    // backwards compatability with single wire source info
                    {
                        // Entries without a wire list carry one wire set on the source information
                        // itself. Here Run falls back to the connector counter when RunID is
                        // blank, and WireType fills both WireMaterial and WireType.
                        WireLengthReportItem item = new WireLengthReportItem
                        {
                            Run = string.IsNullOrWhiteSpace(feederInfo.RunID) ? runCounter.ToString() : feederInfo.RunID,
                            Carrier = feederInfo.CarrierType.ToString(),
                            Type = feederInfo.CarrierTypeString,
                            Length = feederInfo.TotalLength,
                            Size = feederInfo.CarrierSize,
                            From = fromId,
                            To = toId,
                            Couplings = feederInfo.CarrierType == CarrierType.Conduit ? Convert.ToInt32(Math.Floor((feederInfo.TotalLength - 0.001) / 10)) : 0,
                            Connectors = equipmentConnector.Owner.GetTotalConnectors(),
                            WireLength = feederInfo.TotalLength + equipmentConnector.Owner.GetTotalWireMakeupLength(fromName, toName),
                            WireMaterial = feederInfo.WireType,
                            WireInsulation = feederInfo.WireInsulation,
                            WireSize = feederInfo.WireSizeLabel,
                            WireQuantity = feederInfo.WireQuantity,
                            WireDatabase = feederInfo.WireDatabaseLabel,
                            WireType = feederInfo.WireType.ToString(),
                            TotalWireLength = (feederInfo.TotalLength + equipmentConnector.Owner.GetTotalWireMakeupLength(fromName, toName)) * feederInfo.WireQuantity,
                            Ground = "No",
                            Status = equipmentConnector.Status,
                            IsSplicedFrom = fromIsSpliced,
                            IsSplicedTo = toIsSpliced,
                            IsJBoxFrom = fromIsJbox,
                            IsJBoxTo = toIsJbox,
                            JunctionsVisited = string.Empty
                        };
                        equipmentConnectorReportItems.Add(item);
                    }

                    // A ground row is added only with a non-empty size label and a positive
                    // quantity. Its Connectors is fixed at 2 rather than the owner's total. Ground
                    // is "Yes", so it can only merge with other ground rows.
                    if (!string.IsNullOrEmpty(feederInfo.GroundSizeLabel) && feederInfo.GroundQuantity > 0)
                    {
                        WireLengthReportItem item = new WireLengthReportItem
                        {
                            Run = string.IsNullOrWhiteSpace(feederInfo.RunID) ? runCounter.ToString() : feederInfo.RunID,
                            Carrier = feederInfo.CarrierType.ToString(),
                            Type = feederInfo.CarrierTypeString,
                            Length = feederInfo.TotalLength,
                            Size = feederInfo.CarrierSize,
                            From = fromId,
                            To = toId,
                            Couplings = feederInfo.CarrierType == CarrierType.Conduit ? Convert.ToInt32(Math.Floor((feederInfo.TotalLength - 0.001) / 10)) : 0,
                            Connectors = 2,
                            WireLength = feederInfo.TotalLength + equipmentConnector.Owner.GetTotalWireMakeupLength(fromName, toName),
                            WireMaterial = feederInfo.GroundType,
                            WireInsulation = feederInfo.GroundInsulation,
                            WireSize = feederInfo.GroundSizeLabel,
                            WireQuantity = feederInfo.GroundQuantity,
                            WireDatabase = feederInfo.WireDatabaseLabel,
                            WireType = feederInfo.WireType.ToString(),
                            TotalWireLength = (feederInfo.TotalLength + equipmentConnector.Owner.GetTotalWireMakeupLength(fromName, toName)) * feederInfo.GroundQuantity,
                            Ground = "Yes",
                            Status = equipmentConnector.Status,
                            IsSplicedFrom = fromIsSpliced,
                            IsSplicedTo = toIsSpliced,
                            IsJBoxFrom = fromIsJbox,
                            IsJBoxTo = toIsJbox,
                            JunctionsVisited = string.Empty
                        };
                        equipmentConnectorReportItems.Add(item);
                    }
                }

                // run associating code here
                for (int i = 0; i < equipmentConnectorReportItems.Count - 1; i++)
                {
                    for (int j = i + 1; j < equipmentConnectorReportItems.Count; j++)
                    {
                        if (WiresAreCompatibleAndConnectedAtJunction(equipmentConnectorReportItems[i], equipmentConnectorReportItems[j], out string junctionName, out string destinationName))
                        {
                            // Row j is the source and row i the destination. Row i keeps its Run
                            // and wire fields while taking on j's lengths, counts and far end.
                            CombineWireResultItems(equipmentConnectorReportItems[j], equipmentConnectorReportItems[i], junctionName, destinationName);
                            equipmentConnectorReportItems.RemoveAt(j);
                            j--;
                        }
                    }
                }

                feederResultItems.AddRange(equipmentConnectorReportItems);
            }

            return feederResultItems;
        }

        /// <summary>
        /// Rows are compatible when run, ground text, wire size, material, insulation and quantity
        /// are all equal. They are connected when one end of each names the same junction box and
        /// neither of those ends is spliced. destinationName is item2's other end. Example: A→JB1
        /// and JB1→B meet at JB1, giving junction JB1 and destination B.
        /// </summary>
        private bool WiresAreCompatibleAndConnectedAtJunction(WireLengthReportItem item1, WireLengthReportItem item2, out string junctionName, out string destinationName)
        {
            junctionName = string.Empty;
            destinationName = string.Empty;
            if (item1.Run == item2.Run &&
                item1.Ground == item2.Ground &&
                item1.WireSize == item2.WireSize && 
                item1.WireMaterial == item2.WireMaterial &&
                item1.WireInsulation == item2.WireInsulation &&
                item1.WireQuantity == item2.WireQuantity
            )
            {
                bool endsMatch = (!item1.IsSplicedFrom && item1.IsJBoxFrom && item1.From == item2.From && item2.IsJBoxFrom && !item2.IsSplicedFrom)
                    || (!item1.IsSplicedFrom && item1.IsJBoxFrom && item1.From == item2.To && item2.IsJBoxTo && !item2.IsSplicedTo)
                    || (!item1.IsSplicedTo && item1.IsJBoxTo && item1.To == item2.From && item2.IsJBoxFrom && !item2.IsSplicedFrom)
                    || (!item1.IsSplicedTo && item1.IsJBoxTo && item1.To == item2.To && item2.IsJBoxTo && !item2.IsSplicedTo);
                if (endsMatch)
                {
                    // The shared end is chosen by name equality alone, tested in the order
                    // From/From, From/To, To/From, To/To.
                    if (item1.From == item2.From)
                    {
                        junctionName = item2.From;
                        destinationName = item2.To;
                    }
                    else if (item1.From == item2.To)
                    {
                        junctionName = item2.To;
                        destinationName = item2.From;
                    }
                    else if (item1.To == item2.From)
                    {
                        junctionName = item2.From;
                        destinationName = item2.To;
                    }
                    else if (item1.To == item2.To)
                    {
                        junctionName = item2.To;
                        destinationName = item2.From;
                    }
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Adds the source's counts and lengths into the destination and records the junction in
        /// the comma-separated JunctionsVisited text. It then replaces the destination end that
        /// names the junction with the source's far end, checking From before To.
        /// </summary>
        private void CombineWireResultItems(WireLengthReportItem itemSource, WireLengthReportItem itemDestination, string junctionName, string destinationName)
        {
            itemDestination.Connectors += itemSource.Connectors;
            itemDestination.Couplings += itemSource.Couplings;
            itemDestination.Length += itemSource.Length;
            itemDestination.TotalWireLength += itemSource.TotalWireLength;
            itemDestination.WireLength += itemSource.WireLength;
            // A destination whose status starts with "Valid" takes the source status when that one
            // does not. A merged row therefore shows a non-valid status if either part had one.
            if (itemDestination.Status.StartsWith("Valid") && !itemSource.Status.StartsWith("Valid"))
            {
                itemDestination.Status = itemSource.Status;
            }
            if (!string.IsNullOrEmpty(itemDestination.JunctionsVisited))
            {
                itemDestination.JunctionsVisited += ", ";
            }
            itemDestination.JunctionsVisited += junctionName;
            if (itemDestination.From == junctionName)
            {
                itemDestination.From = destinationName;
            }
            else if (itemDestination.To == junctionName)
            {
                itemDestination.To = destinationName;
            }
        }
    }

    /// <summary>
    /// One report row. Ground holds the text "Yes" or "No", and for known junction box ends From
    /// and To hold element ids rather than names.
    /// </summary>
    public class WireLengthReportItem
    {
        public string Run { get; set; }
        public string From { get; set; }
        public string To { get; set; }
        public string Carrier { get; set; }
        public double Size { get; set; }
        public string Type { get; set; }
        public double Length { get; set; }
        public int Couplings { get; set; }
        public int Connectors { get; set; }
        public double WireLength { get; set; }
        public string WireMaterial { get; set; }
        public string WireInsulation { get; set; }
        public int WireQuantity { get; set; }
        public string WireSize { get; set; }
        public string WireDatabase { get; set; }
        public string WireType { get; set; }
        public double TotalWireLength { get; set; }
        public string Ground { get; set; }
        public string Status { get; set; }
        public bool IsJBoxFrom { get; set; }
        public bool IsJBoxTo { get; set; }
        public bool IsSplicedFrom { get; set; }
        public bool IsSplicedTo { get; set; }
        public string JunctionsVisited { get; set; }

        public WireLengthReportItem()
        {
        }
    }
}
