/*
 * Runs a conduit pull calculation over a system graph and writes it both into a shared results
 * object and into a plain-text report. CalculatePull records the settings, system and wire data,
 * resets the pass/fail flags, and starts a recursive depth-first walk at the graph's root node
 * with the total reel resistance as the starting tension. The walk adds one result row for each
 * conduit that has length. It computes the tension at the row's end, sidewall pressure for bends,
 * and running totals of length and bend angle. The tension at each row's end becomes the starting
 * tension of the next part visited.
 */
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Interfaces;
using Calrerel.Stratus.Works.Revit.Models;
using System;

namespace Calrerel.Stratus.Works.Revit.Services
{
    public class ConduitPullCalculator
    {
        /// <summary>
        /// The graph whose SystemNode is the root of the walk; the recursion descends from it
        /// through SingleConnections and ChildNodes.
        /// </summary>
        private SystemGraph _SystemGraph;
        private ConduitPullSettings _ConduitPullSettings;
        /// <summary>
        /// Shared by every recursive call, which appends rows and adds to TotalLength,
        /// TotalBendAngle and PartCount; nothing here resets those totals, so a second
        /// CalculatePull on the same results object would continue from the earlier values.
        /// </summary>
        private ConduitPullResults _ConduitPullResults;

        public ConduitPullCalculator(SystemGraph systemGraph, ConduitPullSettings conduitPullSettings, ref ConduitPullResults conduitPullResults)
        {
            _SystemGraph = systemGraph;
            _ConduitPullSettings = conduitPullSettings;
            _ConduitPullResults = conduitPullResults;
        }

        /// <summary>
        /// Builds the report in a fixed order: settings, system, wire table, limits, table header,
        /// one line per part from the walk, then the summary. The summary lines are only meaningful
        /// after the walk has filled the results.
        /// </summary>
        public string CalculatePull()
        {
            string sOutput = "";

            // Pull settings
             sOutput += _ConduitPullSettings.OutputText();
            _ConduitPullResults.PullSettings = _ConduitPullSettings.OutputText();

            // System description
            sOutput += _SystemGraph.OutputTextShort();
            _ConduitPullResults.SystemDescription = _SystemGraph.OutputTextShort();
            // Wire data table
            foreach (WireRecord wire in _ConduitPullSettings.Wires)
            {
                sOutput += wire.OutputText();
                _ConduitPullResults.WireData += wire.OutputText();
            }
            // Results
            _ConduitPullResults.TotalReelResistance = _ConduitPullSettings.TotalReelResistance();
            sOutput = sOutput + "\nTOTAL REEL RESISTANCE = " + _ConduitPullResults.TotalReelResistance.ToString("F1") + " lbs";

            _ConduitPullResults.AllowableTotalTension = _ConduitPullSettings.AllowableTotalTension();
            sOutput = sOutput + "\nALLOWABLE TOTAL TENSION = " + _ConduitPullResults.AllowableTotalTension.ToString("F1") + " lbs";

            _ConduitPullResults.AllowableSidewallPressure = _ConduitPullSettings.AllowableSidewallPressure();
            sOutput = sOutput + "\nALLOWABLE SIDEWALL PRESSURE = " + _ConduitPullResults.AllowableSidewallPressure.ToString("F1") + " lbs/ft";

            // Unlike the tension and sidewall limits, which come from settings methods, these two
            // limits are copied straight from settings values.
            _ConduitPullResults.AllowableTotalBendAngle = _ConduitPullSettings.MaximumTotalBendAngle;
            sOutput = sOutput + "\nALLOWABLE TOTAL BEND ANGLE = " + _ConduitPullResults.AllowableTotalBendAngle.ToString("F1") + " degrees";

            _ConduitPullResults.AllowablePullLength = _ConduitPullSettings.MaximumPullLength;
            sOutput = sOutput + "\nALLOWABLE PULL LENGTH = " + _ConduitPullResults.AllowablePullLength.ToString("F1") + " ft";

            sOutput += "\nPART  TENSION [lbs]   SIDEWALL [lbs/ft]   TOTAL BEND [degrees]   ( * indicates Failure )";
            // All four overall flags are set to Acceptable before the walk because the walk only
            // ever changes them to Failure; once one fails it stays failed for the rest of the
            // report.
            _ConduitPullResults.TensionResult = "Acceptable";
            _ConduitPullResults.SidewallPressureResult = "Acceptable";
            _ConduitPullResults.TotalBendAngleResult = "Acceptable";
            _ConduitPullResults.MaxPullLengthResult = "Acceptable";

            // A single-line copy of the settings text, made by stripping every newline.
            _ConduitPullResults.Settings = _ConduitPullSettings.OutputText().Replace("\n", "");

            // The walk starts at the root node with no connection, and the reel resistance is the
            // tension at the very first part.
            CalculatePullAtNodeOrConnection(_SystemGraph.SystemNode, null, _ConduitPullSettings.TotalReelResistance(), ref sOutput);

            // After the walk, MaxTension holds the tension at the end of the last row visited,
            // because every row overwrites it.
            sOutput = sOutput + "\nTOTAL TENSION = " + _ConduitPullResults.MaxTension.ToString("F1") + " lbs - " + _ConduitPullResults.TensionResult;
            sOutput = sOutput + "\nSIDEWALL PRESSURE = " + _ConduitPullResults.MaxSidewallPressure.ToString("F1") + " lbs/ft - " + _ConduitPullResults.SidewallPressureResult;
            sOutput = sOutput + "\nTOTAL BEND ANGLE = " + _ConduitPullResults.TotalBendAngle.ToString("F1") + " degrees - " + _ConduitPullResults.TotalBendAngleResult;
            sOutput = sOutput + "\nTOTAL LENGTH = " + _ConduitPullResults.TotalLength.ToString("F2") + " ft - " + _ConduitPullResults.MaxPullLengthResult;

            return sOutput;
        }

