// Stand-in for Autodesk Revit's RevitAPI.dll (FilteredElementCollector and element filters): a plain stand-in written from the add-in's calls, not the real assembly.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class ElementFilter
    {
        /// <summary>
        /// Here a filter can be tested only inside this assembly, whereas Revit's ElementFilter
        /// gives callers PassesFilter for the same check.
        /// </summary>
        internal abstract bool Passes(Element element);
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly BuiltInCategory category;
        public ElementCategoryFilter(BuiltInCategory category) { this.category = category; }
        internal override bool Passes(Element element) => element.Category?.Id.IntegerValue == (int)category;
    }

    public class ElementMulticategoryFilter : ElementFilter
    {
        private readonly HashSet<int> categories;
        public ElementMulticategoryFilter(ICollection<BuiltInCategory> categories) { this.categories = new HashSet<int>(categories.Select(c => (int)c)); }
        internal override bool Passes(Element element) => element.Category != null && categories.Contains(element.Category.Id.IntegerValue);
    }

    public class ElementClassFilter : ElementFilter
    {
        private readonly Type type;
        public ElementClassFilter(Type type) { this.type = type; }
        internal override bool Passes(Element element) => type.IsInstanceOfType(element);
    }

    public class BoundingBoxIntersectsFilter : ElementFilter
    {
        private readonly Outline outline;
        public BoundingBoxIntersectsFilter(Outline outline) { this.outline = outline; }
        public Outline GetBoundingBox() => outline;
        internal override bool Passes(Element element) => outline.Intersects(element.get_BoundingBox(null));
    }

    public abstract class FilterRule
    {
        internal abstract bool Passes(Element element);
    }

    /// <summary>Compares one parameter of the element (by id) with a value.</summary>
    internal class ParameterValueRule : FilterRule
    {
        private readonly ElementId parameterId;
        private readonly Func<Parameter, bool> test;
        internal ParameterValueRule(ElementId parameterId, Func<Parameter, bool> test) { this.parameterId = parameterId; this.test = test; }
        internal override bool Passes(Element element) => element.AllParameters().Where(p => p.Id == parameterId && p.HasValue).Any(test);
    }

    public static class ParameterFilterRuleFactory
    {
        public static FilterRule CreateEqualsRule(ElementId parameter, string value, bool caseSensitive)
            => new ParameterValueRule(parameter, p => string.Equals(p.AsString(), value, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase));
        public static FilterRule CreateEqualsRule(ElementId parameter, int value) => new ParameterValueRule(parameter, p => p.StorageType == StorageType.Integer && p.AsInteger() == value);
    }

    /// <summary>A named view filter: categories and an element filter.</summary>
    public class ParameterFilterElement : Element
    {
        private ParameterFilterElement(Document document, string name) : base(document)
        {
            Name = name;
        }

        public static ParameterFilterElement Create(Document document, string name, ICollection<ElementId> categories, ElementFilter elementFilter)
        {
            if (document.Elements.OfType<ParameterFilterElement>().Any(f => f.IsValidObject && f.Name == name)) throw new ArgumentException("The filter name is in use.", nameof(name));
            // The categories and the element filter are dropped, so the new element records only
            // its name; Revit keeps both for GetCategories and GetElementFilter. The
            // duplicate-name check throws System.ArgumentException, not the Revit exception type.
            return new ParameterFilterElement(document, name);
        }

    }

    public class SharedParameterApplicableRule : FilterRule
    {
        private readonly string parameterName;
        public SharedParameterApplicableRule(string parameterName) { this.parameterName = parameterName; }
        internal override bool Passes(Element element) => element.GetParameters(parameterName).Any(p => p.IsShared);
    }

    public class ElementParameterFilter : ElementFilter
    {
        private readonly FilterRule rule;
        public ElementParameterFilter(FilterRule rule) { this.rule = rule; }
        internal override bool Passes(Element element) => rule.Passes(element);
    }

    /// <summary>Filters the document's element store; each call narrows the same collector.</summary>
    public class FilteredElementCollector : IEnumerable<Element>
    {
        private readonly Document document;
        private readonly ICollection<ElementId> scope;
        private readonly List<Func<Element, bool>> conditions = new List<Func<Element, bool>>();

        public FilteredElementCollector(Document document) { this.document = document; }

        /// <summary>The elements visible in the view: every model element (the stand-in has no view ranges).</summary>
        public FilteredElementCollector(Document document, ElementId viewId) : this(document)
        {
            if (!(document.GetElement(viewId) is View)) throw new ArgumentException("The id is not a view.", nameof(viewId));
            conditions.Add(e => !(e is ElementType) && !(e is View));
        }

        public FilteredElementCollector(Document document, ICollection<ElementId> elementIds) : this(document)
        {
            if (elementIds == null || elementIds.Count == 0) throw new ArgumentException("The id set is empty.", nameof(elementIds));
            scope = elementIds;
        }

        private FilteredElementCollector Where(Func<Element, bool> condition) { conditions.Add(condition); return this; }

        public FilteredElementCollector OfClass(Type type) => Where(type.IsInstanceOfType);
        public FilteredElementCollector OfCategory(BuiltInCategory category) => Where(new ElementCategoryFilter(category).Passes);
        public FilteredElementCollector WherePasses(ElementFilter filter) => Where(filter.Passes);
        public FilteredElementCollector WhereElementIsElementType() => Where(e => e is ElementType);
        public FilteredElementCollector WhereElementIsNotElementType() => Where(e => !(e is ElementType));

        private IEnumerable<Element> Items()
        {
            IEnumerable<Element> source = scope != null ? scope.Select(document.GetElement).Where(e => e != null) : document.Elements;
            // The results are sorted by id in this stub; Revit's collector does not promise any
            // order.
            return source.Where(e => e.IsValidObject && conditions.All(c => c(e))).OrderBy(e => e.Id.IntegerValue).ToList();
        }

        public IList<Element> ToElements() => Items().ToList();
        public ICollection<ElementId> ToElementIds() => Items().Select(e => e.Id).ToList();
        public IEnumerator<Element> GetEnumerator() => Items().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
