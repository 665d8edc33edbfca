/*
 * Models one equipment node in a graph whose edges are EquipmentConnector objects, and derives
 * display state for WPF bindings. Connections are stored as name lists and resolved lazily into
 * connector objects through the owning Project's AllEquipmentConnectors, so Owner and that
 * dictionary must be filled before the connector lists are first read. Border and background
 * colours classify the node by how many Excel and Revit source entries it has and by how many
 * distinct Revit documents those come from. The expansion and manual-reconciliation setters push
 * change notifications across connectors, and expansion also passes down to destination nodes.
 * FamilyFilePath maps family file types to .rfa file names and local paths.
 */
using Calrerel.Stratus.Works.Revit.Base;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class EquipmentNode : EquipmentBase
    {
        #region Constructor

        /// <summary>
        /// Create instance with no Equipment Project
        /// </summary>
        public EquipmentNode() : this(null)
        {
        }

        /// <summary>
        /// Create instance
        /// </summary>
        /// <param name="owner">Owner EquipmentProject</param>
        public EquipmentNode(Project owner) : base(owner)
        {
            // Location starts non-null, so ToString, which reads Location fields without a check,
            // works on a new node.
            this.Location = new LocationInformation();
        }

        #endregion


        #region Properties & fields

        public LocationInformation Location { get; set; }

        [Newtonsoft.Json.JsonIgnore]
        public string Key
        {
            get
            {
                // Falls back from Name to Location.Room to empty; e.g. an empty Name with Room
                // "101" gives "101".
                if (!string.IsNullOrEmpty(this.Name)) { return this.Name; }
                else if (this.Location != null && !string.IsNullOrEmpty(this.Location.Room)) { return this.Location.Room; }
                else { return string.Empty; }
            }
        }

        /// <summary>
        /// Serialized form of the in-connections. It holds the names as loaded until InConnectors
        /// has been resolved, and after that the getter rebuilds it from the connector objects.
        /// </summary>
        private List<string> _InConnectorNames = new List<string>();
        public List<string> InConnectorNames
        {
            get
            {
                // The list is rebuilt only once connectors are resolved, so deserialized names are
                // returned untouched until resolution happens.
                if (this._InConnectors != null)
                {
                    //  Keep SerializableList in-sync with the actual List
                    _InConnectorNames.Clear();
                    foreach (var conn in _InConnectors)
                    {
                        _InConnectorNames.Add(conn.Name);
                    }
                }
                return _InConnectorNames;
            }
            set
            {
                // Once InConnectors is resolved, the next get rebuilds the list from the cached
                // connectors, so names replaced here do not last.
                this._InConnectorNames = value;
            }
        }

        private List<EquipmentConnector> _InConnectors;
        [Newtonsoft.Json.JsonIgnore]
        public List<EquipmentConnector> InConnectors
        {
            get
            {
                // Resolution runs once, on first read, and the result is cached; names are not
                // looked up again even if Owner or its connector dictionary change later.
                if (this._InConnectors == null)
                {
                    _InConnectors = new List<EquipmentConnector>();
                    foreach (var name in this._InConnectorNames)
                    {
                        // Blank names, a null Owner and names missing from AllEquipmentConnectors
                        // are skipped without error, so the resolved list can be shorter than the
                        // name list. If this runs before Owner is set, the cached list is empty
                        // and the next InConnectorNames read clears the names as well.
                        if (!string.IsNullOrEmpty(name) && this.Owner != null && this.Owner.AllEquipmentConnectors.ContainsKey(name))
                        {
                            _InConnectors.Add(this.Owner.AllEquipmentConnectors[name]);
                        }
                    }
                }
                return _InConnectors;
            }
            set
            {
                // Assigning a list makes InConnectorNames derive from it on its next read;
                // assigning null lets the next read resolve again from the current names.
                this._InConnectors = value;
            }
        }

        private List<string> _OutConnectorNames = new List<string>();
        /// <summary>
        /// There is no setter; the getter returns the field's own list object, so callers add names
        /// to it in place.
        /// </summary>
        public List<string> OutConnectorNames
        {
            get
            {
                if (this._OutConnectors != null)
                {
                    //  Keep SerializableList in-sync with the actual List
                    _OutConnectorNames.Clear();
                    foreach (var conn in _OutConnectors)
                    {
                        _OutConnectorNames.Add(conn.Name);
                    }
                }
                return this._OutConnectorNames;
            }
        }

        private List<EquipmentConnector> _OutConnectors;
        [Newtonsoft.Json.JsonIgnore]
        public List<EquipmentConnector> OutConnectors
        {
            get
            {
                // Uses the same one-time lazy resolution as InConnectors, but with no setter there
                // is no way to replace or reset the cache.
                if (this._OutConnectors == null)
                {
                    _OutConnectors = new List<EquipmentConnector>();
                    foreach (var name in this._OutConnectorNames)
                    {
                        if (!string.IsNullOrEmpty(name) && this.Owner != null && this.Owner.AllEquipmentConnectors.ContainsKey(name))
                        {
                            _OutConnectors.Add(this.Owner.AllEquipmentConnectors[name]);
                        }
                    }
                }
                return _OutConnectors;
            }
        }

        /// <summary>
        /// Read from the first SourceInformation entry when SourceInfoContainsExcel is true; that
        /// entry must be a SourceInformationNode or the cast throws InvalidCastException.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string EquipmentSize { get { return this.SourceInfoContainsExcel ? ((SourceInformationNode)this.SourceInformation[0]).EquipmentSizeLabel : string.Empty; } }
        /// <summary>
        /// Uses the same first-entry cast as EquipmentSize.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string Voltage { get { return this.SourceInfoContainsExcel ? ((SourceInformationNode)this.SourceInformation[0]).Voltage : string.Empty; } }
        /// <summary>
        /// Raises change events for each display property derived from sources, connectors or
        /// flags, so bound views read them again; call it after any state that feeds them changes.
        /// </summary>
        public override void NotifyPropertiesChanged()
        {
            this.NotifyPropertyChanged("Visibility");
            this.NotifyPropertyChanged("IsVisible");
            this.NotifyPropertyChanged("DisplayName");
            this.NotifyPropertyChanged("BorderBrush");
            this.NotifyPropertyChanged("BorderThickness");
            this.NotifyPropertyChanged("Background");
            this.NotifyPropertyChanged("IsExpanded");
            this.NotifyPropertyChanged("IsExpandedText");
            this.NotifyPropertyChanged("IsManuallyReconciled");
            this.NotifyPropertyChanged("IsManuallyReconciledText");
            this.NotifyPropertyChanged("SourceInfoContainsExcel");
            this.NotifyPropertyChanged("SourceInfoContainsRevit");
        }

        [Newtonsoft.Json.JsonIgnore]
        public string DisplayName
        {
            get
            {
                // Names that Project.IsJBoxName accepts show a fixed placeholder instead of the
                // raw name.
                return Project.IsJBoxName(this.Name) ? "[J-Box]" : this.Name;
            }
        }

        [Newtonsoft.Json.JsonIgnore]
        public System.Windows.Media.Brush BorderBrush
        {
            get
            {
                // Counts Excel and Revit entries and collects the distinct Revit document indexes;
                // other source types are ignored.
                int excelCount = 0;
                int revitCount = 0;
                List<int> revitIndexes = new List<int>();
                foreach (var info in this.SourceInformation)
                {
                    if (info.SourceType == Enums.SourceType.Excel) { excelCount++; }
                    else if (info.SourceType == Enums.SourceType.Revit)
                    {
                        revitCount++;
                        if (!revitIndexes.Contains(info.SourceDocumentIndex))
                        {
                            revitIndexes.Add(info.SourceDocumentIndex);
                        }
                    }
                }

                // Branch order matters. Manual reconciliation, or at least one Excel entry plus
                // exactly one Revit entry, wins first (black). More than one Revit entry is green
                // only for exactly two from different documents, e.g. indexes 0 and 1, and red for
                // two from the same document or for three or more. One Revit entry alone is blue,
                // and no Revit entry is gray even when Excel entries exist.
                if (this.IsManuallyReconciled || (excelCount >= 1 && revitCount == 1))
                {
                    //  Complete
                    return new SolidColorBrush(Colors.Black);
                }
                else if (revitCount > 1)
                {
                    return revitCount == 2 && revitIndexes.Count == 2 ? new SolidColorBrush(Colors.Green) : new SolidColorBrush(Colors.Red);
                }
                else if (revitCount == 1)
                {
                    //  Revit only
                    return new SolidColorBrush(Colors.Blue);
                }
                else
                {
                    //  Missing
                    return new SolidColorBrush(Colors.Gray);
                }
            }
        }


        [Newtonsoft.Json.JsonIgnore]
        public System.Windows.Thickness BorderThickness
        {
            get
            {
                // The thick border needs manual reconciliation or both source types; e.g. one
                // Excel and two Revit entries give thickness 3 together with a green or red brush.
                return this.IsManuallyReconciled || (this.SourceInfoContainsExcel && this.SourceInfoContainsRevit) ? new System.Windows.Thickness(3) : new System.Windows.Thickness(1);
            }
        }
        [Newtonsoft.Json.JsonIgnore]
        public System.Windows.Media.Brush Background
        {
            get
            {
                // Uses the same counting and branch order as BorderBrush, mapped to lighter fills.
                int excelCount = 0;
                int revitCount = 0;
                List<int> revitIndexes = new List<int>();
                foreach (var info in this.SourceInformation)
                {
                    if (info.SourceType == Enums.SourceType.Excel) { excelCount++; }
                    else if (info.SourceType == Enums.SourceType.Revit)
                    {
                        revitCount++;
                        if (!revitIndexes.Contains(info.SourceDocumentIndex))
                        {
                            revitIndexes.Add(info.SourceDocumentIndex);
                        }
                    }
                }

                if (this.IsManuallyReconciled || (excelCount >= 1 && revitCount == 1))
                {
                    // In the complete case the first in-connector decides. The fill is LightBlue
                    // when the node is manually reconciled, or when that connector's connections
                    // are valid and its RunCountDisplay has no "/". Otherwise it is AliceBlue. A
                    // node with no in-connector is LightBlue.
                    if (this.InConnectors != null && this.InConnectors.Count > 0)
                    {
                        if (this.IsManuallyReconciled || (this.InConnectors[0].AreConnectionsValid() && !this.InConnectors[0].RunCountDisplay.Contains("/")))
                        {
                            //  Complete
                            return new SolidColorBrush(Colors.LightBlue);
                        }
                        else
                        {
                            //  Invalid
                            return new SolidColorBrush(Colors.AliceBlue);
                        }
                    }
                    else
                    {
                        return new SolidColorBrush(Colors.LightBlue);
                    }
                }
                else if (revitCount > 1)
                {
                    // Two Revit entries from two distinct documents fill LightGreen; any other
                    // case with several Revit entries fills LightPink.
                    return revitCount == 2 && revitIndexes.Count == 2 ? new SolidColorBrush(Colors.LightGreen) : new SolidColorBrush(Colors.LightPink);
                }
                else if (revitCount == 1)
                {
                    return new SolidColorBrush(Colors.LightYellow); //  Revit only
                }
                else
                {
                    return new SolidColorBrush(Colors.White);   //  Missing
                }
            }
        }
        /// <summary>
        /// Nothing in this class sets it; IsNodeDisplayedMultipleTimes is true only when it exceeds
        /// one.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public int NodeDisplayCount { get; set; }
        [Newtonsoft.Json.JsonIgnore]
        public bool IsNodeDisplayedMultipleTimes { get { return this.NodeDisplayCount > 1; } }
        /// <summary>
        /// Nodes start expanded.
        /// </summary>
        private bool _IsExpanded = true;
        [Newtonsoft.Json.JsonIgnore]
        public bool IsExpanded
        {
            get { return this._IsExpanded; }
            set
            {
                // The value is stored even without an Owner, but the cascade and notifications run
                // only when Owner is set. Each out-connector's destination gets the same value and
                // its setter repeats the process, so collapsing a node collapses its whole
                // downstream branch.
                this._IsExpanded = value;
                if (this.Owner != null)
                {
                    foreach (var outConn in this.OutConnectors)
                    {
                        if (outConn != null)
                        {
                            if (outConn.Destination != null)
                            {
                                outConn.Destination.IsExpanded = this._IsExpanded;
                            }
                            outConn.NotifyPropertiesChanged();
                        }
                    }
                    this.NotifyPropertiesChanged();
                }
            }
        }
        /// <summary>
        /// Shows ".." only on a collapsed node that has out-connectors.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string IsExpandedText { get { return !this.IsExpanded && this.OutConnectors.Count > 0 ? ".." : string.Empty; } }
        /// <summary>
        /// Only the first in-connector counts; any others do not affect visibility.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public bool IsVisible
        {
            get
            {
                //  Return true unless there is an inbound relationship and it is not visible
                return this.InConnectors == null || this.InConnectors.Count == 0 || this.InConnectors[0].IsVisible;
            }
        }
        /// <summary>
        /// Mirrors the first in-connector's Visibility, so the node is hidden along with that
        /// connector; with no in-connector it is Visible.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public System.Windows.Visibility Visibility
        {
            get
            {
                //  Visible unless there is an inbound relationship that is not visible
                return this.InConnectors != null && this.InConnectors.Count > 0 ? this.InConnectors[0].Visibility : System.Windows.Visibility.Visible;
            }
        }
        private bool _IsManuallyReconciled = false;
        /// <summary>
        /// Is this node manually reconciled?  Used for type conflicts
        /// </summary>
        public bool IsManuallyReconciled
        {
            get { return this._IsManuallyReconciled; }
            set
            {
                // The side effects need an Owner. First the in-connector and out-connectors
                // refresh their bindings, then the node itself, then the owner is told of the
                // change and recomputes its percent complete.
                this._IsManuallyReconciled = value;
                if (this.Owner != null)
                {
                    if (this.InConnectors.Count > 0) { this.InConnectors[0].NotifyPropertiesChanged(); }
                    foreach (var outConn in this.OutConnectors) { outConn.NotifyPropertiesChanged(); }
                    this.NotifyPropertiesChanged();
                    this.Owner.OnNodeIsManuallyReconciledChanged(this);
                    this.Owner.CalculatePercentComplete();
                }
            }
        }
        /// <summary>
        /// Check mark shown to bound views when the node is reconciled.
        /// </summary>
        [Newtonsoft.Json.JsonIgnore]
        public string IsManuallyReconciledText { get { return this.IsManuallyReconciled ? "✔" : string.Empty; } }
        [Newtonsoft.Json.JsonIgnore]
        public double BranchWidth { get; set; }
        #endregion


        #region Public methods

        public void RemoveRevitSourceInformation(string sUniqueId)
        {
            // Walks by index and steps nX back after each RemoveAt, so the element shifted into
            // the freed slot is still checked; e.g. removing at 2 moves the old item 3 into slot
            // 2, and the loop checks slot 2 again.
            for (int nX = 0; nX < this.SourceInformation.Count; nX++)
            {
                var source = this.SourceInformation[nX];
                // The whole entry is dropped when its UniqueIds contain the id, even if it lists
                // other ids too.
                if (source.SourceType == Enums.SourceType.Revit && source.UniqueIds.Contains(sUniqueId))
                {
                    this.SourceInformation.RemoveAt(nX);
                    nX--;
                }
            }
            // A node left with no sources is detached: its first in-connector loses its
            // Destination and each out-connector loses its Origin, while the connectors stay in
            // the lists.
            if (this.SourceInformation.Count == 0)
            {
                if (this.InConnectors.Count > 0)
                {
                    this.InConnectors[0].Destination = null;
                }
                foreach (var outConn in this.OutConnectors)
                {
                    outConn.Origin = null;
                }
            }
            this.NotifyPropertiesChanged();
        }

        /// <summary>
        /// Groups Revit unique ids by source document name. Entries whose SourceDocumentIndex falls
        /// outside Owner.SourceDocuments are skipped, and documents with the same name merge into
        /// one list. Owner must be set whenever any Revit source entry exists.
        /// </summary>
        public Dictionary<string, List<string>> AllRevitUniqueHandles()
        {
            Dictionary<string, List<string>> ret = new Dictionary<string, List<string>>();
            foreach (var source in this.RevitSourceInformation)
            {
                if (source.SourceDocumentIndex > -1 && source.SourceDocumentIndex < this.Owner.SourceDocuments.Count)
                {
                    if (!ret.ContainsKey(this.Owner.SourceDocuments[source.SourceDocumentIndex].Name))
                    {
                        ret[this.Owner.SourceDocuments[source.SourceDocumentIndex].Name] = new List<string>();
                    }
                    ret[this.Owner.SourceDocuments[source.SourceDocumentIndex].Name].AddRange(source.UniqueIds);
                }
            }
            return ret;
        }

        #endregion


        #region Overrides

        [System.Diagnostics.DebuggerHidden]
        public override string ToString()
        {
            return string.Format("NODE  Name={0}  Room={1}  Zone={2}  Level={3}  Refs={4}",
                this.Name, this.Location.Room, this.Location.Zone, this.Location.Level, this.SourceInformation.Count);
        }

        #endregion

    }

    public static class FamilyFilePath
    {
        /// <summary>
        /// Computed once per process from the current user's roaming application data folder plus
        /// the application name.
        /// </summary>
        private static readonly string defaultFamilyFolderPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Calrerel.Stratus.Works.Revit.Constants.ApplicationData.APPNAME);

        /// <summary>
        /// All file names come from this map; the methods below derive paths, types and family
        /// names from it.
        /// </summary>
        private static Dictionary<Calrerel.Stratus.Works.Revit.Enums.FamilyFileType, string> _FileNameMap = new Dictionary<Calrerel.Stratus.Works.Revit.Enums.FamilyFileType, string>()
        {
            {Calrerel.Stratus.Works.Revit.Enums.FamilyFileType.BackBox, "Back Box.rfa" },
            {Calrerel.Stratus.Works.Revit.Enums.FamilyFileType.Blank, "Blank.rfa" },
            {Calrerel.Stratus.Works.Revit.Enums.FamilyFileType.Bracket, "Bracket.rfa" },
            {Calrerel.Stratus.Works.Revit.Enums.FamilyFileType.Cover, "Cover.rfa" },
            {Calrerel.Stratus.Works.Revit.Enums.FamilyFileType.ExtensionRing, "Extension Ring.rfa" },
            {Calrerel.Stratus.Works.Revit.Enums.FamilyFileType.MudRing, "Mud Ring.rfa" },
            {Calrerel.Stratus.Works.Revit.Enums.FamilyFileType.Receptacle, "Receptacle.rfa" },
            {Calrerel.Stratus.Works.Revit.Enums.FamilyFileType.Switch, "Switch.rfa" },
            {Calrerel.Stratus.Works.Revit.Enums.FamilyFileType.ThreePositionHost, "In Wall Assembly.rfa" },
        };

        public static string GetLocalPath(string revitVersionNumber, Calrerel.Stratus.Works.Revit.Enums.FamilyFileType familyFileType)
        {
            // The layout is app data folder, application name, version, file name. For an unmapped
            // type the file name is empty, which Path.Combine skips, so the result is the version
            // folder.
            return System.IO.Path.Combine(defaultFamilyFolderPath, revitVersionNumber, GetFileName(familyFileType));
        }

        public static Enums.FamilyFileType GetFamilyFileType(string familyName)
        {
            // Matches familyName plus ".rfa" against the mapped file names, ignoring case; e.g.
            // "mud ring" becomes "mud ring.rfa" and returns MudRing, and "In Wall Assembly"
            // returns ThreePositionHost. A null name throws NullReferenceException, and a name
            // with no match throws ArgumentOutOfRangeException.
            string comparedTo = familyName.ToLower();

            foreach (var item in _FileNameMap)
            {
                if (item.Value.ToLower() == $"{comparedTo}.rfa") { return item.Key; }
            }

            throw new ArgumentOutOfRangeException($"Unexpected familyName,  {familyName}");
        }

        private static string GetFileName(Calrerel.Stratus.Works.Revit.Enums.FamilyFileType familyFileType)
        {
            var ret = string.Empty;

            if (_FileNameMap.ContainsKey(familyFileType))
            {
                ret = _FileNameMap[familyFileType];
            }

            return ret;
        }

        public static string GetFamilyName(Enums.FamilyFileType familyFileType)
        {
            if (_FileNameMap.ContainsKey(familyFileType))
            {
                // Strips ".rfa", so ThreePositionHost gives "In Wall Assembly"; unmapped types
                // give an empty string.
                return _FileNameMap[familyFileType].Replace(".rfa", "");
            }
            return string.Empty;
        }

    }
}
