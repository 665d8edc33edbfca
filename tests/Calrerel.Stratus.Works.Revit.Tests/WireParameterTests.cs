/*
 * Checks how the conduit's wire text becomes wires: each newline-separated line gives quantity,
 * database, ID, reel tension and an optional wire type, and the record found in the global
 * database supplies material, gauge and insulation. Malformed lines are dropped, and the wire
 * dialog's constructor first folds the older separate name, quantity and tension parameters into
 * the combined one.
 */
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Interfaces;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.ParameterDefinitions;
using Calrerel.Stratus.Works.Revit.UserInterface.Views.WirePull;
using Xunit;

// The code under test keeps process-wide state (WireDatabase.GlobalWireDatabases, which several
// test classes fill and reset, and ParameterHelper's project parameter cache), so classes run one
// at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Calrerel.Stratus.Works.Revit.Tests
{
    /// <summary>
    /// The conduit's "Wire GTP" text read into wires (Wire.GetWiresFromWireParameterValue and the
    /// wire dialog's constructor), against the shipped Works database.
    /// </summary>
    public class WireParameterTests
    {
        /// <summary>
        /// Builds one string per wire, so a single comparison checks every field.
        /// </summary>
        private static string Describe(IWire w) => $"{w.Quantity} {w.Database} {w.ID} {w.Material} {w.Gauge} {w.Insulation} {w.ReelTension} {w.WireType}";

        [Fact]
        public void EachLineBecomesAWireWithItsRecordFromTheDatabase()
        {
            // There is no reset here: adding the default database again still leaves a single
            // Works entry.
            WireDatabase.AddWireWorksDefaultDatabaseToGlobalDatabases();

            List<IWire> wires = Wire.GetWiresFromWireParameterValue("3;Works;THHN-CU-12;150;Phase\n1;Works;THHN-CU-12;0;Ground");

            Assert.Equal(new[] { "3 Works THHN-CU-12 Copper 12 AWG THHN 150 Phase", "1 Works THHN-CU-12 Copper 12 AWG THHN 0 Ground" },
                wires.Select(Describe));
        }

        [Fact]
        public void SecondWireOfOneMaterialGaugeAndInsulationKeepsItsId()
        {
            WireDatabase.AddWireWorksDefaultDatabaseToGlobalDatabases();
            WireDatabase works = WireDatabase.GlobalWireDatabases.Single(d => d.Name == "Works");
            WireRecord first = works.GetRecordById("XHHW-CU-12");
            // This record has the same material, gauge and insulation as XHHW-CU-12 but its own
            // ID, and the wire read from it must keep that ID.
            var second = new WireRecord { Database = "Works", ID = "XHHW-CU-12-B", Material = first.Material, Gauge = first.Gauge, Insulation = first.Insulation };
            works.WireRecords.Add(second);
            try
            {
                IWire wire = Assert.Single(Wire.GetWiresFromWireParameterValue("1;Works;XHHW-CU-12-B;0;Wire"));

                Assert.Equal("1 Works XHHW-CU-12-B Copper 12 AWG XHHW 0 Wire", Describe(wire));
            }
            finally
            {
                // Works is the shared global instance, so the extra record is removed even when an
                // assert fails.
                works.WireRecords.Remove(second);
            }
        }

        [Fact]
        public void MalformedLinesVanishAndAnEmptyDatabaseMeansWorks()
        {
            WireDatabase.AddWireWorksDefaultDatabaseToGlobalDatabases();

            // A line with three or six fields is dropped; four fields are enough, with an empty
            // database read as Works and a missing type read as Wire.
            List<IWire> wires = Wire.GetWiresFromWireParameterValue("2;Works;THHN-CU-12\n4;;THHN-CU-12;0\n1;Works;A;B;Wire;extra");

            Assert.Equal(new[] { "4 Works THHN-CU-12 Copper 12 AWG THHN 0 Wire" }, wires.Select(Describe));
            Assert.Empty(Wire.GetWiresFromWireParameterValue(null));
        }

        [Fact]
        public void DialogUpgradesOldSingleWireParametersOnceAndShowsThem()
        {
            WireDatabase.AddWireWorksDefaultDatabaseToGlobalDatabases();
            var document = new Document();
            // This element has the combined parameter but no value and no old parameters, so it
            // adds no wires.
            var empty = new Element(document);
            new Parameter(empty, WirePullDefinition.WireParameterName, StorageType.String);
            var conduit = new Element(document);
            var combined = new Parameter(conduit, WirePullDefinition.WireParameterName, StorageType.String);
            // These are the older separate parameters that the dialog must fold into the combined
            // one.
            var name = new Parameter(conduit, "Wire Name (GTP)", StorageType.String);
            name.Set("THHN-CU-12");
            new Parameter(conduit, "Wire Quantity (GTP)", StorageType.Integer).Set(4);
            new Parameter(conduit, "Wire Reel Tension (GTP)", StorageType.Double).Set(0.0);

            var dialog = new Wire(new List<Element> { empty, conduit }, new WorkSharingFailuresPreprocessor());

            // The upgraded text has no type field, and the old name is cleared so that the upgrade
            // does not run again.
            Assert.Equal("4;Works;THHN-CU-12;0", combined.AsString());
            Assert.Equal("", name.AsString());
            Assert.Equal(new[] { "4 Works THHN-CU-12 Copper 12 AWG THHN 0 Wire" }, dialog.Wires.Select(Describe));
        }
    }
}
