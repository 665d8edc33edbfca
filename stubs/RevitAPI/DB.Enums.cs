// Stand-in for Autodesk Revit's RevitAPI.dll (Autodesk.Revit.DB enums): a plain stand-in written from the add-in's calls, not the real assembly.
namespace Autodesk.Revit.DB
{
    /// <summary>
    /// Only a few of Revit's many categories are named here. A cast from any other category number
    /// gives an unnamed value, while Revit names it.
    /// </summary>
    public enum BuiltInCategory
    {
        INVALID = -1,
        OST_Rooms = -2000160, OST_GenericModel = -2000151, OST_ElectricalEquipment = -2001040, OST_ElectricalFixtures = -2001060,
        OST_LightingFixtures = -2001120, OST_MechanicalEquipment = -2001140, OST_CommunicationDevices = -2008081, OST_DataDevices = -2008083,
        OST_FireAlarmDevices = -2008085, OST_LightingDevices = -2008087, OST_NurseCallDevices = -2008077, OST_SecurityDevices = -2008079,
        OST_TelephoneDevices = -2008075, OST_CableTrayFitting = -2008126, OST_ConduitFitting = -2008128, OST_Conduit = -2008132,
        OST_ConduitRun = -2008131, OST_DuctFitting = -2008010, OST_PipeFitting = -2008049, OST_FlexPipeCurves = -2008050,
        OST_RvtLinks = -2001352, OST_Assemblies = -2000267,
    }

    public enum BuiltInParameter
    {
        INVALID = -1,
        ALL_MODEL_TYPE_COMMENTS = -1002051, ELEM_PARTITION_PARAM = -1002107, RBS_OFFSET_PARAM = -1114160,
        CONDUIT_STANDARD_TYPE_PARAM = -1140200, RBS_CALCULATED_SIZE = -1114262,
    }

    public enum BuiltInParameterGroup { PG_DATA = -5000100, PG_ELECTRICAL = -5000120 }
    public enum CategoryType { Model = 1 }
    public enum ChangePriority { Annotations = 0 }
    public enum CheckoutStatus { OwnedByCurrentUser, OwnedByOtherUser, NotOwned }
    public enum ConnectorDomainType { Hvac = 1, Piping = 3, CableTrayConduit = 4 }
    public enum ConnectorProfileType { Round, Rectangular, Oval }
    public enum ConnectorType { End = 1, Curve = 2, Logical = 4 }
    public enum FailureProcessingResult { Continue }
    public enum FailureResolutionType { DeleteElements = 2 }
    public enum FailureSeverity { Warning = 1 }
    public enum ModelUpdatesStatus { CurrentWithCentral, NotYetInCentral, DeletedInCentral, UpdatedInCentral }
    /// <summary>
    /// Revit's PartType has many more members than these four.
    /// </summary>
    public enum PartType { Undefined = 0, Elbow = 5, TapPerpendicular = 7, Union = 13 }
    public enum SetComparisonResult { Disjoint = 2, Overlap = 4, Subset = 8, Superset = 16, Equal = 64 }
    public enum StorageType { Integer = 1, Double, String, ElementId }
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed }
    public enum ViewDetailLevel { Fine = 3 }
    public enum ViewFamily { ThreeDimensional = 1 }
    public enum ViewType { FloorPlan = 1, CeilingPlan, Elevation, ThreeD, Schedule, Section = 7, AreaPlan, EngineeringPlan }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural }
}
