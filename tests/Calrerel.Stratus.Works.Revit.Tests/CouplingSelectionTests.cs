/*
 * Builds three conduits that run straight and then turn. It joins the first two with a union
 * fitting and the last two with an elbow, then checks that CouplingSelectionFilter admits only the
 * union.
 */
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Calrerel.Stratus.Works.Revit.Filters;
using Xunit;

namespace Calrerel.Stratus.Works.Revit.Tests
{
    /// <summary>Align couplings and decouple run pick couplings through CouplingSelectionFilter.</summary>
    public class CouplingSelectionTests
    {
        [Fact]
        public void CouplingPassesAndElbowDoesNot()
        {
            var doc = new Document();
            var type = new ConduitType(doc, "EMT", "EMT");
            var level = new Level(doc, "Level 1", 0);
            var first = Conduit.Create(doc, type.Id, new XYZ(0, 0, 0), new XYZ(10, 0, 0), level.Id);
            var second = Conduit.Create(doc, type.Id, new XYZ(10, 0, 0), new XYZ(20, 0, 0), level.Id);
            var third = Conduit.Create(doc, type.Id, new XYZ(20, 0, 0), new XYZ(20, 10, 0), level.Id);
            // Returns the conduit connector whose origin sits at the given point. First throws if
            // no connector is there, which fails the test before any assertion runs.
            Connector At(Conduit c, XYZ p) => c.ConnectorManager.Connectors.Cast<Connector>().First(x => x.Origin.IsAlmostEqualTo(p));
            var coupling = doc.Create.NewUnionFitting(At(first, new XYZ(10, 0, 0)), At(second, new XYZ(10, 0, 0)));
            var elbow = doc.Create.NewElbowFitting(At(second, new XYZ(20, 0, 0)), At(third, new XYZ(20, 0, 0)));

            var filter = new CouplingSelectionFilter(doc);
            Assert.True(filter.AllowElement(coupling));
            Assert.False(filter.AllowElement(elbow));
            // A bare conduit is not a fitting, so the filter is expected to turn it away as well.
            Assert.False(filter.AllowElement(first));
        }
    }
}
