/*
 * Respaces one bank of parallel conduits so that neighbours sit at a set elevation and a set
 * horizontal gap. It uses the current selection or prompts for one, groups it into banks, and
 * proceeds only when a single bank results; that bank's ConduitSelection supplies the tiers. An
 * optional override window and an optional low-angle fitting warning can cancel before any change.
 * In one transaction each tier is walked in consecutive pairs: both conduits are shifted to the
 * tier elevation, then the second moves sideways until its gap to the first equals the larger
 * spacing setting plus half of each outside diameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Caches;
using Calrerel.Stratus.Works.Revit.Controllers;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Filters;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Logging;
using Calrerel.Stratus.Works.Revit.UserInterface.Views;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    /// <summary>
    /// Defines the <see cref="CommandSpaceParallelConduits" />
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CommandSpaceParallelConduits : IExternalCommand
    {
        /// <summary>
        /// Replaced on every Execute by a fresh load.
        /// </summary>
        private Dictionary<string, Dictionary<string, SpacingData>> _spacingSettings;

        /// <summary>
        /// The Execute
        /// </summary>
        /// <param name="commandData">The commandData<see cref="ExternalCommandData"/></param>
        /// <param name="message">The message<see cref="string"/></param>
        /// <param name="elements">The elements<see cref="ElementSet"/></param>
        /// <returns>The <see cref="Result"/></returns>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed())
            {
                return Result.Cancelled;
            }

            Document doc = commandData.Application.ActiveUIDocument.Document;
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Selection sel = uidoc.Selection;

            IList<ElementId> selectedElements;
            // World up axis. It is the normal for the plane angles below, and crossed with the run
            // direction it gives the sideways direction.
            XYZ zAxis = new XYZ(0, 0, 1);

            #region Get Input
            //load all the stored info
            _spacingSettings = ConduitSpacingHelper.LoadSpacingSettings();

            //selection
            ICollection<ElementId> selectedIds = uidoc.Selection.GetElementIds();

            //if there are conduits already selected, then we want to use them as the initial runs to base all the rest of the conduits off of
            //otherwise, let the user make the selection
            if (selectedIds.Any())
            {
                // A preselection is used as is, without the conduit selection filter that applies
                // to picked elements.
                selectedElements = selectedIds.ToList();
            }
            else
            {
                try
                {
                    selectedElements = sel.PickObjects(ObjectType.Element, new ConduitSelectionFilter(), "Select the first set of conduits to connect")
                    .Select(x => x.ElementId)
                    .ToList();
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException ex)
                {
                    commandData.Application.ActiveUIDocument.UpdateAllOpenViews();
                    LogManager.Logger.Error(ex, ex.Message);
                    // Pressing Escape during picking ends the command as Cancelled, after a view
                    // refresh and a log entry.
                    return Result.Cancelled;
                }
            }

            // order them
            List<List<Element>> banksOfConduits = ConduitSelectionHelper.GetConduitBanks(
                ConduitSelectionHelper.GetElementList(doc, selectedElements));

            List<Element> allConduitList = new List<Element>();
            List<Element> eligbleFittings = new List<Element>();
            ConduitSelection selection = null;

            //only work on conduit banks that are running in the same plane and direction
            if (banksOfConduits.Count == 1)
            {
                // Only a single bank is processed; zero or several banks take the failure branch
                // below with its message.
                selection = new ConduitSelection(banksOfConduits[0]);
                // A null SelectionTiers cancels silently, with no message.
                if (selection.SelectionTiers == null)
                {
                    commandData.Application.ActiveUIDocument.UpdateAllOpenViews();
                    return Result.Cancelled;
                }
            }
            else
            {
                commandData.Application.ActiveUIDocument.UpdateAllOpenViews();
                MessageBox.Show("Some of the conduits in the selection are not running on a level plane or running in different planes. The spacing functions only work on conduits running in the same direction on a flat plane", "Found conduits outside of flat plane", MessageBoxButton.OK);
                return Result.Failed;
            }

            #region ShowParallelConduitOverrideWindow
            if (WorksApplication.SettingsViewModel.GlobalSettings.ShowParallelConduitOverrideWindow)
            {
                SpacingOptionsWindow overrideWindow = new SpacingOptionsWindow(selection, uidoc);

                var dialogResult = overrideWindow.ShowDialog();

                // Only an explicit false cancels; a null dialog result still continues.
                if (dialogResult.HasValue && !dialogResult.Value)
                {
                    commandData.Application.ActiveUIDocument.UpdateAllOpenViews();
                    return Result.Cancelled;
                }
            }
            #endregion

            #region check for problem fittings
            if (WorksApplication.SettingsViewModel.GlobalSettings.ShowWarningOnProblemFittings)
            {
                // The run ids of the selected conduits fetch the conduit-run elements, whose
                // conduits and fittings are gathered so the fittings' angles can be tested against
                // 25 degrees.
                List<ElementId> runIds = selection.Conduits
                    .Where(x => x.RunId != null)
                    .Select(x => x.RunId)
                    .ToList();
                List<Element> fittings = doc.GetElements(BuiltInCategory.OST_ConduitRun, runIds, true).ToList();
                int threshold = 25;

                // allConduitList and eligbleFittings are filled only here, when the warning
                // setting is on.
                ElementIdToRunIdsCache.CollectConduitAndFittingsByRunId(
                    doc,
                    fittings,
                    out allConduitList,
                    out eligbleFittings);

                if (ConduitSelectionHelper.ConduitSelectionHitsAnglesUnderThreshold(
                    eligbleFittings, threshold))
                {
                    // OK proceeds with the spacing despite the warning; Cancel stops before the
                    // transaction opens.
                    if (MessageBox.Show("Conduit fittings with less than " + threshold + "° in angle change and traveling in a vertical direction, are present on the selected runs." + System.Environment.NewLine + "These fittings cause entire runs to move when a conduit is moved vertically.", "Problematic Fittings Detected", MessageBoxButton.OKCancel).Equals(MessageBoxResult.Cancel))
                    {
                        commandData.Application.ActiveUIDocument.UpdateAllOpenViews();
                        return Result.Cancelled;
                    }
                }
            }
            #endregion
            #endregion

            using (Transaction tran = new Transaction(doc, "VALRELIO Space Parallel Conduits"))
            {
                // All level changes and moves happen in this one transaction, so they are undone
                // as one step.
                tran.Start();

                foreach (var tier in selection.SelectionTiers)
                {
                    XYZ sideSpacingVector = null;

                    // Pairs (i, i+1) run over a tier's ordered ids, so ids A, B, C give the pairs
                    // A-B and B-C. Each step moves only the second conduit sideways, and that
                    // conduit is the first of the next pair. A tier with one id does nothing.
                    for (int i = 0; i < tier.ElementIds.Count - 1; i++)
                    {
                        string elementId1 = tier.ElementIds[i];
                        // Ids are kept as strings in the tier and parsed back to integer
                        // ElementIds.
                        Conduit con1 = doc.GetElement(new ElementId(Convert.ToInt32(elementId1))) as Conduit;

                        string elementId2 = tier.ElementIds[i + 1];
                        Conduit con2 = doc.GetElement(new ElementId(Convert.ToInt32(elementId2))) as Conduit;

                        _ = ParameterHelper.LookupParameterValueAsDouble(con1, "Top Elevation", out double c1TopELevation);
                        _ = ParameterHelper.LookupParameterValueAsDouble(con2, "Top Elevation", out double c2TopELevation);

                        _ = ParameterHelper.LookupParameterValueAsDouble(con1, "Bottom Elevation", out double c1BottomElevation);
                        _ = ParameterHelper.LookupParameterValueAsDouble(con2, "Bottom Elevation", out double c2BottomElevation);

                        _ = ParameterHelper.LookupParameterValueAsDouble(con1, "Outside Diameter", out double con1OD);
                        _ = ParameterHelper.LookupParameterValueAsDouble(con2, "Outside Diameter", out double con2OD);

                        // The offset shifts by the gap between the tier elevation and the
                        // conduit's own reference edge. With reference Bottom, elevation 10.0,
                        // bottom 9.5 and offset 2.0, the new offset is 2.0 + (10.0 - 9.5) = 2.5.
                        // Any reference other than Bottom uses Top Elevation.
                        double newC1LevelOffset = tier.ElevationReference.Equals("Bottom") ?
                            con1.LevelOffset + (tier.Elevation - c1BottomElevation)
                            : con1.LevelOffset + (tier.Elevation - c1TopELevation);

                        double newC2LevelOffset = tier.ElevationReference.Equals("Bottom") ?
                            con2.LevelOffset + (tier.Elevation - c2BottomElevation)
                            : con2.LevelOffset + (tier.Elevation - c2TopELevation);

                        con1.LevelOffset = newC1LevelOffset;
                        con2.LevelOffset = newC2LevelOffset;

                        Line con1Line = (con1.Location as LocationCurve).Curve as Line;
                        Line con2Line = (con2.Location as LocationCurve).Curve as Line;

                        // The connector returned here supplies the point whose offset from the
                        // nearest end of con2's line is measured below.
                        Connector con2UnusedEndConnector = ConduitSelectionHelper.GetUnusedConnector(con1, con2);

                        if (i == 0)
                        {
                            // The first pair's direction is reused for every later pair in the
                            // tier, so all sideways moves share one axis.
                            sideSpacingVector = ConduitSelectionHelper.GetLineDirection(con1Line);
                        }

                        // A horizontal vector at right angles to the tier direction; the checks
                        // below may flip it according to the sign of perp.
                        XYZ negate = sideSpacingVector.CrossProduct(zAxis);

                        XYZ connector2Orgin = con2UnusedEndConnector.Origin;

                        XYZ line2Pt1 = con2Line.GetEndPoint(0);
                        XYZ line2Pt2 = con2Line.GetEndPoint(1);

                        // Ties go to the start point.
                        XYZ closetPosition = connector2Orgin.DistanceTo(line2Pt1) <= connector2Orgin.DistanceTo(line2Pt2) ? line2Pt1 : line2Pt2;

                        XYZ measurementVector = connector2Orgin.Subtract(closetPosition);

                        // perp is the signed horizontal distance across the tier direction: the
                        // vector's length with Z dropped, times the sine of its angle from the
                        // direction in the XY plane. For a vector (0, 3, 0) and direction (1, 0,
                        // 0), the angle is π/2 and perp is 3.
                        double angleBetween = sideSpacingVector.AngleOnPlaneTo(measurementVector, zAxis);
                        XYZ flipped = new XYZ(measurementVector.X, measurementVector.Y, 0);
                        double perp = Math.Sin(angleBetween) * flipped.GetLength();

                        // AngleOnPlaneTo gives a counterclockwise angle from 0 to 2π. The two
                        // branches flip negate according to the sign of perp and whether that
                        // angle is above or below π.
                        if (perp < 0 && negate.AngleOnPlaneTo(sideSpacingVector, zAxis) > Math.PI)
                        {
                            negate = negate.Negate();
                        }
                        else if (perp > 0 && negate.AngleOnPlaneTo(sideSpacingVector, zAxis) < Math.PI)
                        {
                            negate = negate.Negate();
                        }

                        //override this for the grounding conductors, etc
                        ConduitSpacingHelper.GetHorizontalSpacingValueFromSettings(con1, out double conduit1HorizontalSpacing);
                        ConduitSpacingHelper.GetHorizontalSpacingValueFromSettings(con2, out double conduit2HorizontalSpacing);
                        // The larger of the two spacing settings wins. For example, perp -1.0,
                        // spacing 0.25 and ODs 0.2 and 0.3 give a distance of 1.0 - (0.25 + 0.1 +
                        // 0.15) = 0.5, so con2 moves 0.5 along negate; a negative distance moves
                        // it the other way.
                        if (conduit1HorizontalSpacing >= conduit2HorizontalSpacing)
                        {
                            double distance = Math.Abs(perp) - (conduit1HorizontalSpacing + (con1OD * 0.5) + (con2OD * 0.5));
                            _ = con2.Location.Move(negate.Multiply(distance));
                        }
                        else
                        {
                            double distance = Math.Abs(perp) - (conduit2HorizontalSpacing + (con1OD * 0.5) + (con2OD * 0.5));
                            _ = con2.Location.Move(negate.Multiply(distance));
                        }
                    }
                }

                // Commit happens only after all tiers are done. An exception before this leaves
                // the using block, and disposing the uncommitted transaction rolls its changes
                // back.
                _ = tran.Commit();
                return Result.Succeeded;
            }
        }
    }
}
