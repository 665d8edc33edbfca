using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.ParameterDefinitions;
using Calrerel.Stratus.Works.Revit.Services;
using Xunit;

namespace Calrerel.Stratus.Works.Revit.Tests
{
    /// <summary>
    /// The wire pull job over a run on the Revit stand-in: conduit 20 ft along X, a 90° bend of 1 ft radius and
    /// conduit 30 ft along Y. The bend trims 1 ft off each conduit, leaving 19 ft and 29 ft.
    /// </summary>
    public class PullCalculationTests
    {
        private const double Friction = 0.35, InsideDiameter = 1.049, OutsideDiameter = 1.315; // inches
        private static WireRecord Wire(string id, double diameter, double weight, double tensile, double sidewall)
            => new WireRecord { Database = "Test", ID = id, Diameter = diameter, WeightPerFoot = weight, TensileStrength = tensile, SidewallStrength = sidewall };

        /// <summary>Builds the run, then follows PullCalculator.ProcessRevitModel: factory, graphs, results, settings, calculator.</summary>
        private static ConduitPullResults Pull(double maximumTotalBendAngle, params (WireRecord Wire, int Quantity)[] wires)
        {
            var document = new Document();
            var level = new Level(document, "Level 1", 0);
            ConduitSizeSettings.GetConduitSizeSettings(document).AddSize("EMT", new Autodesk.Revit.DB.Electrical.ConduitSize(1.0 / 12, InsideDiameter / 12, OutsideDiameter / 12, 1.0, true, true));
            var type = new ConduitType(document, "EMT", "EMT");
            Conduit first = Conduit.Create(document, type.Id, XYZ.Zero, new XYZ(20, 0, 0), level.Id);
            Conduit second = Conduit.Create(document, type.Id, new XYZ(20, 0, 0), new XYZ(20, 30, 0), level.Id);
            FamilyInstance bend = document.Create.NewElbowFitting(first.ConnectorManager.Connectors.Cast<Connector>().Last(), second.ConnectorManager.Connectors.Cast<Connector>().First());
            foreach (Element element in new Element[] { first, second })
            {
                new Parameter(element, "Outside Diameter", StorageType.Double).Set(OutsideDiameter / 12);
                new Parameter(element, "Inside Diameter", StorageType.Double).Set(InsideDiameter / 12);
            }
            new Parameter(bend, "Nominal Diameter", StorageType.Double).Set(1.0 / 12);
            new Parameter(bend, "Fitting Outside Diameter", StorageType.Double).Set(OutsideDiameter / 12);
            foreach (Element element in new Element[] { type, bend.Symbol })
            {
                new Parameter(element, WirePullDefinition.ConduitCoefficientOfFrictionParameterName, StorageType.Double).Set(Friction);
            }
            new Parameter(first, WirePullDefinition.WirePullStartParameterName, StorageType.Integer).Set(1);

            // WorksApplication can't load under Mono, so each read of its settings throws TypeLoadException; two are kept
            // off the path. A junction-id map (here empty) makes the factory skip its run-id check. The anchor's From/To,
            // read by ConduitPullResults and the run description, are preset in their cache as empty (the first
            // compile that meets WorksApplication throws even off the path, so one read is made and its throw caught).
            var factory = new WireWorksConduitConnectableFactory(ConduitHelper.Instance, new Dictionary<Document, List<ElementId>>(), false);
            List<SystemGraph> systemGraphs = SystemGraphHelper.GetSystemGraphs(document, LogManager.Logger, new SystemGraphConfiguration(null, null, null, null, factory));
            SystemGraph systemGraph = Assert.Single(systemGraphs);
            var anchor = (WireWorksConduitConnectable)systemGraph.SystemNode.AnchorConnectable;
            Assert.Same(first, anchor.Element);
            foreach (string field in new[] { "_from", "_to" })
            {
                typeof(WireWorksConduitConnectable).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(anchor, string.Empty);
            }
            try { _ = anchor.From; } catch (TypeLoadException) { }
            var results = new ConduitPullResults(systemGraph) { RunID = string.Empty };
            var settings = new ConduitPullSettings
            {
                SafetyFactor = 0.6,
                MaximumTotalBendAngle = maximumTotalBendAngle,
                UseReelResistanceMultiplier = true,
                ReelResistanceMultiplier = 25,
                ConduitInsideDiameter = anchor.DiameterInside,
                MaximumPullLength = 100
            };
            foreach (var (wire, quantity) in wires)
            {
                settings.Wires.Add(wire);
                settings.WiresQuantity.Add(quantity);
                settings.WiresReelResistance.Add(0);
            }
            results.WireConfiguration = settings.WireConfiguration();
            new ConduitPullCalculator(systemGraph, settings, ref results).CalculatePull();
            return results;
        }

