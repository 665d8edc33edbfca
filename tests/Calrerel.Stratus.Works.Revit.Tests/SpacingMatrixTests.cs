using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Calrerel.Stratus.Works.Revit.Helpers;
using Xunit;

namespace Calrerel.Stratus.Works.Revit.Tests
{
    /// <summary>
    /// Space parallel conduits: the conduit spacing matrix read from its XML
    /// (ConduitSpacingHelper.LoadSpacingSettingsVM) and the banks a selection is split into.
    /// </summary>
    public class SpacingMatrixTests
    {
        // As WriteDefaultMatrixSettings writes it: sizes and spacings in feet, one element per size named "_" + diameter.
        private const string Matrix = @"<?xml version=""1.0"" encoding=""utf-8"" standalone=""yes""?>
<RevitElectricalSpacingMatrix>
  <ConduitType>
    <ConduitTypeName>EMT</ConduitTypeName>
    <_0.0625><MinimumHorizontalSpacing>0.0625</MinimumHorizontalSpacing><MinimumVerticalSpacing>1</MinimumVerticalSpacing></_0.0625>
    <_0.125><MinimumHorizontalSpacing>0.25</MinimumHorizontalSpacing><MinimumVerticalSpacing>1.5</MinimumVerticalSpacing></_0.125>
  </ConduitType>
  <ConduitType>
    <ConduitTypeName>RMC</ConduitTypeName>
    <_0.0833333333333333><MinimumHorizontalSpacing>0.0833333333333333</MinimumHorizontalSpacing></_0.0833333333333333>
  </ConduitType>
  <ConduitType>
    <ConduitTypeName>EMT</ConduitTypeName>
    <_1><MinimumHorizontalSpacing>1</MinimumHorizontalSpacing></_1>
  </ConduitType>
  <SelectedConduitType>RMC</SelectedConduitType>
</RevitElectricalSpacingMatrix>";

        [Fact]
        public void SpacingFileLoadsEachTypeWithItsSizesInFeetAndSpacingsInInches()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".spacing");
            File.WriteAllText(path, Matrix);
            var matrix = ConduitSpacingHelper.LoadSpacingSettingsVM(path, out string selected);
            File.Delete(path);

            Assert.Equal("RMC", selected);
            Assert.Equal(new[] { "EMT", "RMC" }, matrix.Keys);
            // A type listed twice keeps its first table.
            Assert.Equal(new[] { "3/4\" 3/4\" 1'", "1-1/2\" 3\" 1' 6\"" },
                matrix["EMT"].SpacingData.Select(x => x.DiameterString + " " + x.MinimumHorizontalSpacingString + " " + x.MinimumVerticalSpacingString));
            Assert.Equal(new[] { 0.75, 3.0 }, matrix["EMT"].SpacingData.Select(x => x.MinimumHorizontalSpacing));
            Assert.Equal(("1\"", 0.0), (matrix["RMC"].SpacingData.Single().DiameterString, matrix["RMC"].SpacingData.Single().MinimumVerticalSpacing));
        }

        [Fact]
        public void XmlTextWithAnotherRootGivesAnEmptyMatrix()
        {
            var empty = ConduitSpacingHelper.LoadSpacingSettingsVM("<?xml version=\"1.0\"?><SpacingMatrix><SelectedConduitType>EMT</SelectedConduitType></SpacingMatrix>", out string selected);

            Assert.Empty(empty);
            Assert.Equal("", selected);
        }

        [Fact]
        public void ParallelConduitsAreOneBankOnlyWhenTheyRunSideBySide()
        {
            // CommandSpaceParallelConduits spaces a selection only when GetConduitBanks finds one bank.
            var doc = new Document();
            var type = new ConduitType(doc, "EMT", "EMT");
            var level = new Level(doc, "Level 1", 0);
            Element Run(double y, double z, double from, double to) => Conduit.Create(doc, type.Id, new XYZ(from, y, z), new XYZ(to, y, z), level.Id);

            // Half a foot across, shifted along the run and drawn the other way: one tier.
            Assert.Single(ConduitSelectionHelper.GetConduitBanks(new List<Element> { Run(0, 10, 0, 20), Run(0.5, 10, 25, 5) }));
            // Ten feet apart in plan, or ten feet above: two banks each.
            Assert.Equal(2, ConduitSelectionHelper.GetConduitBanks(new List<Element> { Run(0, 10, 0, 20), Run(10, 10, 0, 20) }).Count);
            Assert.Equal(2, ConduitSelectionHelper.GetConduitBanks(new List<Element> { Run(0, 10, 0, 20), Run(0, 20, 0, 20) }).Count);
        }
    }
}
