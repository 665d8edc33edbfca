/*
 * Holds the exact text keys for named element parameters, plus fixed Guid identifiers for the
 * bracket and box-component parameters and three helpers that build tier-numbered attachment keys.
 * Most entries are string constants, and the string value, not the member name, is what any
 * comparison sees, so a member name does not always describe its value. A few keys appear twice
 * under different members, and some constants return the same text as a helper call. There is no
 * shared state and no required call order; the Guid fields are set once, when the class is first
 * initialized.
 */
using System;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public static class ParameterName
    {
        /// <summary>
        /// These are C# const fields, so every caller compiles the literal text into its own
        /// assembly. After changing a value here, recompile each project that uses it, or that
        /// project will keep the old text.
        /// </summary>
        public const string AdditionalMaterialLength = "Additional Material Length";
        public const string AdditionalSupportMaterialLength = "Additional Support Material Length";

        /// <summary>
        /// Both anchor groups use the same four forms: the bare name plus the Elevation, Shear and
        /// Tension suffixes. Only the number after "Anchor" differs.
        /// </summary>
        public const string Anchor1 = "Anchor 1";
        public const string Anchor1Elevation = "Anchor 1 Elevation";
        public const string Anchor1Shear = "Anchor 1 Shear";
        public const string Anchor1Tension = "Anchor 1 Tension";

        public const string Anchor2 = "Anchor 2";
        public const string Anchor2Elevation = "Anchor 2 Elevation";
        public const string Anchor2Shear = "Anchor 2 Shear";
        public const string Anchor2Tension = "Anchor 2 Tension";

        public const string AnchorSupportOffset = "Anchor Support Offset";
        public const string AnchorSupportRecessDepth = "Anchor Support Recess Depth";

        /// <summary>
        /// These five values match GetAttachmentParameterName called with 1 through 5. For example,
        /// GetAttachmentParameterName(3) returns "Attachment 3", which equals Attachment3.
        /// </summary>
        public const string Attachment1 = "Attachment 1";
        public const string Attachment2 = "Attachment 2";
        public const string Attachment3 = "Attachment 3";
        public const string Attachment4 = "Attachment 4";
        public const string Attachment5 = "Attachment 5";
        /// <summary>
        /// Only tier 1 has an elevation constant. For any other tier, use
        /// GetAttachmentElevationParameterName, whose result for tier 1 equals this value.
        /// </summary>
        public const string Attachment1Elevation = "Attachment 1 Elevation";

        public const string AttachmentCutLength = "Attachment Cut Length";
        public const string AttachmentCutRoundingIncrement = "Attachment Cut Rounding Increment";
        public const string AttachmentElevationToClampTop = "Attachment Elevation to Clamp Top";
        public const string Bending = "Bending";
        public const string BendingCapacity = "Bending Capacity";
        public const string BendingDCR = "Bending DCR";
        public const string BendingDemand = "Bending Demand";
        public const string BodyQuantity = "Body Quantity";

        /// <summary>
        /// The number in these member names comes at the end, but in the values it follows
        /// "Support" at the start. BodyQuantity1 is therefore "Support 1 Body Quantity", not "Body
        /// Quantity 1". The same pattern applies to the coupling and stiffener quantities.
        /// </summary>
        public const string BodyQuantity1 = "Support 1 Body Quantity";
        public const string BodyQuantity2 = "Support 2 Body Quantity";

        public const string BottomOfSupportMinimumExtension = "Bottom of Support Minimum Extension";
        public const string BraceType = "Brace Type";
        public const string CalculatedSupportSpan = "Calculated Support Span";
        public const string CalculatedSupport1Length = "Calculated Support 1 Length";
        public const string CalculatedSupport2Length = "Calculated Support 2 Length";
        public const string Capacity = "Capacity";
        public const string ClampDiameter = "Clamp Diameter";
        public const string ClampHeight = "Clamp Height";
        public const string ClampThickness = "Clamp Thickness";
        public const string Compression = "Compression";
        public const string CompressionCapacity = "Compression Capacity";
        public const string CompressionDCR = "Compression DCR";
        public const string CompressionDemand = "Compression Demand";
        public const string CouplingQuantity = "Coupling Quantity";

        public const string CouplingQuantity1 = "Support 1 Coupling Quantity";
        public const string CouplingQuantity2 = "Support 2 Coupling Quantity";

        public const string DCR = "DCR";
        public const string Deflection = "Deflection";
        public const string DeflectionCapacity = "Deflection Capacity";
        public const string DeflectionDCR = "Deflection DCR";
        public const string DeflectionDemand = "Deflection Demand";

        /// <summary>
        /// The value is just "Deflection Ratio", without "Denominator" or "Demand". The capacity
        /// and DCR entries add a trailing word, but the demand entry adds none.
        /// </summary>
        public const string DeflectionRatioDenominatorDemand = "Deflection Ratio";
        public const string DeflectionRatioDenominatorCapacity = "Deflection Ratio Capacity";
        public const string DeflectionRatioDenominatorDCR = "Deflection Ratio DCR";

        public const string Demand = "Demand";
        public const string DoubleStrut = "Double Strut";
        public const string FieldLabor = "Field Labor";
        /// <summary>
        /// Several keys end in the same trailing brand suffix, separated by a space. It is part of
        /// the key, so writing the name without it gives different text.
        /// </summary>
        public const string FillWeight = "Fill Weight DEWALT";
        public const string FillWeightOverride = "Fill Weight Override DEWALT";
        public const string FillWeightPerLength = "Fill Weight Per Length DEWALT";
        public const string FirstStiffenerFromStrutEdge = "First Stiffener from Strut Edge";
        public const string FlangeHeight = "Flange Height";
        public const string GravityLoad = "Gravity Load";
        public const string GrippleProductCode = "Gripple Product Code";
        public const string Cost = "Cost";
        public const string HangerAssemblyID = "Hanger Assembly ID";
        public const string HangerCost = "Hanger Cost";
        public const string HangerDCR = "Hanger DCR";
        public const string HangerSpacingResult = "Hanger Spacing Result DEWALT";
        public const string HangerSpacingRule = "Hanger Spacing Rule DEWALT";
        public const string HeadRoom = "Head Room";
        public const string InsulationWeight = "Insulation Weight DEWALT";
        public const string InsulationWeightOverride = "Insulation Weight Override DEWALT";
        public const string InteractionDCR = "Interaction DCR";
        public const string LiningWeight = "Lining Weight DEWALT";
        public const string LiningWeightOverride = "Lining Weight Override DEWALT";
        public const string LoadResult = "Load Result DEWALT";
        public const string Locked = "Locked";

        /// <summary>
        /// This is the same text as Attachment1. Code using LowerHardwareType and code using
        /// Attachment1 or GetAttachmentParameterName(1) names one parameter, so changing one of
        /// these without the others would split them apart.
        /// </summary>
        public const string LowerHardwareType = "Attachment 1";
        /// <summary>
        /// Builds "Attachment " followed by the decimal tierIndex, with no range check. An index of
        /// 0 gives "Attachment 0", and an index of 6 gives "Attachment 6", a key with no constant
        /// here.
        /// </summary>
        public static string GetAttachmentParameterName(int tierIndex) => $"Attachment {tierIndex}";

        public const string Mark = "Mark";
        public const string MaterialThickness = "Material Thickness";

        public const string OffsetOverride = "Offset Override";

        public const string MaterialSpecification = "Material Specification DEWALT";
        public const string PartWeightOverride = "Part Weight Override DEWALT";
        public const string PartWeight = "Part Weight DEWALT";
        public const string PrefabID = "Prefab ID";
        public const string ProfileHeight = "Profile Height";
        public const string RodSpan = "Rod Span";
        public const string SeismicAmplificationFactor = "Seismic Amplification Factor DEWALT";
        public const string SeismicImportanceFactor = "Seismic Importance Factor DEWALT";
        public const string SeismicLongitudinalLoad = "Seismic Longitudinal Load";
        public const string SeismicOverstrengthFactor = "Seismic Overstrength Factor DEWALT";
        public const string SeismicResponseModificationFactor = "Seismic Response Modification Factor DEWALT";
        public const string SeismicSupports = "Seismic Supports";
        public const string SeismicTransverseLoad = "Seismic Transverse Load";
        public const string Shear = "Shear";
        public const string ShearCapacity = "Shear Capacity";
        public const string ShearDCR = "Shear DCR";
        public const string ShearDemand = "Shear Demand";
        public const string ShopLabor = "Shop Labor";
        public const string StiffenerQuantity = "Stiffener Quantity";
        public const string StiffenerQuantity1 = "Support 1 Stiffener Quantity";
        public const string StiffenerQuantity2 = "Support 2 Stiffener Quantity";
        public const string StrapCutLength = "Strap Cut Length";
        /// <summary>
        /// The strap and support cut lengths put the number right after the noun ("Strap 1 Cut
        /// Length"). The support quantities above put it after "Support" at the start.
        /// </summary>
        public const string Strap1CutLength = "Strap 1 Cut Length";
        public const string Strap2CutLength = "Strap 2 Cut Length";
        public const string SupportBraceDCR = "Support Brace DCR";

        public const string SupportRecessIntoClamp = "Support Recess Into Clamp";

        public const string SupportRecessIntoAnchor1Depth = "Support Recess Into Anchor 1 Depth";
        public const string SupportRecessIntoAnchor2Depth = "Support Recess Into Anchor 2 Depth";

        public const string SupportSpan = "Support Span";
        public const string Support1Compression = "Support 1 Compression";
        public const string Support1CutLength = "Support 1 Cut Length";
        public const string Support1OffsetFromEndOfAttachment = "Support 1 Offset from End of Attachment";
        public const string Support2Compression = "Support 2 Compression";
        public const string Support2CutLength = "Support 2 Cut Length";
        public const string Support2OffsetFromEndOfAttachment = "Support 2 Offset from End of Attachment";
        public const string SupportBottomOffset = "Support Bottom Offset";
        public const string SupportCost = "Support Cost";
        public const string SupportCutRoundingIncrement = "Support Cut Rounding Increment";
        public const string SupportElevationToClampTop = "Support Elevation To Clamp Top";
        public const string Support1 = "Support 1";
        public const string Support1Tension = "Support 1 Tension";
        public const string Support2 = "Support 2";
        public const string Support2Tension = "Support 2 Tension";
        public const string Tension = "Tension";
        public const string TensionCapacity = "Tension Capacity";
        public const string TensionDCR = "Tension DCR";
        public const string TensionDemand = "Tension Demand";
        public const string TradeSize = "Trade Size";
        public const string TypeComments = "Type Comments";
        public const string UpperBraceOffsetCalculation = "Upper Brace Offset Calculation";
        public const string VerticalSupportAngle = "Vertical Support Angle";

        /// <summary>
        /// The unnumbered key starts with "Rod" and has no number. The two numbered keys drop "Rod"
        /// and put the number last, so none of the three can be built from another by appending a
        /// digit.
        /// </summary>
        public const string ZoneOfInfluenceRadius = "Rod Zone of Influence Radius";
        public const string ZoneOfInfluenceRadius1 = "Zone of Influence Radius 1";
        public const string ZoneOfInfluenceRadius2 = "Zone of Influence Radius 2";

        public const string PointVisibility = "Point Visibility";
        public const string TopElevationOfRod = "Top Elevation of Rod";
        public const string TopOfRod1 = "Top of Rod 1";
        public const string TopOfRod2 = "Top of Rod 2";
        public const string TotalWeight = "Total Weight DEWALT";
        /// <summary>
        /// This is the same text as Attachment2 and as GetAttachmentParameterName(2). It pairs with
        /// LowerHardwareType, which maps to tier 1.
        /// </summary>
        public const string UpperHardwareType = "Attachment 2";
        public const string Weight = "Weight";

        /// <summary>
        /// These are three keys that differ only in the trailing phase number, 1 to 3.
        /// </summary>
        public const string ApparentLoadPhase1 = "Apparent Load Phase 1";
        public const string ApparentLoadPhase2 = "Apparent Load Phase 2";
        public const string ApparentLoadPhase3 = "Apparent Load Phase 3";

        /// <summary>
        /// The value is "Number of Poles", worded differently from the member name.
        /// </summary>
        public const string PoleCount = "Number of Poles";

        public const string BracketType = "Bracket Type";
        /// <summary>
        /// Each ordinal uses a written suffix ("1st", "2nd", "3rd"), not a bare digit. Every group
        /// below has the same five component keys: box, cover, device, mud ring and extension ring.
        /// </summary>
        public const string FirstBoxType = "1st Box Type";
        public const string FirstCoverType = "1st Cover Type";
        public const string FirstDeviceType = "1st Device Type";
        public const string FirstMudRingType = "1st Mud Ring Type";
        public const string FirstExtensionRingType = "1st Extension Ring Type";

        public const string SecondBoxType = "2nd Box Type";
        public const string SecondCoverType = "2nd Cover Type";
        public const string SecondDeviceType = "2nd Device Type";
        public const string SecondMudRingType = "2nd Mud Ring Type";
        public const string SecondExtensionRingType = "2nd Extension Ring Type";

        public const string ThirdBoxType = "3rd Box Type";
        public const string ThirdCoverType = "3rd Cover Type";
        public const string ThirdDeviceType = "3rd Device Type";
        public const string ThirdMudRingType = "3rd Mud Ring Type";
        public const string ThirdExtensionRingType = "3rd Extension Ring Type";

        /// <summary>
        /// Each key names a pair of neighbouring gangs. The five keys run from 1-2 to 5-6, and each
        /// key's second number is one more than its first.
        /// </summary>
        public const string Gang1_2Separation = "Gang 1-2 Separation";
        public const string Gang2_3Separation = "Gang 2-3 Separation";
        public const string Gang3_4Separation = "Gang 3-4 Separation";
        public const string Gang4_5Separation = "Gang 4-5 Separation";
        public const string Gang5_6Separation = "Gang 5-6 Separation";

        /// <summary>
        /// These are four keys that differ only in the layer number, 1 to 4.
        /// </summary>
        public const string Layer1Thickness = "Layer 1 Thickness";
        public const string Layer2Thickness = "Layer 2 Thickness";
        public const string Layer3Thickness = "Layer 3 Thickness";
        public const string Layer4Thickness = "Layer 4 Thickness";

        public const string BracketOffsetFromCenter = "Bracket Offset From Center";

        public const string Voltage = "Voltage";

        /// <summary>
        /// A Guid cannot be a C# const, so these are static fields whose values are set when the
        /// class is initialized. Unlike the string constants, callers read them at run time and do
        /// not compile copies of them.
        /// </summary>
        public static Guid BracketParameter = new Guid("5ea01ef6-449a-48dc-898c-702cf0005652");

        /// <summary>
        /// The Guid fields are grouped by first, second and third component set, like the string
        /// keys above. Each group has one Guid per component in the same order: box, cover, device,
        /// mud ring, extension ring.
        /// </summary>
        public static Guid FirstBoxParameter = new Guid("b1fe2371-f638-4d91-9334-a8714ace1199");
        public static Guid FirstCoverParameter = new Guid("2f5e0eb6-72db-4465-8b61-1ffbf93274ce");
        public static Guid FirstDeviceParameter = new Guid("4164e6f4-ff16-4375-9183-1d04bfb9b262");
        public static Guid FirstMudRingParameter = new Guid("3ff30a19-49e9-421f-844c-7890f4241000");
        public static Guid FirstExtensionRingParameter = new Guid("ff8a4985-30e8-4184-85b5-eed41405f008");

        public static Guid SecondBoxParameter = new Guid("9568c29f-215d-4d4c-add2-796393c7a55b");
        public static Guid SecondCoverParameter = new Guid("7e539c5a-5a02-4b25-be7e-13e28219dbda");
        public static Guid SecondDeviceParameter = new Guid("2b1f36a4-2836-47e0-b1ae-91cf9dc0ca2a");
        public static Guid SecondMudRingParameter = new Guid("897f6a61-3aca-453f-9960-5dcf4e63e459");
        public static Guid SecondExtensionRingParameter = new Guid("40e5ffa6-1426-408c-b8d7-84e606977912");

        public static Guid ThirdBoxParameter = new Guid("f48843ce-773e-4d8e-ab2e-d4efcf80bf42");
        public static Guid ThirdCoverParameter = new Guid("b6083656-4401-47ea-8dec-eb13c18bd044");
        public static Guid ThirdDeviceParameter = new Guid("6bf53605-1318-476d-ad27-85497ca3edcb");
        public static Guid ThirdMudRingParameter = new Guid("8644f304-dbb6-4011-ae63-dd2e8d3c06cc");
        public static Guid ThirdExtensionRingParameter = new Guid("a042ac0f-94a4-4bfa-802b-2a1d1b750b0d");

        /// <summary>
        /// Adds " Elevation" to the same "Attachment n" form used by GetAttachmentParameterName.
        /// Tier 1 gives "Attachment 1 Elevation", which equals Attachment1Elevation.
        /// </summary>
        public static string GetAttachmentElevationParameterName(int tierIndex) => $"Attachment {tierIndex} Elevation";
        /// <summary>
        /// Adds " Facing Down" to the "Attachment n" form. No constant holds any of these keys, so
        /// this helper is the only source for them here. Tier 2 gives "Attachment 2 Facing Down".
        /// </summary>
        public static string GetAttachmentFacingDownParameterName(int tierIndex) => $"Attachment {tierIndex} Facing Down";
    }
}
