/*
 * Holds family name constants and two lazily built lists that split hanger and seismic support
 * families into top-level families and nested component families. The two IsRedundant checks
 * report true only for a name that is not itself in the relevant list but extends a listed name.
 * The top-level check accepts any suffix, while the nested check accepts only trailing digits.
 * Each list is built on first access and the same instance is returned afterwards, so a caller
 * that changes a returned list changes what every later check sees.
 */
using Calrerel.Stratus.Works.Revit.Enums;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public static class FamilyName
    {
        /// <summary>
        /// In-wall component names; none of these nine constants appears in either hanger list
        /// below.
        /// </summary>
        public const string InWallDevice = "In Wall Device";
        public const string Receptacle = "Receptacle";
        public const string Switch = "Switch";
        public const string Cover = "Cover";
        public const string Bracket = "Bracket";
        public const string Box = "Back Box";
        public const string MudRing = "Mud Ring";
        public const string ExtensionRing = "Extension Ring";
        public const string Blank = "Blank";

        /// <summary>
        /// Each constant from here to the end of the block belongs to exactly one of the two lists
        /// built below: 11 top-level families and 44 nested components.
        /// </summary>
        public const string AnchorAtomicPlusUndercut = "DEWALT Atomic+ Undercut";
        public const string AnchorBangIt = "DEWALT Bang It";
        public const string AnchorDDIPlus = "DEWALT DDI+";
        public const string AnchorHangermatePlusConcrete = "DEWALT Hangermate+ Concrete";
        public const string AnchorHangermatePlusSteel = "DEWALT Hangermate+ Steel";
        public const string AnchorHangermatePlusWood = "DEWALT Hangermate+ Wood";
        public const string AnchorMiniUndercutPlus = "DEWALT Mini Undercut+";
        public const string AnchorPin = "DEWALT Pin";
        public const string AnchorPowerBoltPlus = "DEWALT Power Bolt+";
        public const string AnchorPowerStudPlusHD5 = "DEWALT Power-Stud+ HD5";
        public const string AnchorPowerStudSD1 = "DEWALT Power-Stud SD1";
        public const string AnchorPowerStudSD2 = "DEWALT Power-Stud SD2";
        public const string AnchorPowerStudSD4 = "DEWALT Power-Stud SD4";
        public const string AnchorPowerStudSD6 = "DEWALT Power-Stud SD6";
        public const string AnchorScrewBoltPlus = "DEWALT Screw Bolt+";
        public const string AnchorSnakePlus = "DEWALT Snake+";
        public const string AnchorVertigoPlusConcrete = "DEWALT Vertigo+ Concrete";
        public const string AnchorVertigoPlusSteel = "DEWALT Vertigo+ Steel";
        public const string AnchorVertigoPlusWood = "DEWALT Vertigo+ Wood";
        public const string AnchorWedgeBoltPlus = "DEWALT Wedge Bolt+";
        public const string AnchorWoodKnocker2 = "DEWALT Wood Knocker 2";
        public const string Cable = "HW Cable";
        public const string ChannelStrut = "HW Channel Strut";
        public const string ClampConduit = "HW Hanger Clamp - Conduit";
        public const string DoubleStrapHanger = "DEWALT DST";
        public const string DoubleSupportHanger = "DEWALT DVS";
        public const string FiveTierTrapezeHanger = "DEWALT RT-05";
        public const string FourTierTrapezeHanger = "DEWALT RT-04";
        public const string GrippleCable = "Gripple Cable";
        public const string GrippleEyeletEndFitting = "Gripple Eyelet End Fitting";
        public const string GrippleRetrofitBracket = "Gripple Retrofit Bracket";
        public const string GrippleRodStiffener = "Gripple Rod Stiffener";
        public const string GrippleSeismicKit = "Gripple Seismic Kit";
        public const string GrippleStandardBracket = "Gripple Standard Bracket";
        public const string GTPPoint = "GTP";
        public const string HangerTagPointMark = "DEWALT Hanger Tag - Point Mark";
        public const string HangerTagPrefabID = "DEWALT Hanger Tag - Prefab ID";
        public const string HangerTagPrefabIDTotalLoadPointLoad1PointLoad2 = "DEWALT Hanger Tag - Prefab ID-Total Load-Point Load 1-Point Load 2";
        public const string Hardware = "HW Hardware 01";
        public const string OneTierTrapezeHanger = "DEWALT RT-01";
        public const string RoundHangerStrap = "HW Hanger Clamp - Round Hanger Strap";
        public const string RoundTwoPieceStrapDoubleSupport = "HW Hanger Clamp - Round Two Piece Strap Double Support";
        public const string SeismicSupport = "DEWALT Seismic Support";
        public const string SingleStrapHanger = "DEWALT SST";
        public const string SingleSupportHanger = "DEWALT SVS";
        public const string StandardClevis = "HW Hanger Clamp - Standard Clevis";
        public const string StandardClevisWithRoller = "HW Hanger Clamp - Standard Clevis With Roller";
        public const string SteelAnchorWeldLug = "HW Steel Weld Lug";
        public const string SteelAngleLStrut = "HW Steel Angle - L";
        public const string Strap = "HW Strap";
        public const string ThreadedRod = "HW Threaded Rod";
        public const string ThreadedRodStiffened = "HW Threaded Rod - Stiffened";
        public const string ThreeTierTrapezeHanger = "DEWALT RT-03";
        public const string TrimblePoint = "Trmb_FieldPoints_MarkerGraphic_Hanger Point";
        public const string TwoTierTrapezeHanger = "DEWALT RT-02";

        /// <summary>
        /// Caches filled by the first call to the matching Get method; null until then.
        /// </summary>
        private static System.Collections.Generic.List<string> allHangerAndSeismicSupportFamilyNames;
        private static System.Collections.Generic.List<string> allHangerAndSeismicSupportNestedComponentFamilyNames;

        /// <summary>
        /// Exact members of the list are never redundant. Any other name that starts with a listed
        /// name counts, with any suffix; e.g. the OneTierTrapezeHanger value followed by " copy"
        /// returns true. This StartsWith uses the current culture's comparison, unlike the ordinal
        /// test in the nested check.
        /// </summary>
        public static bool IsRedundantHangerOrSeismicSupportFamily(string familyName)
        {
            var ret = false;
            if (!GetAllHangerAndSeismicSupportFamilyNames().Contains(familyName))
            {
                ret = System.Linq.Enumerable.Any(GetAllHangerAndSeismicSupportFamilyNames(), n => familyName.StartsWith(n));
            }
            return ret;
        }

        /// <summary>
        /// The candidate must start with a canonical name followed only by digits; "HW Strap2"
        /// starts with "HW Strap" and matches.
        /// </summary>
        public static bool IsRedundantHangerOrSeismicSupportNestedComponentFamily(string familyName)
        {
            var ret = false;
            // Exact members return false without any prefix test.
            if (!GetAllHangerAndSeismicSupportNestedComponentFamilyNames().Contains(familyName))
            {
                // TrimEnd strips the whole run of trailing digits, so the length test below passes
                // only when everything after the canonical name is digits.
                var digits = System.Linq.Enumerable.ToArray(new[] { '0', '1', '2', '3', '4', '5', '6', '7', '8', '9' });
                foreach (var name in GetAllHangerAndSeismicSupportNestedComponentFamilyNames())
                {
                    // Computed the same way on every pass.
                    var withoutDigitsAtEnd = familyName.TrimEnd(digits);
                    // The candidate must start with the canonical name, and trimming the trailing
                    // digits must not cut past the end of that canonical name.
                    if (familyName.StartsWith(name, System.StringComparison.Ordinal) && withoutDigitsAtEnd.Length <= name.Length)
                    {
                        // e.g. "HW Threaded Rod - Stiffened2" trims to 27 characters. That fails
                        // against the 15-character ThreadedRod name but passes against
                        // ThreadedRodStiffened. A canonical name that already ends in digits still
                        // works: "HW Hardware 012" trims to 12 characters, within the 14 of
                        // Hardware.
                        ret = true;
                        break;
                    }
                }
            }
            return ret;
        }

        public static System.Collections.Generic.List<string> GetAllHangerAndSeismicSupportFamilyNames()
        {
            // Built once and returned by reference; it holds the 11 top-level hanger and seismic
            // support families.
            if (allHangerAndSeismicSupportFamilyNames == null)
            {
                allHangerAndSeismicSupportFamilyNames = new System.Collections.Generic.List<string>
                {
                    FamilyName.DoubleStrapHanger,
                    FamilyName.DoubleSupportHanger,
                    FamilyName.FiveTierTrapezeHanger,
                    FamilyName.FourTierTrapezeHanger,
                    FamilyName.GrippleSeismicKit,
                    FamilyName.OneTierTrapezeHanger,
                    FamilyName.SeismicSupport,
                    FamilyName.SingleStrapHanger,
                    FamilyName.SingleSupportHanger,
                    FamilyName.ThreeTierTrapezeHanger,
                    FamilyName.TwoTierTrapezeHanger
                };
            }
            return allHangerAndSeismicSupportFamilyNames;
        }

        public static System.Collections.Generic.List<string> GetAllHangerAndSeismicSupportNestedComponentFamilyNames()
        {
            // Same lazy pattern; it holds 44 nested components such as anchors, clamps, rods, tags
            // and point markers.
            if (allHangerAndSeismicSupportNestedComponentFamilyNames == null)
            {
                allHangerAndSeismicSupportNestedComponentFamilyNames = new System.Collections.Generic.List<string>
                {
                    FamilyName.AnchorAtomicPlusUndercut,
                    FamilyName.AnchorBangIt,
                    FamilyName.AnchorDDIPlus,
                    FamilyName.AnchorHangermatePlusConcrete,
                    FamilyName.AnchorHangermatePlusSteel,
                    FamilyName.AnchorHangermatePlusWood,
                    FamilyName.AnchorMiniUndercutPlus,
                    FamilyName.AnchorPin,
                    FamilyName.AnchorPowerBoltPlus,
                    FamilyName.AnchorPowerStudPlusHD5,
                    FamilyName.AnchorPowerStudSD1,
                    FamilyName.AnchorPowerStudSD2,
                    FamilyName.AnchorPowerStudSD4,
                    FamilyName.AnchorPowerStudSD6,
                    FamilyName.AnchorScrewBoltPlus,
                    FamilyName.AnchorSnakePlus,
                    FamilyName.AnchorVertigoPlusConcrete,
                    FamilyName.AnchorVertigoPlusSteel,
                    FamilyName.AnchorVertigoPlusWood,
                    FamilyName.AnchorWedgeBoltPlus,
                    FamilyName.AnchorWoodKnocker2,
                    FamilyName.Cable,
                    FamilyName.ChannelStrut,
                    FamilyName.ClampConduit,
                    FamilyName.GrippleCable,
                    FamilyName.GrippleEyeletEndFitting,
                    FamilyName.GrippleRetrofitBracket,
                    FamilyName.GrippleRodStiffener,
                    FamilyName.GrippleStandardBracket,
                    FamilyName.GTPPoint,
                    FamilyName.HangerTagPointMark,
                    FamilyName.HangerTagPrefabID,
                    FamilyName.HangerTagPrefabIDTotalLoadPointLoad1PointLoad2,
                    FamilyName.Hardware,
                    FamilyName.RoundHangerStrap,
                    FamilyName.RoundTwoPieceStrapDoubleSupport,
                    FamilyName.StandardClevis,
                    FamilyName.StandardClevisWithRoller,
                    FamilyName.SteelAnchorWeldLug,
                    FamilyName.SteelAngleLStrut,
                    FamilyName.Strap,
                    FamilyName.ThreadedRod,
                    FamilyName.ThreadedRodStiffened,
                    FamilyName.TrimblePoint
                };
            }
            return allHangerAndSeismicSupportNestedComponentFamilyNames;
        }
    }
}
