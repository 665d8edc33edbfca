/*
 * Places a vertical conduit stub at a point the user clicks. After the license check, the user
 * picks a point, then a RoutingOptionsWindow in PlaceVerticalStub mode collects direction, length,
 * elevation, conduit type and run id. The static fields keep the last approved choices and prefill
 * the window on the next run; the run id is stored but not passed back into the window.
 * ConduitRoutingHelper.PlaceVerticalConduit then creates the stub on the active view's level.
 */
using System;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Electrical;
using System.Windows;
using Autodesk.Revit.UI.Selection;
using Calrerel.Stratus.Works.Revit.Helpers;
using Autodesk.Revit.Exceptions;
using System.Windows.Interop;
using Calrerel.Stratus.Works.Revit.UserInterface.Views;
using Calrerel.Stratus.Works.Revit.Application;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CommandPlaceVerticalConduit : IExternalCommand
    {
        /// <summary>
        /// Active document for the current run, reassigned on each Execute.
        /// </summary>
        private Document _document;

        // Remember the options so they are quick the next time.
        private static double length;
        /// <summary>
        /// Static, so the values outlive each command instance; the doubles start at zero and the
        /// strings at null until the first approved dialog.
        /// </summary>
        private static double elevation;
        private static string direction;
        private static string conduitTypeName;
        private static string runId;

        /// <summary>
        /// Explicit interface implementation, so Revit can call it but a
        /// CommandPlaceVerticalConduit reference cannot.
        /// </summary>
        Autodesk.Revit.UI.Result IExternalCommand.Execute(ExternalCommandData commandData,
                                                    ref string message,
                                                    ElementSet elements)
        {
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed(true)) return Autodesk.Revit.UI.Result.Cancelled;

            _document = commandData.Application.ActiveUIDocument.Document;


            // Access current selection
            UIDocument uidoc = commandData.Application.ActiveUIDocument;
            Selection sel = uidoc.Selection;

            XYZ pickPoint;
            try
            {
                // The point is picked before the dialog opens, so cancelling the pick ends the
                // command without showing the dialog.
                pickPoint = sel.PickPoint("Click where you want to place the stub");
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException e)
            {
                LogManager.Logger.Error(e, e.Message);
                return Autodesk.Revit.UI.Result.Cancelled;
            }

            // Show the options to insert stubs at a point.
            var window = new RoutingOptionsWindow(RoutingCommand.PlaceVerticalStub,  //routing options
                                                         _document,
                                                         uidoc,
                                                         direction,
                                                         false,
                                                         false,
                                                         false,
                                                         false,
                                                         0,
                                                         0,
                                                         0,
                                                         length,
                                                         elevation,
                                                         conduitTypeName
                                                    );

            window.ShowDialog();

            // Only an approved dialog updates the remembered values; any other close cancels and
            // leaves them as they were.
            if (window.approved)
            {
                length = window.Length;
                elevation = window.Elevation;
                direction = window.Direction;
                conduitTypeName = window.ConduitTypeName;
                runId = window.ConduitRunId;
            }
            else
            {
                return Autodesk.Revit.UI.Result.Cancelled;
            }

            // Get the level to place the new pipe at.
            Level level = uidoc.ActiveView.GenLevel;

            // GenLevel is null in views not tied to a level, so the command stops with a message
            // and returns Failed.
            if (level == null)
            {
                System.Windows.MessageBox.Show("There was no reference level found in the view. Make sure you are in a plan view", "No View Level Found", MessageBoxButton.OK);
                return Autodesk.Revit.UI.Result.Failed;
            }

            // The window values were copied into the statics above, so the helper gets exactly the
            // approved options along with the clicked point and level.
            ConduitRoutingHelper.PlaceVerticalConduit(_document, pickPoint, level, conduitTypeName, direction, elevation, length, runId);

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
