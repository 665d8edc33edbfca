/*
 * Holds conduit pull analysis output for JSON exchange and data binding. A project owns a
 * collection of per-run results, and each result owns rows for individual connectables. A result
 * takes From, To and the connectables' unique ids from a system graph whose anchor is an IConduit,
 * and derives an overall verdict from its four result strings. The project writes type names where
 * needed and ignores them when reading back.
 */
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Interfaces;

using Newtonsoft.Json;

using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class ConduitPullProject : INotifyPropertyChanged
    {
        public ConduitPullProject()
        {
        }
        /// <summary>
        /// Property Changed Event Handler
        /// 
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }

        public const string JsonSchemaVersion21 = "2.1";

        public string JsonSchemaVersionNumber { get; private set; }

        private ObservableCollection<ConduitPullResults> _Results;
        /// <summary>
        /// The getter creates the collection on first access, so reading Results never yields null.
        /// A deserialiser can fill the existing collection through the getter despite the private
        /// setter.
        /// </summary>
        public ObservableCollection<ConduitPullResults> Results
        {
            get
            {
                if (_Results == null)
                {
                    _Results = new ObservableCollection<ConduitPullResults>();
                }
                return _Results;
            }
            private set
            {
                _Results = value;
                NotifyPropertyChanged("Results");
            }
        }

        /// <summary>
        /// With TypeNameHandling.None, the $type entries that GetJSON may write are not used to
        /// choose concrete types when reading.
        /// </summary>
        public static ConduitPullProject CreateFromJsonString(string sJSON)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.None
            };

            return JsonConvert.DeserializeObject<ConduitPullProject>(sJSON, settings);
        }

        /// <summary>
        /// ReferenceLoopHandling.Ignore drops references that would loop back into an object
        /// already being written. TypeNameHandling.Auto writes $type only where a value's runtime
        /// type differs from its declared type.
        /// </summary>
        public string GetJSON(bool useIndentFormatting = false)
        {
            JsonSerializerSettings settings = new JsonSerializerSettings
            {
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                TypeNameHandling = TypeNameHandling.Auto
            };

            Formatting formatting = useIndentFormatting ? Formatting.Indented : Formatting.None;

            return JsonConvert.SerializeObject(this, formatting, settings);
        }

    }

    public class ConduitPullResults : INotifyPropertyChanged
    {
        /// <summary>
        /// When the graph, its system node or its anchor is missing, or the anchor is not an
        /// IConduit, From and To stay null and UniqueIds stays empty. The wire fields and numeric
        /// totals start at empty or 0 either way.
        /// </summary>
        public ConduitPullResults(SystemGraph systemGraph)
        {
            UniqueIds = new List<string>();
            WireDatabase = "";
            WireID = "";
            NumWires = 0;
            TotalLength = 0;
            TotalBendAngle = 0;
            MaxTension = 0;
            MaxSidewallPressure = 0;

            if (systemGraph != null && systemGraph.SystemNode != null && systemGraph.SystemNode.AnchorConnectable != null
                && systemGraph.SystemNode.AnchorConnectable is IConduit)
            {
                From = (systemGraph.SystemNode.AnchorConnectable as IConduit).From;
                To = (systemGraph.SystemNode.AnchorConnectable as IConduit).To;
                UniqueIds = systemGraph.GetAllConnectableUniqueIds();
            }
        }

        string _Settings;
        public string Settings
        {
            get { return _Settings; }
            set { _Settings = value; }
        }

        public List<string> UniqueIds { get; private set; }

        /// <summary>
        /// Unique settings that were in use or defaulted to while
        /// completing the pull analysis - e.g. Wire Configuration.
        /// </summary>
        public string PullSettings { get; set; }

        public string SystemDescription { get; set; }

        public string RunID { get; set; }

        public string From { get; set; }

        public string To { get; set; }

        public string WireData { get; set; }

        public int NumWires { get; set; }

        public WireConfigurationType WireConfiguration { get; set; }

        public string WireID { get; set; }

        public string WireDatabase { get; set; }

        public double AllowableFillPercent { get; set; }

        public double ActualFillPercent { get; set; }

        public double JamRatio { get; set; }

        public int PartCount { get; set; }

        public double TotalLength { get; set; }

        public double TotalBendAngle { get; set; }

        public double TotalReelResistance { get; set; }

        public double AllowableTotalTension { get; set; }

        public double AllowableSidewallPressure { get; set; }

        public double AllowableTotalBendAngle { get; set; }

        public double AllowablePullLength { get; set; }

        public double MaxTension { get; set; }

        public double MaxSidewallPressure { get; set; }

        public string TotalBendAngleResult { get; set; }

        public string MaxPullLengthResult { get; set; }

        public string TensionResult { get; set; }

        public string SidewallPressureResult { get; set; }

        /// <summary>
        /// Derived from the four result strings in priority order and left out of JSON. Any
        /// "Failure" wins first. Next comes a TensionResult of "Exceeds Fill" or "Jam Possible",
        /// then any "Invalid" among the bend angle, tension and sidewall results, and otherwise
        /// "Acceptable". For example, TensionResult "Jam Possible" with TotalBendAngleResult
        /// "Invalid" gives "Jam Possible", and null strings count as no finding.
        /// </summary>
        [JsonIgnore]
        public string OverallResult
        {
            get
            {
                if (TotalBendAngleResult == "Failure" ||
                    TensionResult == "Failure" ||
                    SidewallPressureResult == "Failure" ||
                    MaxPullLengthResult == "Failure")
                {
                    return "Failure";
                }
                else if (TensionResult == "Exceeds Fill")
                {
                    return "Exceeds Fill";
                }
                else if (TensionResult == "Jam Possible")
                {
                    return "Jam Possible";
                }
                else if (TotalBendAngleResult == "Invalid" ||
                    TensionResult == "Invalid" ||
                    SidewallPressureResult == "Invalid")
                {
                    return "Invalid";
                }

                return "Acceptable";
            }
        }

        private ObservableCollection<ConduitPullResultsRow> _Rows = new ObservableCollection<ConduitPullResultsRow>();

        /// <summary>
        /// Starts as an empty collection. Replacing it raises no PropertyChanged, so bound views
        /// see only changes made inside the collection.
        /// </summary>
        public ObservableCollection<ConduitPullResultsRow> Rows
        {
            get { return _Rows; }
            set { _Rows = value; }
        }

        #region INotifyPropertyChanged Members  
        /// <summary>
        /// Property Changed Event Handler
        /// 
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Used to provide OnPropertyChanged Event notification - Used for UI binding changes to update
        /// automatically.
        /// </summary>
        public void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }

        #endregion

    }

    public class ConduitPullResultsRow : INotifyPropertyChanged
    {
        /// <summary>
        /// Only UniqueId is filled from the connectable, and it stays null when none is given. All
        /// other properties start at their defaults.
        /// </summary>
        public ConduitPullResultsRow(IConnectable connectable)
        {
            if (connectable != null)
            {
                UniqueId = connectable.UniqueId;
            }
        }

        public string UniqueId { get; set; }

        public int Index { get; set; }

        public string Type { get; set; }

        public double Length { get; set; }

        public double BendRadius { get; set; }

        public double BendAngle { get; set; }

        public string BendAngleResult { get; set; }

        public string MaxPullLengthResult { get; set; }

        public double TensionStart { get; set; }

        public string TensionStartResult { get; set; }

        public double TensionEnd { get; set; }

        public string TensionEndResult { get; set; }

        public double SidewallPressure { get; set; }
        
        public string SidewallPressureResult { get; set; }

        
        #region INotifyPropertyChanged Members  
        /// <summary>
        /// Property Changed Event Handler
        /// 
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Used to provide OnPropertyChanged Event notification - Used for UI binding changes to update
        /// automatically.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }

        }

        #endregion

    }
}
