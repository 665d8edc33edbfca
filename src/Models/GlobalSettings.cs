/*
 * Holds the project-wide settings of the electrical and conduit tools: bend data, conduit-to-panel
 * and conduit-to-room tolerances, wire pull limits, parallel conduit spacing, parameter selections
 * and feeder import configurations. Most values are properties that raise change notifications so
 * a bound UI refreshes. Numeric settings are kept as editable strings, and each has a parsed
 * companion that falls back to a fixed default. The whole object is serialized to one JSON string
 * and saved in an extensible storage entity on the document's project information element.
 * Retrieve reads that string back and deserializes a new instance, through a schema cached in
 * static fields.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Schedules.Feeder;
using Calrerel.Stratus.Works.Revit.UserInterface.ViewModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Xml;
using Calrerel.Stratus.Works.Revit.Constants;
using System.Runtime.InteropServices;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using Calrerel.Stratus.Works.Revit.UserInterface;

namespace Calrerel.Stratus.Works.Revit.Models
{
	/// <summary>
	/// Change notifications go through the inherited NotifyPropertyChanged, which takes the
	/// property name as a string, so a renamed property must have its string renamed too or bound
	/// controls stop updating.
	/// </summary>
	[Serializable]
	public class GlobalSettings : ModelBase
	{
		public List<BendProfile> BendProfiles { get; set; } = new List<BendProfile>();
		public ObservableCollection<DataParameter> DataParameters { get; set; } = new ObservableCollection<DataParameter>();
		public List<BendOffset> BendOffsets { get; set; } = new List<BendOffset>();
		public double DockScale { get; set; } = 1.0;
		public decimal Rounding { get; set; } = 0.625M;
		public bool RelativeRotations { get; set; } = true;
		public bool OverwriteBendSheets { get; set; } = true;
		public string SheetMapPath { get; set; } = string.Empty;
		private ObservableCollection<BendAngleData> _StandardOffsetAndKickAngles = new ObservableCollection<BendAngleData>();
		/// <summary>
		/// These plain auto-properties raise no change notification, so a value changed from code
		/// is not shown by a bound control until it reads the property again.
		/// </summary>
		public bool DisplayConfigurationUI { get; set; }
		public bool CategoryCommunicationDevices { get; set; }
		public bool CategoryDataDevices { get; set; }
		public bool CategoryElectricalFixtures { get; set; }
		public bool CategoryFireAlarmDevices { get; set; }
		public bool CategoryLightingDevices { get; set; }
		public bool CategoryLightingFixtures { get; set; }
		public bool CategoryMechanicalEquipment { get; set; }
		public bool CategoryNurseCallDevices { get; set; }
		public bool CategorySecurityDevices { get; set; }
		public bool CategoryTelephoneDevices { get; set; }
		/// <summary>
		/// The setter compares references, so assigning the same collection instance raises
		/// nothing; adding or removing items raises the collection's own events, not this
		/// property's.
		/// </summary>
		public ObservableCollection<BendAngleData> StandardOffsetAndKickAngles {
			get { return _StandardOffsetAndKickAngles; }
			set {
				if (_StandardOffsetAndKickAngles != value) {
					_StandardOffsetAndKickAngles = value;
					NotifyPropertyChanged("StandardOffsetAndKickAngles");
				}
			}
		}
		/// <summary>
		/// Starts at the shared wire database directory constant, and any assignment, even of the
		/// same path, raises a notification.
		/// </summary>
		private string _WireDatabasePath = LocalFilePaths.STRATUS_WIREDATABASE_DIRECTORY;
		public string WireDatabasePath {
			get { return _WireDatabasePath; }
			set { _WireDatabasePath = value; NotifyPropertyChanged("WireDatabasePath"); }
		}
		public int SettingsTabIndex { get; set; }

		/// <summary>
		/// Native Win32 call that returns the handle of the window now in the foreground on the
		/// desktop.
		/// </summary>
		[DllImport("user32.dll")]
		private static extern IntPtr GetForegroundWindow();

		/// <summary>
		/// Returns true only when the foreground window is this process's main window; a different
		/// window of the same process in front, such as a dialog, has another handle and gives
		/// false.
		/// </summary>
		public bool IsForegroundProcess()
		{
			Process currentProcess = Process.GetCurrentProcess();
			IntPtr handle = GetForegroundWindow();

			return (currentProcess.MainWindowHandle == handle);
		}

		/// <summary>
		/// Like the category flags above, these are plain auto-properties with no change
		/// notification.
		/// </summary>
		public bool AutoSyncRunData { get; set; }
		public bool ModifyPanelSchematicSelectionClicked { get; set; }
		public bool ModifyPanelWirePullSelectionClicked { get; set; }
		public bool ModifyPanelWireSelectionClicked { get; set; }
		public bool ModifyPanelClearValuesClicked { get; set; }
		public bool ModifyPanelSelectConnectedClicked { get; set; }
		public bool ModifyPanelScheduleSelectionClicked { get; set; }

		private string _DataSetupFilename = "";
		public string DataSetupFilename
		{
			get { return _DataSetupFilename; }
			set { _DataSetupFilename = value; NotifyPropertyChanged("DataSetupFilename"); }
		}

		private bool _WorksetSynchronization = false;
		public bool WorksetSynchronization
		{
			get { return _WorksetSynchronization; }
			set
			{
				_WorksetSynchronization = value;
				NotifyPropertyChanged("WorksetSynchronization");
			}
		}

		private bool _ApplyMasterConduit = false;
		public bool ApplyMasterConduit
		{
			get { return _ApplyMasterConduit; }
			set
			{
				_ApplyMasterConduit = value;
				NotifyPropertyChanged("ApplyMasterConduit");
			}
		}

		/// <summary>
		/// The attribute on both the field and the property keeps these lists out of the stored
		/// JSON, so Retrieve never restores them and they must be filled again after loading.
		/// </summary>
		[JsonIgnore]
		private ObservableCollection<SetupParameter> _AvailablePanelParameters = new ObservableCollection<SetupParameter>();
		[JsonIgnore]
		public ObservableCollection<SetupParameter> AvailablePanelParameters
		{   // Panel parameters this is the complete list of available parameters on the STRATUS_Panel_Shared parameter
			get { return _AvailablePanelParameters; }
			set
			{
				if (_AvailablePanelParameters != value)
				{
					_AvailablePanelParameters = value;
					NotifyPropertyChanged("AvailablePanelParameters");
				}
			}
		}

		[JsonIgnore]
		private ObservableCollection<SetupParameter> _AvailableCircuitParameters = new ObservableCollection<SetupParameter>();
		[JsonIgnore]
		public ObservableCollection<SetupParameter> AvailableCircuitParameters
		{   // Circuit parameters this is the complete list of available parameters on the STRATUS_Circuit_Shared parameter
			get { return _AvailableCircuitParameters; }
			set
			{
				if (_AvailableCircuitParameters != value)
				{
					_AvailableCircuitParameters = value;
					NotifyPropertyChanged("AvailableCircuitParameters");
				}
			}
		}

		private bool _Persistent3DView = false;
		public bool Persistent3DView
		{
			get { return _Persistent3DView; }
			set { if (_Persistent3DView != value) { _Persistent3DView = value; NotifyPropertyChanged("Persistent3DView"); } }
		}

		private bool _UseLegacySchematicAppearance = true;
		public bool UseLegacySchematicAppearance
		{
			get { return _UseLegacySchematicAppearance; }
			set { if (_UseLegacySchematicAppearance != value) { _UseLegacySchematicAppearance = value; NotifyPropertyChanged("UseLegacySchematicAppearance"); } }
		}


		/// <summary>
		/// Built once, on first read, from AvailableCircuitParameters plus two fixed names, then
		/// sorted and cached; later changes to AvailableCircuitParameters are not picked up because
		/// the field is never reset. Example: available names "B" and "A" give "A", "Apparent Load
		/// (KW)", "B", "ElectricalSystem_Rating".
		/// </summary>
		private List<string> _CircuitParameters = null;
		public List<string> CircuitParameters
		{
			get
			{
				if (_CircuitParameters == null)
				{
                    _CircuitParameters = new List<string>();

                    foreach (var param in AvailableCircuitParameters)
                    {
                        _CircuitParameters.Add(param.Name);
                    }
                    _CircuitParameters.Add("ElectricalSystem_Rating");
                    _CircuitParameters.Add("Apparent Load (KW)");
                    _CircuitParameters.Sort();
                }
				return _CircuitParameters;
			}
		}

		/// <summary>
		/// Same one-time cache as CircuitParameters, built from AvailablePanelParameters with two
		/// fixed panel names added before sorting.
		/// </summary>
		private List<string> _PanelParameters = null;
		public List<string> PanelParameters
		{
			get
			{
				if (_PanelParameters == null)
				{
                    _PanelParameters = new List<string>();

                    foreach (var param in AvailablePanelParameters)
                    {
                        _PanelParameters.Add(param.Name);
                    }
                    _PanelParameters.Add("Total Estimated Demand (KW)");
                    _PanelParameters.Add("DistributionSystem_Name");
                    _PanelParameters.Sort();
                }
				return _PanelParameters;
			}
		}

		/// <summary>
		/// Numeric settings are stored as strings so the UI can hold any text; code that needs the
		/// number reads the matching Value property instead.
		/// </summary>
		private string _ConduitExtendToPanelTolerance = "6.0";
		public string ConduitExtendToPanelTolerance
		{
			get { return _ConduitExtendToPanelTolerance; }
			set { _ConduitExtendToPanelTolerance = value; NotifyPropertyChanged("ConduitExtendToPanelTolerance"); }
		}

		/// <summary>
		/// Parses with the current culture; text that does not parse, such as "abc" or an empty
		/// string, yields 6, while "7.5" yields 7.5.
		/// </summary>
		public double ConduitExtendToPanelToleranceValue
        {
			get
            {
                if (double.TryParse(ConduitExtendToPanelTolerance, out double result))
                {
					return result;
                }

                return 6;// this is a default
			}
		}

		private string _ConduitRadiusToPanelTolerance = "12.0";
		public string ConduitRadiusToPanelTolerance
		{
			get { return _ConduitRadiusToPanelTolerance; }
			set { _ConduitRadiusToPanelTolerance = value; NotifyPropertyChanged("ConduitRadiusToPanelTolerance"); }
		}

		/// <summary>
		/// Same parse-or-default rule as the panel extend tolerance, falling back to 12.
		/// </summary>
		public double ConduitRadiusToPanelToleranceValue
        {
			get
            {
                if (double.TryParse(ConduitRadiusToPanelTolerance, out double result))
                {
					return result;
                }

                return 12;// this is a default
			}
		}

		private string _ConduitExtendToRoomTolerance = "36.0";
		public string ConduitExtendToRoomTolerance
		{
			get { return _ConduitExtendToRoomTolerance; }
			set { _ConduitExtendToRoomTolerance = value; NotifyPropertyChanged("ConduitExtendToRoomTolerance"); }
		}

		/// <summary>
		/// Falls back to 36 when the room extend tolerance text does not parse.
		/// </summary>
		public double ConduitExtendToRoomToleranceValue
        {
			get
            {
                if (double.TryParse(ConduitExtendToRoomTolerance, out double result))
                {
					return result;
                }

                return 36;// this is a default
			}
		}

		private string _ConduitRadiusToRoomTolerance = "36.0";
		public string ConduitRadiusToRoomTolerance
		{
			get { return _ConduitRadiusToRoomTolerance; }
			set { _ConduitRadiusToRoomTolerance = value; NotifyPropertyChanged("ConduitRadiusToRoomTolerance"); }
		}

		/// <summary>
		/// Falls back to 36 as well, matching the string field's starting value.
		/// </summary>
		public double ConduitRadiusToRoomToleranceValue
        {
			get
            {
                if (double.TryParse(ConduitRadiusToRoomTolerance, out double result))
                {
					return result;
                }

                return 36;// this is a default
			}
		}

		private string _SafetyFactor = "60";
		public string SafetyFactor
		{
			get { return _SafetyFactor; }
			set { _SafetyFactor = value; NotifyPropertyChanged("SafetyFactor"); }
		}

		/// <summary>
		/// An unparsable SafetyFactor gives 60, the same number as the field's initial text.
		/// </summary>
		public double SafetyFactorValue
        {
			get
            {
                if (double.TryParse(SafetyFactor, out double result))
                {
					return result;
                }

                return 60;// this is a default
			}
		}

		private string _AllowableFill = "40";
		public string AllowableFill
		{
			get { return _AllowableFill; }
			set { _AllowableFill = value; NotifyPropertyChanged("AllowableFill"); }
		}

		/// <summary>
		/// An unparsable AllowableFill gives 40.
		/// </summary>
		public double AllowableFillValue
        {
			get
            {
                if (double.TryParse(AllowableFill, out double result))
                {
					return result;
                }

                return 40;// this is a default
			}
		}

		private string _JamRatioLow = "2.8";
		public string JamRatioLow
		{
			get { return _JamRatioLow; }
			set { _JamRatioLow = value; NotifyPropertyChanged("JamRatioLow"); }
		}

		/// <summary>
		/// Falls back to 2.8, the same value as the low jam ratio's initial text.
		/// </summary>
		public double JamRatioLowValue
        {
			get
            {
                if (double.TryParse(JamRatioLow, out double result))
                {
					return result;
                }

                return 2.8;// this is a default
			}
		}

		private string _JamRatioHigh = "3.0";
		public string JamRatioHigh
		{
			get { return _JamRatioHigh; }
			set { _JamRatioHigh = value; NotifyPropertyChanged("JamRatioHigh"); }
		}

		/// <summary>
		/// The initial text "3.0" and the fallback both give 3.
		/// </summary>
		public double JamRatioHighValue
        {
			get
            {
                if (double.TryParse(JamRatioHigh, out double result))
                {
					return result;
                }

                return 3;// this is a default
			}
		}

		private string _CoefficientOfFriction = "0.5";
		public string CoefficientOfFriction
		{
			get { return _CoefficientOfFriction; }
			set { _CoefficientOfFriction = value; NotifyPropertyChanged("CoefficientOfFriction"); }
		}

		/// <summary>
		/// A blank or invalid friction coefficient falls back to 0.5.
		/// </summary>
		public double CoefficientOfFrictionValue
        {
			get
            {
                if (double.TryParse(CoefficientOfFriction, out double result))
                {
					return result;
                }

                return .5;// this is a default
			}
		}


		private string _ReelResistanceMultiplier = "25";
		public string ReelResistanceMultiplier
		{
			get { return _ReelResistanceMultiplier; }
			set { _ReelResistanceMultiplier = value; NotifyPropertyChanged("ReelResistanceMultiplier"); }
		}

		/// <summary>
		/// An unparsable multiplier text gives 25.
		/// </summary>
		public double ReelResistanceMultiplierValue
        {
			get
            {
                if (double.TryParse(ReelResistanceMultiplier, out double result))
                {
					return result;
                }

                return 25;// this is a default
			}
		}

		/// <summary>
		/// One field backs two opposite flags; each setter notifies both names so a pair of bound
		/// options switches together.
		/// </summary>
		private bool _ReelResistanceUseMultiplier = true;
		public bool ReelResistanceUseMultiplier
		{
			get { return _ReelResistanceUseMultiplier; }
			set {
					_ReelResistanceUseMultiplier = value;
					NotifyPropertyChanged("ReelResistanceUseMultiplier");
					NotifyPropertyChanged("ReelResistanceUseParameter");
				}
		}

		/// <summary>
		/// Always the negation of ReelResistanceUseMultiplier; setting this to true stores false in
		/// the shared field.
		/// </summary>
		public bool ReelResistanceUseParameter
        {
			get { return !_ReelResistanceUseMultiplier; }
			set {
					_ReelResistanceUseMultiplier = !value;
					NotifyPropertyChanged("ReelResistanceUseMultiplier");
					NotifyPropertyChanged("ReelResistanceUseParameter");
				}
		}


		private string _MaximumTotalBendAngle = "270";
		public string MaximumTotalBendAngle
		{
			get { return _MaximumTotalBendAngle; }
			set { _MaximumTotalBendAngle = value; NotifyPropertyChanged("MaximumTotalBendAngle"); }
		}

		/// <summary>
		/// An unparsable maximum bend angle gives 270.
		/// </summary>
		public double MaximumTotalBendAngleValue
        {
			get
            {
                if (double.TryParse(MaximumTotalBendAngle, out double result))
                {
					return result;
                }

                return 270;// this is a default
			}
		}


		/// <summary>
		/// Unlike most string settings, this setter and MaximumPullLength's skip the notification
		/// when the text is unchanged.
		/// </summary>
		private string _WireMakeupLength = "10";
		public string WireMakeupLength
		{
			get { return _WireMakeupLength; }
			set { if (_WireMakeupLength != value) { _WireMakeupLength = value; NotifyPropertyChanged("WireMakeupLength"); } }
		}

		private string _MaximumPullLength = "150";
		public string MaximumPullLength
		{
			get { return _MaximumPullLength; }
			set { if(_MaximumPullLength != value) { _MaximumPullLength = value; NotifyPropertyChanged("MaximumPullLength"); } }
		}

		/// <summary>
		/// An unparsable maximum pull length gives 150.
		/// </summary>
		public double MaximumPullLengthValue
		{
			get
			{
				if (double.TryParse(MaximumPullLength, out double result))
				{
					return result;
				}

				return 150;// this is a default
			}
		}

		/// <summary>
		/// An unparsable makeup length gives 10.
		/// </summary>
		public double WireMakeupLengthValue
        {
			get
            {
                if (double.TryParse(WireMakeupLength, out double result))
                {
					return result;
                }

                return 10;// this is a default
			}
		}

		private bool _CategoryFlexPipe = false;
		public bool CategoryFlexPipe {
			get { return _CategoryFlexPipe; }
			set { if (_CategoryFlexPipe != value) { _CategoryFlexPipe = value; NotifyPropertyChanged("CategoryFlexPipe"); }}
		}


		#region offsets settings

		/// <summary>
		/// Starts null and stays null until something assigns it, so readers must handle a missing
		/// default angle.
		/// </summary>
		private BendAngleData _defaultOffsetAngleData = null;
		public BendAngleData DefaultOffsetAngleData
		{
			get { return _defaultOffsetAngleData; }
			set 
			{ 
				_defaultOffsetAngleData = value; 
				NotifyPropertyChanged("DefaultOffsetAngleData"); 
			}
		}

		private string _OffsetValueFormatting = "Decimal Feet";
		public string OffsetValueFormatting
		{
			get { return _OffsetValueFormatting; }
			set {
				// Compares against the current text, so assigning the same string raises no
				// notification.
				if(_OffsetValueFormatting.Equals(value) == false) {
					_OffsetValueFormatting = value;
					NotifyPropertyChanged("OffsetValueFormatting");
				}
			}
		}


		private SetupParameter _OffsetIdParameter = null;
		public SetupParameter OffsetIdParameter {
			get { return _OffsetIdParameter; }
			set
			{
				// While the field is null, any assignment notifies, even another null; after that,
				// the SetupParameter's own Equals decides whether a change is reported. The other
				// offset parameter setters below follow the same rule.
				if (_OffsetIdParameter == null || _OffsetIdParameter.Equals(value) == false)
				{
					_OffsetIdParameter = value;
					NotifyPropertyChanged("OffsetIdParameter");
                }
			}
		}

		private SetupParameter _OffsetRiseParameter = null;
		public SetupParameter OffsetRiseParameter
		{
			get { return _OffsetRiseParameter; }
			set
			{
				if (_OffsetRiseParameter == null || _OffsetRiseParameter.Equals(value) == false)
				{
					_OffsetRiseParameter = value;
					NotifyPropertyChanged("OffsetRiseParameter");
				}
			}
		}

		private SetupParameter _OffsetRunParameter = null;
		public SetupParameter OffsetRunParameter
		{
			get { return _OffsetRunParameter; }
			set
			{
				if (_OffsetRunParameter == null || _OffsetRunParameter.Equals(value) == false)
				{
					_OffsetRunParameter = value;
					NotifyPropertyChanged("OffsetRunParameter");
				}
			}
		}

		private SetupParameter _OffsetLengthParameter = null;
		public SetupParameter OffsetLengthParameter
		{
			get { return _OffsetLengthParameter; }
			set
			{
				if (_OffsetLengthParameter == null || _OffsetLengthParameter.Equals(value) == false)
				{
					_OffsetLengthParameter = value;
					NotifyPropertyChanged("OffsetLengthParameter");
				}
			}
		}

		private SetupParameter _OffsetRotationalAngleParameter = null;
		public SetupParameter OffsetRotationalAngleParameter
		{
			get { return _OffsetRotationalAngleParameter; }
			set
			{
				if (_OffsetRotationalAngleParameter == null || _OffsetRotationalAngleParameter.Equals(value) == false)
				{
					_OffsetRotationalAngleParameter = value;
					NotifyPropertyChanged("OffsetRotationalAngleParameter");
				}
			}
		}

		private SetupParameter _OffsetBendSummaryParameter = null;
		public SetupParameter OffsetBendSummaryParameter
		{
			get { return _OffsetBendSummaryParameter; }
			set
			{
				if (_OffsetBendSummaryParameter == null || _OffsetBendSummaryParameter.Equals(value) == false)
				{
					_OffsetBendSummaryParameter = value;
					NotifyPropertyChanged("OffsetBendSummaryParameter");
				}
			}
		}


		/// <summary>
		/// Same null-then-Equals rule as the offset parameter setters.
		/// </summary>
		private SetupParameter _JunctionNameParameter = null;
		public SetupParameter JunctionNameParameter
        {
			get { return _JunctionNameParameter; }
			set
			{
				if (_JunctionNameParameter == null || _JunctionNameParameter.Equals(value) == false)
				{
					_JunctionNameParameter = value;
					NotifyPropertyChanged("JunctionNameParameter");
				}
			}
		}

		private bool _WriteToOffsetTails = false;
		public bool WriteToOffsetTails
		{
			get { return _WriteToOffsetTails; }
			set
			{
				// Notifies only on a real change of the flag.
				if (!_WriteToOffsetTails.Equals(value))
				{
					_WriteToOffsetTails = value;
					NotifyPropertyChanged("WriteToOffsetTails");
				}
			}
		}

		#endregion

		#region Parallel Conduit Placement

		private string _SpacingMatrixFileName = "";
		public string SpacingMatrixFileName
		{
			get { return _SpacingMatrixFileName; }
			set { _SpacingMatrixFileName = value; NotifyPropertyChanged("SpacingMatrixFileName"); }
		}

		/// <summary>
		/// Computed on each read from the version directory constant; it is never stored in a
		/// field.
		/// </summary>
		public string DefaultSpacingMatrixFileName
        {
			get { return LocalFilePaths.VERSIONDIRECTORY + @"\DefaultSpacingMatrix.spacing"; }
        }

		private bool _ShowParallelConduitOverrideWindow = false;
		public bool ShowParallelConduitOverrideWindow
		{
			get { return _ShowParallelConduitOverrideWindow; }
			set {
				if (!_ShowParallelConduitOverrideWindow.Equals(value))
				{
					_ShowParallelConduitOverrideWindow = value;
					NotifyPropertyChanged("ShowParallelConduitOverrideWindow");
				}
			}
		}

		private bool _ShowWarningOnProblemFittings = true;
		public bool ShowWarningOnProblemFittings
		{
			get { return _ShowWarningOnProblemFittings; }
			set {
				if (!_ShowWarningOnProblemFittings.Equals(value))
				{
					_ShowWarningOnProblemFittings = value;
					NotifyPropertyChanged("ShowWarningOnProblemFittings");
				}
			}
		}

		private bool _ApplyConuitTypeSpacingToAllTypes = false;
		public bool ApplyConuitTypeSpacingToAllTypes
		{
			get { return _ApplyConuitTypeSpacingToAllTypes; }
			set {
				if(_ApplyConuitTypeSpacingToAllTypes.Equals(value) == false)
				{
					_ApplyConuitTypeSpacingToAllTypes = value;
					NotifyPropertyChanged("ApplyConuitTypeSpacingToAllTypes");
                }
			}
		}

		private string _VerticalAlignment = "";
		public string VerticalAlignment
		{
			get { return _VerticalAlignment; }
			set { _VerticalAlignment = value; NotifyPropertyChanged("VerticalAlignment"); }
		}

		/// <summary>
		/// Has no initializer, so it is null until assigned, and every assignment notifies.
		/// </summary>
		private IDictionary<string, SpacingMatrixVM> _SpacingSettings;
		public IDictionary<string, SpacingMatrixVM> SpacingSettings
        {
			get { return _SpacingSettings; }
			set { _SpacingSettings = value; NotifyPropertyChanged("SpacingSettings"); }
		}

		private string _selectedConduitType;
		public string SelectedConduitType
        {
			get { return _selectedConduitType; }
			set { _selectedConduitType = value; NotifyPropertyChanged("SelectedConduitType"); }
		}

		private string _defaultSpacingConduitType = "";
		public string DefaultSpacingConuitType
        {
			get { return _defaultSpacingConduitType; }
			set { _defaultSpacingConduitType = value; NotifyPropertyChanged("DefaultSpacingConuitType"); }
		}

        #endregion

        private ObservableCollection<SetupParameter> _SelectedParameters = new ObservableCollection<SetupParameter>();
		public ObservableCollection<SetupParameter> SelectedParameters
		{
			get { return _SelectedParameters; }
			set
			{
				if (_SelectedParameters != value)
				{
					_SelectedParameters = value;
					NotifyPropertyChanged("SelectedParameters");
				}
			}
		}

		private ObservableCollection<SetupParameter> _SelectedParametersConduit = new ObservableCollection<SetupParameter>();
		public ObservableCollection<SetupParameter> SelectedParametersConduit
        {
			get { return _SelectedParametersConduit; }
			set
			{
				if (_SelectedParametersConduit != value)
				{
					_SelectedParametersConduit = value;
					NotifyPropertyChanged("SelectedParametersConduit");
				}
			}
		}

		private ObservableCollection<ExcelImportConfiguration> _feederConfigurations;
		/// <summary>
		/// No initializer and no notification: the collection is null until assigned, and replacing
		/// it does not update bound controls.
		/// </summary>
		public ObservableCollection<ExcelImportConfiguration> FeederConfigurations { get { return _feederConfigurations; } set { _feederConfigurations = value; } }
		
		public List<string> GetFeederConfigurationNames()
		{
			// Returns null when no collection is assigned; names come back lowercased, so any name
			// compared against this list must be lowercased first.
			return FeederConfigurations?.Select(x => x.Name.ToLower()).ToList();
		}

		private ExcelImportConfiguration _selectedFeederConfiguration;
		public ExcelImportConfiguration SelectedFeederConfiguration {
			get { return _selectedFeederConfiguration; }
			set {
				_selectedFeederConfiguration = value;
				// The field is assigned first, so the property passed here is the new value;
				// choosing a configuration therefore also makes it the default, while assigning
				// null leaves all default flags as they were.
				SetDefaultFeederConfiguration(SelectedFeederConfiguration);
				NotifyPropertyChanged("SelectedFeederConfiguration");
			}
		}

		/// <summary>
		/// Kept out of the stored JSON by both attributes, so a retrieved instance always starts
		/// with this view model null.
		/// </summary>
		[JsonIgnore]
		private ImportConfiguratorVM _SelectedFeederConfigurationVM = null;
		[JsonIgnore]
		public ImportConfiguratorVM ImportConfiguratorVm
		{
			get { return _SelectedFeederConfigurationVM; }
			set { _SelectedFeederConfigurationVM = value; NotifyPropertyChanged("ImportConfiguratorVm"); }
		}

		/// <summary>
		/// Independent of SelectedFeederConfiguration: assigning it does not touch any default
		/// flag.
		/// </summary>
		private ExcelImportConfiguration _activeSchematicFeederConfiguration;
		public ExcelImportConfiguration ActiveSchematicFeederConfiguration
		{
			get { return _activeSchematicFeederConfiguration; }
			set {
				_activeSchematicFeederConfiguration = value;
				NotifyPropertyChanged("ActiveSchematicFeederConfiguration");
			}
		}



		/// <summary>
		/// This and the From, To and RunId selections below use the same reference check as
		/// SelectedParameters.
		/// </summary>
		private ObservableCollection<SetupParameter> _SelectedParametersPanel = new ObservableCollection<SetupParameter>();
		public ObservableCollection<SetupParameter> SelectedParametersPanel
		{
			get { return _SelectedParametersPanel; }
			set
			{
				if (_SelectedParametersPanel != value)
				{
					_SelectedParametersPanel = value;
					NotifyPropertyChanged("SelectedParametersPanel");
				}
			}
		}

		private ObservableCollection<SetupParameter> _SelectedParametersFrom = new ObservableCollection<SetupParameter>();
		public ObservableCollection<SetupParameter> SelectedParametersFrom
		{
			get { return _SelectedParametersFrom; }
			set
			{
				if (_SelectedParametersFrom != value)
				{
					_SelectedParametersFrom = value;
					NotifyPropertyChanged("SelectedParametersFrom");
				}
			}
		}

		private ObservableCollection<SetupParameter> _SelectedParametersTo = new ObservableCollection<SetupParameter>();
		public ObservableCollection<SetupParameter> SelectedParametersTo
		{
			get { return _SelectedParametersTo; }
			set
			{
				if (_SelectedParametersTo != value)
				{
					_SelectedParametersTo = value;
					NotifyPropertyChanged("SelectedParametersTo");
				}
			}
		}

		private ObservableCollection<SetupParameter> _SelectedParametersRunId = new ObservableCollection<SetupParameter>();
		public ObservableCollection<SetupParameter> SelectedParametersRunId
		{
			get { return _SelectedParametersRunId; }
			set
			{
				if (_SelectedParametersRunId != value)
				{
					_SelectedParametersRunId = value;
					NotifyPropertyChanged("SelectedParametersRunId");
				}
			}
		}

		/// <summary>
		/// Plain auto-properties with no change notification.
		/// </summary>
		public String ProjStandard { get; set; }
		
		public bool  OpenAutoNumberSettings { get; set; }
		
		public String SelectedBendOptionsConduitType { get; set; }
		
		public AutoNumber AutoNumberOptions { get; set; }
		

		private bool _AnalyzeLinkedModelsForSchematic = false;
		public bool AnalyzeLinkedModelsForSchematic
		{
			get { return _AnalyzeLinkedModelsForSchematic; }
			set
			{
				if (_AnalyzeLinkedModelsForSchematic != value)
				{
					_AnalyzeLinkedModelsForSchematic = value;
					NotifyPropertyChanged("AnalyzeLinkedModelsForSchematic");
				}
			}
		}

		private bool _IncludeRevitOnlyConduitRuns = false;
		public bool IncludeRevitOnlyConduitRuns
		{
			get { return _IncludeRevitOnlyConduitRuns; }
			set
			{
				if (_IncludeRevitOnlyConduitRuns != value)
				{
					_IncludeRevitOnlyConduitRuns = value;
					NotifyPropertyChanged("IncludeRevitOnlyConduitRuns");
				}
			}
		}

		private bool _ConduitCleanupByView = false;
		public bool ConduitCleanupByView
		{
			get { return _ConduitCleanupByView; }
			set
			{
				if (_ConduitCleanupByView != value)
				{
					_ConduitCleanupByView = value;
					NotifyPropertyChanged("ConduitCleanupByView");
				}
			}
		}

		private bool _ConduitCleanupByProject = false;
		public bool ConduitCleanupByProject
		{
			get { return _ConduitCleanupByProject; }
			set
			{
				if (_ConduitCleanupByProject != value)
				{
					_ConduitCleanupByProject = value;
					NotifyPropertyChanged("ConduitCleanupByProject");
				}
			}
		}

		public GlobalSettings Clone()
		{
			// A shallow copy: the clone shares every collection, configuration and parameter
			// object with the original, so changing items through one changes them for both; only
			// value fields and the references themselves are copied.
			return (GlobalSettings)MemberwiseClone();
		}

		#region Feeder Configuration Operations

		/// <summary>
		/// Only one feeder configuration is marked as default at a time: an entry is flagged when it
		/// is the given one or has its name (a copy read back from stored JSON), and every other
		/// entry is cleared. A null argument leaves all flags untouched.
		/// _feederConfigurations has no initializer, so it must be assigned before a non-null
		/// configuration is passed.
		/// </summary>
		internal void SetDefaultFeederConfiguration(ExcelImportConfiguration configuration)
		{
			if (configuration != null)
			{
				foreach (var cfg in _feederConfigurations)
				{
					// Name matching is ordinal and case-sensitive, unlike the lowercased list from
					// GetFeederConfigurationNames.
					cfg.IsDefault = ReferenceEquals(cfg, configuration) || string.Equals(cfg.Name, configuration.Name);
				}

				// Also flags the argument when it is not in the collection, so the object the
				// caller holds always ends up marked.
				configuration.IsDefault = true;
			}
		}

		internal ExcelImportConfiguration GetDefaultFeederConfiguration()
		{
			// Takes the first flagged entry in collection order and returns null when none is
			// flagged; _feederConfigurations must be assigned before this is called.
			var defaultconfig = _feederConfigurations.FirstOrDefault(x => x.IsDefault == true);
			if (defaultconfig != null)
			{
				return defaultconfig;
			}

			return null;
		}

		#endregion

		public string GetJSON(bool useIndentFormatting = false)
		{
			// Ignore drops a property that would point back to an object already being written
			// instead of failing, and Auto writes a type name only where the runtime type differs
			// from the declared type.
			var jsonSerializerSettings = new JsonSerializerSettings
			{
				ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
				TypeNameHandling = TypeNameHandling.Auto
			};

			Newtonsoft.Json.Formatting formatting = useIndentFormatting ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None;
			// Serializes the public readable members of this instance, skipping those marked
			// JsonIgnore; Store uses the compact form.
			return JsonConvert.SerializeObject(this, formatting, jsonSerializerSettings);
		}

		/// <summary>
		/// The schema identity is fixed: a different GUID would make settings saved under this one
		/// unreadable by Retrieve.
		/// </summary>
		private static Guid _stratusWorksSchemaGuid = new Guid("538A649F-DFD2-4A30-8A59-3DCC78E3A466");
		private static string _stratusWorksSchemaJsonField = "JSON";
		private static Schema _stratusWorksSchema = null;

		/// <summary>
		/// Lazily resolves the schema once per process and caches it in a static field shared by
		/// every instance and document.
		/// </summary>
		static private Schema StratusWorksSchema
		{
			get
			{
				// Lookup finds a schema already registered in the session, so the builder below
				// runs only when none exists with this GUID.
				if (_stratusWorksSchema == null)
				{
					_stratusWorksSchema = Schema.Lookup(_stratusWorksSchemaGuid);
				}
				if (_stratusWorksSchema == null)
				{
					SchemaBuilder schemaBuilder = new SchemaBuilder(_stratusWorksSchemaGuid);
					// Vendor access limits reading and writing of the entity to add-ins registered
					// under the vendor id set on the next lines.
					schemaBuilder.SetReadAccessLevel(AccessLevel.Vendor);
					schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
					schemaBuilder.SetVendorId("CALREREL");
					schemaBuilder.SetSchemaName("ElectricalSystemProject");
					// One string field holds the whole serialized settings object.
					schemaBuilder.AddSimpleField(_stratusWorksSchemaJsonField, typeof(string))
						.SetDocumentation("JSON electrical system project data");

					// Finish registers the schema, so later Lookup calls with this GUID find it.
					_stratusWorksSchema = schemaBuilder.Finish();
				}

				return _stratusWorksSchema;
			}
		}

		public void Store(Autodesk.Revit.DB.Document document)
		{
			// Writes the compact form of the JSON to keep the stored string small.
			string json = GetJSON(false);
			if (String.IsNullOrEmpty(json))
			{
				return;
		    }
			
				
			// The entity is built on the cached schema and gets its single JSON field from the
			// same schema.
			Entity entity = new Entity(StratusWorksSchema);

			Field jsonField = StratusWorksSchema.GetField(_stratusWorksSchemaJsonField);
			entity.Set<string>(jsonField, json);

			// Modifies an element of the document, so the Revit API requires an open transaction
			// here; it replaces any entity of this schema already on the project information.
			document.ProjectInformation.SetEntity(entity);
		}

		/// <summary>
		/// Returns a new instance built from the stored JSON, not this object; values marked
		/// JsonIgnore come back at their initializer or default values.
		/// </summary>
		public static GlobalSettings Retrieve(Autodesk.Revit.DB.Document document)
		{
			try
			{
				// With no project information element the method skips to the final null.
				if (document.ProjectInformation != null)
				{
					string json = "";
					Entity entity = document.ProjectInformation.GetEntity(StratusWorksSchema);
					// json is read only from an entity of this schema's GUID; otherwise it stays
					// empty and that is what gets deserialized.
					if (entity != null && entity.SchemaGUID == _stratusWorksSchemaGuid)
					{
						json = entity.Get<string>(StratusWorksSchema.GetField(_stratusWorksSchemaJsonField));
					}


					return JsonConvert.DeserializeObject<GlobalSettings>(json);
				}
			}
			catch (Exception e)
			{
				// Any failure while reading or deserializing is logged and swallowed, and the
				// caller gets null.
				LogManager.Logger.Error(e, "Unable to retrieve electrical feeder schematic project from document's project information.");
			}

			// Reached when project information is missing or an exception was caught, so callers
			// must handle null.
			return null;
		}



	}
}
