/*
 * Holds Revit-session state for the add-in: document path maps, lists of elements added, changed
 * or deleted since the last update, ribbon button references with their click flags, and the
 * parameter lists offered in the setup dialog. LoadAvailableParametersFromRevitDocument reads
 * parameters from conduit, fittings, conduit runs, flex pipe, equipment in the enabled categories,
 * rooms, circuits and project information. It drops parameters whose data type equals a marker
 * value and adds the rest without duplicates to lists on the application-wide settings instance
 * and its global settings. It then replaces four of those lists with name-sorted copies. The
 * category toggle properties feed GetActiveEquipmentCategories, which decides which equipment the
 * loader reads and which categories IsActiveEquipmentCategory accepts. Smaller helpers test for or
 * remove entries by name or by name and ID, pick a folder for a document, and empty the
 * change-tracking lists.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.EventHandlers;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.ParameterDefinitions;
using Calrerel.Stratus.Works.Revit.Schedules.Panel;
using Calrerel.Stratus.Works.Revit.UserInterface.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace Calrerel.Stratus.Works.Revit.Models
{
    /// <summary>
    /// Collection-valued and category properties raise change notifications through
    /// NotifyPropertyChanged from ModelBase; the many plain auto-properties further down do not.
    /// Several members read or write WorksApplication.SettingsViewModel.RevitDependentSettings
    /// rather than this object, so calling them on any other instance changes the shared instance,
    /// not the caller.
    /// </summary>
    public class RevitDependentSettings : ModelBase
    {
        #region Public Properties

        /// <summary>
        /// The mapping from document ID to active file path
        /// </summary>
        public Dictionary<int, string> ClosingDocumentMap { get; set; } = new Dictionary<int, string>();

        /// <summary>
        /// Maps the source file path to SaveAs file path so that we can do clean up.
        /// </summary>
        public Dictionary<string, string> DocumentSaveAsMap = new Dictionary<string, string>();

        /// <summary>
        /// Keeps track of if the suite should submit analytics.
        /// </summary>
        public bool SubmitAnalytics { get; set; } = true;

        public string DefaultFolderPath { get; set; } = string.Empty;

        #region Revit Idling

        /// <summary>
        /// Contains information about the conduit that was removed from the model since last update
        /// </summary>
        public List<ConduitData> SavedElements { get; set; } = new List<ConduitData>();

        /// <summary>
        /// Contains information about the element ids that were deleted from the model since last update
        /// </summary>
        public List<ElementId> DeletedElementIds { get; set; } = new List<ElementId>();

        /// <summary>
        /// Contains information about the element ids of conduit that were added since last update
        /// </summary>
        public List<ElementId> AddedElementIdsConduit { get; set; } = new List<ElementId>();

        /// <summary>
        /// Contains information about the element ids of conduit that were modified since last update
        /// </summary>
        public List<ElementId> ModifiedElementIdsConduit { get; set; } = new List<ElementId>();

        /// <summary>
        /// Contains information about the element ids of electrical equipment and spaces that were added since last update
        /// </summary>
        public List<ElementId> AddedElementIdsEquipmentAndRooms { get; set; } = new List<ElementId>();

        /// <summary>
        /// Contains information about the element ids of electrical equipment and spaces that were modified since last update
        /// </summary>
        public List<ElementId> ModifiedElementIdsEquipmentAndRooms { get; set; } = new List<ElementId>();

        /// <summary>
        /// Information about panel schedules and their insert schedules that were in the model at last update
        /// </summary>
        public ObservableCollection<Insert> PanelInserts { get; set; } = new ObservableCollection<Insert>();

        /// <summary>
        /// Information about panel schedules in the model at last update
        /// </summary>
        public ObservableCollection<Schedule> PanelSchedules { get; set; } = new ObservableCollection<Schedule>();

        /// <summary>
        /// Information about switchboard (distribution board) schedules and their insert schedules that were in the model at last update
        /// </summary>
        public ObservableCollection<Insert> SwitchboardSchedules { get; set; } = new ObservableCollection<Insert>();

        #endregion Revit Idling

        #endregion Public Properties

        #region Default Constructor - This is required - Most public from earlier version

        /// <summary>
        /// Leaves UiControlledApplication and BuiltInParameters null, so AllCleanUpParameters and
        /// the AddUnique helpers that read BuiltInParameters throw until a list is assigned;
        /// AddUniqueToAvailableParametersConduitFitting is the only helper that creates the list
        /// itself.
        /// </summary>
        public RevitDependentSettings()
        {
        }

        /// <summary>
        /// Ties the settings to the startup application object and seeds BuiltInParameters with the
        /// wire parameter.
        /// </summary>
        public RevitDependentSettings(UIControlledApplication uiControlledApplication)
        {
            UiControlledApplication = uiControlledApplication;
            BuiltInParameters = new List<SetupParameter>();
            // Must come after the list is created on the line above, because the method adds to
            // BuiltInParameters without a null check.
            AddWireParametersToBuiltInParametersList();
        }

        #endregion Default Constructor

        #region AvailableParameters

        /// <summary>
        /// Filled and later replaced with a sorted copy by the loader, always on the shared
        /// settings instance.
        /// </summary>
        private ObservableCollection<SetupParameter> _availableParameters = new ObservableCollection<SetupParameter>();

        public ObservableCollection<SetupParameter> AvailableParameters
        {
            get => _availableParameters;
            // Notifies only when a different collection object is assigned; adding or removing
            // items inside the same collection raises only the collection's own change events,
            // which is why the loader's sorted result reaches bindings by assigning a new
            // collection.
            set
            {
                if (_availableParameters != value)
                {
                    _availableParameters = value;
                    NotifyPropertyChanged(nameof(AvailableParameters));
                }
            }
        }

        #endregion AvailableParameters

        #region AvailableParametersConduitFitting

        /// <summary>
        /// The loader adds to this list but never replaces it with a sorted copy and never gives it
        /// a blank entry, so it keeps insertion order.
        /// </summary>
        private ObservableCollection<SetupParameter> _availableParametersConduitFitting = new ObservableCollection<SetupParameter>();

        public ObservableCollection<SetupParameter> AvailableParametersConduitFitting
        {
            get => _availableParametersConduitFitting;
            set
            {
                if (_availableParametersConduitFitting != value)
                {
                    _availableParametersConduitFitting = value;
                    NotifyPropertyChanged(nameof(AvailableParametersConduitFitting));
                }
            }
        }

        #endregion AvailableParametersConduitFitting

        #region AvailableParametersSchematic

        /// <summary>
        /// Receives conduit, fitting, run, flex pipe, equipment, room and circuit parameters, so it
        /// is the widest of the three lists in this class.
        /// </summary>
        private ObservableCollection<SetupParameter> _AvailableParametersSchematic = new ObservableCollection<SetupParameter>();

        public ObservableCollection<SetupParameter> AvailableParametersSchematic
        {
            get => _AvailableParametersSchematic;
            set
            {
                if (_AvailableParametersSchematic != value)
                {
                    _AvailableParametersSchematic = value;
                    NotifyPropertyChanged(nameof(AvailableParametersSchematic));
                }
            }
        }

        #endregion AvailableParametersSchematic

        /// <summary>
        /// When assigned, the delegate will be called when the user saves changes from the setup dialog
        /// </summary>
        public Action<Document> OnSavingSettings { get; set; }

        /// <summary>
        /// Indicates the type of operation that Revit is expected to perform.
        /// </summary>
        public UndoOperation Operation { get; set; }

        /// <summary>
        /// Plain auto-properties without change notification; within this class only
        /// UiControlledApplication is assigned, in the second constructor.
        /// </summary>
        public UIControlledApplication UiControlledApplication { get; set; }
        public Autodesk.Windows.RibbonPanel ModifyPanel { get; set; }
        public Autodesk.Windows.RibbonButton ModifyPanelSchematicSelectionButton { get; set; }
        public Autodesk.Windows.RibbonButton ModifyPanelWirePullSelectionButton { get; set; }
        public Autodesk.Windows.RibbonButton ModifyPanelWireSelectionButton { get; set; }
        public Autodesk.Windows.RibbonButton ModifyPanelClearValuesButton { get; set; }
        public Autodesk.Windows.RibbonButton ModifyPanelSelectConnectedButton { get; set; }
        public Autodesk.Windows.RibbonButton ModifyPanelScheduleSelectionButton { get; set; }
        public bool UIElementActivatedAdded { get; set; }
        public bool WirePullCalcsUpdateNeeded { get; set; }
        public bool InWirePullCalculatorCommand { get; set; }
        public string SerializedConduitSettings { get; set; }
        public bool ApplicationSynchronized { get; set; }
        public bool InApplicationIdlingUpdates { get; set; }
        public bool ConduitRunCleanupNeeded { get; set; }
        public bool InConduitRunCleanupCommand { get; set; }
        public bool LastModifiedInScheduleView { get; set; }
        public bool AutomaticConduitWireParamSync { get; set; }
        public bool InSchematicUpdateCommand { get; set; }
        public bool HasAutoNumberSettingsChanged { get; set; }

        public bool ModifyPanelSchematicSelectionClicked { get; set; }
        public bool ModifyPanelWirePullSelectionClicked { get; set; }
        public bool ModifyPanelWireSelectionClicked { get; set; }
        public bool ModifyPanelClearValuesClicked { get; set; }
        public bool ModifyPanelSelectConnectedClicked { get; set; }
        public bool ModifyPanelScheduleSelectionClicked { get; set; }
        public bool WarnAboutRunIDChange { get; set; }
        public Autodesk.Revit.ApplicationServices.Application RevitApplication { get; set; }
        public UIApplication RevitUIApplication { get; set; }
        public bool LftDocShown { get; set; }
        public bool InPlacePart { get; set; }
        public bool InPlacePartCommand { get; set; }
        public string SPlacePartName { get; set; }
        public bool SchematicUpdateNeeded { get; set; }
        public string ProjStandard { get; set; }
        public ParameterUpdater ParameterUpdater { get; set; }

        public bool ActiveViewIsSchedule { get; set; }

        /// <summary>
        /// Reads and writes SetupDialog on the shared settings instance, not on this object, so
        /// every instance's Window refers to one dialog; the setter skips the write when the same
        /// reference is already stored.
        /// </summary>
        public SetupDialog Window
        {
            get => WorksApplication.SettingsViewModel.RevitDependentSettings.SetupDialog;
            set
            {
                if (value != WorksApplication.SettingsViewModel.RevitDependentSettings.SetupDialog)
                    WorksApplication.SettingsViewModel.RevitDependentSettings.SetupDialog = value;
            }
        }

        public RequestHandler.RequestId RequestId { get; set; }

        public DockablePaneRequestId DockablePaneRequestId { get; set; }
        /// <summary>
        /// Backing value that Window reads and writes when this object is the shared settings
        /// instance.
        /// </summary>
        public SetupDialog SetupDialog { get; set; }
        /// <summary>
        /// Names from this list are appended to the exclusion list in the AddUnique helpers; after
        /// the second constructor it holds the wire parameter.
        /// </summary>
        public List<SetupParameter> BuiltInParameters { get; set; }

        /// <summary>
        /// Rebuilt on each read as a lazy LINQ Union of the globally selected parameters and
        /// BuiltInParameters, dropping duplicates by SetupParameter's equality; Union throws
        /// ArgumentNullException while BuiltInParameters is still null.
        /// </summary>
        public IEnumerable<SetupParameter> AllCleanUpParameters
        { get { return WorksApplication.SettingsViewModel.GlobalSettings.SelectedParameters.Union(BuiltInParameters); } }

        /// <summary>
        /// Adds one entry per call with no duplicate check, so a second call lists the wire
        /// parameter twice; its ID is the GUID text of the wire parameter definition.
        /// </summary>
        internal void AddWireParametersToBuiltInParametersList()
        {
            BuiltInParameters.Add(new SetupParameter(WirePullDefinition.WireParameterName, WirePullDefinition.WireParameterGuid.ToString()));
        }

        /// <summary>
        /// Merges parameters from one project document into the shared instance's
        /// AvailableParameters, AvailableParametersConduitFitting and AvailableParametersSchematic
        /// and into GlobalSettings' panel and circuit lists. Lists are only added to, never
        /// cleared, so calls for several documents accumulate entries. Which equipment categories
        /// are read comes from this instance's category flags. A null or family document returns
        /// with nothing changed, not even the blank entry.
        /// </summary>
        public void LoadAvailableParametersFromRevitDocument(Document document)
        {
            // Family...lets not
            if (document == null || document.IsFamilyDocument)
                return;

            // Any exception from the collectors or parameter reads goes to the catch below;
            // entries added before the failure stay, and the final sort is skipped.
            try
            {
                // Only the first conduit, conduit run and flex pipe found are read; fittings and
                // equipment are read once per distinct type or family, and rooms and circuits only
                // from their first element.
                var working = new FilteredElementCollector(document)
                    .OfClass(typeof(Conduit))
                    .FirstOrDefault();
                var conduitFittings = new FilteredElementCollector(document)
                     .OfClass(typeof(FamilyInstance))
                     .OfCategory(BuiltInCategory.OST_ConduitFitting)
                     .ToList();
                var conduiRun = new FilteredElementCollector(document)
                    .OfClass(typeof(ConduitRun))
                    .FirstOrDefault();
                var flexPipe = new FilteredElementCollector(document)
                     .OfClass(typeof(FlexPipe))
                     .OfCategory(BuiltInCategory.OST_FlexPipeCurves)
                     .FirstOrDefault();
                bool hasElectricalFixtures;
                // The filter holds Electrical Equipment plus every enabled category. The collector
                // does not restrict to instances or types, so both family instances and family
                // symbols of those categories can come back, and the equipment loop below handles
                // each kind.
                var equipmentFilter = new ElementMulticategoryFilter(GetActiveEquipmentCategories(out hasElectricalFixtures));
                var equipment = new FilteredElementCollector(document)
                    .WherePasses(equipmentFilter)
                    .ToList();
                // Rooms are collected as SpatialElement in the Rooms category; only rooms[0] is
                // read below.
                var rooms = new FilteredElementCollector(document)
                     .OfClass(typeof(SpatialElement))
                     .OfCategory(BuiltInCategory.OST_Rooms)
                     .ToList();
                var circuits = new FilteredElementCollector(document)
                    .OfClass(typeof(ElectricalSystem))
                    .ToList();
                // Keys already seen, used to skip repeats: familyNames holds "Family:Type" for
                // fittings and bare family names for equipment symbols, while equipmentFamilyNames
                // holds family names of equipment instances.
                var familyNames = new List<string>();
                var equipmentFamilyNames = new List<string>();

                // Before we add incase of duplicate
                AddEmptyValuesToVailableParameters();

                var excludedListWithBuiltInParams = new List<string>(excludedParameterNames);

                // BuiltInParameters is null after the parameterless constructor, hence the guard.
                if (BuiltInParameters != null)
                    excludedListWithBuiltInParams.AddRange(BuiltInParameters.Select(x => x.Name));

                #region Modified Items Conduit

                // Conduit Instance
                if (working != null)
                {
                    // Conduit parameters go to AvailableParameters and
                    // AvailableParametersSchematic, matched by name only, so a later parameter
                    // with the same name but another ID is not added.
                    foreach (Parameter param in working.Parameters)
                    {
                        // CheckForInvalidType runs first and dereferences the parameter's
                        // definition; CheckForExcludedParameterName is reached only for parameters
                        // that pass it.
                        if (CheckForInvalidType(param) || CheckForExcludedParameterName(param))
                            continue;

                        var parameter = new SetupParameter(param);

                        if (WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParameters.Any(x => x.Name == parameter.Name) == false)
                            WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParameters.Add(parameter);

                        if (WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic.Any(x => x.Name == parameter.Name) == false)
                            WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic.Add(parameter);
                    }
                }

                // Conduit Fittings
                if (conduitFittings.Count > 0)
                    foreach (Element element in conduitFittings)
                    {
                        if (element is FamilyInstance fi)
                        {
                            if (fi.Symbol != null && fi.Symbol.Family != null)
                            {
                                // Each fitting type is read once. Example: two "Elbow:1 inch"
                                // fittings and one "Elbow:2 inch" fitting give two reads, because
                                // the second "Elbow:1 inch" finds its key already recorded. A
                                // fitting with no symbol or family is never recorded and is always
                                // read.
                                var familyName = fi.Symbol.Family.Name + ":" + fi.Symbol.Name;
                                if (familyNames.Contains(familyName))
                                    continue;
                                familyNames.Add(familyName);
                            }
                        }
                        foreach (Parameter param in element.Parameters)
                        {
                            if (CheckForInvalidType(param) || CheckForExcludedParameterName(param))
                                continue;

                            var parameter = new SetupParameter(param);

                            // Fitting parameters go to all three lists of this class, each matched
                            // by name only.
                            if (WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersConduitFitting.Any(x => x.Name == parameter.Name) == false)
                                WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersConduitFitting.Add(parameter);

                            if (WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParameters.Any(x => x.Name == parameter.Name) == false)
                                WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParameters.Add(parameter);

                            if (WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic.Any(x => x.Name == parameter.Name) == false)
                                WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic.Add(parameter);
                        }
                    }

                // Conduit Run
                if (conduiRun != null)
                {
                    // The first conduit run feeds the same two lists as conduit, matched by name
                    // only.
                    foreach (Parameter param in conduiRun.Parameters)
                    {
                        if (CheckForInvalidType(param) || CheckForExcludedParameterName(param))
                            continue;

                        var parameter = new SetupParameter(param);

                        if (WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParameters.Any(x => x.Name == parameter.Name) == false)
                            WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParameters.Add(parameter);

                        if (WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic.Any(x => x.Name == parameter.Name) == false)
                            WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic.Add(parameter);
                    }
                }

                // Flex Pipe
                if (flexPipe != null)
                {
                    // The first flex pipe in the Flex Pipe Curves category feeds the same two
                    // lists, matched by name only.
                    foreach (Parameter param in flexPipe.Parameters)
                    {
                        if (CheckForInvalidType(param) || CheckForExcludedParameterName(param))
                            continue;

                        var parameter = new SetupParameter(param);

                        if (WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParameters.Any(x => x.Name == parameter.Name) == false)
                            WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParameters.Add(parameter);

                        if (WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic.Any(x => x.Name == parameter.Name) == false)
                            WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic.Add(parameter);
                    }
                }
                #endregion Modified Items Conduit

                #region Modified Items Schematic

                // Electrical Equipment, Fixtures, Data / Comm instance
                foreach (Element element in equipment)
                {
                    // A family symbol is keyed by family name alone, so only the first symbol of
                    // each family is read; its parameters go to the schematic, panel and circuit
                    // lists, matched by name only.
                    if (element is FamilySymbol fs)
                    {
                        string familyName = fs.Family.Name;
                        if (familyNames.Contains(familyName))
                            continue;
                        familyNames.Add(familyName);

                        foreach (Parameter param in element.Parameters)
                        {
                            if (CheckForInvalidType(param) || CheckForExcludedParameterName(param))
                                continue;

                            var parameter = new SetupParameter(param);

                            if (WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic.Any(x => x.Name == parameter.Name) == false)
                                WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic.Add(parameter);

                            if (WorksApplication.SettingsViewModel.GlobalSettings.AvailablePanelParameters.Any(x => x.Name == parameter.Name) == false)
                                WorksApplication.SettingsViewModel.GlobalSettings.AvailablePanelParameters.Add(parameter);

                            if (WorksApplication.SettingsViewModel.GlobalSettings.AvailableCircuitParameters.Any(x => x.Name == parameter.Name) == false)
                                WorksApplication.SettingsViewModel.GlobalSettings.AvailableCircuitParameters.Add(parameter);
                        }
                    }
                    // Instances are keyed by their symbol's family name in a list kept apart from
                    // symbols, so one instance per family is read even when a symbol of that
                    // family was read already. Here matching uses name and ID, so a name already
                    // present with a different ID is added again.
                    if (element is FamilyInstance eqFamInstance)
                    {
                        var eqFamily = eqFamInstance.Symbol;
                        if (equipmentFamilyNames.Contains(eqFamily.FamilyName))
                            continue;

                        equipmentFamilyNames.Add(eqFamily.FamilyName);

                        foreach (Parameter param in element.Parameters)
                        {
                            if (CheckForInvalidType(param) || CheckForExcludedParameterName(param))
                                continue;

                            var parameter = new SetupParameter(param);

                            if (WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic.Any(x => x.Name == parameter.Name && x.ID == parameter.ID) == false)
                                WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic.Add(parameter);

                            if (WorksApplication.SettingsViewModel.GlobalSettings.AvailablePanelParameters.Any(x => x.Name == parameter.Name && x.ID == parameter.ID) == false)
                                WorksApplication.SettingsViewModel.GlobalSettings.AvailablePanelParameters.Add(parameter);

                            if (WorksApplication.SettingsViewModel.GlobalSettings.AvailableCircuitParameters.Any(x => x.Name == parameter.Name && x.ID == parameter.ID) == false)
                                WorksApplication.SettingsViewModel.GlobalSettings.AvailableCircuitParameters.Add(parameter);
                        }
                    }
                }

                // Only the first room's parameters are read, and only into
                // AvailableParametersSchematic, matched by name and ID.
                if (rooms.Count > 0)
                {
                    foreach (Parameter param in rooms[0].Parameters)
                    {
                        if (CheckForInvalidType(param) || CheckForExcludedParameterName(param))
                            continue;

                        var parameter = new SetupParameter(param);

                        if (WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic.Any(x => x.Name == parameter.Name && x.ID == parameter.ID) == false)
                            WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic.Add(parameter);
                    }
                }

                if (circuits.Count > 0)
                {
                    // The first circuit's parameters go to the schematic list and the global
                    // circuit list, matched by name and ID.
                    foreach (Parameter param in circuits[0].Parameters)
                    {
                        if (CheckForInvalidType(param) || CheckForExcludedParameterName(param))
                            continue;

                        var parameter = new SetupParameter(param);

                        if (WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic.Any(x => x.Name == parameter.Name && x.ID == parameter.ID) == false)
                            WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic.Add(parameter);

                        if (WorksApplication.SettingsViewModel.GlobalSettings.AvailableCircuitParameters.Any(x => x.Name == parameter.Name && x.ID == parameter.ID) == false)
                            WorksApplication.SettingsViewModel.GlobalSettings.AvailableCircuitParameters.Add(parameter);
                    }
                }
                #endregion Modified Items Schematic

                #region Project Information

                // Project Information
                foreach (Parameter param in document.ProjectInformation.Parameters)
                {
                    if (CheckForInvalidType(param) || CheckForExcludedParameterName(param))
                        continue;

                    var parameter = new SetupParameter(param);

                    // Project information parameters feed only the global panel list, matched by
                    // name and ID.
                    if (WorksApplication.SettingsViewModel.GlobalSettings.AvailablePanelParameters.Any(x => x.Name == parameter.Name && x.ID == parameter.ID) == false)
                        WorksApplication.SettingsViewModel.GlobalSettings.AvailablePanelParameters.Add(parameter);
                }
                #endregion Project Information

                // Each list is replaced by a new name-sorted collection rather than sorted in
                // place, so this class's setters raise change notifications and any code still
                // holding the old collection object keeps the unsorted one. The blank entry sorts
                // to the top, because an empty string orders before any non-empty name.
                WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParameters = new ObservableCollection<SetupParameter>(WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParameters.OrderBy(x => x.Name));
                WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic = new ObservableCollection<SetupParameter>(WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic.OrderBy(x => x.Name));
                WorksApplication.SettingsViewModel.GlobalSettings.AvailablePanelParameters = new ObservableCollection<SetupParameter>(WorksApplication.SettingsViewModel.GlobalSettings.AvailablePanelParameters.OrderBy(x => x.Name));
                WorksApplication.SettingsViewModel.GlobalSettings.AvailableCircuitParameters = new ObservableCollection<SetupParameter>(WorksApplication.SettingsViewModel.GlobalSettings.AvailableCircuitParameters.OrderBy(x => x.Name));
            }
            catch (Exception ex)
            {
                // The full exception text goes to the log and to a modal message box, and the
                // method then returns normally, so callers cannot tell from the call that
                // collection stopped early.
                LogManager.Logger.Error(ex, "There was a problem collecting available parameters in Setup");

                System.Windows.MessageBox.Show("There was a problem collecting available parameters in Setup.\n\n" + ex.ToString(), ApplicationData.APPNAME);
            }
        }

        /// <summary>
        /// Adds a fitting parameter to this instance's AvailableParametersConduitFitting when its
        /// data type passes the marker test, its name is not excluded, and AvailableParameters of
        /// this instance has no entry with the same name and ID.
        /// </summary>
        private void AddUniqueToAvailableParametersConduitFitting(Parameter parameter)
        {
            // Creates the list when the parameterless constructor left it null, so the Select
            // below cannot throw.
            if (BuiltInParameters == null)
                BuiltInParameters = new List<SetupParameter>();

            // Exclude Revit Parameters and Parameters we use for program specific reasons
            var excludedListWithBuiltInParams = new List<string>(excludedParameterNames);
            excludedListWithBuiltInParams.AddRange(BuiltInParameters.Select(x => x.Name));
            // Angle, Bend Radius and Conduit Length are taken out of the exclusion list, so those
            // names pass even when BuiltInParameters holds them; Except also drops duplicate
            // names, which does not change the Contains test.
            excludedListWithBuiltInParams = excludedListWithBuiltInParams.Except(new List<string>() { "Angle", "Bend Radius", "Conduit Length" }).ToList();

            if (parameter.Definition.GetDataType() != invalidForgeTypeId &&
                excludedListWithBuiltInParams.Contains(parameter.Definition.Name) == false &&
                SetupParameterCollectionContains(AvailableParameters, parameter) == false)
            {
                // The ID is the integer element id text even for shared parameters, not the GUID.
                var newParameter = new SetupParameter(parameter.Definition.Name, parameter.Id.IntegerValue.ToString());

                AvailableParametersConduitFitting.Add(newParameter);
            }
        }

        /// <summary>
        /// Assures that atleast one blank value exists to chosen by the user when removing parameters
        /// </summary>
        private void AddEmptyValuesToVailableParameters()
        {
            // One blank entry object serves both lists: whichever list has no entry with a null or
            // empty name receives this same object.
            var setupParameter = new SetupParameter("", "");

            // The test runs before adding, so repeated loads keep a single blank entry instead of
            // one per call.
            if (WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParameters.Any(x => string.IsNullOrEmpty(x.Name)) == false)
                WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParameters.Add(setupParameter);

            if (WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic.Any(x => string.IsNullOrEmpty(x.Name)) == false)
                WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic.Add(setupParameter);
        }

        /// <summary>
        /// True when the definition's data type equals the default-constructed ForgeTypeId in
        /// invalidForgeTypeId; a null parameter or definition throws NullReferenceException here.
        /// </summary>
        private bool CheckForInvalidType(Parameter parameter)
        {
            if (parameter.Definition.GetDataType() == invalidForgeTypeId)
                return true;

            return false;
        }

        private bool CheckForExcludedParameterName(Parameter parameter)
        {
            // Throws ArgumentNullException for null and returns false for any other parameter.
            if (parameter == null)
                throw new ArgumentNullException(nameof(parameter));

            return false;
        }

        /// <summary>
        /// Adds to the shared AvailableParameters when the data type passes the marker test, the
        /// name is in neither excludedParameterNames nor BuiltInParameters, and no entry matches by
        /// name and ID. The ID is always the integer element id text, and BuiltInParameters must
        /// not be null.
        /// </summary>
        private void AddUniqueToAvailableParameters(Parameter parameter)
        {
            // Exclude Revit Parameters and Parameters we use for program specific reasons
            var excludedListWithBuiltInParams = new List<string>(excludedParameterNames);
            excludedListWithBuiltInParams.AddRange(BuiltInParameters.Select(x => x.Name));

            // Add all parameters except for the Excluded ones and return immediately as there is nothing more to do
            if (parameter.Definition.GetDataType() != invalidForgeTypeId &&
                excludedListWithBuiltInParams.Contains(parameter.Definition.Name) == false &&
                SetupParameterCollectionContains(WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParameters, parameter) == false)
            {
                // Make a new parameter we can alter
                var newParameter = new SetupParameter(parameter.Definition.Name, parameter.Id.IntegerValue.ToString());

                // Add
                WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParameters.Add(newParameter);
            }
        }

        /// <summary>
        /// Adds to the caller's collection, matched by name only. Shared parameters get their GUID
        /// text as ID and others the integer element id text, the same rule the static
        /// SetupParameterCollectionContains tests. Example: a shared parameter "Wire Size" is
        /// stored with its GUID string, and a later non-shared "Wire Size" is skipped because the
        /// names collide.
        /// </summary>
        private void AddUniqueToAvailableParameters(ObservableCollection<SetupParameter> parameters, Parameter parameter)
        {
            // Exclude Revit Parameters and Parameters we use for program specific reasons
            var excludedListWithBuiltInParams = new List<string>(excludedParameterNames);
            excludedListWithBuiltInParams.AddRange(BuiltInParameters.Select(x => x.Name));

            // Add all parameters except for the Excluded ones and return immediately as there is nothing more to do
            if (parameter.Definition.GetDataType() != invalidForgeTypeId &&
                excludedListWithBuiltInParams.Contains(parameter.Definition.Name) == false &&
                !SetupParameterCollectionContainsNameMatching(parameters, parameter))
            {
                // Make a new parameter we can alter
                if (parameter.IsShared)
                {
                    var shared = new SetupParameter(parameter.Definition.Name, parameter.GUID.ToString());

                    parameters.Add(shared);
                }
                else
                {
                    // Make a new parameter we can alter
                    var nonShared = new SetupParameter(parameter.Definition.Name, parameter.Id.IntegerValue.ToString());

                    // Add
                    parameters.Add(nonShared);
                }
            }
        }

        /// <summary>
        /// Same exclusion rules as AddUniqueToAvailableParameters, but targets the shared
        /// AvailableParametersSchematic and matches duplicates by name only; the ID is the integer
        /// element id text.
        /// </summary>
        private void AddUniqueToAvailableParametersSchematic(Parameter parameter)
        {
            // Exclude Revit Parameters and Parameters we use for program specific reasons
            var excludedListWithBuiltInParams = new List<string>(excludedParameterNames);
            excludedListWithBuiltInParams.AddRange(BuiltInParameters.Select(x => x.Name));

            // Add all parameters except for the Excluded ones and return immediately as there is nothing more to do
            if (parameter.Definition.GetDataType() != invalidForgeTypeId &&
                excludedListWithBuiltInParams.Contains(parameter.Definition.Name) == false &&
                SetupParameterCollectionContainsNameMatching(WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic, parameter) == false)
            {
                // Make a new parameter we can alter
                var newParameter = new SetupParameter(parameter.Definition.Name, parameter.Id.IntegerValue.ToString());

                // Add
                WorksApplication.SettingsViewModel.RevitDependentSettings.AvailableParametersSchematic.Add(newParameter);
            }
        }

        /// <summary>
        /// Returns true on the first item whose Name equals the definition's name, by ordinal,
        /// case-sensitive comparison; an empty collection gives false.
        /// </summary>
        public static bool SetupParameterCollectionContainsNameMatching(ObservableCollection<SetupParameter> collection, Parameter parameter)
        {
            foreach (var item in collection)
            {
                if (item.Name == parameter.Definition.Name)
                    return true;
            }

            return false;
        }

        public static bool SetupParameterCollectionContains(ObservableCollection<SetupParameter> collection, Parameter parameter)
        {
            foreach (var item in collection)
            {
                // The expected ID depends on the parameter: GUID text for a shared one, integer
                // element id text otherwise. Example: a non-shared parameter with id 12345 matches
                // only an item whose ID is "12345". Guid.ToString gives the lowercase hyphenated
                // form, so a GUID stored in another format does not match.
                if (item.Name == parameter.Definition.Name &&
                    ((parameter.IsShared &&
                      item.ID == parameter.GUID.ToString()) ||

                    (parameter.IsShared == false &&
                      item.ID == parameter.Id.IntegerValue.ToString())))
                {
                    return true;
                }
            }

            return false;
        }

        public bool SetupParameterCollectionContains(ObservableCollection<SetupParameter> collection, SetupParameter parameter)
        {
            foreach (var item in collection)
            {
                // Both Name and ID must be equal by ordinal string comparison.
                if (item.Name == parameter.Name &&
                    item.ID == parameter.ID)
                {
                    return true;
                }
            }

            return false;
        }

        public bool SetupParameterCollectionContainsNameMatching(ObservableCollection<SetupParameter> collection, SetupParameter parameter)
        {
            foreach (var item in collection)
            {
                // Name-only counterpart of the overload above; ID is ignored.
                if (item.Name == parameter.Name)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Removes every item with the given name, not just the first.
        /// </summary>
        public void SetupParameterCollectionRemoveNameMatching(ObservableCollection<SetupParameter> collection, SetupParameter parameter)
        {
            for (var i = 0; i < collection.Count; i++)
            {
                if (collection[i].Name == parameter.Name)
                {
                    collection.RemoveAt(i);
                    // Stepping back re-checks the item that shifted into slot i. Example: names
                    // [A, A, B] with A removed: i=0 removes, giving [A, B]; i goes to -1 and then
                    // 0, removes again, giving [B]; B at 0 is kept.
                    i--;
                }
            }
        }

        #region Active Equipment Categories

        /// <summary>
        /// Marker compared against each definition's data type in CheckForInvalidType and the
        /// AddUnique helpers; parameters whose data type equals it are skipped.
        /// </summary>
        private readonly ForgeTypeId invalidForgeTypeId = new ForgeTypeId();

        /// <summary>
        /// Electrical Equipment is always first; each enabled flag appends one category in a fixed
        /// order. The out flag is true only when electrical fixtures are enabled. Example: with
        /// Data Devices and Lighting Fixtures on, the result is [ElectricalEquipment, DataDevices,
        /// LightingFixtures] and the flag is false.
        /// </summary>
        public List<BuiltInCategory> GetActiveEquipmentCategories(out bool bElectricalFixturesEnabled)
        {
            bElectricalFixturesEnabled = false;
            var activeCategories = new List<BuiltInCategory> { BuiltInCategory.OST_ElectricalEquipment };
            if (CategoryCommunicationDevices) activeCategories.Add(BuiltInCategory.OST_CommunicationDevices);
            if (CategoryDataDevices) activeCategories.Add(BuiltInCategory.OST_DataDevices);
            if (CategoryElectricalFixtures)
            {
                bElectricalFixturesEnabled = true;
                activeCategories.Add(BuiltInCategory.OST_ElectricalFixtures);
            }
            if (CategoryFireAlarmDevices) activeCategories.Add(BuiltInCategory.OST_FireAlarmDevices);
            if (CategoryLightingDevices) activeCategories.Add(BuiltInCategory.OST_LightingDevices);
            if (CategoryLightingFixtures) activeCategories.Add(BuiltInCategory.OST_LightingFixtures);
            if (CategoryMechanicalEquipment) activeCategories.Add(BuiltInCategory.OST_MechanicalEquipment);
            if (CategoryNurseCallDevices) activeCategories.Add(BuiltInCategory.OST_NurseCallDevices);
            if (CategorySecurityDevices) activeCategories.Add(BuiltInCategory.OST_SecurityDevices);
            if (CategoryTelephoneDevices) activeCategories.Add(BuiltInCategory.OST_TelephoneDevices);
            return activeCategories;
        }

        /// <summary>
        /// Compares an integer category id against the integer value of each active category,
        /// rebuilding the list on every call; Electrical Equipment always matches, whatever the
        /// flags.
        /// </summary>
        public bool IsActiveEquipmentCategory(int category)
        {
            bool dummy;
            var categories = GetActiveEquipmentCategories(out dummy);
            foreach (var cat in categories)
            {
                if (category == (int)cat)
                    return true;
            }
            return false;
        }

        #endregion Active Equipment Categories

        #region Active Equipment Categories Enabled

        /// <summary>
        /// Category toggles all start false, so a new instance reads only Electrical Equipment.
        /// </summary>
        private bool _categoryCommunicationDevices;
        private bool _categoryDataDevices;
        private bool _categoryElectricalFixtures;
        private bool _categoryFireAlarmDevices;
        private bool _categoryLightingDevices;
        private bool _categoryLightingFixtures;
        private bool _categoryMechanicalEquipment;
        private bool _categoryNurseCallDevices;
        private bool _categorySecurityDevices;
        private bool _categoryTelephoneDevices;

        /// <summary>
        /// Each setter notifies on every assignment, even an unchanged one; the value takes effect
        /// on the next GetActiveEquipmentCategories call.
        /// </summary>
        public bool CategoryCommunicationDevices
        {
            get => _categoryCommunicationDevices;
            set { _categoryCommunicationDevices = value; NotifyPropertyChanged(nameof(CategoryCommunicationDevices)); }
        }

        public bool CategoryDataDevices
        {
            get => _categoryDataDevices;
            set { _categoryDataDevices = value; NotifyPropertyChanged(nameof(CategoryDataDevices)); }
        }

        public bool CategoryElectricalFixtures
        {
            get => _categoryElectricalFixtures;
            set { _categoryElectricalFixtures = value; NotifyPropertyChanged(nameof(CategoryElectricalFixtures)); }
        }

        public bool CategoryFireAlarmDevices
        {
            get => _categoryFireAlarmDevices;
            set { _categoryFireAlarmDevices = value; NotifyPropertyChanged(nameof(CategoryFireAlarmDevices)); }
        }

        public bool CategoryLightingDevices
        {
            get => _categoryLightingDevices;
            set { _categoryLightingDevices = value; NotifyPropertyChanged(nameof(CategoryLightingDevices)); }
        }

        public bool CategoryLightingFixtures
        {
            get => _categoryLightingFixtures;
            set { _categoryLightingFixtures = value; NotifyPropertyChanged(nameof(CategoryLightingFixtures)); }
        }

        public bool CategoryMechanicalEquipment
        {
            get => _categoryMechanicalEquipment;
            set { _categoryMechanicalEquipment = value; NotifyPropertyChanged(nameof(CategoryMechanicalEquipment)); }
        }

        public bool CategoryNurseCallDevices
        {
            get => _categoryNurseCallDevices;
            set { _categoryNurseCallDevices = value; NotifyPropertyChanged(nameof(CategoryNurseCallDevices)); }
        }

        public bool CategorySecurityDevices
        {
            get => _categorySecurityDevices;
            set { _categorySecurityDevices = value; NotifyPropertyChanged(nameof(CategorySecurityDevices)); }
        }

        public bool CategoryTelephoneDevices
        {
            get => _categoryTelephoneDevices;
            set { _categoryTelephoneDevices = value; NotifyPropertyChanged(nameof(CategoryTelephoneDevices)); }
        }

        #endregion Active Equipment Categories Enabled

        public string GetSafeDocumentPath(Document document)
        {
            // A null document throws here.
            string path = document.PathName;

            // PathName returns empty string if the document hasn't been saved
            if (string.IsNullOrEmpty(path) || path.StartsWith("BIM 360://"))
                path = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            else
                path = System.IO.Path.GetDirectoryName(path);

            return path;
        }

        /// <summary>
        /// Empties the six change-tracking lists in place, so any reference held elsewhere sees
        /// them empty too. PanelInserts, PanelSchedules and SwitchboardSchedules are left as they
        /// are.
        /// </summary>
        public void ClearIdlingEventData()
        {
            SavedElements.Clear();
            DeletedElementIds.Clear();
            AddedElementIdsConduit.Clear();
            ModifiedElementIdsConduit.Clear();
            AddedElementIdsEquipmentAndRooms.Clear();
            ModifiedElementIdsEquipmentAndRooms.Clear();
        }

        /// <summary>
        /// Parameters that should not be added to the available parameters list
        /// </summary>
        private static readonly string[] excludedParameterNames =
        {
        };
    }
}
