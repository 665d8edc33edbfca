using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Stratus.Works.Revit.Extensions
{
    /// <summary>
    /// FilteredElementCollector wrappers on Document. A null or invalid view id collects from the
    /// whole document. includeInstances (and, among ids, includeElementTypes) narrow the result;
    /// with both true (the default) the class and category filters alone decide.
    /// </summary>
    public static class DocumentExtensions
    {
        /// <summary>
        /// Elements of the given class, e.g. typeof(Conduit) or typeof(ConduitType).
        /// </summary>
        public static IEnumerable<Element> GetElements(this Document document, Type type, ElementId viewId = null, bool includeInstances = true)
        {
            var collector = CreateCollector(document, viewId);
            if (type != null)
            {
                collector.OfClass(type);
            }
            return Finish(collector, includeInstances, true);
        }

        /// <summary>
        /// Elements of the category, optionally also of the class and passing the filter.
        /// </summary>
        public static IEnumerable<Element> GetElements(this Document document, BuiltInCategory category, Type type, ElementFilter filter = null, ElementId viewId = null, bool includeInstances = true)
        {
            var collector = CreateCollector(document, viewId);
            if (type != null)
            {
                collector.OfClass(type);
            }
            collector.OfCategory(category);
            if (filter != null)
            {
                collector.WherePasses(filter);
            }
            return Finish(collector, includeInstances, true);
        }

        /// <summary>
        /// Elements of the category among elementIds. Null ids search the whole document; an
        /// empty list gives nothing (Revit refuses an empty id set).
        /// </summary>
        public static IEnumerable<Element> GetElements(this Document document, BuiltInCategory category, ICollection<ElementId> elementIds, bool includeInstances = true, bool includeElementTypes = true)
        {
            if (elementIds != null && elementIds.Count == 0)
            {
                return new List<Element>();
            }
            var collector = elementIds == null ? new FilteredElementCollector(document) : new FilteredElementCollector(document, elementIds);
            collector.OfCategory(category);
            return Finish(collector, includeInstances, includeElementTypes);
        }

        /// <summary>
        /// All levels of the document, in no particular order.
        /// </summary>
        public static IEnumerable<Level> GetLevels(this Document document)
        {
            return new FilteredElementCollector(document).OfClass(typeof(Level)).Cast<Level>().ToList();
        }

        private static FilteredElementCollector CreateCollector(Document document, ElementId viewId)
        {
            return viewId == null || viewId == ElementId.InvalidElementId
                ? new FilteredElementCollector(document)
                : new FilteredElementCollector(document, viewId);
        }

        private static IEnumerable<Element> Finish(FilteredElementCollector collector, bool includeInstances, bool includeElementTypes)
        {
            if (!includeInstances && !includeElementTypes)
            {
                return new List<Element>();
            }
            if (!includeElementTypes)
            {
                collector.WhereElementIsNotElementType();
            }
            else if (!includeInstances)
            {
                collector.WhereElementIsElementType();
            }
            return collector.ToElements();
        }
    }
}
