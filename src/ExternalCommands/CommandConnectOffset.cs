/*
 * Connects selected conduits with an offset. Like the kick command, it takes the selection or a
 * filtered pick, opens the routing options dialog with remembered values, and on approval runs the
 * same helper chain. That chain ends in ConduitRoutingHelper.ConnectOffset, which receives the
 * approved bend angle and the document. A zero stored angle is first replaced by the global
 * default offset bend angle. Exceptions from the helper chain are caught, shown in a message box
 * and reported as Failed.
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
    public class CommandConnectOffset : IExternalCommand
    {
        private Document _document;
        /// <summary>
        /// Caption for the error message box shown when the helper chain throws.
        /// </summary>
        private readonly string MessageBoxTitle = ApplicationData.APPNAME;

        //default stored values
        private static double length = 0, elevation = 0, distance = 0, angle = 0;
        private static string direction = null;

        Result IExternalCommand.Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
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
                    // Esc during picking throws OperationCanceledException, which is logged before
                    // the command returns Cancelled; this path does not refresh the views.
                    selectedIds = selection.PickObjects(ObjectType.Element, new ConduitSelectionFilter(), "Select the conduits to connect").Select(x => x.ElementId).ToList();
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException e)
                {
                    LogManager.Logger.Error(e, e.Message);
                    return Result.Cancelled;
                }
            }

            // Get default angle
            if (angle == 0)
                angle = double.Parse(WorksApplication.SettingsViewModel.GlobalSettings.DefaultOffsetAngleData.BendAngleString);

            // The default angle is loaded only while the stored angle is 0, that is on the first
            // run or after an approved 0. Once the user approves, say, 30, later runs start from
            // 30 instead of the setting. The true fills the first mode flag, the slot that the
            // draw commands fill with drawByAngle.
            RoutingOptionsWindow sp = new RoutingOptionsWindow(RoutingCommand.ConnectOffset, _document, uidoc, direction, true, false, false, false, distance, 0, angle, length, elevation, "");
            sp.ShowDialog();

            if (sp.approved == true)
            {
                distance = sp.Rise;
                angle = sp.Angle;
                length = sp.Length;
                elevation = sp.Elevation;
                direction = sp.Direction;
            }
            else
            {
                commandData.Application.ActiveUIDocument.UpdateAllOpenViews();
                return Result.Cancelled;
            }

            // Everything from the helper chain through ConnectOffset sits inside this try, so any
            // exception becomes a message box and Failed rather than propagating to Revit.
            try
            {
                List<Element> elemList = ConduitSelectionHelper.GetElementList(this._document, selectedIds);

                List<List<Element>> conduitSets = ConduitSelectionHelper.GetConduitSets(elemList);
                List<Dictionary<Element, Connector>> endPoints = ConduitSelectionHelper.GetEndPointLists(conduitSets);

                List<Dictionary<Element, Connector>> bestPair = ConduitRoutingHelper.CompareConnectorSetsAndReturnClosest(endPoints);

                ConduitRoutingHelper.GetConnectorsFromPointSet(bestPair, out Dictionary<Element, Element> conduitData, out Dictionary<Connector, Connector> placedConnectors);

                // Unlike the kick path, the approved angle is passed on here; distance, length,
                // elevation and direction only seed the dialog.
                ConduitRoutingHelper.ConnectOffset(conduitData, angle, _document);

                return Result.Succeeded;
            }
            catch (Exception e)
            {
                // The text includes e.ToString(), so the user sees the exception type, message and
                // stack trace.
                MessageBox.Show(
                    "There was an unexpected error in the connect offsets command.\n\n" + e.ToString(),
                    MessageBoxTitle);
                return Result.Failed;
            }
        }
    }
}
