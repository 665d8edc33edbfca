/*
 * Backs a screen for setting up an Excel import: the user picks a workbook, a worksheet, how many
 * header rows there are and where they start, and then links worksheet columns to a fixed set of
 * Mapping entries. Setting the path loads the worksheet names. Changing the worksheet or either
 * header setting re-reads a preview DataTable and rebuilds the column header list, and once the
 * view is loaded it also guesses column targets by alias and by edit distance. Each Mapping's
 * PropertyChanged is hooked so that giving a column to one mapping takes it from the others and
 * save state is re-evaluated. BuildWorksheetMap snapshots the mappings as clones; LoadWorksheetMap
 * restores them by column index.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using Calrerel.Stratus.Works.Revit.Excel;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Logging;
using Calrerel.Stratus.Works.Revit.Schedules.Feeder;

namespace Calrerel.Stratus.Works.Revit.UserInterface.ViewModels
{
    public class ImportConfiguratorVM : INotifyPropertyChanged
    {
        #region Constants

        /// <summary>
        /// Separates a header prefix from the header text inside a DataTable column name;
        /// ParsePrefixAndName splits on it and skips its 3 characters with a hard-coded +3, so
        /// changing its length means changing that offset too.
        /// </summary>
        private const string DELIMITER = "^^^";

        #endregion

        #region Fields

        /// <summary>
        /// Receives warnings when worksheet names can't be read and errors thrown while a worksheet
        /// is read.
        /// </summary>
        private ILogger logger;

        private string configurationName;
        private string currentWorksheetName;
        private string excelFilePath;

        /// <summary>
        /// Both header settings start at 1 and are assigned through their fields in the constructor
        /// and in LoadWorksheetMap, so setting them there does not trigger a rebuild.
        /// </summary>
        private int headerRowStartNumber;
        private int numberOfHeaderRows;

        /// <summary>
        /// Set to null at the start of each rebuild, so it stays null when no table could be read,
        /// for example when there is no path or a read throws.
        /// </summary>
        private DataTable worksheetDataTable;

        /// <summary>
        /// Holds the "&lt;Select All&gt;" sentinel first, then the workbook's sheet names;
        /// BuildDataTable checks for that exact sentinel text.
        /// </summary>
        private ObservableCollection<string> worksheetNames;
        private ObservableCollection<Mapping> mappingList;
        /// <summary>
        /// Index 0 is always a blank header with empty HeaderText, which stands for "no column"
        /// when Mapping_PropertyChanged takes a column away from a mapping.
        /// </summary>
        private ObservableCollection<ColumnHeader> worksheetColumnHeaders;

        /// <summary>
        /// Starts with an empty string so that a blank choice always exists, followed by the names
        /// passed to the constructor.
        /// </summary>
        private ObservableCollection<string> parameterNames;

        #endregion

        #region Properties

        /// <summary>
        /// Gates automatic column matching in BuildDataTable; while it is false, rebuilding headers
        /// leaves every mapping target as it was.
        /// </summary>
        public bool IsViewLoaded { get; set; }

        /// <summary>
        /// Names the configuration name must not match; Contains uses default string equality, so
        /// the check is case-sensitive.
        /// </summary>
        public IEnumerable<string> OtherConfigurationNames { get; set; }

        public string ConfigurationName
        {
            get { return configurationName; }
            // Also raises the two derived properties, because both of them depend on the name.
            set
            {
                if (configurationName != value)
                {
                    configurationName = value;
                    OnPropertyChanged("ConfigurationName");
                    OnPropertyChanged("IsConfigurationNameValid");
                    OnPropertyChanged("IsSaveEnabled");
                }
            }
        }

        public string CurrentWorksheetName
        {
            get { return currentWorksheetName; }
            // Any real change re-reads the preview with the current header settings; setting the
            // same name again does nothing.
            set
            {
                if (currentWorksheetName != value)
                {
                    currentWorksheetName = value;
                    OnPropertyChanged("CurrentWorksheetName");
                    BuildDataTable(currentWorksheetName, numberOfHeaderRows, headerRowStartNumber);
                }
            }
        }

        public string ExcelFilePath
        {
            get { return excelFilePath; }
            // Change notifications fire only when the path differs, but the worksheet names are
            // reloaded on every assignment of a path to an existing file, even when it is
            // unchanged.
            set
            {
                if (excelFilePath != value)
                {
                    excelFilePath = value;
                    OnPropertyChanged("ExcelFileNameOnly");
                    OnPropertyChanged("ExcelFilePath");
                }

                if (File.Exists(ExcelFilePath)) { LoadWorksheetNames(value); }
            }
        }

        public string ExcelFileNameOnly
        {
            // Returns an empty string when the path is unset or the file no longer exists, so the
            // label clears instead of showing a stale name.
            get
            {
                if(!string.IsNullOrEmpty(excelFilePath))
                {
                    var info = new FileInfo(excelFilePath);
                    if(info.Exists) { return info.Name; }
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// These three lists hold earlier choices of parameters.
        /// MatchParameterNameToSelectedParameters reads them for the Equipment Origin, Equipment
        /// Destination and Run ID mappings.
        /// </summary>
        public List<string> SelectedParametersFrom { get; set; }

        public List<string> SelectedParametersTo { get; set; }

        public List<string> SelectedParametersRunId { get; set; }

        public ObservableCollection<Mapping> MappingList => mappingList;

        public int NumberOfHeaderRows
        {
            get { return numberOfHeaderRows; }
            // Like the other two preview inputs, a changed value re-reads the sheet, so the header
            // list and any automatic matching follow the new row count.
            set
            {
                if (numberOfHeaderRows != value)
                {
                    numberOfHeaderRows = value;
                    OnPropertyChanged("NumberOfHeaderRows");
                    BuildDataTable(currentWorksheetName, numberOfHeaderRows, headerRowStartNumber);
                }
            }
        }

        public int HeaderRowStartNumber
        {
            get { return headerRowStartNumber; }
            // Where the header rows begin, passed through to the reader along with the row count;
            // a change triggers the same rebuild.
            set
            {
                if (headerRowStartNumber != value)
                {
                    headerRowStartNumber = value;
                    OnPropertyChanged("HeaderRowStartNumber");
                    BuildDataTable(currentWorksheetName, numberOfHeaderRows, headerRowStartNumber);
                }
            }
        }

        public DataTable WorksheetDataTable => worksheetDataTable;

        public ObservableCollection<string> WorksheetNames => worksheetNames;

        /// <summary>
        /// The "&lt;Select All&gt;" sentinel counts toward Any, so this is true once any existing
        /// file has been loaded, even one whose sheet names could not be read.
        /// </summary>
        public bool WorksheetNamesHasValues => WorksheetNames.Any() && !string.IsNullOrEmpty(ExcelFilePath);

        public ObservableCollection<string> ParameterNames => parameterNames;

        public ObservableCollection<ColumnHeader> WorksheetColumnHeaders => worksheetColumnHeaders;

        public bool IsConfigurationNameValid
        {
            get
            {
                // Needs OtherConfigurationNames to be non-null; the constructor sets it to an
                // empty array for that reason.
                return !string.IsNullOrWhiteSpace(ConfigurationName) && !OtherConfigurationNames.Contains(ConfigurationName);
            }
        }

        public bool IsSaveEnabled
        {
            // Saving needs a valid, unused name and every mapping to report IsValid; the first
            // invalid mapping ends the loop with false.
            get
            {
                if(!IsConfigurationNameValid) { return false; }

                foreach (Mapping i in mappingList)
                {
                    if (!i.IsValid) { return false; }
                }

                return true;
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// The collections, mappings and header defaults are set up before any property can rebuild
        /// the preview. A null parameter list leaves only the blank choice in ParameterNames.
        /// </summary>
        public ImportConfiguratorVM(List<string> availableParameterNames, List<string> selectedFromParameters, List<string> selectedToParameters, List<string> selectedRunIdParameters, ILogger logger)
        {
            this.logger = logger;
            worksheetNames = new ObservableCollection<string>();
            worksheetColumnHeaders = new ObservableCollection<ColumnHeader>();
            worksheetDataTable = new DataTable();
            OtherConfigurationNames = new string[0];
            // Creates the mapping list with its change handlers already attached, so target edits
            // made later are deduplicated from the start.
            mappingList = InitializeLocalMapping();
            numberOfHeaderRows = 1;
            headerRowStartNumber = 1;

            SelectedParametersFrom = selectedFromParameters;
            SelectedParametersTo = selectedToParameters;
            SelectedParametersRunId = selectedRunIdParameters;

            parameterNames = new ObservableCollection<string>() { "" };
            if (availableParameterNames == null) { return; }
            foreach (string i in availableParameterNames) { parameterNames.Add(i); }
        }

        #endregion

        #region Methods        

        /// <summary>
        /// Clones every template mapping from ColumnHeaderMapper so that edits here never reach the
        /// templates. Handlers are attached only to the clones.
        /// </summary>
        private ObservableCollection<Mapping> InitializeLocalMapping()
        {
            ObservableCollection<Mapping> newMapping = new ObservableCollection<Mapping>();

            var compareMapping = new ColumnHeaderMapper();

            foreach (Mapping i in compareMapping.ColumnHeaderMap)
            {
                newMapping.Add(i.Clone());
            }

            foreach (Mapping i in newMapping)
            {
                i.PropertyChanged += Mapping_PropertyChanged;
            }

            return newMapping;
        }

        /// <summary>
        /// Runs for every property change on any mapping. Only a Target change triggers
        /// deduplication, but IsSaveEnabled is re-raised in every case because validity may depend
        /// on other properties.
        /// </summary>
        private void Mapping_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // check to see if a target value was changed
            if (e.PropertyName == "Target")
            {
                Mapping changedMapping = sender as Mapping;
                if (changedMapping != null && changedMapping.Target != null)
                {
                    // check if another target has same value. if so, set that one to null
                    foreach (Mapping i in mappingList)
                    {
                        // Column identity is compared by ColumnIndex, not by reference. Mappings
                        // whose label contains "Insulation" or "Wire Type" are exempt, so several
                        // of them can share one column. Setting i.Target here raises this handler
                        // again for i.
                        if (i != changedMapping && i.Target != null && i.Target.ColumnIndex == changedMapping.Target.ColumnIndex && !i.MappingLabel.Contains("Insulation") && !i.MappingLabel.Contains("Wire Type"))
                        {
                            // Resets the other mapping to the blank header, not null, so the
                            // mapping shows an empty choice in the header list.
                            i.Target = WorksheetColumnHeaders.FirstOrDefault(x => x.HeaderText == String.Empty);
                        }
                    }
                }
            }

            OnPropertyChanged("IsSaveEnabled");
        }

        /// <summary>
        /// The list is cleared first, so a failed read leaves only the sentinel. Since a null path
        /// returns before the sentinel is added, that case leaves the list fully empty.
        /// </summary>
        private void LoadWorksheetNames(string value)
        {
            WorksheetNames.Clear();
            if (value == null)
            {
                OnPropertyChanged("WorksheetNamesHasValues");
                return; 
            }

            WorksheetNames.Add("<Select All>");

            var reader = new ExcelDocumentReader();
            // The local list hides the field of the same name; the capitalised WorksheetNames
            // property is the bound collection being filled.
            List<string> worksheetNames = reader.ReadWorksheetNames(value);

            if(worksheetNames.Any())
            {
                foreach (string i in worksheetNames)
                {
                    WorksheetNames.Add(i);
                }
            }
            else
            {
                logger.WarnFormat("Could not read worksheet names from the workbook \"{0}\"", ExcelFilePath);
            }

            OnPropertyChanged("WorksheetNamesHasValues");
        }

        /// <summary>
        /// Reads up to the fixed row cap into a preview table, then lists its visible columns as
        /// ColumnHeader entries numbered from 0. Notifications are raised even after an error, so
        /// the view always refreshes.
        /// </summary>
        private void BuildDataTable(string worksheetName, int columnHeaderRowCount, int headerRowStartNumber)
        {
            if (string.IsNullOrEmpty(worksheetName)) { return; }

            var reader = new ExcelDocumentReader();

            // The same cap of 33 is passed to the reader in both branches below.
            int maxRowCount = 33;

            worksheetDataTable = null;

            try
            {
                // "<Select All>" does not combine sheets here; the preview and the column headers
                // come from the first worksheet the reader returns.
                if (worksheetName == "<Select All>")
                {
                    string firstWorksheet = reader.ReadWorksheetNames(ExcelFilePath).FirstOrDefault();
                    if (firstWorksheet != null && !string.IsNullOrEmpty(ExcelFilePath))
                    {
                        worksheetDataTable = reader.ReadWorksheetAsDataTable(ExcelFilePath, firstWorksheet, columnHeaderRowCount, headerRowStartNumber, maxRowCount);
                    }
                    else
                    {
                        logger.WarnFormat("Could not read worksheet names from the workbook \"{0}\"", ExcelFilePath);
                    }
                }
                else if (!string.IsNullOrEmpty(ExcelFilePath))
                {
                    worksheetDataTable = reader.ReadWorksheetAsDataTable(ExcelFilePath, worksheetName, columnHeaderRowCount, headerRowStartNumber, maxRowCount);
                }

                // instead of allowing user to choose column headers, which they might decide to do so incorrectly, we just use the
                // built in column header names. Sanitizing the data is much easier, and it allows us now to automatically build mapping
                // based on column header
                worksheetColumnHeaders.Clear();
                // The blank entry is added before the real columns and carries no ColumnIndex
                // assignment, so real columns count from 0 after it.
                worksheetColumnHeaders.Add(new ColumnHeader() { HeaderText = string.Empty });
                if (worksheetDataTable != null)
                {
                    // idx counts only columns that are kept. For the columns [ROWINDEX, A, B], A
                    // gets index 0 and B gets index 1, which is the index that saved maps and
                    // deduplication compare.
                    int idx = 0;
                    foreach (DataColumn i in worksheetDataTable.Columns)
                    {
                        if (i.Caption != "^^^ROWINDEX^^^")
                        {
                            string prefix = string.Empty;
                            string name = i.ColumnName;

                            // The prefix and name set just above are overwritten here, because out
                            // parameters are always assigned by ParsePrefixAndName.
                            ParsePrefixAndName(i.ColumnName, out prefix, out name);

                            worksheetColumnHeaders.Add(new ColumnHeader()
                            {
                                ColumnIndex = idx,
                                HeaderPrefix = prefix,
                                HeaderText = name
                            });

                            idx++;
                        }
                    }
                }

                // Runs after the header list is rebuilt, so the matching sees only the new
                // columns; before the view loads no targets are guessed.
                if (IsViewLoaded) { TryMapColumnsAutomatic(worksheetColumnHeaders, mappingList); }
            }
            catch (Exception ex)
            {
                logger.Error(ex, "Error reading excel file.");
            }

            OnPropertyChanged("WorksheetDataTable");
            OnPropertyChanged("WorksheetColumnHeaders");
            OnPropertyChanged("MappingList");
        }

        /// <summary>
        /// Splits on the delimiter. For "Feeder^^^Size" the result is prefix "Feeder" and name
        /// "Size". For "^^^Size" the name becomes "Size" with no prefix. For text ending in the
        /// delimiter, the prefix gets the text with every delimiter removed and the name is left as
        /// given.
        /// </summary>
        private void ParsePrefixAndName(string columnName, out string prefix, out string name)
        {
            prefix = string.Empty;
            name = columnName;

            if (columnName.Contains(DELIMITER))
            {
                if (columnName.StartsWith(DELIMITER))
                {
                    name = columnName.Replace(DELIMITER, "");
                }
                else if (columnName.EndsWith(DELIMITER))
                {
                    prefix = columnName.Replace(DELIMITER, "");
                }
                else
                {
                    // Only the first delimiter splits the text; any later delimiter stays in the
                    // name. The index is always above 0 here because the leading case was handled
                    // above.
                    int delimiterIndex = columnName.IndexOf(DELIMITER);
                    if (delimiterIndex > 0)
                    {
                        prefix = columnName.Substring(0, delimiterIndex);
                        name = columnName.Substring(delimiterIndex + 3);
                    }
                }
            }
        }

        /// <summary>
        /// Fills the fixed alias pairs first, then fuzzy-matches each unmapped mapping label
        /// against every header. Without the Any guard, First on an empty distance set would throw.
        /// </summary>
        private void TryMapColumnsAutomatic(IEnumerable<ColumnHeader> columnHeaders, IEnumerable<Mapping> mappingList)
        {
            if(columnHeaders.Any())
            {
                TryMapColumnAlias(columnHeaders, mappingList, "Run ID*", "Id");
                TryMapColumnAlias(columnHeaders, mappingList, "Equipment Origin*", "From");
                TryMapColumnAlias(columnHeaders, mappingList, "Equipment Destination*", "To");
                TryMapColumnAlias(columnHeaders, mappingList, "Panel Type", "MLO / MCB");
                TryMapColumnAlias(columnHeaders, mappingList, "Panel AIC Rating", "KAIC");
                TryMapColumnAlias(columnHeaders, mappingList, "Panel Feed Location", "Top or Bottom Fed");
                TryMapColumnAlias(columnHeaders, mappingList, "Feeder Tag", "Feeder Size");
                // Feeder Sets gets two aliases. "Parallel" is tried only when "Sets" found no
                // column, because TryMapColumnAlias skips mappings that already have a target.
                TryMapColumnAlias(columnHeaders, mappingList, "Feeder Sets*", "Sets");
                TryMapColumnAlias(columnHeaders, mappingList, "Feeder Sets*", "Parallel");
                TryMapColumnAlias(columnHeaders, mappingList, "Carrier Size", "Conduit Size");
                TryMapColumnAlias(columnHeaders, mappingList, "Wire Quantity", "Wire Qty");
                TryMapColumnAlias(columnHeaders, mappingList, "Installation Type", "Installation");

                // A snapshot taken after the alias pass. Columns taken by the fuzzy loop below are
                // not added to it, so a later mapping can take the same header; the change handler
                // then resets the earlier mapping unless it is exempt.
                List<ColumnHeader> claimedColumns = mappingList.Select(x => x.Target).Where(x => x != null).ToList();
                foreach (Mapping i in mappingList)
                {
                    string mappingLabel = i.MappingLabel.ToUpper();
                    // Keyed by distance, so when several headers are equally close the last one
                    // wins. Then FirstOrDefault picks the first header with that text, which
                    // matters when header texts repeat.
                    Dictionary<int, string> stringDistances = new Dictionary<int, string>();
                    foreach (ColumnHeader j in columnHeaders)
                    {
                        // The blank header takes part too; its distance equals the label's length.
                        int distance = mappingLabel.ToUpper().GetLevenshteinDistance(j.HeaderText.ToUpper());
                        stringDistances[distance] = j.HeaderText;
                    }

                    int minDistance = stringDistances.OrderBy(x => x.Key).First().Key;
                    int MAX_LEVENSHTEIN_DISTANCE = 5;
                    // Any header within 0 to 4 edits of the label is accepted, but only for
                    // mappings that have no target yet and only for a column that no alias match
                    // or restored target holds. Those are therefore never overwritten.
                    if (minDistance < MAX_LEVENSHTEIN_DISTANCE && i.Target == null && !claimedColumns.Any(x => x.HeaderText == stringDistances[minDistance]))
                    {
                        i.Target = columnHeaders
                            .FirstOrDefault(x => x.HeaderText == stringDistances[minDistance]);

                        // Each mapping that gets a column by fuzzy matching also gets its
                        // parameter name filled from earlier selections where one applies.
                        MatchParameterNameToSelectedParameters(i);
                    }
                }
            }
        }

        /// <summary>
        /// Handles only these three exact labels; every other mapping is left unchanged. Each
        /// branch sets the first earlier choice found in ParameterNames, because the empty-name
        /// check blocks later entries. A ParameterName that is already set is never replaced.
        /// </summary>
        private void MatchParameterNameToSelectedParameters(Mapping mappingItem)
        {
            // this will auto set the mapping if the user made previous selections
            // they each get optional '*' meaning required. So we can just match against the name
            if (mappingItem.MappingLabel == "Run ID*")
            {
                foreach (string source in SelectedParametersRunId)
                {
                    if (parameterNames.Contains(source) && string.IsNullOrEmpty(mappingItem.ParameterName))
                    {
                        mappingItem.ParameterName = source;
                    }
                }
            }
            else if (mappingItem.MappingLabel == "Equipment Origin*")
            {
                foreach (string source in SelectedParametersFrom)
                {
                    if (parameterNames.Contains(source) && string.IsNullOrEmpty(mappingItem.ParameterName))
                    {
                        mappingItem.ParameterName = source;
                    }
                }
            }
            else if (mappingItem.MappingLabel == "Equipment Destination*")
            {
                foreach (string destination in SelectedParametersTo)
                {
                    if (parameterNames.Contains(destination) && string.IsNullOrEmpty(mappingItem.ParameterName))
                    {
                        mappingItem.ParameterName = destination;
                    }
                }
            }
        }

        /// <summary>
        /// Case-insensitive because both sides are upper-cased. It acts only on the mapping with
        /// exactly this label and only when that mapping has no target yet.
        /// </summary>
        private void TryMapColumnAlias(IEnumerable<ColumnHeader> columnHeaders, IEnumerable<Mapping> mappingList, string mappingLabel, string columnAlias)
        {
            columnAlias = columnAlias.ToUpper();
            Mapping mappingItem = mappingList.FirstOrDefault(x => x.MappingLabel == mappingLabel);

            if (mappingItem != null && mappingItem.Target == null)
            {
                Dictionary<int, string> stringDistances = new Dictionary<int, string>();
                foreach (ColumnHeader j in columnHeaders)
                {
                    int distance = columnAlias.GetLevenshteinDistance(j.HeaderText.ToUpper());
                    stringDistances[distance] = j.HeaderText;
                }

                int minDistance = stringDistances.OrderBy(x => x.Key).First().Key;
                // Allows 0 or 1 edits, tighter than the fuzzy pass. "Wire Qty" matches the header
                // "WIRE QTY" at 0, and "Wire Qty." matches at 1.
                int MAX_LEVENSHTEIN_DISTANCE = 2;

                if (minDistance < MAX_LEVENSHTEIN_DISTANCE)
                {
                    var columnHeader = columnHeaders.FirstOrDefault(x => x.HeaderText == stringDistances[minDistance]);
                    // Compares Target references, so a column already held by any mapping, whether
                    // from an alias or a restored target, is never taken over.
                    if (!mappingList.Any(x => x.Target == columnHeader))
                    {
                        mappingItem.Target = columnHeader;
                        MatchParameterNameToSelectedParameters(mappingItem);
                    }
                }
            }
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Null or empty property names are dropped rather than raised.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null && !string.IsNullOrEmpty(propertyName))
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
        /// <summary>
        /// Builds a detached snapshot: each mapping is cloned, so later edits on this screen don't
        /// change a map that has already been built. GetMapping throws if any listed
        /// MappingProperty is missing from the list.
        /// </summary>
        public WorksheetMap BuildWorksheetMap()
        {
            return new WorksheetMap()
            {
                WorksheetName = CurrentWorksheetName,
                ColumnHeaderRowCount = NumberOfHeaderRows,
                ColumnHeaderStartRow = HeaderRowStartNumber,
                RunIDMapping = GetMapping("RunIDColumn").Clone(),
                EquipmentOriginMapping = GetMapping("EquipmentOriginColumn").Clone(),
                OriginLocationMapping = GetMapping("OriginLocationColumn").Clone(),
                EquipmentDestinationMapping = GetMapping("EquipmentDestinationColumn").Clone(),
                DestinationLocationMapping = GetMapping("DestinationLocationColumn").Clone(),
                EquipmentSizeMapping = GetMapping("EquipmentSizeColumn").Clone(),
                PanelTypeMapping = GetMapping("PanelTypeColumn").Clone(),
                VoltageMapping = GetMapping("VoltageColumn").Clone(),
                PanelAicRatingMapping = GetMapping("PanelAicRatingColumn").Clone(),
                PanelFeedLocationMapping = GetMapping("PanelFeedLocationColumn").Clone(),
                FeederTagMapping = GetMapping("FeederTagColumn").Clone(),
                FeederSetsMapping = GetMapping("FeederSetsColumn").Clone(),
                CarrierSizeMapping = GetMapping("CarrierSizeColumn").Clone(),
                CarrierTypeMapping = GetMapping("CarrierTypeColumn").Clone(),
                WireDatabaseMapping = GetMapping("WireDatabaseColumn").Clone(),
                WireQuantityMapping = GetMapping("WireQuantityColumn").Clone(),
                WireSizeMapping = GetMapping("WireSizeColumn").Clone(),
                WireTypeMapping = GetMapping("WireTypeColumn").Clone(),
                WireInsulationMapping = GetMapping("WireInsulationColumn").Clone(),
                PhaseWireQuantityMapping = GetMapping("PhaseWireQuantityColumn").Clone(),
                PhaseWireSizeMapping = GetMapping("PhaseWireSizeColumn").Clone(),
                PhaseWireTypeMapping = GetMapping("PhaseWireTypeColumn").Clone(),
                PhaseWireInsulationMapping = GetMapping("PhaseWireInsulationColumn").Clone(),
                NeutralWireQuantityMapping = GetMapping("NeutralWireQuantityColumn").Clone(),
                NeutralWireSizeMapping = GetMapping("NeutralWireSizeColumn").Clone(),
                NeutralWireTypeMapping = GetMapping("NeutralWireTypeColumn").Clone(),
                NeutralWireInsulationMapping = GetMapping("NeutralWireInsulationColumn").Clone(),
                GroundQuantityMapping = GetMapping("GroundQuantityColumn").Clone(),
                GroundSizeMapping = GetMapping("GroundSizeColumn").Clone(),
                GroundTypeMapping = GetMapping("GroundTypeColumn").Clone(),
                GroundInsulationMapping = GetMapping("GroundInsulationColumn").Clone(),
                InstallationTypeMapping = GetMapping("InstallationTypeColumn").Clone(),
                TotalConduitLengthMapping = GetMapping("TotalConduitLengthColumn").Clone(),
                TotalWireLengthMapping = GetMapping("TotalWireLengthColumn").Clone(),
                TotalConduitBendAnglesMapping = GetMapping("TotalConduitBendAnglesColumn").Clone(),
                StatusMapping = GetMapping("Status").Clone(),
                Custom1Mapping = GetMapping("Custom1").Clone(),
                Custom2Mapping = GetMapping("Custom2").Clone(),
                Custom3Mapping = GetMapping("Custom3").Clone(),
                Custom4Mapping = GetMapping("Custom4").Clone(),
                Custom5Mapping = GetMapping("Custom5").Clone(),
                Custom6Mapping = GetMapping("Custom6").Clone(),
                Custom7Mapping = GetMapping("Custom7").Clone(),
                Custom8Mapping = GetMapping("Custom8").Clone(),
                Custom9Mapping = GetMapping("Custom9").Clone()
            };
        }

        private Mapping GetMapping(string propertyName)
        {
            // Uses First, so an unknown property name throws InvalidOperationException instead of
            // returning null.
            return MappingList.First(x => x.MappingProperty == propertyName);
        }

        /// <summary>
        /// The header fields are set directly before the worksheet name, so the rebuild started by
        /// the name setter reads with the saved values. If the name equals the current one, nothing
        /// is rebuilt and the old headers stay.
        /// </summary>
        public void LoadWorksheetMap(WorksheetMap worksheetMap)
        {
            numberOfHeaderRows = worksheetMap.ColumnHeaderRowCount;
            headerRowStartNumber = worksheetMap.ColumnHeaderStartRow;
            CurrentWorksheetName = worksheetMap.WorksheetName;

            // Mappings are copied only after the headers are rebuilt, because CopyMappingValues
            // looks up targets in the new header list. A null RunIDMapping is taken to mean there
            // is nothing to restore.
            if (worksheetMap.RunIDMapping != null) { SyncLocalMap(worksheetMap); }
        }

        /// <summary>
        /// Copies each saved mapping into the live mapping with the same MappingProperty. The pairs
        /// must stay in step with BuildWorksheetMap, or saved values will land on the wrong entry.
        /// </summary>
        private void SyncLocalMap(WorksheetMap worksheetMap)
        {
            CopyMappingValues(worksheetMap.RunIDMapping, GetMapping("RunIDColumn"));
            CopyMappingValues(worksheetMap.EquipmentOriginMapping, GetMapping("EquipmentOriginColumn"));
            CopyMappingValues(worksheetMap.OriginLocationMapping, GetMapping("OriginLocationColumn"));
            CopyMappingValues(worksheetMap.EquipmentDestinationMapping, GetMapping("EquipmentDestinationColumn"));
            CopyMappingValues(worksheetMap.DestinationLocationMapping, GetMapping("DestinationLocationColumn"));
            CopyMappingValues(worksheetMap.EquipmentSizeMapping, GetMapping("EquipmentSizeColumn"));
            CopyMappingValues(worksheetMap.PanelTypeMapping, GetMapping("PanelTypeColumn"));
            CopyMappingValues(worksheetMap.VoltageMapping, GetMapping("VoltageColumn"));
            CopyMappingValues(worksheetMap.PanelAicRatingMapping, GetMapping("PanelAicRatingColumn"));
            CopyMappingValues(worksheetMap.PanelFeedLocationMapping, GetMapping("PanelFeedLocationColumn"));
            CopyMappingValues(worksheetMap.FeederTagMapping, GetMapping("FeederTagColumn"));
            CopyMappingValues(worksheetMap.FeederSetsMapping, GetMapping("FeederSetsColumn"));
            CopyMappingValues(worksheetMap.CarrierSizeMapping, GetMapping("CarrierSizeColumn"));
            CopyMappingValues(worksheetMap.CarrierTypeMapping, GetMapping("CarrierTypeColumn"));
            CopyMappingValues(worksheetMap.WireDatabaseMapping, GetMapping("WireDatabaseColumn"));
            CopyMappingValues(worksheetMap.WireQuantityMapping, GetMapping("WireQuantityColumn"));
            CopyMappingValues(worksheetMap.WireSizeMapping, GetMapping("WireSizeColumn"));
            CopyMappingValues(worksheetMap.WireTypeMapping, GetMapping("WireTypeColumn"));
            CopyMappingValues(worksheetMap.WireInsulationMapping, GetMapping("WireInsulationColumn"));
            CopyMappingValues(worksheetMap.PhaseWireQuantityMapping, GetMapping("PhaseWireQuantityColumn"));
            CopyMappingValues(worksheetMap.PhaseWireSizeMapping, GetMapping("PhaseWireSizeColumn"));
            CopyMappingValues(worksheetMap.PhaseWireTypeMapping, GetMapping("PhaseWireTypeColumn"));
            CopyMappingValues(worksheetMap.PhaseWireInsulationMapping, GetMapping("PhaseWireInsulationColumn"));
            CopyMappingValues(worksheetMap.NeutralWireQuantityMapping, GetMapping("NeutralWireQuantityColumn"));
            CopyMappingValues(worksheetMap.NeutralWireSizeMapping, GetMapping("NeutralWireSizeColumn"));
            CopyMappingValues(worksheetMap.NeutralWireTypeMapping, GetMapping("NeutralWireTypeColumn"));
            CopyMappingValues(worksheetMap.NeutralWireInsulationMapping, GetMapping("NeutralWireInsulationColumn"));
            CopyMappingValues(worksheetMap.GroundQuantityMapping, GetMapping("GroundQuantityColumn"));
            CopyMappingValues(worksheetMap.GroundSizeMapping, GetMapping("GroundSizeColumn"));
            CopyMappingValues(worksheetMap.GroundTypeMapping, GetMapping("GroundTypeColumn"));
            CopyMappingValues(worksheetMap.GroundInsulationMapping, GetMapping("GroundInsulationColumn"));
            CopyMappingValues(worksheetMap.InstallationTypeMapping, GetMapping("InstallationTypeColumn"));
            CopyMappingValues(worksheetMap.TotalConduitLengthMapping, GetMapping("TotalConduitLengthColumn"));
            CopyMappingValues(worksheetMap.TotalWireLengthMapping, GetMapping("TotalWireLengthColumn"));
            CopyMappingValues(worksheetMap.TotalConduitBendAnglesMapping, GetMapping("TotalConduitBendAnglesColumn"));
            CopyMappingValues(worksheetMap.StatusMapping, GetMapping("Status"));
            CopyMappingValues(worksheetMap.Custom1Mapping, GetMapping("Custom1"));
            CopyMappingValues(worksheetMap.Custom2Mapping, GetMapping("Custom2"));
            CopyMappingValues(worksheetMap.Custom3Mapping, GetMapping("Custom3"));
            CopyMappingValues(worksheetMap.Custom4Mapping, GetMapping("Custom4"));
            CopyMappingValues(worksheetMap.Custom5Mapping, GetMapping("Custom5"));
            CopyMappingValues(worksheetMap.Custom6Mapping, GetMapping("Custom6"));
            CopyMappingValues(worksheetMap.Custom7Mapping, GetMapping("Custom7"));
            CopyMappingValues(worksheetMap.Custom8Mapping, GetMapping("Custom8"));
            CopyMappingValues(worksheetMap.Custom9Mapping, GetMapping("Custom9"));
        }

        /// <summary>
        /// Values go into the live instances instead of replacing them, so the attached change
        /// handlers stay in place. A saved mapping without a target keeps whatever target automatic
        /// matching gave the live one.
        /// </summary>
        private void CopyMappingValues(Mapping from, Mapping to)
        {
            if (from != null && to != null)
            {
                to.ParameterName = from.ParameterName;
                to.SetParameterValue = from.SetParameterValue;
                if (from.Target != null)
                {
                    // Matched by ColumnIndex against the rebuilt headers; if no header has that
                    // index the target becomes null. Setting it fires the deduplication handler.
                    to.Target = WorksheetColumnHeaders
                        .FirstOrDefault(x => x.ColumnIndex == from.Target.ColumnIndex);
                }
            }
        }

        /// <summary>
        /// Writes the field directly, so unlike the setter it skips the duplicate check and does
        /// not raise IsConfigurationNameValid or IsSaveEnabled.
        /// </summary>
        public void SetConfigurationName(string name)
        {
            configurationName = name;
            OnPropertyChanged("ConfigurationName");
        }

        /// <summary>
        /// Lets other code raise notifications for derived properties, such as after
        /// SetConfigurationName or after it changes OtherConfigurationNames.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            OnPropertyChanged(propertyName);
        }
    }
}
