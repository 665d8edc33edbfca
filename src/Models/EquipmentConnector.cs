/*
 * Models a diagram edge between two equipment nodes of a Project and checks the conduit runs it
 * carries. The edge serializes only the origin's name and the destination's key, and resolves the
 * live EquipmentNode objects lazily from Owner.AllEquipmentNodes; reassigning either string drops
 * the cached node. ConnectionsAreValid walks the Revit source entries to find direct runs and
 * chains through junction boxes, builds CombinedConduitRunData rows, pads them with Excel-only
 * runs and colours each cell by comparing an entry with its counterpart of the same RunID.
 * AreConnectionsValid, CombinedConduitRunDataList, Status, StrokeDashArray and the brush
 * properties all redo that walk on every read. NotifyPropertiesChanged tells WPF bindings to read
 * them again.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Calrerel.Stratus.Works.Revit.Base;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Helpers;
using Newtonsoft.Json;

namespace Calrerel.Stratus.Works.Revit.Models
{
    /// <summary>
    /// Stores only the two end identifiers and the Selected flag of its own. Every other derived
    /// value below is computed on read from the source information lists, so bindings see new
    /// values only after NotifyPropertiesChanged is raised.
    /// </summary>
    public class EquipmentConnector : EquipmentBase
    {
        // _Origin, _Destination should not be assigned to directly or be serialized.
        // Instead OriginName,DestinationKey should be referenced and serialized because we will never know the names of the overall model or the EquipmentNode when we first deserialize.
        // Keys and names, once determined, are static because they correspond to static Revit model objects.
        // _Origin and/or _Destination might be null in the case where the EquipmentNode name changed and this should then be reflected in OriginName and/or DestinationKey.
        // This may happen due to Revit Model changes, or it may also happen just for the sake of changes in experimental data.
        EquipmentNode _Origin;
        /// <summary>
        /// Cached lookup. The DestinationKey setter resets it to null and the Destination getter
        /// fills it again.
        /// </summary>
        EquipmentNode _Destination;

        /// <summary>
        /// Serialized fallback for the origin. An empty value means no origin, and the Origin
        /// getter skips the dictionary lookup while it is empty.
        /// </summary>
        string _OriginName = "";
        /// <summary>
        /// The destination is found by its key, not by its name, in the same AllEquipmentNodes
        /// dictionary that the origin name indexes.
        /// </summary>
        string _DestinationKey = "";

        /// <summary>
        /// Takes no owner. While Owner is unset, the Origin and Destination getters return only
        /// nodes that were assigned directly.
        /// </summary>
        public EquipmentConnector()
        {
            // do nothing
        }

        /// <summary>
        /// Passes the owning Project to EquipmentBase. The lazy node lookups go through Owner.
        /// </summary>
        public EquipmentConnector(Project owner) : base(owner)
        {

        }

        /// <summary>
        /// Raises notifications for every computed property the diagram binds, because none of
        /// those properties raise their own. The strings must match the property names exactly.
        /// Only the destination node is refreshed here, not the origin.
        /// </summary>
        public override void NotifyPropertiesChanged()
        {
            // We need this to capture the WPF Diagram UserHandles/UserCommands.
            NotifyPropertyChanged("Selected");

            NotifyPropertyChanged("Visibility");
            NotifyPropertyChanged("IsVisible");

            NotifyPropertyChanged("BackgroundColor");
            NotifyPropertyChanged("StrokeThickness");
            NotifyPropertyChanged("StrokeDashArray");
            NotifyPropertyChanged("Stroke");

            // Each of these causes new source scans on its next read. RunCountDisplay itself reads
            // ParallelRunCount and FeederSets.
            NotifyPropertyChanged("TotalLength");
            NotifyPropertyChanged("RunCountDisplay");
            NotifyPropertyChanged("ParallelRunCount");

            NotifyPropertyChanged("SourceInfoContainsExcel");
            NotifyPropertyChanged("SourceInfoContainsRevit");

            // This is the calculated grid source of data.
            NotifyPropertyChanged("CombinedConduitRunDataList");

            // Also update our attached nodes.
            Destination?.NotifyPropertiesChanged();
        }

        /// <summary>
        /// Collects distinct, non-empty RunIDs from Excel connector entries in list order, ignoring
        /// Revit entries. For RunIDs A, blank, A, B the result is [A, B]. A new list is built on
        /// each read.
        /// </summary>
        [JsonIgnore]
        public List<string> RunIDs
        {
            get
            {
                List<string> runIDs = new List<string>();

                foreach (SourceInformationBase sib in ExcelSourceInformation)
                {
                    if (sib is SourceInformationConnector sic)
                    {
                        if (!string.IsNullOrEmpty(sic.RunID) && !runIDs.Contains(sic.RunID))
                        {
                            runIDs.Add(sic.RunID);
                        }
                    }
                }

                return runIDs;
            }
        }

        /// <summary>
        /// Serialized form of the origin. While a node is attached, reading the name first copies
        /// the node's current Name into the backing field, so a renamed node is written out under
        /// its new name.
        /// </summary>
        public string OriginName
        {
            get
            {
                if (_Origin != null)
                {
                    _OriginName = _Origin.Name;
                }

                return _OriginName;
            }
            set
            {
                // And also clean out the object that uses this name so it will be found and recalculated correctly when the value is resolved.

                _OriginName = value;
                // Clearing the cached node makes Origin look the new name up on its next read.
                // Otherwise the getter above would keep overwriting the new name with the old
                // node's name.
                _Origin = null;
            }
        }

        [JsonIgnore]
        public EquipmentNode Origin
        {
            // Resolves lazily, and only when nothing is cached, a name is set, an owner exists and
            // the name is a key of AllEquipmentNodes. A failed lookup leaves OriginName untouched,
            // so the origin can still resolve later once that node appears.
            get
            {
                if (_Origin == null && !string.IsNullOrEmpty(_OriginName)
                    && Owner != null
                    && Owner.AllEquipmentNodes.ContainsKey(_OriginName))
                {
                    _Origin = Owner.AllEquipmentNodes[_OriginName];
                }

                return _Origin;
            }
            // Keeps the node and the name in step. Assigning null clears both, so the connector is
            // then serialized with no origin.
            set
            {
                if (value != null)
                {
                    _Origin = value;
                    _OriginName = value.Name;
                }
                else
                {
                    _Origin = null;
                    _OriginName = "";
                }
            }
        }


        /// <summary>
        /// True if the EquipmentConnector is selected, such as when changing a selected setting.
        /// </summary>
        [JsonIgnore]
        public bool Selected { get; set; }

        public string DestinationKey
        {
            // Same pattern as OriginName, but it copies the node's Key. It reads the Destination
            // property rather than the field, so a pending lazy lookup runs first.
            get
            {
                if (Destination != null)
                {
                    _DestinationKey = _Destination.Key;
                }

                return _DestinationKey;
            }
            set
            {
                // Clean out the EquipmentNode in case it's a new EquipmentNode, so the latest OriginName/DestinationKey pair will be reflected when Destination is called.
                _DestinationKey = value;
                // Dropping the cached node ensures the next Destination read resolves the new key
                // instead of returning the previous node.
                _Destination = null;
            }
        }

        [JsonIgnore]
        public EquipmentNode Destination
        {
            // Looks the key up lazily under the same four conditions as Origin. An unknown key
            // yields null and keeps the key for a later attempt.
            get
            {
                if (_Destination == null
                    && !string.IsNullOrEmpty(_DestinationKey)
                    && Owner != null
                    && Owner.AllEquipmentNodes.ContainsKey(_DestinationKey))
                {
                    _Destination = Owner.AllEquipmentNodes[_DestinationKey];
                }

                return _Destination;
            }
            // Assigning a node records its Key; assigning null clears both the node and the key.
            set
            {
                if (value != null)
                {
                    _Destination = value;
                    _DestinationKey = value.Key;
                }
                else
                {
                    _Destination = null;
                    _DestinationKey = "";
                }
            }
        }

        /// <summary>
        /// Sums FeederSets over the Excel entries only. For example, Excel rows with 2 and 1 sets
        /// give 3. With no Excel data the total is 0.
        /// </summary>
        [JsonIgnore]
        public int FeederSets
        {
            get
            {
                int iFeederSets = 0;

                foreach (SourceInformationConnector sic in ExcelSourceInformation)
                {
                    iFeederSets += sic.FeederSets;
                }

                return iFeederSets;
            }
        }

        /// <summary>
        /// Selection takes priority: a selected edge is 5.0 even when both sources are present.
        /// Both sources give 2.5, and anything else gives 1.0.
        /// </summary>
        [JsonIgnore]
        public double StrokeThickness
        {
            get
            {
                // Will be thicker only if it's both Revit and Excel.
                double dStrokeThickness = 1.0;

                if (Selected) return 5.0;

                if (SourceInfoContainsExcel && SourceInfoContainsRevit) return 2.5;

                return dStrokeThickness;
            }
        }

        /// <summary>
        /// Solid when AreConnectionsValid holds. Otherwise it uses the WPF dash pattern "4 2": 4
        /// units drawn, then a gap of 2, in multiples of the stroke thickness.
        /// </summary>
        [JsonIgnore]
        public string StrokeDashArray
        {
            get
            {
                if (AreConnectionsValid())
                    return "";
                else
                    return "4 2";
            }
        }

        /// <summary>
        /// Hidden only when an origin resolves and is collapsed. A connector without a resolvable
        /// origin is always shown, and the destination's state is never consulted.
        /// </summary>
        [JsonIgnore]
        public bool IsVisible
        {
            get
            {
                if (Origin != null && !Origin.IsExpanded)
                {
                    return false;
                }

                return true;
            }
        }

        /// <summary>
        /// Same rule as IsVisible, expressed as a WPF Visibility. Collapsed means the hidden edge
        /// takes no layout space.
        /// </summary>
        [JsonIgnore]
        public Visibility Visibility
        {
            get
            {
                if (Origin != null && !Origin.IsExpanded)
                {
                    return Visibility.Collapsed;
                }

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Runs the full connection walk and discards the rows. The result is false when the
        /// parallel run count differs from FeederSets, and also when no run connected at all. So an
        /// edge with zero Excel sets and zero runs still reports as not connected.
        /// </summary>
        public bool AreConnectionsValid()
        {
            int iParallelRunCount = 0;
            List<CombinedConduitRunData> combinedConduitRunDataList = new List<CombinedConduitRunData>();
            if (!ConnectionsAreValid(ref iParallelRunCount, ref combinedConduitRunDataList) || iParallelRunCount == 0) return false;

            return true;
        }

        /// <summary>
        /// Grid source rebuilt from scratch on every read. The validity result is ignored, so rows
        /// appear for broken connections too.
        /// </summary>
        [JsonIgnore]
        public List<CombinedConduitRunData> CombinedConduitRunDataList
        {
            get
            {
                int iParallelRunCount = 0;
                List<CombinedConduitRunData> combinedConduitRunDataList = new List<CombinedConduitRunData>();
                ConnectionsAreValid(ref iParallelRunCount, ref combinedConduitRunDataList);
                return combinedConduitRunDataList;
            }
        }

        /// <summary>
        /// Valid From and To names are required to calculate the connections.
        /// If those are missing we attempt to use the Origin and Destination names, if those are similar.
        /// Otherwise With use the EquipmentConnector Origin and Destination names.
        /// </summary>
        /// <param name="sic"></param>
        /// <param name="sicFromName"></param>
        /// <param name="sicToName"></param>
        internal void ValidateSicFromAndToNames(SourceInformationConnector sic, out string sicFromName, out string sicToName)
        {
            // Starts from the entry's own names and fills only blanks. A blank From prefers the
            // origin, then the destination; a blank To prefers the destination, then the origin. A
            // node qualifies only if it is manually reconciled and its Name equals the stored
            // string, so a destination whose Name differs from its Key never qualifies. If neither
            // end qualifies, the output stays blank.
            sicFromName = sic.FromName;
            sicToName = sic.ToName;

            // We use the EquipmentConnector Origin and Destination names (as they only come from Revit).
            if (string.IsNullOrEmpty(sicFromName))
            {
                // If both names are blank and only the origin qualifies, this branch and the one
                // further down both pick OriginName, so From and To come out equal.
                if (Origin != null && Origin.IsManuallyReconciled && Origin.Name == OriginName)
                {
                    sicFromName = OriginName;
                }
                else if (Destination != null && Destination.IsManuallyReconciled && Destination.Name == DestinationKey)
                {
                    sicFromName = DestinationKey;
                }
            }

            // We use the EquipmentConnector Origin and Destination names (as they only come from Revit).
            if (string.IsNullOrEmpty(sicToName))
            {
                if (Destination != null && Destination.IsManuallyReconciled && Destination.Name == DestinationKey)
                {
                    sicToName = DestinationKey;
                }
                else if (Origin != null && Origin.IsManuallyReconciled && Origin.Name == OriginName)
                {
                    sicToName = OriginName;
                }
            }
        }

        /// <summary>
        /// This is the iParallelRunCount out
        /// The total conduit length is simply the lengths of each element added together.
        /// The bend angles is the the bend angle added together if the elements are in order, just once at each joint.
        /// E.g. A -> B -> C -> D;  B and C are JBoxes so they don't add to the bend angle.
        /// 
        /// From this we get a maximum allowed conduit length.
        /// </summary>
        /// <returns></returns>
        bool ConnectionsAreValid(ref int iParallelRunCount, ref List<CombinedConduitRunData> combinedConduitRunDataList)
        {
            // FeederSets is read once, up front, as the target that the parallel run count must
            // reach for the result to be true.
            int iFeederSets = FeederSets;

            // The row list is appended to, not cleared, so callers pass in a fresh list.
            iParallelRunCount = 0;

            // Snapshot of the Revit entries. iUsedIndicies holds positions in this snapshot that
            // are already consumed. Only the junction-chain search checks it, so a segment joins
            // at most one chain.
            List<SourceInformationBase> allRevitSourceInformation = RevitSourceInformation.ToList();
            List<int> iUsedIndicies = new List<int>();

            // Each Revit connector entry falls into one of three cases: an unnamed placeholder, a
            // direct run between the two ends, or a start touching the origin with a junction box
            // at the other end. An entry matching none of these adds no row and no count.
            for (int i = 0; i < allRevitSourceInformation.Count; i++)
            {                
                if (allRevitSourceInformation[i] is SourceInformationConnector sic)
                {
                    // Valid From and To names are required to calculate the connections.
                    // If those are missing we attempt to use the Origin and Destination names, if those are similar.
                    // Otherwise With use the EquipmentConnector Origin and Destination names.
                    ValidateSicFromAndToNames(sic, out string sicFromName, out string sicToName);

                    // Entries whose ends stay unknown are marked used. If they have a length, they
                    // are shown as a one-set placeholder row with zero junctions. They never count
                    // as a parallel run.
                    if (string.IsNullOrEmpty(sicFromName) || string.IsNullOrEmpty(sicToName))
                    {
                        iUsedIndicies.Add(i);

                        // This is a placeholder if From and To names are not found.
                        if (sic.TotalLength > 0)
                        {
                            AddCombinedConduitRunData(ref combinedConduitRunDataList,
                                sic, 
                                1,
                                sic.TotalLength,
                                new List<double>() { sic.TotalBendAngle }, 
                                sic.TotalWireLength(),
                                sic.TotalGroundLength(),
                                sic.TotalCircuitLength(),
                                0);
                        }

                        continue;
                    }
                    else
                    {
                        // Direct run, in either direction. Sets numbers the parallel rows per
                        // RunID: the first row for RunID R gets 1, and a second R row gets 2. Rows
                        // already in the list with that RunID count too, including placeholders.
                        if ((sicFromName == OriginName && sicToName == DestinationKey)
                            || (sicToName == OriginName && sicFromName == DestinationKey))
                        {
                            // 
                            // Test: the direct connection between points.
                            // After that they will starting to test indirect links between points via JBoxes.

                            // We do this because in cases where there are multiple parallel spares, we need to increment the running count.
                            int rows = combinedConduitRunDataList.Count(x => x.RunID == sic.RunID);

                            AddCombinedConduitRunData(ref combinedConduitRunDataList, sic, 1 + rows, 
                                sic.TotalLength, new List<double>() { sic.TotalBendAngle }, sic.TotalWireLength(), sic.TotalGroundLength(), sic.TotalCircuitLength(), 0);

                            iParallelRunCount += 1;
                            iUsedIndicies.Add(i);
                        }
                        else if ((sicFromName == OriginName && IsJBoxName(sicToName)) || (sicToName == OriginName && IsJBoxName(sicFromName)))
                        {
                            // If we were starting with the Destination name, that's ok, it's a loop just the other way around.

                            // 
                            // Test: the indirect connection between points.

                            double totalLength = 0.0;
                            double totalWireLength = 0.0;
                            double totalGroundLength = 0.0;
                            double totalCircuitLength = 0.0;
                            List<double> bendAngles = new List<double>();
                            int numJboxConnections = 0;

                            // Chain walk. jboxNamesUsed is the path so far, starting at the
                            // origin. Each pass scans the unused entries for one with an end equal
                            // to the path's last name and a new junction box or the destination at
                            // the other end. It adds that entry's length, bend angle and wire
                            // lengths, appends the far end, and starts the scan again. The
                            // starting entry is not totalled here directly; the scan picks up the
                            // first origin-side segment like any other.
                            List<string> jboxNamesUsed = new List<string>() { OriginName };
                            // Stops once the destination is on the path, or after 100 passes. A
                            // pass that finds no extending segment adds nothing, so a dead-end
                            // path simply uses up the remaining passes.
                            for (int loopCount = 0; !jboxNamesUsed.Contains(DestinationKey) && loopCount < 100; loopCount++)
                            {
                                for (int ii = 0; ii < allRevitSourceInformation.Count; ii++)
                                {
                                    if (!iUsedIndicies.Contains(ii))
                                    {
                                        if (allRevitSourceInformation[ii] is SourceInformationConnector sic2)
                                        {
                                            // Matches on the entry's raw FromName and ToName, not
                                            // on the names filled in by ValidateSicFromAndToNames,
                                            // so blank ends are compared as they stand.
                                            if (jboxNamesUsed.Last() == sic2.FromName && !jboxNamesUsed.Contains(sic2.ToName))
                                            {
                                                if (IsJBoxName(sic2.ToName) || sic2.ToName == DestinationKey)
                                                {
                                                    totalLength += sic2.TotalLength;
                                                    bendAngles.Add(sic2.TotalBendAngle);
                                                    totalWireLength += sic2.TotalWireLength();
                                                    totalGroundLength += sic2.TotalGroundLength();
                                                    numJboxConnections += 1;
                                                    jboxNamesUsed.Add(sic2.ToName);
                                                    iUsedIndicies.Add(ii);
                                                    totalCircuitLength += sic2.TotalCircuitLength();
                                                     // The break restarts the scan from the first entry
                                                     // with the new path end, so segments are taken
                                                     // first-found in list order.
                                                     break;
                                                }
                                            }
                                            else if (jboxNamesUsed.Last() == sic2.ToName && !jboxNamesUsed.Contains(sic2.FromName))
                                            {
                                                if (IsJBoxName(sic2.FromName) || sic2.FromName == DestinationKey)
                                                {
                                                    totalLength += sic2.TotalLength;
                                                    bendAngles.Add(sic2.TotalBendAngle);
                                                    totalWireLength += sic2.TotalWireLength();
                                                    totalGroundLength += sic2.TotalGroundLength();
                                                    numJboxConnections += 1;
                                                    jboxNamesUsed.Add(sic2.FromName);
                                                    iUsedIndicies.Add(ii);
                                                    totalCircuitLength += sic2.TotalCircuitLength();
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // A row is added even if the destination was never reached, so partial
                            // chains still appear in the grid with their accumulated totals.
                            // Junctions are segments minus one: origin, J1, destination is two
                            // segments and one junction. Sets is always 1 here, unlike the direct
                            // case.
                            AddCombinedConduitRunData(ref combinedConduitRunDataList, sic, 1, totalLength, bendAngles, totalWireLength, totalGroundLength, totalCircuitLength, numJboxConnections - 1);

                            // Only a chain that reaches the destination counts toward the parallel
                            // runs.
                            if (jboxNamesUsed.Contains(DestinationKey))
                            {
                                // If it's a successfull connection then we add it to the count.
                                iParallelRunCount += 1;
                            }
                        }
                    }
                }
            }

            // Shortest runs first. OrderBy is stable, so after the final sort by RunID and Sets,
            // this length order survives only among rows that tie on both.
            combinedConduitRunDataList = combinedConduitRunDataList.OrderBy(x => x.ConduitLength).ToList();

            // Was there nothing set?
            bool bNothingSet = combinedConduitRunDataList.Count == 0;

            // Search through each SourceInformationBase, if any don't exist in combinedConduitRunDataList they need to be added.
            foreach (SourceInformationBase sib in ExcelSourceInformation)
            {
                // they need to be added either because there's no data or the run is not displayed yet.
                bool bNotDispayedYet = false;
                SourceInformationConnector sic = sib as SourceInformationConnector;

                // When the Revit walk produced no rows, every Excel entry gets an empty row.
                // Otherwise, only Excel connector entries whose RunID has no row yet get one.
                // Padding rows are added as the loop goes, so several Excel entries sharing a
                // missing RunID produce a single padding row in that case.
                if (bNothingSet)
                {
                    bNotDispayedYet = true;
                }
                else if (sic != null && !string.IsNullOrEmpty(sic.RunID))
                {
                    if (combinedConduitRunDataList.FirstOrDefault(x => x.RunID == sic.RunID) == null)
                    {
                        bNotDispayedYet = true;
                    }
                }

                if (bNotDispayedYet)
                {
                    // Padding rows have zero sets, zero lengths and a single 0.0 bend angle,
                    // showing a run that exists in Excel but has no Revit geometry. Zero sets
                    // fails ValidateFeederSets, so their feeder-sets cell is pink.
                    AddCombinedConduitRunData(ref combinedConduitRunDataList, sic, 0, 0, new List<double>() { 0.0 }, 0.0, 0.0, 0.0, 0);
                }
            }

            // Final grid order is by RunID, then by parallel row number.
            combinedConduitRunDataList = combinedConduitRunDataList.OrderBy(x => x.RunID).ThenBy(x => x.Sets).ToList();

            // Valid only when the number of connected runs equals the Excel feeder-set total. For
            // example, FeederSets 3 with two direct runs and one completed chain is valid, while
            // two runs alone is not. Zero against zero also returns true here; AreConnectionsValid
            // rejects that case separately.
            return iFeederSets == iParallelRunCount;
        }

        void AddCombinedConduitRunData(ref List<CombinedConduitRunData> combinedConduitRunDataList, SourceInformationConnector sic, int sets, double dTotalLength, List<double> bendAngles, double dTotalWireLength, double dTotalGroundLength, double dTotalCircuitLength, int numJunctions)
        {
            // Builds one grid row from a source entry and the run figures the caller computed, and
            // appends it to the list passed by reference.
            SourceInformationConnector other = null;

            // Only Revit rows borrow from an Excel entry: the first Excel source information of
            // the owner with the same RunID. Each blank or zero field below is filled from that
            // entry, but the Validate* colours still compare the row's own values.
            if (sic.SourceType == SourceType.Revit
                && sic.Owner != null)
            {
                // Non-connector Excel entries give a null RunID in the comparison. The first match
                // in list order wins.
                other = sic.Owner.ExcelSourceInformation.FirstOrDefault(x => (x as SourceInformationConnector)?.RunID == sic.RunID) as SourceInformationConnector;
            }

            // A quantity of zero counts as missing and is replaced only by a positive Excel value.
            // For example, a Revit WireQuantity of 0 with Excel 4 shows 4.
            int iWireQuantity = sic.WireQuantity;
            if (iWireQuantity == 0 && other != null && other.WireQuantity > 0)
                iWireQuantity = other.WireQuantity;

            string sWireType = sic.WireType;
            if (string.IsNullOrEmpty(sWireType) && other != null && !string.IsNullOrEmpty(other.WireType))
                sWireType = other.WireType;

            string sWireSizeLabel = sic.WireSizeLabel;
            if (string.IsNullOrEmpty(sWireSizeLabel) && other != null && !string.IsNullOrEmpty(other.WireSizeLabel))
                sWireSizeLabel = other.WireSizeLabel;

            string sWireInsulation = sic.WireInsulation;
            if (string.IsNullOrEmpty(sWireInsulation) && other != null && !string.IsNullOrEmpty(other.WireInsulation))
                sWireInsulation = other.WireInsulation;



            // Phase wire fields follow the same fill rule as the general wire fields: zero or
            // blank is taken from the Excel entry when that entry has a value.
            int iPhaseWireQuantity = sic.PhaseWireQuantity;
            if (iPhaseWireQuantity == 0 && other != null && other.PhaseWireQuantity > 0)
                iPhaseWireQuantity = other.PhaseWireQuantity;

            string sPhaseWireType = sic.PhaseWireType;
            if (string.IsNullOrEmpty(sPhaseWireType) && other != null && !string.IsNullOrEmpty(other.PhaseWireType))
                sPhaseWireType = other.PhaseWireType;

            string sPhaseWireSizeLabel = sic.PhaseWireSizeLabel;
            if (string.IsNullOrEmpty(sPhaseWireSizeLabel) && other != null && !string.IsNullOrEmpty(other.PhaseWireSizeLabel))
                sPhaseWireSizeLabel = other.PhaseWireSizeLabel;

            string sPhaseWireInsulation = sic.PhaseWireInsulation;
            if (string.IsNullOrEmpty(sPhaseWireInsulation) && other != null && !string.IsNullOrEmpty(other.PhaseWireInsulation))
                sPhaseWireInsulation = other.PhaseWireInsulation;



            // Neutral wire fields use the same fill rule.
            int iNeutralWireQuantity = sic.NeutralWireQuantity;
            if (iNeutralWireQuantity == 0 && other != null && other.NeutralWireQuantity > 0)
                iNeutralWireQuantity = other.NeutralWireQuantity;

            string sNeutralWireType = sic.NeutralWireType;
            if (string.IsNullOrEmpty(sNeutralWireType) && other != null && !string.IsNullOrEmpty(other.NeutralWireType))
                sNeutralWireType = other.NeutralWireType;

            string sNeutralWireSizeLabel = sic.NeutralWireSizeLabel;
            if (string.IsNullOrEmpty(sNeutralWireSizeLabel) && other != null && !string.IsNullOrEmpty(other.NeutralWireSizeLabel))
                sNeutralWireSizeLabel = other.NeutralWireSizeLabel;

            string sNeutralWireInsulation = sic.NeutralWireInsulation;
            if (string.IsNullOrEmpty(sNeutralWireInsulation) && other != null && !string.IsNullOrEmpty(other.NeutralWireInsulation))
                sNeutralWireInsulation = other.NeutralWireInsulation;



            // Ground fields use the same fill rule. RunID, feeder sets, carrier and custom values
            // are never borrowed.
            int iGroundQuantity = sic.GroundQuantity;
            if (iGroundQuantity == 0 && other != null && other.GroundQuantity > 0)
                iGroundQuantity = other.GroundQuantity;

            string sGroundType = sic.GroundType;
            if (string.IsNullOrEmpty(sGroundType) && other != null && !string.IsNullOrEmpty(other.GroundType))
                sGroundType = other.GroundType;

            string sGroundSizeLabel = sic.GroundSizeLabel;
            if (string.IsNullOrEmpty(sGroundSizeLabel) && other != null && !string.IsNullOrEmpty(other.GroundSizeLabel))
                sGroundSizeLabel = other.GroundSizeLabel;

            string sGroundInsulation = sic.GroundInsulation;
            if (string.IsNullOrEmpty(sGroundInsulation) && other != null && !string.IsNullOrEmpty(other.GroundInsulation))
                sGroundInsulation = other.GroundInsulation;

            // Each cell brush comes from a Validate method that compares this entry with its
            // counterpart on the other source. Conduit length and bend angles are checked against
            // limits instead. Status is transparent only for "Found", light yellow for "Not in
            // Excel", and pink for any other text.
            combinedConduitRunDataList.Add(new CombinedConduitRunData()
            {
                // Wire Properties
                RunID = sic.RunID,
                RunIDBackgroundColor = ValidateRunID(sic),

                // Feeder Properties
                Sets = sets,
                FeederSets = sic.FeederSets,
                FeederSetsBackgroundColor = ValidateFeederSets(sets, sic),

                // Carrier Properties
                CarrierSize = sic.CarrierSize.ToString(),
                CarrierType = sic.CarrierType.ToString(),
                CarrierTypeString = sic.CarrierTypeString,
                CarrierBackgroundColor = ValidateCarrier(sic),

                // Wire Properties
                WireQuantity = iWireQuantity,
                WireType = sWireType,
                WireSize = sWireSizeLabel,
                WireInsulation = sWireInsulation,
                WireBackgroundColor = ValidateWire(sic),

                // Phase Wire Properties
                PhaseWireQuantity = iPhaseWireQuantity,
                PhaseWireType = sPhaseWireType,
                PhaseWireSize = sPhaseWireSizeLabel,
                PhaseWireInsulation = sPhaseWireInsulation,
                PhaseWireBackgroundColor = ValidatePhaseWire(sic),

                // Neutral Wire Properties
                NeutralWireQuantity = iNeutralWireQuantity,
                NeutralWireType = sNeutralWireType,
                NeutralWireSize = sNeutralWireSizeLabel,
                NeutralWireInsulation = sNeutralWireInsulation,
                NeutralWireBackgroundColor = ValidateNeutralWire(sic),

                // Ground Wire Properties
                GroundQuantity = iGroundQuantity,
                GroundType = sGroundType,
                GroundSize = sGroundSizeLabel,
                GroundInsulation = sGroundInsulation,
                GroundBackgroundColor = ValidateGround(sic),

                // Conduit Properties
                ConduitLength = dTotalLength,
                ConduitLengthBackgroundColor = ValidateConduitLength(dTotalLength, sic),

                // Other Conduit Properties
                BendAngles = bendAngles,
                BendAnglesBackgroundColor = bendAngles.Any(x => BendAngleIsInvalid(x)) ? LightPinkBrush : TransparentBrush,
                WireLength = dTotalWireLength,
                GroundLength = dTotalGroundLength,
                CircuitLength = dTotalCircuitLength,
                NumJunctions = numJunctions,

                // Custom Wire Properties
                Custom1 = sic.Custom1,
                Custom2 = sic.Custom2,
                Custom3 = sic.Custom3,
                Custom4 = sic.Custom4,
                Custom5 = sic.Custom5,
                Custom6 = sic.Custom6,
                Custom7 = sic.Custom7,
                Custom8 = sic.Custom8,
                Custom9 = sic.Custom9,
                CustomBackgroundColor = ValidateCustom(sic),

                Status = sic.StatusForTooltip,
                StatusBackgroundColor = 
                sic.StatusForTooltip == "Found"
                ? TransparentBrush
                : (    sic.StatusForTooltip == "Not in Excel"
                    ? LightYellowBrush
                    : LightPinkBrush)
            });
        }

        /// <summary>
        /// Valid if the other SourceInformation has either no value, or the same value as itself.
        /// This is to accomodate the cases where SITW was created without certain Revit 'auto-correct' hints, but after reconciling and calculation we've 
        /// determined the correct values to set.
        /// </summary>
        /// <param name="sic"></param>
        /// <returns></returns>
        Brush ValidateRunID(SourceInformationConnector sic)
        {
            // GetOther already matches on RunID, so any counterpart it finds has the same RunID
            // and the cell is transparent. With no counterpart, a Revit entry is yellow and an
            // Excel entry is pink. This includes entries with a blank RunID, because GetOther
            // skips those.
            SourceInformationConnector other = GetOther(sic);

            if (other != null && sic.RunID == other.RunID)
            {
                return TransparentBrush;
            }
            else
            {
                if (sic.SourceType == SourceType.Revit && other == null)
                {
                    // Revit data was from Auto-Correct. Not all Revit data will have this.
                    // CALREREL-5
                    return LightYellowBrush;
                }
                else
                {
                    return LightPinkBrush;
                }
            }
        }

        Brush ValidateFeederSets(int sets, SourceInformationConnector sic)
        {
            // Transparent needs a counterpart with equal FeederSets and a row number between 1 and
            // FeederSets. For example, with FeederSets 2, a third parallel direct row (Sets 3)
            // turns pink even when the counterpart matches.
            SourceInformationConnector other = GetOther(sic);

            if (other != null && sic.FeederSets == other.FeederSets && sets > 0 && sets <= sic.FeederSets)
            {
                return TransparentBrush;
            }
            else
            {
                if (sic.SourceType == SourceType.Revit && other == null)
                {
                    // Revit data was from Auto-Correct. Not all Revit data will have this.
                    // CALREREL-5
                    return LightYellowBrush;
                }
                else
                {
                    return LightPinkBrush;
                }
            }
        }

        Brush ValidateCarrier(SourceInformationConnector sic)
        {
            // Sizes are compared within 0.001 to absorb floating-point differences; types must be
            // equal.
            SourceInformationConnector other = GetOther(sic);

            if (other != null
                && Math.Abs(sic.CarrierSize - other.CarrierSize) < 0.001
                && sic.CarrierType == other.CarrierType)
            {
                return TransparentBrush;
            }
            else
            {
                if (sic.SourceType == SourceType.Revit && other == null)
                {
                    // Revit data was from Auto-Correct. Not all Revit data will have this.
                    // CALREREL-5
                    return LightYellowBrush;
                }
                else
                {
                    return LightPinkBrush;
                }
            }
        }

        Brush ValidateWire(SourceInformationConnector sic)
        {
            // All five fields must match exactly. String == is ordinal and case-sensitive, and
            // null is not equal to an empty string.
            SourceInformationConnector other = GetOther(sic);

            if (other != null 
                && sic.WireDatabaseLabel == other.WireDatabaseLabel 
                && sic.WireQuantity == other.WireQuantity 
                && sic.WireSizeLabel == other.WireSizeLabel
                && sic.WireType == other.WireType
                && sic.WireInsulation == other.WireInsulation)
            {
                return TransparentBrush;
            }
            else
            {
                if (sic.SourceType == SourceType.Revit && other == null)
                {
                    // Revit data was from Auto-Correct. Not all Revit data will have this.
                    // CALREREL-5
                    return LightYellowBrush;
                }
                else
                {
                    return LightPinkBrush;
                }
            }
        }

        Brush ValidatePhaseWire(SourceInformationConnector sic)
        {
            // WireDatabaseLabel is also part of the wire, neutral and ground checks, so a database
            // mismatch colours all four wire cells together.
            SourceInformationConnector other = GetOther(sic);

            if (other != null
                && sic.WireDatabaseLabel == other.WireDatabaseLabel
                && sic.PhaseWireQuantity == other.PhaseWireQuantity
                && sic.PhaseWireSizeLabel == other.PhaseWireSizeLabel
                && sic.PhaseWireType == other.PhaseWireType
                && sic.PhaseWireInsulation == other.PhaseWireInsulation)
            {
                return TransparentBrush;
            }
            else
            {
                if (sic.SourceType == SourceType.Revit && other == null)
                {
                    // Revit data was from Auto-Correct. Not all Revit data will have this.
                    // CALREREL-5
                    return LightYellowBrush;
                }
                else
                {
                    return LightPinkBrush;
                }
            }
        }

        Brush ValidateNeutralWire(SourceInformationConnector sic)
        {
            // Same rule for the neutral fields: all must match a counterpart, with yellow only for
            // Revit entries lacking one.
            SourceInformationConnector other = GetOther(sic);

            if (other != null
                && sic.WireDatabaseLabel == other.WireDatabaseLabel
                && sic.NeutralWireQuantity == other.NeutralWireQuantity
                && sic.NeutralWireSizeLabel == other.NeutralWireSizeLabel
                && sic.NeutralWireType == other.NeutralWireType
                && sic.NeutralWireInsulation == other.NeutralWireInsulation)
            {
                return TransparentBrush;
            }
            else
            {
                if (sic.SourceType == SourceType.Revit && other == null)
                {
                    // Revit data was from Auto-Correct. Not all Revit data will have this.
                    // CALREREL-5
                    return LightYellowBrush;
                }
                else
                {
                    return LightPinkBrush;
                }
            }
        }

        Brush ValidateGround(SourceInformationConnector sic)
        {
            // Same rule for the ground fields.
            SourceInformationConnector other = GetOther(sic);

            if (other != null
                && sic.WireDatabaseLabel == other.WireDatabaseLabel
                && sic.GroundQuantity == other.GroundQuantity
                && sic.GroundSizeLabel == other.GroundSizeLabel
                && sic.GroundType == other.GroundType
                && sic.GroundInsulation == other.GroundInsulation)
            {
                return TransparentBrush;
            }
            else
            {
                if (sic.SourceType == SourceType.Revit && other == null)
                {
                    // Revit data was from Auto-Correct. Not all Revit data will have this.
                    // CALREREL-5
                    return LightYellowBrush;
                }
                else
                {
                    return LightPinkBrush;
                }
            }
        }

        Brush ValidateConduitLength(double totalLength, SourceInformationConnector sic)
        {
            // Checks a limit rather than a counterpart, and equal lengths pass. For a chain, the
            // summed length is compared with the starting entry's MaximumPullLength.
            if (sic.MaximumPullLength >= totalLength) 
            {
                return TransparentBrush;
            }
            else
            {
                return LightPinkBrush;
            }
        }

        Brush ValidateCustom(SourceInformationConnector sic)
        {
            // All nine custom fields must match exactly. No counterpart gives yellow for Revit
            // entries and pink otherwise.
            SourceInformationConnector other = GetOther(sic);

            if (other != null
                && sic.Custom1 == other.Custom1
                && sic.Custom2 == other.Custom2
                && sic.Custom3 == other.Custom3
                && sic.Custom4 == other.Custom4
                && sic.Custom5 == other.Custom5
                && sic.Custom6 == other.Custom6
                && sic.Custom7 == other.Custom7
                && sic.Custom8 == other.Custom8
                && sic.Custom9 == other.Custom9)
            {
                return TransparentBrush;
            }
            else
            {
                if (sic.SourceType == SourceType.Revit && other == null)
                {
                    // Revit data was from Auto-Correct. Not all Revit data will have this.
                    // CALREREL-5
                    return LightYellowBrush;
                }
                else
                {
                    return LightPinkBrush;
                }
            }
        }

        /// <summary>
        /// Returns the first entry with the same RunID on the opposite source: Excel entries search
        /// RevitSourceInformation, and Revit entries search ExcelSourceInformation. A blank RunID
        /// or any other source type returns null, which the Validate methods treat as no
        /// counterpart.
        /// </summary>
        SourceInformationConnector GetOther(SourceInformationConnector sic)
        {
            SourceInformationConnector other = null;
            if (!string.IsNullOrEmpty(sic.RunID))
            {
                if (sic.SourceType == SourceType.Excel)
                {
                    other = RevitSourceInformation.FirstOrDefault(x => (x as SourceInformationConnector).RunID == sic.RunID) as SourceInformationConnector;
                }
                else if (sic.SourceType == SourceType.Revit)
                {
                    other = ExcelSourceInformation.FirstOrDefault(x => (x as SourceInformationConnector).RunID == sic.RunID) as SourceInformationConnector;
                }
            }

            return other;
        }

        /// <summary>
        /// Strictly greater than the threshold. It is applied to each value in a row's BendAngles,
        /// so one bad joint colours the whole cell.
        /// </summary>
        static bool BendAngleIsInvalid(double dBendAngle)
        {
            // not sure if we should use cosinus etc...
            // so generally just check over 2pi-ish
            if (dBendAngle > 6.298893270447535)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks each entry on its own, not summed along a chain. Each Revit connector's
        /// TotalBendAngle is scaled by the constant and compared with that same entry's
        /// MaximumBendAngle. The first entry over its limit makes the result false; with no Revit
        /// entries the result is true.
        /// </summary>
        bool TotalBendAnglesAreValid()
        {
            foreach (SourceInformationBase sib in RevitSourceInformation)
            {
                if (sib is SourceInformationConnector sic)
                {
                    if (sic.TotalBendAngle * 57.29577951308232 > sic.MaximumBendAngle)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Also per entry, on raw TotalLength, whereas ValidateConduitLength sees summed chain
        /// lengths. The strict greater-than means an equal length passes.
        /// </summary>
        bool MaximumPullLengthIsValid()
        {
            foreach (SourceInformationBase sib in RevitSourceInformation)
            {
                if (sib is SourceInformationConnector sic)
                {
                    if (sic.TotalLength > sic.MaximumPullLength)
                    {
                        return false;
                    }
                }
            }

            return true;
        }    


        /// <summary>
        /// Aquamarine whenever any Revit data is present, whether or not Excel data is.
        /// </summary>
        [JsonIgnore]
        public Color BackgroundColor
        {
            get
            {
                if (SourceInfoContainsRevit) return Colors.Aquamarine;

                return Colors.Transparent;
            }
        }

        /// <summary>
        /// Limit failures take priority over source colouring. Both sources give black, Revit only
        /// gives blue, and Excel only or no data gives gray. A new brush is created on each read,
        /// unlike the shared static brushes below.
        /// </summary>
        [JsonIgnore]
        public Brush Stroke
        {
            get
            {
                if (!TotalBendAnglesAreValid() || !MaximumPullLengthIsValid()) {
                    return new SolidColorBrush(Colors.Red);
                }

                if (SourceInfoContainsExcel && SourceInfoContainsRevit)
                {
                    return new SolidColorBrush(Colors.Black);
                }
                else if (SourceInfoContainsRevit)
                {
                    return new SolidColorBrush(Colors.Blue);
                }

                return new SolidColorBrush(Colors.Gray);
            }
        }

        /// <summary>
        /// Builds a comma-joined summary: source state first, then connection state, then any limit
        /// failures, e.g. "Not in Excel, Not Connected, Invalid Pull Length". Each read runs the
        /// full connection walk.
        /// </summary>
        [JsonIgnore]
        public string Status
        {
            get
            {
                bool contains = SourceInfoContainsExcel;
                bool sourceInfoContainsRevit = SourceInfoContainsRevit;

                string status = "";

                if (contains && sourceInfoContainsRevit)
                {
                    status = "Valid";
                }
                else if (contains)
                {
                    status = "Not in Revit";
                }
                else if (sourceInfoContainsRevit)
                {
                    status = "Not in Excel";
                }
                else
                {
                    status = "Invalid";
                }

                if (AreConnectionsValid())
                {
                    status += ", Connected";
                }
                else
                {
                    status += ", Not Connected";
                }

                if (!TotalBendAnglesAreValid())
                {
                    status += ", Invalid Bend Angle";
                }

                if (!MaximumPullLengthIsValid())
                {
                    status += ", Invalid Pull Length";
                }

                return status;
            }
        }

        /// <summary>
        /// Shows one number when the counts agree, otherwise runs/sets; for example, one run of two
        /// sets shows "1/2". ParallelRunCount is a simpler count than the walk in
        /// ConnectionsAreValid, so the two can disagree.
        /// </summary>
        [JsonIgnore]
        public string RunCountDisplay
        {
            get
            {
                int iParallelRunCount = ParallelRunCount;
                int iFeederSets = FeederSets;

                if (iParallelRunCount == iFeederSets)
                {
                    return iFeederSets.ToString();
                }
                else
                {
                    return iParallelRunCount.ToString() + "/" + iFeederSets.ToString();
                }
            }
        }

        [JsonIgnore]
        public int ParallelRunCount
        {
            // Counts Revit connector entries whose raw FromName equals OriginName. Runs stored in
            // the reverse direction, and chain segments that do not start at the origin, are not
            // counted. Two Revit runs leaving the origin give 2, whatever their far ends are.
            get
            {
                // This is the Tool tip of how many parallel feeders there are.
                int iParallelFeederSets = 0;

                foreach (var si in SourceInformation)
                {
                    SourceInformationConnector sic = si as SourceInformationConnector;

                    if (si.SourceType == SourceType.Revit)
                    {
                        if (sic != null && sic.FromName == OriginName)
                        {
                            iParallelFeederSets++;
                        }
                    }
                }

                return iParallelFeederSets;
            }
        }

        /// <summary>
        /// When the file is edited, Revit will change the Unique Id in the SourceInformation.
        /// </summary>
        /// <param name="sUniqueId"></param>
        public void RemoveRevitSourceInformation(string sUniqueId)
        {
            // Removes every Revit entry carrying this unique id. Stepping i back after RemoveAt
            // keeps the element that shifted into slot i from being skipped. Excel entries are
            // never removed.
            for (int i = 0; i < SourceInformation.Count; i++)
            {
                SourceInformationBase sib = SourceInformation[i];

                if (sib.SourceType == SourceType.Revit && sib.UniqueIds.Contains(sUniqueId))
                {
                    SourceInformation.RemoveAt(i);
                    i -= 1;
                }
            }

            // If this also leaves our SourceInformation list empty we need to remove this connector from 1) the Origin's OutConnectors and 2) the Destination's InConnectors;
            if (SourceInformation.Count == 0)
            {
                // Once no source data remains, the connector unlinks itself from both nodes'
                // connector lists, but it keeps its own Origin and Destination references.
                Origin?.OutConnectors.Remove(this);

                if (Destination != null)
                {
                    Destination.InConnectors.Remove(this);
                }
            }

            // Raised even when nothing was removed, so bindings always refresh after the call.
            NotifyPropertiesChanged();
        }

        /// <summary>
        /// Requires Owner to be set; the makeup length calculation lives on the Project.
        /// </summary>
        internal double GetTotalWireMakeupLength(string sicFromName, string sicToName)
        {
            return Owner.GetTotalWireMakeupLength(sicFromName, sicToName);
        }

        /// <summary>
        /// The junction-box naming rule is a static Project rule, so it applies even before Owner
        /// is set.
        /// </summary>
        bool IsJBoxName(string name)
        {
            return Project.IsJBoxName(name);
        }

        /// <summary>
        /// Flattens the unique ids of all Revit entries in order. Ids repeated across entries are
        /// kept.
        /// </summary>
        public List<string> AllRevitUniqueHandles()
        {
            List<string> uniqueHandles = new List<string>();

            foreach (var si in RevitSourceInformation)
            {
                uniqueHandles.AddRange(si.UniqueIds);
            }

            return uniqueHandles;
        }

        /// <summary>
        /// DebuggerHidden keeps the debugger from stopping inside this method. The text shows the
        /// RunIDs, the summed feeder sets, the entry count and the resolved node names, which are
        /// blank when unresolved.
        /// </summary>
        [DebuggerHidden]
        public override string ToString()
        {
            return string.Format("CONNECTOR  RunIDs={0}  FeederSets={1}  Refs={2}  From={3}  To={4}",
                string.Join(",", RunIDs.Select(x => x.ToString()).ToArray()),
                FeederSets,
                SourceInformation.Count,
                Origin != null ? Origin.Name : "",
                Destination != null ? Destination.Name : "");
        }

        /// <summary>
        /// Static brushes shared by every connector and grid row, so cell colours need no per-row
        /// brush allocation.
        /// </summary>
        static Brush TransparentBrush = new SolidColorBrush(Colors.Transparent);
        static Brush LightBlueBrush = new SolidColorBrush(Colors.LightBlue);
        static Brush AliceBlueBrush = new SolidColorBrush(Colors.AliceBlue);
        static Brush LightPinkBrush = new SolidColorBrush(Colors.LightPink);
        static Brush LightYellowBrush = new SolidColorBrush(Colors.LightYellow);
        static Brush LightGreenBrush = new SolidColorBrush(Colors.LightGreen);
    }
}
