/*
 * Draws an offset on each selected conduit, following the same flow as the kick command. It takes
 * the selection or a filtered pick and opens the routing options dialog seeded from static fields.
 * It then builds per-conduit bank data, takes one draw direction from the first conduit and a
 * shared endpoint, shifts conduits that have a reference conduit by direction, and calls
 * ConduitRoutingHelper.DrawOffset for each. Cancelling the pick or the dialog returns Cancelled;
 * exceptions while drawing are shown in a message box and return Failed.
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
    public class CommandDrawOffsets : IExternalCommand
    {
        private Document _document;
        private readonly string MessageBoxTitle = ApplicationData.APPNAME;

        //default stored values
        private static bool drawByLength = false, drawByAngle = false, drawByRise = false, drawByRun = false;
        private static double elevation = 0, length = 0, rise = 0, run = 0, angle = 0;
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
                //Use Previous Selection if there is one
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
                    LogManager.Logger.Error(e, e.Message);
                    return Result.Cancelled;
                }
            }

            // An empty selection skips the dialog and returns Succeeded without drawing anything.
            if (selectedIds.Count > 0)
            {
                // Flags are passed in the order angle, rise, run, length, and values in the order
                // rise, run, angle, length, elevation, matching how they are read back below.
                RoutingOptionsWindow rop = new RoutingOptionsWindow(RoutingCommand.DrawOffset, _document, uidoc,
                direction, drawByAngle, drawByRise, drawByRun, drawByLength, rise, run, angle, length, elevation, "");
                rop.ShowDialog();

                if (rop.approved == true)
                {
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

                // Perform draw offset
                try
                {
                    // Half the angle in radians; both shifts below scale by its tangent. For 30
                    // degrees: 30 × π / 180 = 0.5236, halved to 0.2618, tangent 0.2679, so a
                    // vertical distance of 3 gives a shift of 0.804.
                    double angle_rads = (angle * Math.PI / 180) / 2;
                    List<Element> elemList = ConduitSelectionHelper.GetElementList(this._document, selectedIds);
                    // conduits[0] is read next, so this list must be non-empty; any exception from
                    // here lands in the catch below.
                    List<OffsetBankConduitData> conduits = ConduitSelectionHelper.GetOffsetBankConduitData(elemList);

                    XYZ drawDirection = ConduitSelectionHelper.GetDrawDirection(conduits[0].Conduit);

                    XYZ endPoint = ConduitSelectionHelper.GetConduitOffsetBankEndPoint(conduits, drawDirection);

                    // Align to top/bottom most for bottom/top Z directions
                    for (int i = 0; i < conduits.Count; i++)
                    {
                        OffsetBankConduitData up = conduits[i];

                        // Target point derived from this conduit's connector origin, the shared
                        // endpoint and the draw direction taken from the first conduit.
                        XYZ ptConnector = ConduitRoutingHelper.GetAlignedEndpoint(up.Connector.Origin, endPoint, drawDirection);
                        // Only conduits with a reference conduit are shifted, and both shifts run
                        // along that conduit's own DrawDirection.
                        if (up.RefConduit != null)
                        {
                            // These are plain substring tests. A string containing "Up" takes the
                            // Up branch even if it also contains "Down", and each pair applies at
                            // most one shift. Up and Left subtract; Down and Right add.
                            if (direction.Contains("Up"))
                            {
                                double vert = Math.Tan(angle_rads) * up.RefConduitVerticalDistance;
                                ptConnector -= up.DrawDirection.Multiply(vert);
                            }
                            else if (direction.Contains("Down"))
                            {
                                double vert = Math.Tan(angle_rads) * up.RefConduitVerticalDistance;
                                ptConnector += up.DrawDirection.Multiply(vert);
                            }

                            if (direction.Contains("Left"))
                            {
                                // Unlike the kick command, the horizontal shift is also scaled by
                                // tan(half angle). At 30 degrees, a horizontal distance of 2 moves
                                // the point 0.2679 × 2 = 0.536.
                                double horz = Math.Tan(angle_rads) * up.RefConduitHorizontalDistance;
                                ptConnector -= up.DrawDirection.Multiply(horz);
                            }
                            else
                            if (direction.Contains("Right"))
                            {
                                double horz = Math.Tan(angle_rads) * up.RefConduitHorizontalDistance;
                                ptConnector += up.DrawDirection.Multiply(horz);
                            }
                        }

                        // Each conduit gets the same direction string, flags and dimensions; only
                        // the conduit, its connector and its shifted point vary.
                        ConduitRoutingHelper.DrawOffset(_document, up.Conduit, up.Connector,
                            ptConnector, drawDirection, direction, drawByLength, drawByAngle, drawByRise,
                            drawByRun, rise, run, length, angle);
                    }
                }
                catch (Exception e)
                {
                    // Shows the full exception text, including its stack trace, under the
                    // application name.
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
