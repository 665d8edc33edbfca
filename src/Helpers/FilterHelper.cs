using Autodesk.Revit.DB;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    /// <summary>
    /// Creates and finds view filters (ParameterFilterElement) keyed on one project parameter.
    /// Changes to the document need an open transaction.
    /// </summary>
    public static class FilterHelper
    {
        /// <summary>
        /// Storage of the value the filter rule compares against.
        /// </summary>
        public enum RuleFilterType
        {
            String,
            Integer
        }

        /// <summary>
        /// How the parameter value is compared with the rule value.
        /// </summary>
        public enum RuleFilterComparison
        {
            Equal
        }

        /// <summary>
        /// True when the document already holds a view filter with exactly this name.
        /// </summary>
        public static bool FilterExists(Document document, string sFilterName)
        {
            return new FilteredElementCollector(document)
                .OfClass(typeof(ParameterFilterElement))
                .ToElements()
                .Any(x => x.Name == sFilterName);
        }

        /// <summary>
        /// Makes a view filter over the given categories with one rule on the named project
        /// parameter. The rule compares against sValue or iValue as ruleFilterType says.
        /// The parameter is looked up among the definitions bound to parameterCategory; returns
        /// false when it is not bound there, so no filter is made.
        /// </summary>
        public static bool CreateFilter(Document document,
                                        string sFilterName,
                                        List<ElementId> categoryIds,
                                        string sParameterName,
                                        string sValue,
                                        int iValue,
                                        double dValue,
                                        RuleFilterType ruleFilterType,
                                        RuleFilterComparison ruleFilterComparison,
                                        BuiltInCategory parameterCategory)
        {
            ElementId parameterId = GetProjectParameterId(document, sParameterName, parameterCategory);
            if (parameterId == null) return false;

            FilterRule rule = null;
            switch (ruleFilterComparison)
            {
                case RuleFilterComparison.Equal:
                    switch (ruleFilterType)
                    {
                        case RuleFilterType.String:
                            rule = ParameterFilterRuleFactory.CreateEqualsRule(parameterId, sValue, true);
                            break;
                        case RuleFilterType.Integer:
                            rule = ParameterFilterRuleFactory.CreateEqualsRule(parameterId, iValue);
                            break;
                    }
                    break;
            }

            if (rule == null) return false;

            ParameterFilterElement.Create(document, sFilterName, categoryIds, new ElementParameterFilter(rule));
            return true;
        }

        /// <summary>
        /// Id of the bound project parameter with that name whose binding includes the category;
        /// null when there is none.
        /// </summary>
        private static ElementId GetProjectParameterId(Document document, string sParameterName, BuiltInCategory parameterCategory)
        {
            Category category = document.Settings.Categories.get_Item(parameterCategory);

            var pIter = document.ParameterBindings.ForwardIterator();
            while (pIter.MoveNext())
            {
                var internalDef = pIter.Key as InternalDefinition;
                var binding = pIter.Current as ElementBinding;
                if (internalDef != null && binding != null && internalDef.Name == sParameterName && binding.Categories.Contains(category))
                {
                    return internalDef.Id;
                }
            }

            return null;
        }
    }
}
