/*
 * Holds the inputs for a conduit pull calculation and derives limits and correction factors from
 * them. Wires, WiresQuantity and WiresReelResistance are parallel lists matched by index. Every
 * derived method first checks their lengths and falls back to 0, null or 1.0 when they differ.
 * WireConfiguration classifies the fill from the total wire count and from the conduit diameter
 * against the largest wire, and CombinedWeightCorrectionFactor builds on that result. The
 * allowable tension and sidewall values scale the weakest wire's strength by SafetyFactor, and
 * OutputText gathers settings and derived values into one log line.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Models;

namespace Calrerel.Stratus.Works.Revit.Application
{
    public class ConduitPullSettings
    {
        /// <summary>
        /// Fraction of rated wire strength that may be used; 0.6 appears as 60.0% in OutputText and
        /// multiplies both allowable values.
        /// </summary>
        public double SafetyFactor { get; set; } = 0.6;
        /// <summary>
        /// Limit on summed bend angle, reported in OutputText with a deg unit.
        /// </summary>
        public double MaximumTotalBendAngle { get; set; } = 270;
        public double MaximumPullLength { get; set; }

        /// <summary>
        /// Must be above zero for WireConfiguration and CombinedWeightCorrectionFactor to classify
        /// anything. It is divided by wire diameters, so it must use the same unit as
        /// WireRecord.Diameter.
        /// </summary>
        public double ConduitInsideDiameter { get; set; }

        /// <summary>
        /// Wire records used; database tensile strengths and diameters are considered valid.
        /// </summary>
        public List<WireRecord> Wires { get; } = new List<WireRecord>();

        /// <summary>
        /// The number of each wire that will be in the conduit, corresponds to the wire record list
        /// </summary>
        public List<int> WiresQuantity { get; } = new List<int>();

        /// <summary>
        /// Optional resistance per wire as calculated from reel resistance tests, in pounds
        /// </summary>
        public List<double> WiresReelResistance { get; } = new List<double>();

        /// <summary>
        /// Indicates whether the reel resistance multiplier should be used, used to calculate reel resistance based on a multiplier if true, otherwise
        /// use the testing provided resistances.
        /// </summary>
        public bool UseReelResistanceMultiplier { get; set; } = true;

        /// <summary>
        /// Reel resistance multiplier, used to calculate reel resistance based on a multiplier if enabled, otherwise use the testing provided resistances.
        /// Pounds/feet of wire
        /// </summary>
        public double ReelResistanceMultiplier { get; set; } = 25.0;

        /// <summary>
        /// Builds one log line. The deg unit for MaxTotalBend is written at the start of whichever
        /// reel text follows, so both branches carry it. It reads the ID of the weakest wire, so it
        /// expects at least one wire with a positive quantity.
        /// </summary>
        public string OutputText()
        {
            string lowestStrengthWireId = WireWithLowestTensileStrength().ID;
            // Wire IDs are joined with semicolons, e.g. A;B;C, with no separator before the first.
            string wires = "";
            foreach (WireRecord wr in Wires)
            {
                if (!string.IsNullOrEmpty(wires))
                    wires += ";";
                wires += wr.ID;
            }
            string logString = $"\nSETTINGS:  LowestStrengthWire={lowestStrengthWireId}  Wires={wires}  NumberOfWires={TotalWireQuantity().ToString()}  SafetyFactor={(SafetyFactor * 100D).ToString("F1")}%  WireConfiguration={WireConfiguration().ToString()}  MaxTotalBend={MaximumTotalBendAngle.ToString(CultureInfo.CurrentCulture)}";
            if (UseReelResistanceMultiplier)
                logString += $" deg  ReelMultiplier={ReelResistanceMultiplier.ToString(CultureInfo.CurrentCulture)}";
            else
                logString += $" deg  ReelResistance={TotalReelResistance().ToString()} lbs";
            return logString;
        }

        /// <summary>
        /// Sums all quantities, e.g. {3, 1} gives 4. It returns 0 when the wire and quantity lists
        /// differ in length, which the other methods treat as no wires.
        /// </summary>
        int TotalWireQuantity()
        {
            if (Wires.Count != WiresQuantity.Count)
                return 0;
            return WiresQuantity.Sum(x => x);
        }

        /// <summary>
        /// Indicates the duct's conductor fill method
        /// </summary>
        public WireConfigurationType WireConfiguration()
        {
            // Stays Unknown when the conduit diameter or the wire count is not positive.
            WireConfigurationType retVal = WireConfigurationType.Unknown;
            int wireCount = TotalWireQuantity();
            WireRecord? largestWire = WireWithLargestOutsideDiameter();
            if (ConduitInsideDiameter > 0.0D && wireCount > 0)
            {
                // One and two wires map to fixed types, three and four depend on how roomy the
                // conduit is against the largest wire, and five or more are Complex. For four
                // wires, a 1.25 in conduit with a 0.5 in wire gives 2.5, below 3.0, so Diamond; at
                // 1.75 in the ratio is 3.5 and the result is Triangular.
                switch (wireCount)
                {
                    case 1: retVal = WireConfigurationType.Single; break;
                    case 2: retVal = WireConfigurationType.Triangular; break;
                    // Example: a 1.0 in conduit with a 0.45 in wire gives a ratio of 2.22, which
                    // is below 2.5, so the result is Triangular.
                    case 3: retVal = (ConduitInsideDiameter / largestWire.Diameter) < 2.5D ? WireConfigurationType.Triangular : WireConfigurationType.Cradled; break;
                    //4 wires are technically no longer cradled
                    case 4: retVal = (ConduitInsideDiameter / largestWire.Diameter) < 3.0D ? WireConfigurationType.Diamond : WireConfigurationType.Triangular; break;
                    default: retVal = WireConfigurationType.Complex; break;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Considers only entries with a positive quantity, and a tie keeps the earlier wire
        /// because the comparison is strict. Returns null on mismatched list lengths or when no
        /// wire has a positive quantity.
        /// </summary>
        public WireRecord? WireWithLowestTensileStrength()
        {
            WireRecord? retVal = null;
            if (Wires.Count == WiresQuantity.Count)
            {
                for (int i = 0; i < Wires.Count; i++)
                {
                    if (WiresQuantity[i] > 0)
                    {
                        if (retVal == null || Wires[i].TensileStrength < retVal.TensileStrength)
                            retVal = Wires[i];
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Same selection rule as WireWithLowestTensileStrength, keyed on sidewall strength.
        /// </summary>
        public WireRecord? WireWithLowestSidewallStrength()
        {
            WireRecord? retVal = null;
            if (Wires.Count == WiresQuantity.Count)
            {
                for (int i = 0; i < Wires.Count; i++)
                {
                    if (WiresQuantity[i] > 0)
                    {
                        if (retVal == null || Wires[i].SidewallStrength < retVal.SidewallStrength)
                            retVal = Wires[i];
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Same selection rule, picking the largest Diameter; WireConfiguration measures the
        /// conduit against this wire.
        /// </summary>
        public WireRecord? WireWithLargestOutsideDiameter()
        {
            WireRecord? retVal = null;
            if (Wires.Count == WiresQuantity.Count)
            {
                for (int i = 0; i < Wires.Count; i++)
                {
                    if (WiresQuantity[i] > 0)
                    {
                        if (retVal == null || Wires[i].Diameter > retVal.Diameter)
                            retVal = Wires[i];
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// Requires all three lists to match in length even in multiplier mode, where
        /// WiresReelResistance is never read; otherwise returns 0. In multiplier mode, 3 wires at
        /// 0.2 lb/ft with multiplier 25 give 3 × 25 × 0.2 = 15 lbs. In test mode, the same 3 wires
        /// at 4 lbs each give 12 lbs.
        /// </summary>
        public double TotalReelResistance()
        {
            double retVal = 0.0D;
            if (Wires.Count != WiresQuantity.Count || Wires.Count != WiresReelResistance.Count)
                return retVal;

            for (int i = 0; i < Wires.Count; i++)
            {
                if (UseReelResistanceMultiplier)
                    retVal += (WiresQuantity[i] * ReelResistanceMultiplier) * Wires[i].WeightPerFoot;
                else
                    retVal += WiresQuantity[i] * WiresReelResistance[i];
            }
            return retVal;
        }

        /// <summary>
        /// Sums the weight of all the conductor in lbs
        /// </summary>
        public double TotalWeightPerFoot()
        {
            // Quantity-weighted sum, e.g. 3 wires at 0.2 plus 1 at 0.5 gives 1.1 per foot;
            // mismatched lists give 0.
            double retVal = 0.0D;
            if (Wires.Count != WiresQuantity.Count)
                return retVal;

            for (int i = 0; i < Wires.Count; i++)
            {
                retVal += WiresQuantity[i] * Wires[i].WeightPerFoot;
            }
            return retVal;
        }

        /// <summary>
        /// Returns a weighted weight correction factor for the wire configuration
        /// </summary>
        public double CombinedWeightCorrectionFactor()
        {
            // 1.0 is the neutral factor, returned when the lists mismatch, no wires are counted or
            // the conduit diameter is unset.
            double retVal = 1.0D;
            if (Wires.Count == WiresQuantity.Count && TotalWireQuantity() > 0 && ConduitInsideDiameter > 0.0D)
            {
                double weightedSum = 0.0D;
                for (int i = 0; i < Wires.Count; i++)
                {
                    if (WiresQuantity[i] > 0)
                    {
                        // The configuration is one value for the whole set, but each wire's own
                        // diameter enters the formula, so the result is a quantity-weighted
                        // average. Cradled example, 2.0 in conduit and 0.5 in wires: 0.5/1.5 =
                        // 0.333, squared 0.111, times 4/3 is 0.148, so each wire contributes
                        // 1.148.
                        switch (WireConfiguration())
                        {
                            case WireConfigurationType.Triangular:
                                // For the same 2.0 and 0.5 case: 1/sqrt(1 − 0.111) ≈ 1.061.
                                weightedSum += WiresQuantity[i] * (1.0D / Math.Sqrt(1.0D - Math.Pow(Wires[i].Diameter / (ConduitInsideDiameter - Wires[i].Diameter), 2.0D)));
                                break;
                            case WireConfigurationType.Cradled:
                                weightedSum += WiresQuantity[i] * (1.0D + ((4.0D / 3.0D) * Math.Pow(Wires[i].Diameter / (ConduitInsideDiameter - Wires[i].Diameter), 2.0D)));
                                break;
                            case WireConfigurationType.Diamond:
                                weightedSum += WiresQuantity[i] * (1.0D + (2.0D * Math.Pow(Wires[i].Diameter / (ConduitInsideDiameter - Wires[i].Diameter), 2.0D)));
                                break;
                            case WireConfigurationType.Complex:
                                // Complex fills use a flat 1.4 per wire with no diameter term.
                                weightedSum += WiresQuantity[i] * 1.4D;
                                break;
                            case WireConfigurationType.Unknown:
                            case WireConfigurationType.Single:
                                weightedSum += WiresQuantity[i];
                                break;
                        }
                    }
                }
                // Dividing by the total count gives the average; zero-quantity entries add nothing
                // to either side.
                retVal = weightedSum / TotalWireQuantity();
            }
            return retVal;
        }

        public double AllowableTotalTension()
        {
            // Weakest tensile strength times wire count times SafetyFactor, e.g. 500 × 3 × 0.6 =
            // 900. The lookup needs at least one wire with a positive quantity to return a record.
            return WireWithLowestTensileStrength().TensileStrength * TotalWireQuantity() * SafetyFactor;
        }
        public double AllowableSidewallPressure()
        {
            // Unlike the tension limit, this is per wire and not multiplied by the count: e.g.
            // 1000 × 0.6 = 600.
            return WireWithLowestSidewallStrength().SidewallStrength * SafetyFactor;
        }
    }
}
