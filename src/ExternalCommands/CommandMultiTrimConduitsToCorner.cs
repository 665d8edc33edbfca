/*
 * Connects a group of conduits to each other at their closest ends. It uses the current selection,
 * or, when nothing is selected, asks the user to pick conduits through ConduitSelectionFilter. The
 * ids pass through a chain of helpers: elements, conduit sets, endpoint connectors, the closest
 * pairs, and finally maps of which elements and connectors to extend, which
 * connectConduitsToEachOther uses to edit the model in one transaction. The two document fields
 * are set at the start of each run.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB.Electrical;

using Autodesk.Revit.UI.Selection;
using Autodesk.Revit.Exceptions;
using Calrerel.Stratus.Works.Revit.Filters;
using Calrerel.Stratus.Works.Revit.Helpers;
using Autodesk.Revit.Creation;
using Calrerel.Stratus.Works.Revit.Application;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    [Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CommandMultiTrimConduitsToCorner : IExternalCommand
    {
        private Autodesk.Revit.DB.Document _document;
        private Autodesk.Revit.Creation.Document _creationDocument;

        public Autodesk.Revit.UI.Result Execute(ExternalCommandData commandData,
                                                      ref string message,
                                                      ElementSet elements)
        {
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed(true)) return Autodesk.Revit.UI.Result.Cancelled;

            _document = commandData.Application.ActiveUIDocument.Document;
            _creationDocument = _document.Create;

            UIDocument uIdoc = commandData.Application.ActiveUIDocument;
            Selection sel = uIdoc.Selection;

            IList<ElementId> elList;
            var selectedElements = uIdoc.Selection.GetElementIds();
            // A pre-selection is passed on as is, without the conduit filter that the pick prompt
            // applies.
            if (selectedElements.Any())
            {
                elList = selectedElements.ToList<ElementId>();
            }
            else
            {
                try
                {
                    elList = sel.PickObjects(ObjectType.Element, new ConduitSelectionFilter(), "Select the conduits to connect").Select(x => x.ElementId).ToList<ElementId>();
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException e)
                {
                    // Pressing Esc while picking ends the command as Cancelled; the cancellation
                    // is logged as an error.
                    LogManager.Logger.Error(e, e.Message);
                    return Autodesk.Revit.UI.Result.Cancelled;
                }
            }

            // Each helper feeds the next: ids to elements, elements to conduit sets, sets to
            // dictionaries of element and endpoint connector.
            List<Dictionary<Element, Connector>> endPointList = ConduitSelectionHelper.GetEndPointLists(
                                            ConduitSelectionHelper.GetConduitSets(
                                            ConduitSelectionHelper.GetElementList(_document, elList)));

            List<Dictionary<Element, Connector>> closestPoints = ConduitRoutingHelper.CompareConnectorSetsAndReturnClosest(endPointList);

            Dictionary<Element, Element> ElToExtendCon_Table;
            Dictionary<Connector, Connector> ConnectorExtendConMap;
            // Two out maps come back, element to element and connector to connector, and both are
            // handed to the connect call.
            ConduitRoutingHelper.GetConnectorsFromPointSet(closestPoints, out ElToExtendCon_Table, out ConnectorExtendConMap);
            // The model is changed only inside this transaction, after all selection and geometry
            // work is done.
            Transaction tx = new Transaction(_document, "Contoso Multi Trim Conduits");
            tx.Start();
            ConduitRoutingHelper.connectConduitsToEachOther(ElToExtendCon_Table,
                                                            ConnectorExtendConMap,
                                                            _creationDocument);
            tx.Commit();

            return Autodesk.Revit.UI.Result.Succeeded;
        }
    }
}
