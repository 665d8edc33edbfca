using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Calrerel.Stratus.Works.Revit.Helpers;
using Xunit;

namespace Calrerel.Stratus.Works.Revit.Tests
{
    /// <summary>The length rules of the Conduit Split settings and bend sheets, and the feeder schedule read.</summary>
    public class UtilitiesTests
    {
        [Fact]
        public void FeetInchTextBecomesFeetAndBack()
        {
            Assert.Equal(5 + 6.5 / 12, Utilities.ImperialToDecimalFeet("5'-6 1/2\""), 9);
            // The settings box shows whole inches as feet and inches.
            Assert.Equal("5' 6\"", Utilities.ProcessLength("66\""));
        }

        [Fact]
        public void InchesRoundToTheSettingsFraction()
        {
            Assert.Equal("6 1/2\"", Utilities.ConvertToFraction(6.53.ToString(), 0.0625M));
            Assert.Equal("3/4\"", Utilities.ConvertToFraction(0.8.ToString(), 0.25M));
        }

        [Fact]
        public void MetricTextBecomesMillimetres()
        {
            Assert.Equal(254, Utilities.MetricToDecimalMM("254mm"));
        }

        [Fact]
        public void MalformedLengthIsRejected()
        {
            // SetSplitSettings turns this exception into "Conduit Length Values are Invalid."
            Assert.Throws<FormatException>(() => Utilities.ImperialToDecimalFeet("5 ft"));
        }

        [Fact]
        public void CsvScheduleLoadsEveryRow()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".csv");
            File.WriteAllText(path, "Feeder,Size\r\nF1,\"3/4\"\", EMT\"\r\n");
            try
            {
                var table = Utilities.LoadDataTable(path);
                Assert.Equal(2, table.Rows.Count);
                Assert.Equal("Feeder", table.Rows[0][0]);
                Assert.Equal("3/4\", EMT", table.Rows[1][1]);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ElbowLengthAndTangentMatchTheBend()
        {
            var doc = new Document();
            var type = new ConduitType(doc, "EMT", "EMT");
            var level = new Level(doc, "Level 1", 0);
            var first = Conduit.Create(doc, type.Id, new XYZ(0, 0, 0), new XYZ(10, 0, 0), level.Id);
            var second = Conduit.Create(doc, type.Id, new XYZ(10, 0, 0), new XYZ(10, 10, 0), level.Id);
            Connector AtCorner(Conduit c) => c.ConnectorManager.Connectors.Cast<Connector>().First(x => x.Origin.IsAlmostEqualTo(new XYZ(10, 0, 0)));
            var elbow = doc.Create.NewElbowFitting(AtCorner(first), AtCorner(second));

            // The elbow's ends sit one tangent length back from the corner, and its developed
            // length is what the run adds to its two straights.
            var corner = new XYZ(10, 0, 0);
            foreach (var end in Utilities.GetAllConnectors(doc, elbow))
            {
                Assert.Equal(corner.DistanceTo(end.conXyz), Utilities.GetTangentLength(elbow), 9);
            }
            double straights = new[] { first, second }.Sum(c => ((LocationCurve)c.Location).Curve.Length);
            var run = (ConduitRun)doc.GetElement(first.RunId);
            Assert.Equal(run.Length - straights, Utilities.GetElbowLength(elbow), 9);
        }
    }
}
