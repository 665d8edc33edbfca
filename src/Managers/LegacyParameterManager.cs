/*
 * Moves wire pull values from an older set of parameters, named with a '(GTP)' suffix, onto the
 * current ones named in WirePullDefinition, then unbinds the older ones. A dictionary keyed by
 * WirePullDefinition member name gives the older name for each of twelve parameters, and the
 * current name is read from the member itself. HasLegacyParameters tells whether any element still
 * has an older parameter. UpdateParameterValues creates the current parameters and filters, copies
 * values element by element behind a progress dialog, and only then removes the old bindings.
 */
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.ParameterDefinitions;
using Calrerel.Stratus.Works.Revit.Logging;
using Calrerel.Common.UI;
using Calrerel.Stratus.Works.Revit.Constants;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Stratus.Works.Revit.Managers
{
    public class LegacyParameterManager
    {
        private Document _document;
        private ILogger _logger;
        /// <summary>
        /// Keys are nameof the WirePullDefinition fields, so renaming a field changes its key and
        /// the lookups in UpdateParameterValues follow it. Values are the older parameter names,
        /// and RemoveOldParameterBindings matches against them too.
        /// </summary>
        private Dictionary<string, string> _legacyParameterNameMap;

        public LegacyParameterManager(Document document, ILogger logger)
        {
            _document = document;
            _logger = logger;

            _legacyParameterNameMap = new Dictionary<string, string>
            {
                { nameof(WirePullDefinition.TensionStartParameterName), "Tension Start (GTP)" },
                { nameof(WirePullDefinition.TensionEndParameterName), "Tension End (GTP)" },
                { nameof(WirePullDefinition.TensionResultParameterName), "Tension Result (GTP)" },
                { nameof(WirePullDefinition.SidewallPressureParameterName), "Sidewall Pressure (GTP)" },
                { nameof(WirePullDefinition.SidewallPressureResultParameterName), "Sidewall Pressure Result (GTP)" },
                { nameof(WirePullDefinition.WireParameterName), "Wire (GTP)" },
                { nameof(WirePullDefinition.WirePullStartParameterName), "Wire Pull Start (GTP)" },
                { nameof(WirePullDefinition.TotalBendParameterName), "Total Bend (GTP)" },
                { nameof(WirePullDefinition.TotalBendResultParameterName), "Total Bend Result (GTP)" },
                { nameof(WirePullDefinition.ConduitCoefficientOfFrictionParameterName), "Coefficient of Friction (GTP)" },
                { nameof(WirePullDefinition.MasterConduitParameterName), "Master Conduit (GTP)" },
                { nameof(WirePullDefinition.IsPullPointParameterName), "Is Pull Point (GTP)" }
            };
        }

        /// <summary>
        /// Returns true as soon as any element in the document passes a
        /// SharedParameterApplicableRule for any one older name. Returns false when none of the
        /// twelve names matches, checking them in dictionary order.
        /// </summary>
        public bool HasLegacyParameters()
        {
            foreach (string legacyParameterName in _legacyParameterNameMap.Values)
            {
                // A fresh collector per name: WherePasses narrows the collector it is called on,
                // so a shared one would only find later names on elements that carry the first.
                FilteredElementCollector collector = new FilteredElementCollector(_document);
                SharedParameterApplicableRule rule = new SharedParameterApplicableRule(legacyParameterName);
                ElementParameterFilter filter = new ElementParameterFilter(rule);

                if (collector.WherePasses(filter).Any()) return true;
            }

            return false;
        }

        /// <summary>
        /// Collects every conduit, conduit fitting, conduit run and electrical equipment element
        /// from ConduitHelper, without looking at their parameters; ReplaceParameterValue's null
        /// check handles elements that lack either parameter.
        /// </summary>
        List<Element> GetElementsWithLegacyParameters()
        {
            // Get all elements
            List<Element> elements = new List<Element>();

            elements.AddRange(ConduitHelper.GetAllConduitForDocument(_document));
            elements.AddRange(ConduitHelper.GetAllConduitFittingsForDocument(_document));
            elements.AddRange(ConduitHelper.GetAllConduitRunsForDocument(_document));


            elements.AddRange(ConduitHelper.GetAllElectricalEquipmentForDocument(_document));

            return elements;
        }

        /// <summary>
        /// Creates the current parameters first so ReplaceParameterValue can find a target on each
        /// element, copies the values per element, and unbinds the older parameters last because
        /// the copy reads them from the elements; a throw anywhere stops the remaining work.
        /// </summary>
        public void UpdateParameterValues()
        {
            // Create the new project parameters.
            WirePullDefinition.CreateConduitPullProjectParametersAndFilters(_document);

            // The element count becomes the progress dialog's total, with one Increment per
            // element.
            List<Element> wireElements = GetElementsWithLegacyParameters();

            // Show the progress dialog.
            ProgressDialog progressDialog = new ProgressDialog(ApplicationData.APPNAME + " - Copy Wire Pull Parameter Values", wireElements.Count);

            try
            {
                progressDialog.Show();

                // Loop thru all elements with legacy parameters.
                foreach (Element element in wireElements)
                {
                    // Copy values from old parameters to new parameters.
                    ReplaceParameterValue(element, _legacyParameterNameMap[nameof(WirePullDefinition.TensionStartParameterName)], WirePullDefinition.TensionStartParameterName);
                    // These calls follow the dictionary's order. IsSplicedParameterName and
                    // WireMakeupParameterName have no older counterpart and are not copied.
                    ReplaceParameterValue(element, _legacyParameterNameMap[nameof(WirePullDefinition.TensionEndParameterName)], WirePullDefinition.TensionEndParameterName);
                    ReplaceParameterValue(element, _legacyParameterNameMap[nameof(WirePullDefinition.TensionResultParameterName)], WirePullDefinition.TensionResultParameterName);
                    ReplaceParameterValue(element, _legacyParameterNameMap[nameof(WirePullDefinition.SidewallPressureParameterName)], WirePullDefinition.SidewallPressureParameterName);
                    ReplaceParameterValue(element, _legacyParameterNameMap[nameof(WirePullDefinition.SidewallPressureResultParameterName)], WirePullDefinition.SidewallPressureResultParameterName);
                    ReplaceParameterValue(element, _legacyParameterNameMap[nameof(WirePullDefinition.WireParameterName)], WirePullDefinition.WireParameterName);
                    ReplaceParameterValue(element, _legacyParameterNameMap[nameof(WirePullDefinition.WirePullStartParameterName)], WirePullDefinition.WirePullStartParameterName);
                    ReplaceParameterValue(element, _legacyParameterNameMap[nameof(WirePullDefinition.TotalBendParameterName)], WirePullDefinition.TotalBendParameterName);
                    ReplaceParameterValue(element, _legacyParameterNameMap[nameof(WirePullDefinition.TotalBendResultParameterName)], WirePullDefinition.TotalBendResultParameterName);
                    ReplaceParameterValue(element, _legacyParameterNameMap[nameof(WirePullDefinition.ConduitCoefficientOfFrictionParameterName)], WirePullDefinition.ConduitCoefficientOfFrictionParameterName);
                    ReplaceParameterValue(element, _legacyParameterNameMap[nameof(WirePullDefinition.MasterConduitParameterName)], WirePullDefinition.MasterConduitParameterName);
                    ReplaceParameterValue(element, _legacyParameterNameMap[nameof(WirePullDefinition.IsPullPointParameterName)], WirePullDefinition.IsPullPointParameterName);

                    progressDialog.Increment();
                }

                // Removed bindings to legacy parameters so the user won't be asked about them again.
                RemoveOldParameterBindings();
            }
            finally
            {
                // Runs whether or not the loop finished, so the dialog does not stay open after an
                // exception; the exception itself still propagates.
                progressDialog.Close();
            }
        }

        /// <summary>
        /// Removes every parameter binding whose definition name equals one of the twelve older
        /// names; matching is by name alone.
        /// </summary>
        private void RemoveOldParameterBindings()
        {
            // Definitions are gathered first and removed after the loop, so the binding map is not
            // changed while its iterator is walking it.
            List<Definition> definitionsToDelete = new List<Definition>();

            BindingMap bindingMap = _document.ParameterBindings;
            DefinitionBindingMapIterator bindingIterator = bindingMap.ForwardIterator();

            // Put bindings that need to be deleted into a list.
            while (bindingIterator.MoveNext())
            {
                Definition definition = bindingIterator.Key;

                if (_legacyParameterNameMap.Values.Contains(definition.Name))
                {
                    definitionsToDelete.Add(definition);
                }
            }

            // Kill the bindings.
            foreach (Definition definition in definitionsToDelete)
            {
                bool bSuccess = bindingMap.Remove(definition);
            }
        }

        /// <summary>
        /// Copies one value only when the element has both the older and the current parameter, for
        /// example 'Tension Start (GTP)' = 120 copied into 'Tension Start GTP'; otherwise it only
        /// logs a debug line with the element's UniqueId.
        /// </summary>
        private void ReplaceParameterValue(Element element, string oldParameterName, string newParameterName)
        {
            Parameter oldParameter = ParameterHelper.LookupParameter(element, oldParameterName);
            Parameter newParameter = ParameterHelper.LookupParameter(element, newParameterName);

            if (oldParameter != null && newParameter != null)
            {
                ParameterHelper.SetParameterValue(newParameter, ParameterHelper.GetParameterValue(oldParameter));
                // The logged value is the older parameter's value, read again after the copy.
                _logger.DebugFormat("Copied legacy parameter '{0}' value {1} to parameter '{2}' for element {3}.",
                              oldParameterName,
                              ParameterHelper.GetParameterValue(oldParameter),
                              newParameterName,
                              element.UniqueId);
            }
            else
            {
                _logger.DebugFormat("Could not copy legacy parameter '{0}' value to parameter '{1}' for element {2}.",
                              oldParameterName,
                              newParameterName,
                              element.UniqueId);
            }
        }
    }
}