        /// <summary>
        /// Handles one step of the walk: a node, or, when systemNode is null, a connection whose
        /// Connectable2 is the part. It returns the tension the caller should pass on to the next
        /// part. If both arguments are null, or the part is not a conduit longer than 1e-4 ft, no
        /// row is added and the current MaxTension is returned unchanged.
        /// </summary>
        private double CalculatePullAtNodeOrConnection(SystemNode systemNode, Connection connection, double dPullStart, ref string sOutput)
        {
            _ConduitPullSettings.WireWithLowestTensileStrength();       // For tension calculations
            _ConduitPullSettings.WireWithLowestSidewallStrength();      // For sidewall pressure calculations
            _ConduitPullSettings.WireWithLargestOutsideDiameter();      // For pulling into fittings and calculating bend radii

            // If entering existing fitting, use that as starting point.
            // If entering new fitting or if only a connection exists, use the exiting connectable as the starting point.
            IConnectable connectable  = null;
            IConduit conduit = null;

            // A node takes precedence over a connection; only one of the two is expected to be
            // non-null.
            if (systemNode != null)
            {
                connectable = systemNode.AnchorConnectable;
                conduit = systemNode.AnchorConnectable as IConduit;
            }
            else if (connection != null)
            {
                connectable = connection.Connectable2;
                conduit = connection.Connectable2 as IConduit;
            }

            if (conduit != null && conduit.Length > 1e-4)
            {   // For fitting nodes, anchorIElement will be the fitting, and the length will be zero.
                // For termination nodes, anchorIElement will be the terminal element, below, and the length will be zero.
                // But for existing fittings, for example, this is a conduit that exits the fitting and thus does have a length.
                // If conduit has a length in feet, it will have a bend angle, also.

                double dCorrectionFactor = _ConduitPullSettings.CombinedWeightCorrectionFactor();

                // The row is added to the results before its values are filled in, so Rows keeps
                // the order in which parts are visited.
                ConduitPullResultsRow newRow = new ConduitPullResultsRow(connectable);
                newRow.TensionStart = dPullStart;
                _ConduitPullResults.Rows.Add(newRow);

                newRow.Length = conduit.Length;
                // TotalLength is cumulative over the whole walk and is what the pull length check
                // below compares against.
                _ConduitPullResults.TotalLength += conduit.Length;

                if (conduit.BendAngle > 0.0)
                {
                    newRow.Type = "Elbow";
                    newRow.BendRadius = conduit.BendRadius;          // Conduits already store this value in feet
                    // BendAngle is stored in radians and kept that way for the friction formula;
                    // only the row and the running total use degrees, e.g. 1.5708 rad becomes
                    // 90.0.
                    newRow.BendAngle = conduit.BendAngle * 180.0 / Math.PI;

                    _ConduitPullResults.TotalBendAngle += newRow.BendAngle;

                    // Friction due to bending = CQ
                    // C = combined weight correction factor
                    // Q = drag factor
                    newRow.TensionEnd = dPullStart * Math.Exp(dCorrectionFactor * conduit.CoefficientOfFriction * conduit.BendAngle);
                    // Example: start 100 lbs, C = 1.0, Q = 0.35, 90° bend (1.5708 rad) gives 100 ×
                    // e^0.55 ≈ 173.3 lbs. MaxTension is then that row's end tension, which the
                    // sidewall formulas below use.
                    _ConduitPullResults.MaxTension = newRow.TensionEnd;

                    // Mean radius = inner radius + 1/2 tube diameter = bend radius - 1/2 outside diameter + 1/2 (outside melds with inside)
                    double bendMeanRadius = conduit.BendRadius - conduit.DiameterOutside / 12.0 / 2.0 + (conduit.DiameterOutside - conduit.DiameterInside) / 12.0 / 2.0;
                    // The mean radius works out to bend radius minus half the inside diameter
                    // converted from inches to feet. For example, 1.0 ft radius with 2.5 in OD and
                    // 2.0 in ID gives 1.0 − 0.1042 + 0.0208 = 0.9167 ft.
                    switch (_ConduitPullSettings.WireConfiguration())
                    {
                        case WireConfigurationType.Single:
                            // Example: 173.3 lbs over a 0.9167 ft mean radius gives about 189.0
                            // lbs/ft. The Triangular case with C = 1.2 would give 1.2 × 173.3 /
                            // 1.8333 ≈ 113.4.
                            newRow.SidewallPressure = _ConduitPullResults.MaxTension / bendMeanRadius;
                            break;
                        case WireConfigurationType.Triangular:
                            newRow.SidewallPressure = dCorrectionFactor * _ConduitPullResults.MaxTension / (2.0 * bendMeanRadius);
                            break;
                        case WireConfigurationType.Cradled:
                            newRow.SidewallPressure = (3.0 * dCorrectionFactor - 2.0) * _ConduitPullResults.MaxTension / (3.0 * bendMeanRadius);
                            break;
                        case WireConfigurationType.Diamond:
                            newRow.SidewallPressure = (dCorrectionFactor - 1.0) * _ConduitPullResults.MaxTension / (bendMeanRadius);
                            break;
                        case WireConfigurationType.Complex:
                            newRow.SidewallPressure = dCorrectionFactor * _ConduitPullResults.MaxTension / (2.0 * bendMeanRadius);
                            break;
                        case WireConfigurationType.Unknown:
                            // An unknown configuration contributes zero pressure, so it can never
                            // raise MaxSidewallPressure or cause a sidewall failure.
                            newRow.SidewallPressure = 0.0;
                            break;
                    }

                    // The largest elbow's value so far.
                    _ConduitPullResults.MaxSidewallPressure = Math.Max(_ConduitPullResults.MaxSidewallPressure, newRow.SidewallPressure);
                }
                else
                {
                    newRow.Type = "Straight";
                    // Slopes within ±1e-5 rad count as level. On a slope, the sine term adds
                    // weight when the angle is positive and subtracts it when negative, and
                    // friction acts on the cosine component.
                    if (conduit.SlopeAngle > 1e-5 || conduit.SlopeAngle < -1e-5)
                    {
                        // Friction due to change in height = W * CFQsin(theta)
                        // W = weight of conductor per linear foot
                        // F = length of run
                        // Q = drag factor
                        // theta = slope angle of run
                        newRow.TensionEnd = dPullStart + _ConduitPullSettings.TotalWeightPerFoot() * conduit.Length * (Math.Sin(conduit.SlopeAngle) + dCorrectionFactor * conduit.CoefficientOfFriction * Math.Cos(conduit.SlopeAngle));
                    }
                    else
                    {
                        // Friction due to straight section = W * CFQ
                        // W = weight of conductor per linear foot
                        // F = length of run
                        // Q = drag factor
                        newRow.TensionEnd = dPullStart + _ConduitPullSettings.TotalWeightPerFoot() * conduit.Length * dCorrectionFactor * conduit.CoefficientOfFriction;
                    }
                    // Level example: start 100 lbs, W = 2 lb/ft, 100 ft, C = 1.0, Q = 0.5 gives
                    // 100 + 2 × 100 × 0.5 = 200 lbs.
                    _ConduitPullResults.MaxTension = newRow.TensionEnd;
                }

                // True until proven otherwise
                newRow.BendAngleResult = "Acceptable";
                newRow.TensionStartResult = "Acceptable";
                newRow.TensionEndResult = "Acceptable";
                newRow.SidewallPressureResult = "Acceptable";
                newRow.MaxPullLengthResult = "Acceptable";

                // Set cumulative row values in pull results
                // Must test for failure, also
                if (dPullStart > _ConduitPullSettings.AllowableTotalTension()) 
                { 
                    // The start check tests the tension entering this part, so a part can fail at
                    // its start even when the overall result was set by an earlier row.
                    newRow.TensionStartResult = "Failure"; 
                }
                if (_ConduitPullResults.MaxTension > _ConduitPullSettings.AllowableTotalTension()) 
                {
                    newRow.TensionEndResult = "Failure"; 
                    _ConduitPullResults.TensionResult = "Failure"; 
                }
                // MaxSidewallPressure is a running maximum, so after one elbow exceeds the limit,
                // every later row is also marked as a sidewall failure.
                if (_ConduitPullResults.MaxSidewallPressure > _ConduitPullSettings.AllowableSidewallPressure())
                {
                    newRow.SidewallPressureResult = "Failure";
                    _ConduitPullResults.SidewallPressureResult = "Failure";
                }
                // Both the bend angle and the length checks use cumulative totals. Once the limit
                // is passed, every following row fails as well.
                if (_ConduitPullResults.TotalBendAngle < 0.0 || _ConduitPullResults.TotalBendAngle > _ConduitPullSettings.MaximumTotalBendAngle)
                {
                    newRow.BendAngleResult = "Failure";
                    _ConduitPullResults.TotalBendAngleResult = "Failure";
                }
                if (_ConduitPullSettings.MaximumPullLength < _ConduitPullResults.TotalLength)
                {
                    newRow.MaxPullLengthResult = "Failure";
                    _ConduitPullResults.MaxPullLengthResult = "Failure";
                }

                // The last argument is true only for the first row, because PartCount is still
                // zero here and is incremented on the next line.
                conduit.SetPullCalculationResult(dPullStart, _ConduitPullResults, _ConduitPullResults.PartCount == 0);

                // Row indexes start at 1 and follow visiting order.
                newRow.Index = ++_ConduitPullResults.PartCount;

                // Each table line prints the running values rather than this row's own. An
                // asterisk follows any column whose overall flag has failed, so asterisks repeat
                // on all later lines.
                sOutput += System.Environment.NewLine + " " + _ConduitPullResults.PartCount + "\t" + _ConduitPullResults.MaxTension.ToString("F1");
                if (_ConduitPullResults.TensionResult == "Failure")
                {
                    sOutput += "*";
                }
                sOutput += "\t\t" + _ConduitPullResults.MaxSidewallPressure.ToString("F1");
                if (_ConduitPullResults.SidewallPressureResult == "Failure")
                {
                    sOutput += "*";
                }
                sOutput += "\t\t" + _ConduitPullResults.TotalBendAngle.ToString("F1");
                if (_ConduitPullResults.TotalBendAngleResult == "Failure")
                {
                    sOutput += "*";
                }

                // Only nodes recurse; a connection's part is a leaf of the walk. Children are
                // reached only when the node's anchor is a conduit with length.
                if (systemNode != null)
                {
                    // For each outlet exiting node
                    foreach (Connection connect in systemNode.SingleConnections)
                    {
                        // Each sibling starts from the tension left by the previous sibling's
                        // whole subtree, since the return value is written back before the next
                        // call.
                        _ConduitPullResults.MaxTension = CalculatePullAtNodeOrConnection(null, connect, _ConduitPullResults.MaxTension, ref sOutput);
                    }
                    // For each child node except for termination nodes, which have no children nodes
                    foreach (SystemNode node in systemNode.ChildNodes)
                    {
                        // Termination nodes are skipped because they have no child nodes to walk.
                        if (node.NodeType != NodeType.Termination)
                        {
                            _ConduitPullResults.MaxTension = CalculatePullAtNodeOrConnection(node, null, _ConduitPullResults.MaxTension, ref sOutput);
                        }
                    }
                }
            }
            // Callers store this back into MaxTension, so the value returned and the shared field
            // stay the same.
            return _ConduitPullResults.MaxTension;
        }
    }
}
