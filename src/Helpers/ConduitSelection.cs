/*
 * Sorts a selection of conduits into elevation tiers and records selection-wide values. The
 * constructor casts each element with `as`, then builds tiers, finds the largest diameter and
 * takes an elevation, in that order. Tiering runs only when every conduit is horizontal; otherwise
 * a message box is shown and SelectionTiers becomes null. Conduits join a tier when their
 * start-point Z lies within 2.5 diameters of the tier's first conduit. Tiers are then sorted
 * top-down, numbered, and lower tiers are pushed down so each adjacent pair keeps the larger of
 * their vertical clearances.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    public class ConduitSelection
    {
        public List<ConduitSelectionTier> SelectionTiers { get; set; }
        public List<Conduit> Conduits { get; set; }
        public double LargestTradeSize { get; set; }
        public bool ElevationReferencedToBottom { get; set; }
        public double Elevation { get; set; }
        /// <summary>
        /// Builds a new two-item list on every read.
        /// </summary>
        public List<string> VerticalOrientationOptions
        {
            get
            {
                return new List<string>{ "Top", "Bottom" };
            }
        }

        public ConduitSelection(List<Element> selection)
        {
            Conduits = selection.Select(x => x as Conduit).ToList();
            SelectionTiers = BreakSelectionIntoTiers(selection);
            LargestTradeSize = GetLargestTradeSize(selection);
            // Must be set before GetElevation runs. With the default false, Elevation would become
            // the lowest top elevation instead of the highest bottom elevation.
            ElevationReferencedToBottom = true;
            Elevation = GetElevation(selection);
        }

        /// <summary>
        /// Returns null instead of an empty list when any conduit slopes, after a modal message, so
        /// callers of SelectionTiers must handle null.
        /// </summary>
        private List<ConduitSelectionTier> BreakSelectionIntoTiers(List<Element> selection)
        {
            List<ConduitSelectionTier> tiers = new List<ConduitSelectionTier>();

            // Passes only when no conduit fails the flatness test.
            if (!selection.Where(x => !ConduitIsFlat(x as Conduit)).Any())
            {
                tiers = BreakLevelSelectionIntoTiers(selection);
            }
            else
            {
                System.Windows.MessageBox.Show("Some of the conduits in the selection are not running on a level plane. The spacing functions only work on conduits running in a flat plane", "Found conduits outside of flat plane", MessageBoxButton.OK);
                tiers = null;
            }
           
            return tiers;
        }

        /// <summary>
        /// Orders conduits across the run. Each unclaimed conduit, in that order, seeds a tier and
        /// pulls in every later unclaimed conduit near its height. Each tier's extremes, widest
        /// diameter and largest clearance are collected, and the tiers are then sorted, indexed and
        /// spaced apart.
        /// </summary>
        private List<ConduitSelectionTier> BreakLevelSelectionIntoTiers(List<Element> selection)
        {
            List<ConduitSelectionTier> selectionTiers = new List<ConduitSelectionTier>();
            List<Element> trackedElements = new List<Element>();
            List<Conduit> conduits = selection.Select(x => x as Conduit).ToList();
            // The first conduit's start point is the reference for choosing each conduit's near
            // end.
            Curve firstCurve = ((LocationCurve)conduits.FirstOrDefault().Location).Curve;
            XYZ conduitRefPoint = firstCurve.GetEndPoint(0);
            XYZ drawDirection = ConduitSelectionHelper.GetLineDirection(firstCurve as Line);
            // Crossing with up gives the horizontal direction across the run. For example, (1,0,0)
            // × (0,0,1) = (0,-1,0).
            XYZ moveDirection = drawDirection.CrossProduct(new XYZ(0, 0, 1));
            // Keys on each conduit's endpoint nearer the reference, so a conduit listed twice
            // makes ToDictionary throw. With a move direction of (0,-1,0), every X term is 0 and
            // the order falls to -Y descending, which puts the smallest Y first. Rounding to 6
            // places lets near-equal first keys tie so that the second key decides.
            List<Conduit> orderedConduitsFlatPlane = conduits.ToDictionary(x => x, x => ((LocationCurve)x.Location).Curve.GetEndPoint(0).DistanceTo(conduitRefPoint) <= ((LocationCurve)x.Location).Curve.GetEndPoint(1).DistanceTo(conduitRefPoint) ? ((LocationCurve)x.Location).Curve.GetEndPoint(0) : ((LocationCurve)x.Location).Curve.GetEndPoint(1))
                .OrderByDescending(x => Math.Round(x.Value.X * moveDirection.X, 6)).ThenByDescending(x => Math.Round(x.Value.Y * moveDirection.Y, 6)).Select(x => x.Key).ToList();

            foreach (Conduit conduit in orderedConduitsFlatPlane)
            {
                // A conduit already claimed by an earlier tier seeds no tier of its own.
                if (!trackedElements.Contains(conduit))
                {
                    ParameterHelper.LookupParameterValueAsDouble(conduit, "Top Elevation", out double conduitTopElevation);
                    ParameterHelper.LookupParameterValueAsDouble(conduit, "Bottom Elevation", out double conduitBottomElevation);
                    ParameterHelper.LookupParameterValueAsDouble(conduit, "Outside Diameter", out double conduitDiameter);
                    ConduitSelectionTier tier = new ConduitSelectionTier();
                    tier.ElementIds.Add(conduit.Id.ToString());
                    trackedElements.Add(conduit);
                    // The seed's spacing value starts the running maximum clearance for the tier.
                    ConduitSpacingHelper.GetVerticalSpacingValueFromSettings(conduit, out double highestVerticalSpacing);
                    // Running totals and extremes start from the seed, so the later averages
                    // divide by at least one.
                    double maxTradeSize = conduitDiameter;
                    double sumHighestElevation = conduitTopElevation;
                    double sumLowestElevation = conduitBottomElevation;
                    double highestElevation = conduitTopElevation;
                    double lowestElevation = conduitBottomElevation;

                    foreach (Conduit otherConduit in orderedConduitsFlatPlane)
                    {
                        
                        // Skips the seed itself and any conduit already placed, so each conduit
                        // belongs to exactly one tier.
                        if (conduit != otherConduit && !trackedElements.Contains(otherConduit))
                        {
                            ParameterHelper.LookupParameterValueAsDouble(otherConduit, "Top Elevation", out double otherConduitTopElevation);
                            ParameterHelper.LookupParameterValueAsDouble(otherConduit, "Bottom Elevation", out double otherConduitBottomElevation);
                            ParameterHelper.LookupParameterValueAsDouble(otherConduit, "Outside Diameter", out double otherConduitDiameter);
                            Curve otherConduitCurve = ((LocationCurve)otherConduit.Location).Curve;
                            Curve conduitCurve = ((LocationCurve)conduit.Location).Curve;
                            // Tolerance is 2.5 times the seed's Diameter, and every candidate is
                            // compared with the seed rather than with other members. With a 0.1 ft
                            // diameter, a conduit 0.2 ft higher joins and one 0.3 ft higher does
                            // not.
                            if (ConduitsAreOnSameTier(conduit.Diameter*2.5, conduit, otherConduit))
                            {
                                ConduitSpacingHelper.GetVerticalSpacingValueFromSettings(otherConduit, out double otherHighestVerticalSpacing);
                                tier.ElementIds.Add(otherConduit.Id.ToString());
                                trackedElements.Add(otherConduit);
                                sumHighestElevation += otherConduitTopElevation;
                                sumLowestElevation += otherConduitBottomElevation;
                                if (otherConduitTopElevation > highestElevation)
                                {
                                    highestElevation = otherConduitTopElevation;
                                }

                                if (otherConduitBottomElevation < lowestElevation)
                                {
                                    lowestElevation = otherConduitBottomElevation;
                                }

                                if (otherConduitDiameter > maxTradeSize)
                                {
                                    maxTradeSize = otherConduitDiameter;
                                }

                                if (otherHighestVerticalSpacing > highestVerticalSpacing)
                                {
                                    highestVerticalSpacing = otherHighestVerticalSpacing;
                                }
                            }
                        }
                    }

                    // set the elevation reference and elevation value of the tier based upon the gobal settings and the average elevation. 
                    if (WorksApplication.SettingsViewModel.GlobalSettings.VerticalAlignment.Equals("Auto"))
                    {
                        // Top is chosen only when the mean top elevation is below the mean bottom
                        // elevation; equal or greater means give Bottom.
                        double averageHighestElevation = sumHighestElevation / tier.ElementIds.Count;
                        double averageLowestElevation = sumLowestElevation / tier.ElementIds.Count;
                        if (averageHighestElevation < averageLowestElevation)
                        {
                            tier.ElevationReference = "Top";
                            tier.Elevation = highestElevation;
                        }
                        else
                        {
                            tier.ElevationReference = "Bottom";
                            tier.Elevation = lowestElevation;
                        }
                    }
                    else if (WorksApplication.SettingsViewModel.GlobalSettings.VerticalAlignment.Equals("Top"))
                    {
                        tier.ElevationReference = "Top";
                        tier.Elevation = highestElevation;
                    }
                    else
                    {
                        tier.ElevationReference = "Bottom";
                        tier.Elevation = lowestElevation;
                    }

                // Stored after the reference choice because conflict resolution below reads these
                // edges and the clearance.
                tier.MaxTradeSize = maxTradeSize;
                tier.HighestElevation = highestElevation;
                tier.LowestElevation = lowestElevation;
                tier.HighestVerticalClearance = highestVerticalSpacing;
                selectionTiers.Add(tier);
                }
            }

            // Elevation is the top edge for Top tiers and the bottom edge for Bottom tiers, so the
            // sort may compare different edges.
            selectionTiers = selectionTiers.OrderByDescending(x => x.Elevation).ToList();

            // Indices are 1-based and follow the sorted order.
            int newIndex = 1;
            foreach (ConduitSelectionTier tier in selectionTiers)
            {
                int currentIndex = selectionTiers.IndexOf(tier);
                tier.Index = newIndex;
                newIndex += 1;
            }

            // Go through the tiers and resolve any conflicts. Higher elevations get priority
          
            for (int i = 0; i < selectionTiers.Count-1; i++)
            {
                // Each pass may lower nextTier before it becomes currentTier, so shifts cascade
                // downward. The list is not re-sorted afterwards.
                ConduitSelectionTier currentTier = selectionTiers[i];
                ConduitSelectionTier nextTier = selectionTiers[i + 1];
                // Gap from the upper tier's bottom edge to the lower tier's top edge; a negative
                // value means the tiers overlap.
                double distance = currentTier.LowestElevation - nextTier.HighestElevation;
                // A conflict exists when the gap is smaller than either tier's clearance.
                if (distance < currentTier.HighestVerticalClearance || distance < nextTier.HighestVerticalClearance)
                {
                    if (nextTier.HighestVerticalClearance < currentTier.HighestVerticalClearance)
                    {
                        // The larger clearance is kept between the upper tier's lowest edge and the
                        // lower tier's highest edge. For example, a lowest edge of 10, clearance 0.5
                        // and a highest edge of 9.8 move the lower tier down by 0.3.
                        double elevationChange = nextTier.HighestElevation - (currentTier.LowestElevation - currentTier.HighestVerticalClearance);
                        // Elevation and both edges move by the same amount, so the tier keeps its
                        // height.
                        double newElevation = nextTier.Elevation - elevationChange;
                        nextTier.Elevation =  newElevation;
                        nextTier.HighestElevation = nextTier.HighestElevation - elevationChange;
                        nextTier.LowestElevation = nextTier.LowestElevation - elevationChange;

                    }
                    else
                    {
                        // This branch uses the lower tier's clearance, which it also does when the
                        // two clearances are equal.
                        double elevationChange = nextTier.HighestElevation - (currentTier.LowestElevation - nextTier.HighestVerticalClearance);
                        double newElevation = nextTier.Elevation - elevationChange;
                        nextTier.Elevation = newElevation;
                        nextTier.HighestElevation = nextTier.HighestElevation - elevationChange;
                        nextTier.LowestElevation = nextTier.LowestElevation - elevationChange;
                    }
                }
            }

            
            return selectionTiers;
        }

        /// <summary>
        /// Flat means the direction's Z component rounds to zero at 3 decimals. For example, 0.0004
        /// passes and 0.0006 rounds to 0.001 and fails.
        /// </summary>
        private bool ConduitIsFlat(Conduit conduit)
        {
            Line line = ((LocationCurve)conduit.Location).Curve as Line;
            if (Math.Round(line.Direction.Z, 3) == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Only the start points' Z values are compared, with a strict less-than.
        /// </summary>
        private bool ConduitsAreOnSameTier(double acceptableDeviation, Conduit conduit1, Conduit conduit2)
        {
            Line line1 = ((LocationCurve)conduit1.Location).Curve as Line;
            Line line2 = ((LocationCurve)conduit2.Location).Curve as Line;
            if (Math.Abs(line1.GetEndPoint(0).Z - line2.GetEndPoint(0).Z) < acceptableDeviation)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private double GetLargestTradeSize(List<Element> selection)
        {
            // Starting at 0 means an empty selection yields 0.
            double largestDiameter = 0;
            foreach (Element element in selection)
            {
                double diameter = (element as Conduit).Diameter;
                if (diameter > largestDiameter)
                {
                    largestDiameter = diameter;
                }
            }

            return largestDiameter;
        }

        /// <summary>
        /// A bottom reference gives the highest bottom elevation and a top reference gives the
        /// lowest top elevation. An empty selection returns the ±100000000 starting value.
        /// </summary>
        private double GetElevation(List<Element> selection)
        {
            double elevation = ElevationReferencedToBottom ? -100000000.0 : 100000000.0;

            foreach (Element element in selection)
            {
                if (ElevationReferencedToBottom)
                {
                    ParameterHelper.LookupParameterValueAsDouble(element, "Bottom Elevation", out double conduitBottomElevation);
                    if (conduitBottomElevation > elevation)
                    {
                        elevation = conduitBottomElevation;
                    }
                }
                else
                {
                    // In this branch, conduitBottomElevation holds the Top Elevation value.
                    ParameterHelper.LookupParameterValueAsDouble(element, "Top Elevation", out double conduitBottomElevation);
                    if (conduitBottomElevation < elevation)
                    {
                        elevation = conduitBottomElevation;
                    }
                }
            }

            return elevation;
        }
    }

    /// <summary>
    /// One tier's member ids, edge elevations, widest outside diameter and largest vertical
    /// clearance.
    /// </summary>
    public class ConduitSelectionTier
    {
        public ConduitSelectionTier()
        {
            // Starts with an empty list so tier building can Add ids straight away.
            ElementIds = new List<string>();
        }

        /// <summary>
        /// 1-based position after sorting by Elevation, highest first.
        /// </summary>
        public int Index { get; set; }
        public double MaxTradeSize { get; set; }
        public double HighestElevation { get; set; }
        /// <summary>
        /// Largest spacing setting found among the tier's members.
        /// </summary>
        public double HighestVerticalClearance { get; set; }
        public double LowestElevation { get; set; }
        public string ElevationReference { get; set; }
        /// <summary>
        /// Top or bottom edge depending on ElevationReference, and shifted along with the edges
        /// during conflict resolution.
        /// </summary>
        public double Elevation { get; set; }
        /// <summary>
        /// Recomputed on every read, so it reflects any later change to Elevation.
        /// </summary>
        public string ElevationString { get { return ConduitRoutingHelper.FormatFeetInchFraction(Elevation, 16); } }
        public List<string> ElementIds { get; set; }
    }
}
