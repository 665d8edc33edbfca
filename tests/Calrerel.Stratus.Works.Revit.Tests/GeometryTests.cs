/*
 * Checks the vector rules behind hanger tier lines and seismic brace sorting, how a bounded line
 * handles very short spans, the end point of an offset body, the cutoff level of a level-hosted
 * brace, and the fitting kind of a cable tray tee. The first four tests use only XYZ and Line
 * values. The brace and tee tests each build their own Document, so no test shares state with
 * another.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Structure;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Models;
using Xunit;

namespace Calrerel.Stratus.Works.Revit.Tests
{
    /// <summary>
    /// The XYZ rules behind hanger tier lines and seismic brace sorting (XYZExtensions, GeometryHelper),
    /// and the fitting kind of a cable tray a hanger holds.
    /// </summary>
    public class GeometryTests
    {
        [Fact]
        public void TwoRodTierLineSpansAcrossTheRunInPlan()
        {
            // As HangerAttachment draws a two-rod tier: half the span either side of the centre.
            XYZ direction = new XYZ(1, 1, 0).Normalize();
            XYZ location = new XYZ(10, 5, 8);
            // Perpendicular to both the diagonal run and Z, so the tier lies level across the run;
            // going 1 ft each way gives the 2 ft length asserted below.
            XYZ across = direction.PerpVector(XYZ.BasisZ);

            Line tier = (location - across * 1.0).CreateLineBounded(location + across * 1.0);

            Assert.Equal(2.0, tier.Length, 9);
            Assert.True(tier.Direction.IsPerpendicularTo(direction, 1e-9));
            Assert.True(tier.Direction.IsPerpendicularTo(XYZ.BasisZ, 1e-9));
            // The endpoints average back to the centre, so the span is symmetric about the
            // location.
            Assert.True(((tier.GetEndPoint(0) + tier.GetEndPoint(1)) / 2).IsAlmostEqualTo(location));
        }

        [Fact]
        public void TierLineShorterThanAThirtySecondIsNullOrATinyRiser()
        {
            XYZ start = new XYZ(1, 2, 3);
            // 0.001 ft is about 0.012 in, under 1/32 in (about 0.0026 ft).
            XYZ end = start + XYZ.BasisX * 0.001;

            // Passing true turns a too-short span into null.
            Assert.Null(start.CreateLineBounded(end, true));
            Line tiny = start.CreateLineBounded(end);
            Assert.True(tiny.GetEndPoint(0).IsAlmostEqualTo(start));
            // Without the flag, a vertical riser starts at the start point.
            Assert.True(tiny.Direction.IsAlmostEqualTo(XYZ.BasisZ));
            // The riser is 1/384 ft, which is 1/32 in.
            Assert.Equal(1.0 / 384, tiny.Length, 9);
        }

        [Fact]
        public void BraceIsLongitudinalEitherWayAlongTheRunAndTransverseAcrossIt()
        {
            // SeismicSupport.SetHangerAttachment: parallel at 0.0001, else perpendicular at 0.01, else splayed.
            XYZ run = new XYZ(3, 0, 0);

            // The opposite direction still counts as parallel.
            Assert.True(new XYZ(-7, 0, 0).IsParallelTo(run, 0.0001));
            // A sideways lean of 0.01 is beyond the 0.0001 tolerance.
            Assert.False(new XYZ(1, 0.01, 0).IsParallelTo(run, 0.0001));
            // A lean of 0.005 is still within the 0.01 perpendicular tolerance.
            Assert.True(new XYZ(0.005, 1, 0).IsPerpendicularTo(run.Normalize(), 0.01));
            // At 45° the brace is neither parallel nor perpendicular, so it is splayed.
            Assert.False(new XYZ(1, 1, 0).Normalize().IsPerpendicularTo(run.Normalize(), 0.01));
        }

        [Fact]
        public void OffsetBodyRunsForwardAlongADiagonalDrawDirection()
        {
            XYZ end = ConduitRoutingHelper.GetBodyEndPoint("Right", 0, true, true, false, false, 0, 0, 2, XYZ.Zero, new XYZ(0.6, 0.8, 0));

            // The end lands at twice the unit draw direction (0.6, 0.8), that is (1.2, 1.6).
            Assert.True(new XYZ(1.2, 1.6, 0).IsAlmostEqualTo(end, 1e-9));
        }

        [Fact]
        public void CutoffOfALevelHostedBraceIsTheLevelAboveItsAbsoluteAttachment()
        {
            var document = new Document();
            new Level(document, "Level 1", 0);
            var level2 = new Level(document, "Level 2", 10);
            var level3 = new Level(document, "Level 3", 20);
            var symbol = new FamilySymbol(new Family(document, "Brace", BuiltInCategory.OST_MechanicalEquipment), "Brace");
            using (var transaction = new Transaction(document, "Brace"))
            {
                transaction.Start();
                FamilyInstance brace = document.Create.NewFamilyInstance(new XYZ(0, 0, 10), symbol, level2, StructuralType.NonStructural);
                brace.Host = level2;
                new Parameter(brace, "Attachment 1 Elevation", StorageType.Double).Set(5.0);
                new Parameter(brace, "Locked", StorageType.Integer).Set(0);
                new SeismicSupport(brace, null, null, null, null);
                transaction.Commit();

                // An attachment at 10 + 5 = 15 ft lies between Level 2 (10) and Level 3 (20), so
                // the cutoff is Level 3.
                Assert.Same(level3, SeismicSupportExtensibleStorage.GetCutoffElevationElement(document, brace));
            }
        }

        [Fact]
        public void CableTrayTeeIsRecordedAsATee()
        {
            var document = new Document();
            var symbol = new FamilySymbol(new Family(document, "Cable Tray Tee", BuiltInCategory.OST_CableTrayFitting), "Standard");
            FamilyInstance tee = document.Create.NewFamilyInstance(XYZ.Zero, symbol, new Level(document, "Level 1", 0), StructuralType.NonStructural);
            foreach (string name in new[] { "Height", "Width 1", "Width 3" })
            {
                // Each of the three size parameters is set to 0.5 ft, that is 6 in, before the
                // connectable is built.
                new Parameter(tee, name, StorageType.Double).Set(0.5);
            }

            Assert.Equal(FittingType.Tee, new CableTrayConnectable(tee).FittingType);
        }
    }
}
