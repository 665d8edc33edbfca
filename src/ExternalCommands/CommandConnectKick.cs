/*
 * Connects selected conduits with a kick. It takes the current selection, or asks the user to pick
 * conduits, then opens the routing options dialog seeded with values remembered from earlier runs.
 * On approval it passes the selected ids through a chain of selection and routing helpers that
 * ends in ConduitRoutingHelper.ConnectKick. The static fields carry dialog values between runs for
 * as long as the add-in stays loaded. Cancelling either the pick or the dialog returns Cancelled
 * without calling the helpers.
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
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    /// <summary>
    /// Manual transaction mode means Revit opens no transaction for this command, so any change to
    /// the model has to happen inside a transaction that the called code starts itself.
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CommandConnectKick : IExternalCommand
    {
        private Document _document;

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
            // A non-empty pre-selection is used as it is, without the conduit filter that the pick
            // path applies.
            if (previouslySelectedIds.Any())
            {
                //Use Previous Selection If There Is One
                selectedIds = previouslySelectedIds.ToList();
            }
            else
            {
                try
                {
                    // PickObjects throws OperationCanceledException when the user presses Esc, and
                    // the catch below turns that into Cancelled.
                    selectedIds = selection.PickObjects(ObjectType.Element, new ConduitSelectionFilter(), "Select the conduits to connect").Select(x => x.ElementId).ToList();
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException e)
                {
                    LogManager.Logger.Error(e, e.Message);
                    commandData.Application.ActiveUIDocument.UpdateAllOpenViews();
                    return Result.Cancelled;
                }
            }

            // After the direction come four mode flags, then rise, run, angle, length and
            // elevation. Here all flags are false, distance fills the rise slot and run is fixed
            // at 0.
            RoutingOptionsWindow sp = new RoutingOptionsWindow(RoutingCommand.ConnectKick, _document, uidoc, direction, false, false, false, false, distance, 0, angle, length, elevation, "");
            sp.ShowDialog();

            // Only an approved dialog updates the stored values; closing it any other way leaves
            // them untouched and cancels the command.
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

            // Each helper consumes the previous result in turn: elements, conduit sets, end-point
            // connector maps, the closest of those, and finally a conduit-to-conduit map. Only
            // genConduitData reaches ConnectKick; the stored angle, length, elevation and
            // direction only seed the dialog on the next run.
            List<Element> elemList = ConduitSelectionHelper.GetElementList(this._document, selectedIds);

            List<List<Element>> conduitSets = ConduitSelectionHelper.GetConduitSets(elemList);
            List<Dictionary<Element, Connector>> endPoints = ConduitSelectionHelper.GetEndPointLists(conduitSets);

            List<Dictionary<Element, Connector>> bestPair = ConduitRoutingHelper.CompareConnectorSetsAndReturnClosest(endPoints);

            ConduitRoutingHelper.GetConnectorsFromPointSet(bestPair, out Dictionary<Element, Element> genConduitData, out Dictionary<Connector, Connector> placedConnectors);

            ConduitRoutingHelper.ConnectKick(genConduitData);

            return Result.Succeeded;
        }
    }
}