        [Fact]
        public void TensionAndSidewallPressureMatchTheFormulas()
        {
            ConduitPullResults results = Pull(270, (Wire("THHN 1/0", 0.4, 0.2, 1000, 500), 3));

            // Three 0.4" wires in 1.049": ratio 2.62 ≥ 2.5, so Cradled; w = 1 + 4/3 · (0.4/0.649)² = 1.506488.
            // Reel: 3 × 25 × 0.2 = 15 lbs. Straight: T += W·L·w·μ with W = 0.6 lb/ft, μ = 0.35.
            // T1 = 15 + 0.6 × 19 × 1.506488 × 0.35 = 21.010888; bend: T2 = T1 · e^(w·μ·π/2) = 48.099699;
            // T3 = T2 + 0.6 × 29 × 1.506488 × 0.35 = 57.274212.
            // Sidewall at the bend: (3w − 2)·T2 / (3·Rm), Rm = 1 − 1.315/24 + (1.315 − 1.049)/24 = 0.956292 ft → 42.241467 lbs/ft.
            const double TensionAfterBend = 48.099699, Tension = 57.274212, Sidewall = 42.241467;
            Assert.Equal(WireConfigurationType.Cradled, results.WireConfiguration);
            Assert.Equal(new[] { "Straight", "Elbow", "Straight" }, results.Rows.Select(r => r.Type));
            Assert.Equal(TensionAfterBend, results.Rows[1].TensionEnd, 5);
            Assert.Equal(Tension, results.MaxTension, 5);
            Assert.Equal(Sidewall, results.MaxSidewallPressure, 5);
            Assert.Equal(90, results.TotalBendAngle, 9);
            Assert.Equal(19 + 29 + Math.PI / 2, results.TotalLength, 9);
            Assert.Equal(1800, results.AllowableTotalTension, 9);   // 1000 × 3 × 0.6
            Assert.Equal(300, results.AllowableSidewallPressure, 9); // 500 × 0.6
            Assert.Equal(new[] { "Acceptable", "Acceptable", "Acceptable" }, new[] { results.TensionResult, results.SidewallPressureResult, results.TotalBendAngleResult });
        }

        [Fact]
        public void BendOverTheAllowedTotalFails()
        {
            ConduitPullResults results = Pull(60, (Wire("THHN 1/0", 0.4, 0.2, 1000, 500), 3));

            Assert.Equal("Failure", results.TotalBendAngleResult);
            Assert.Equal(new[] { "Acceptable", "Failure", "Failure" }, results.Rows.Select(r => r.BendAngleResult));
            Assert.Equal("Acceptable", results.TensionResult);
        }

        [Fact]
        public void WireDataKeepsEveryWire()
        {
            WireRecord phase = Wire("THHN 1/0", 0.4, 0.2, 1000, 500), ground = Wire("THHN 6", 0.2, 0.07, 300, 500);
            ConduitPullResults results = Pull(270, (phase, 2), (ground, 1));

            Assert.Equal(phase.OutputText() + ground.OutputText(), results.WireData);
        }
    }
}
