/*
 * Turns element unique ids or Element objects into a Revit selection and a zoom. The id overload
 * resolves ids against the active document and passes the found elements to the Element overload.
 * That overload replaces the current selection inside a transaction, merges the elements' bounding
 * boxes in the active view into one box, and pads it. It then hands the box to ZoomToBoundingBox,
 * which zooms each open view of a supported type to it.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Constants;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    public static class ZoomHelper
    {
        public static void SelectElements(UIApplication uiapp, List<string> elementUniqueIds,
            bool bSelectElements, bool bZoomToElements)
        {
            // Nothing happens without an active document or with a null or empty id list; blank
            // ids and ids that resolve to no valid element are skipped.
            if (uiapp != null && uiapp.ActiveUIDocument != null && elementUniqueIds != null && elementUniqueIds.Count > 0)
            {
                List<Element> elements = new List<Element>();
                foreach (string uniqueId in elementUniqueIds)
                {
                    if (!string.IsNullOrEmpty(uniqueId))
                    {
                        Element element = uiapp.ActiveUIDocument.Document.GetElement(uniqueId);
                        if (element != null && element.IsValidObject)
                            elements.Add(element);
                    }
                }
                SelectElements(uiapp.ActiveUIDocument, elements, bSelectElements, bZoomToElements);
            }
        }

        public static void SelectElements(UIDocument uiDocument, List<Element> elements,
            bool bSelectElements, bool bZoomToElements)
        {
            if (uiDocument == null || elements == null || elements.Count == 0)
                return;

            // Deleted or otherwise invalid elements are left out of the selection set.
            List<ElementId> validIds = new List<ElementId>();

            foreach (Element element in elements)
            {
                if (element != null && element.IsValidObject)
                    validIds.Add(element.Id);
            }

            if (bSelectElements)
            {
                using (Transaction tx = new Transaction(uiDocument.Document, ApplicationData.APPNAME + " Select Elements"))
                {
                    tx.Start();
                    // Clearing first means an empty validIds list leaves nothing selected instead
                    // of keeping the previous selection.
                    uiDocument.Selection.SetElementIds(new List<ElementId>());
                    if (validIds.Count > 0)
                        uiDocument.Selection.SetElementIds(validIds);
                    tx.Commit();
                }
            }

            if (bZoomToElements)
            {
                BoundingBoxXYZ bbox = null;
                // The union box grows one axis at a time. With a first box from (0,0,0) to (2,2,2)
                // and a second from (-1,1,0) to (3,1,5), the result runs from (-1,0,0) to (3,2,5).
                foreach (Element element in elements)
                {
                    // Elements with no box in the active view are skipped; if the first element
                    // has none, the next non-null box becomes the starting box.
                    if (bbox == null)
                    {
                        bbox = element.get_BoundingBox(uiDocument.ActiveView);
                    }
                    else
                    {
                        BoundingBoxXYZ bbox1 = element.get_BoundingBox(uiDocument.ActiveView);
                        if (bbox1 == null)
                            continue;

                        if (bbox1.Min.X < bbox.Min.X)
                            bbox.Min = new XYZ(bbox1.Min.X, bbox.Min.Y, bbox.Min.Z);
                        if (bbox1.Min.Y < bbox.Min.Y)
                            bbox.Min = new XYZ(bbox.Min.X, bbox1.Min.Y, bbox.Min.Z);
                        if (bbox1.Min.Z < bbox.Min.Z)
                            bbox.Min = new XYZ(bbox.Min.X, bbox.Min.Y, bbox1.Min.Z);

                        if (bbox1.Max.X > bbox.Max.X)
                            bbox.Max = new XYZ(bbox1.Max.X, bbox.Max.Y, bbox.Max.Z);
                        if (bbox1.Max.Y > bbox.Max.Y)
                            bbox.Max = new XYZ(bbox.Max.X, bbox1.Max.Y, bbox.Max.Z);
                        if (bbox1.Max.Z > bbox.Max.Z)
                            bbox.Max = new XYZ(bbox.Max.X, bbox.Max.Y, bbox1.Max.Z);
                    }
                }

                if (bbox != null)
                {
                    // Pads every side by 3.0 internal length units, so the box above becomes
                    // (-4,-3,-3) to (6,5,8) and the elements do not sit flush with the view edges.
                    double offset = 3.0;
                    bbox.Min = new XYZ(bbox.Min.X - offset, bbox.Min.Y - offset, bbox.Min.Z - offset);
                    bbox.Max = new XYZ(bbox.Max.X + offset, bbox.Max.Y + offset, bbox.Max.Z + offset);
                    ZoomHelper.ZoomToBoundingBox(uiDocument, bbox);
                }
            }
        }

        public static void ZoomToBoundingBox(UIDocument uidoc, BoundingBoxXYZ bbox)
        {
            // Only floor, ceiling, engineering and area plans, elevations, sections and 3D views
            // are zoomed, and the active view is refreshed after each zoom.
            foreach (UIView uiview in uidoc.GetOpenUIViews())
            {
                View view = uidoc.Document.GetElement(uiview.ViewId) as View;
                if (view.ViewType == ViewType.FloorPlan ||
                    view.ViewType == ViewType.CeilingPlan ||
                    view.ViewType == ViewType.Elevation ||
                    view.ViewType == ViewType.ThreeD ||
                    view.ViewType == ViewType.Section ||
                    view.ViewType == ViewType.EngineeringPlan ||
                    view.ViewType == ViewType.AreaPlan)
                {
                    uiview.ZoomAndCenterRectangle(bbox.Min, bbox.Max);
                    uidoc.RefreshActiveView();
                }
            }
        }
    }
}
