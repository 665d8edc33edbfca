// Stand-in for Autodesk Revit's RevitAPI.dll (Autodesk.Revit.DB enums): a plain stand-in written from the add-in's calls, not the real assembly.
namespace Autodesk.Revit.DB
{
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

    public enum BuiltInParameterGroup { INVALID = -1, PG_DATA = -5000100, PG_ELECTRICAL = -5000120 }
    public enum CategoryType { Invalid, Model, Annotation, Internal, AnalyticalModel }
    public enum ChangePriority { Annotations = 0, DetailComponents, Views, FloorsRoofsStructuralWalls, GridsLevelsReferencePlanes, MEPAccessoriesFittingsSegmentsWires, MEPFixtures, MEPSystems, Rooms, RoomsSpacesZones, Structure, MassingAndSite }
    public enum CheckoutStatus { OwnedByCurrentUser, OwnedByOtherUser, NotOwned }
    public enum ConnectorDomainType { Undefined, Hvac, Electrical, Piping, CableTrayConduit, StructuralAnalytical }
    public enum ConnectorProfileType { Invalid = -1, Round, Rectangular, Oval }
    public enum ConnectorType { Invalid = 0, End = 1, Curve = 2, Physical = 3, Logical = 4, Reference = 8, AnyEnd = 129 }
    public enum FailureProcessingResult { Continue, ProceedWithRollBack, ProceedWithCommit, WaitForUserInput }
    public enum FailureResolutionType { Invalid, Default, DeleteElements }
    public enum FailureSeverity { None, Warning, Error, DocumentCorruption }
    public enum ModelUpdatesStatus { CurrentWithCentral, NotYetInCentral, DeletedInCentral, UpdatedInCentral }
    public enum PartType { Undefined = 0, Elbow = 5, TapPerpendicular = 7, Union = 13, Sleeve = 21 }
    public enum SetComparisonResult { Disjoint = 2, Overlap = 4, Subset = 8, Superset = 16, Equal = 64 }
    public enum StorageType { None, Integer, Double, String, ElementId }
    public enum TransactionStatus { Uninitialized, Started, RolledBack, Committed, Pending, Error, Proceed }
    public enum ViewDetailLevel { Undefined, Coarse, Medium, Fine }
    public enum ViewFamily { Invalid, ThreeDimensional, FloorPlan, CeilingPlan, Elevation, Section }
    public enum ViewType { Undefined, FloorPlan, CeilingPlan, Elevation, ThreeD, Schedule, DrawingSheet, Section, AreaPlan, EngineeringPlan }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType { NonStructural, Beam, Brace, Column, Footing }
}
