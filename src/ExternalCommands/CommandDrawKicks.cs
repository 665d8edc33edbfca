/*
 * Draws a kick on each selected conduit. It uses the selection or a filtered pick, opens the
 * routing options dialog seeded with mode flags and dimensions remembered in static fields, and
 * stores the new values on approval. It then builds per-conduit bank data and takes one draw
 * direction from the first conduit plus a shared bank endpoint. Each conduit's target point is
 * shifted by its offsets from a reference conduit according to the direction string, and
 * ConduitRoutingHelper.DrawKick is called per conduit. Exceptions in that stage are shown in a
 * message box and return Failed.
 */
namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.Exceptions;
    using Autodesk.Revit.UI;
    using Autodesk.Revit.UI.Selection;
    using Calrerel.Stratus.Works.Revit.Application;
    using Calrerel.Stratus.Works.Revit.Constants;
    using Calrerel.Stratus.Works.Revit.Filters;
    using Calrerel.Stratus.Works.Revit.Helpers;
    using Calrerel.Stratus.Works.Revit.UserInterface.Views;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CommandDrawKicks : IExternalCommand
    {
        private Document _document;
        private readonly string MessageBoxTitle = ApplicationData.APPNAME;

        //default stored values
        private static bool drawByLength = false, drawByAngle = false, drawByRise = false, drawByRun = false;
        private static double run = 0, rise = 0, length = 0, angle = 0, elevation = 0;

        private static string direction = null;

        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            //Setup License
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed(true))
                return Result.Cancelled;

            this._document = commandData.Application.ActiveUIDocument.Document;
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Selection selection = uidoc.Selection;
            IList<ElementId> selectedIds;
            ICollection<ElementId> previouslySelectedIds = uidoc.Selection.GetElementIds();
            if (previouslySelectedIds.Any())
            {
                //Use Previous Selection If There Is One
                selectedIds = previouslySelectedIds.ToList();
            }
            else
            {
                try
                {
                    selectedIds = selection.PickObjects(ObjectType.Element, new ConduitSelectionFilter(), "Select the conduits to connect").Select(x => x.ElementId).ToList();
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException e)
                {
                    LogManager.Logger.Error(e, "User cancelled selection");
                    return Result.Cancelled;
                }
            }

            // An empty selection skips the dialog entirely and returns Succeeded without drawing
            // anything.
            if (selectedIds.Count > 0)
            {
                // Flags are passed in the order angle, rise, run, length, and values in the order
                // rise, run, angle, length, elevation, matching how they are read back below.
                RoutingOptionsWindow rop = new RoutingOptionsWindow(RoutingCommand.DrawKick, _document, uidoc, direction,
                drawByAngle, drawByRise, drawByRun, drawByLength, rise, run, angle, length, elevation, "");
                rop.ShowDialog();

                if (rop.approved == true)
                {
                    // Each radio button's IsChecked is a nullable bool read with .Value, so it
                    // must be non-null when the dialog is approved.
                    drawByLength = rop.lengthRadioButton.IsChecked.Value;
                    drawByLength = rop.lengthRadioButton.IsChecked.Value;
                    drawByAngle = rop.angleRadioButton.IsChecked.Value;
                    drawByRise = rop.riseRadioButton.IsChecked.Value;
                    drawByRun = rop.runRadioButton.IsChecked.Value;
                    run = rop.Run;
                    rise = rop.Rise;
                    length = rop.Length;
                    angle = rop.Angle;
                    elevation = rop.Elevation;
                    direction = rop.Direction;
                }
                else
                {
                    commandData.Application.ActiveUIDocument.UpdateAllOpenViews();
                    return Result.Cancelled;
                }
                // Perform draw kicks
                try
                {
                    // Half the approved angle in radians, used for the leading vertical shift
                    // below. For 45 degrees this is 45 × π / 180 / 2 = 0.3927, whose tangent is
                    // 0.4142.
                    double angle_rads = (angle * Math.PI / 180) / 2;
                    List<Element> elemList = ConduitSelectionHelper.GetElementList(this._document, selectedIds);
                    // The lines below index conduits[0], so the list returned here must be
                    // non-empty. Any exception from this point is caught and reported by the catch
                    // below.
                    List<OffsetBankConduitData> conduits = ConduitSelectionHelper.GetOffsetBankConduitData(elemList);

                    // The draw direction comes from the first conduit alone and is used for every
                    // conduit in the bank, both for alignment and for DrawKick.
                    XYZ drawDirection = ConduitSelectionHelper.GetDrawDirection(conduits[0].Conduit);

                    XYZ endPoint = ConduitSelectionHelper.GetConduitOffsetBankEndPoint(conduits, drawDirection);

                    // Align to top/bottom most for bottom/top Z directions
                    for (int i = 0; i < conduits.Count; i++)
                    {
                        OffsetBankConduitData up = conduits[i];

                        // Target point for this conduit, derived from its connector origin, the
                        // shared bank endpoint and the draw direction. The shifts below move it
                        // along this conduit's own DrawDirection.
                        XYZ ptConnector = ConduitRoutingHelper.GetAlignedEndpoint(up.Connector.Origin, endPoint, drawDirection);

                        // Vertical conduit(s)
                        if (up.RefConduit != null)
                        {
                            // Only conduits with a reference conduit are shifted. The direction
                            // string is tested in two halves, text before the dash ("Up -", "Left
                            // -") and text after it ("- Up", "- Left"), and each if/else pair
                            // applies at most one shift. The leading Up/Down shift is tan(half
                            // angle) times the vertical distance: with 45 degrees and a distance
                            // of 2, that is 0.4142 × 2 = 0.828 back along DrawDirection for Up.
                            if (direction.Contains("Up -"))
                            {
                                double vert = Math.Tan(angle_rads) * up.RefConduitVerticalDistance;
                                ptConnector -= up.DrawDirection.Multiply(vert);
                            }
                            else if (direction.Contains("Down -"))
                            {
                                double vert = Math.Tan(angle_rads) * up.RefConduitVerticalDistance;
                                ptConnector += up.DrawDirection.Multiply(vert);
                            }

                            // Horizontal conduit(s)
                            if (direction.Contains("Left -"))
                            {
                                // The leading Left/Right shift uses the full horizontal distance,
                                // not one scaled by the angle.
                                ptConnector -= up.DrawDirection.Multiply(up.RefConduitHorizontalDistance);

                            }
                            else
                            if (direction.Contains("Right - "))
                            {
                                ptConnector += up.DrawDirection.Multiply(up.RefConduitHorizontalDistance);
                            }

                            // The trailing half shifts by the full vertical or horizontal
                            // distance. So "Up - Left" gets a scaled vertical shift and a full
                            // horizontal one, both subtracted along DrawDirection.
                            if (direction.Contains("- Up"))
                            {
                                ptConnector -= up.DrawDirection.Multiply(up.RefConduitVerticalDistance);
                            }
                            else if (direction.Contains("- Down"))
                            {
                                ptConnector += up.DrawDirection.Multiply(up.RefConduitVerticalDistance);
                            }

                            // Horizontal conduit(s)
                            if (direction.Contains("- Left"))
                            {
                                ptConnector -= up.DrawDirection.Multiply(up.RefConduitHorizontalDistance);
                            }
                            else
                            if (direction.Contains("- Right"))
                            {
                                ptConnector += up.DrawDirection.Multiply(up.RefConduitHorizontalDistance);
                            }

                        }

                        // Every conduit is drawn with the same draw direction, direction string,
                        // mode flags and dimensions; only the conduit, its connector and its
                        // shifted point differ.
                        ConduitRoutingHelper.DrawKick(_document, up.Conduit, up.Connector,
                            ptConnector, drawDirection, direction, drawByLength, drawByAngle, drawByRise,
                            drawByRun, rise, run, length, angle);
                    }
                }
                catch (Exception e)
                {
                    // The caption is the application name, and the text includes the full
                    // exception with its stack trace.
                    MessageBox.Show(
                        "There was an unexpected error in the draw offsets command.\n\n" + e.ToString(),
                        MessageBoxTitle);
                    return Result.Failed;
                }
            }
            return Result.Succeeded;
        }
    }
}
