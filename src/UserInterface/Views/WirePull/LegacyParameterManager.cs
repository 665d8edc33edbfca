/*
 * Moves wire pull data from the older shared parameters, named with a (GTP) suffix, to the current
 * parameters defined by WirePullDefinition. HasLegacyParameters tells whether any old parameter is
 * still present. UpdateParameterValues creates the new parameters and copies each old value across
 * on every conduit, fitting, conduit run and electrical equipment element. It then removes the old
 * parameter bindings from the document.
 */
using Autodesk.Revit.DB;
using Calrerel.Common.UI;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Data;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Logging;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.ParameterDefinitions;
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views.WirePull
{
    class LegacyParameterManager
    {
        private Document _document;
        /// <summary>
        /// The keys name the matching WirePullDefinition members. The values are the legacy
        /// parameter names that are searched for and unbound.
        /// </summary>
        private Dictionary<string, string> _legacyParameterNameMap;

        public LegacyParameterManager(Document document)
        {
            _document = document;

            _legacyParameterNameMap = new Dictionary<string, string>
            {
                { "TensionStartParameterName", "Tension Start (GTP)" },
                { "TensionEndParameterName", "Tension End (GTP)" },
                { "TensionResultParameterName", "Tension Result (GTP)" },
                { "SidewallPressureParameterName", "Sidewall Pressure (GTP)" },
                { "SidewallPressureResultParameterName", "Sidewall Pressure Result (GTP)" },
                { "WireParameterName", "Wire (GTP)" },
                { "WirePullStartParameterName", "Wire Pull Start (GTP)" },
                { "TotalBendParameterName", "Total Bend (GTP)" },
                { "TotalBendResultParameterName", "Total Bend Result (GTP)" },
                { "ConduitCoefficientOfFrictionParameterName", "Coefficient of Friction (GTP)" },
                { "MasterConduitParameterName", "Master Conduit (GTP)" },
                { "IsPullPointParameterName", "Is Pull Point (GTP)" }
            };
        }

        internal bool HasLegacyParameters()
        {
            // Returns true at the first legacy name that any element carries. A fresh collector is
            // built for each name because WherePasses narrows the collector it is called on.
            foreach (string parameterName in _legacyParameterNameMap.Values)
            {
                FilteredElementCollector projectParameterCollector = new FilteredElementCollector(_document);
                // Matches elements that have a shared parameter of this name, whatever its value.
                SharedParameterApplicableRule parameterRule = new SharedParameterApplicableRule(parameterName);
                ElementParameterFilter paramFilter = new ElementParameterFilter(parameterRule);
                if (projectParameterCollector.WherePasses(paramFilter).Any())
                {
                    return true;
                }
            }
            return false;
        }

        private List<Element> GetElementsWithLegacyParameters()
        {
            // The progress dialog in UpdateParameterValues counts this list's length.
            List<Element> conduitList = new List<Element>();
            conduitList.AddRange(ConduitHelper.GetAllConduitForDocument(_document));
            conduitList.AddRange(ConduitHelper.GetAllConduitFittingsForDocument(_document));
            conduitList.AddRange(ConduitHelper.GetAllConduitRunsForDocument(_document));
            conduitList.AddRange(ConduitHelper.GetAllElectricalEquipmentForDocument(_document));

            return conduitList;
        }

        internal void UpdateParameterValues()
        {
            // The new parameters must exist before copying starts; otherwise the lookups for them
            // in ReplaceParameterValue find nothing and every value is skipped.
            WirePullDefinition.CreateConduitPullProjectParametersAndFilters(_document);

            var elementsToUpdate = GetElementsWithLegacyParameters();
            ProgressDialog progress = new ProgressDialog(ApplicationData.APPNAME + " - Copy Wire Pull Parameter Values", elementsToUpdate.Count);

            try
            {
                progress.Show();
                
                // All twelve mappings are applied to each element, and each pair is copied only if
                // the element has both parameters.
                foreach (var currentElement in elementsToUpdate)
                {
                    ReplaceParameterValue(currentElement, _legacyParameterNameMap["TensionStartParameterName"], WirePullDefinition.TensionStartParameterName);
                    ReplaceParameterValue(currentElement, _legacyParameterNameMap["TensionEndParameterName"], WirePullDefinition.TensionEndParameterName);
                    ReplaceParameterValue(currentElement, _legacyParameterNameMap["TensionResultParameterName"], WirePullDefinition.TensionResultParameterName);
                    ReplaceParameterValue(currentElement, _legacyParameterNameMap["SidewallPressureParameterName"], WirePullDefinition.SidewallPressureParameterName);
                    ReplaceParameterValue(currentElement, _legacyParameterNameMap["SidewallPressureResultParameterName"], WirePullDefinition.SidewallPressureResultParameterName);
                    ReplaceParameterValue(currentElement, _legacyParameterNameMap["WireParameterName"], WirePullDefinition.WireParameterName);
                    ReplaceParameterValue(currentElement, _legacyParameterNameMap["WirePullStartParameterName"], WirePullDefinition.WirePullStartParameterName);
                    ReplaceParameterValue(currentElement, _legacyParameterNameMap["TotalBendParameterName"], WirePullDefinition.TotalBendParameterName);
                    ReplaceParameterValue(currentElement, _legacyParameterNameMap["TotalBendResultParameterName"], WirePullDefinition.TotalBendResultParameterName);
                    ReplaceParameterValue(currentElement, _legacyParameterNameMap["ConduitCoefficientOfFrictionParameterName"], WirePullDefinition.ConduitCoefficientOfFrictionParameterName);
                    ReplaceParameterValue(currentElement, _legacyParameterNameMap["MasterConduitParameterName"], WirePullDefinition.MasterConduitParameterName);
                    ReplaceParameterValue(currentElement, _legacyParameterNameMap["IsPullPointParameterName"], WirePullDefinition.IsPullPointParameterName);
                    progress.Increment();
                }


                // Unbinding runs only after every element is copied, so each old value is read
                // while its parameter is still bound.
                RemoveOldParameterBindings();
            }
            finally
            {
                progress.Close(); // Ensure the progress dialog is always closed
            }

        }

        private void RemoveOldParameterBindings()
        {
            // Definitions are collected first and removed afterwards, so the binding map does not
            // change while its iterator walks it.
            List<Definition> categoryDefitionToRemove = new List<Definition>();
            BindingMap bindingMap = _document.ParameterBindings;

            var it = bindingMap.ForwardIterator();

            while (it.MoveNext())
            {
                var key = it.Key;

                // Matching is by name only, so any binding whose definition has one of the legacy
                // names is removed.
                if (_legacyParameterNameMap.Values.Contains(key.Name))
                {
                    categoryDefitionToRemove.Add(key);
                }
            }

            foreach (var definition in categoryDefitionToRemove)
            {
                bindingMap.Remove(definition);
            }

        }

        private void ReplaceParameterValue(Element element, string oldParameterName, string newParameterName)
        {
            // Both lookups go by name on the element. If either parameter is missing, nothing is
            // written and a debug line records the skip.
            var oldParam = ParameterHelper.LookupParameter(element, oldParameterName);
            var newParam = ParameterHelper.LookupParameter(element, newParameterName);
            if(oldParam != null && newParam != null)
            {
                ParameterHelper.SetParameterValue(newParam, ParameterHelper.GetParameterValue(oldParam));
                // The old value is read a second time here only for the log message.
                LogManager.Logger.DebugFormat("Copied legacy parameter '{0}' value {1} to parameter '{2}' for element {3}.", oldParameterName, ParameterHelper.GetParameterValue(oldParam), newParameterName, element.UniqueId);
            }
            else
            {
                LogManager.Logger.DebugFormat("Could not copy legacy parameter '{0}' value to parameter '{1}' for element {2}.", oldParameterName, newParameterName, element.UniqueId);
            }

        }

    }
}
