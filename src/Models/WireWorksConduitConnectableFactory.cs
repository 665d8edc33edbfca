/*
 * Turns Revit elements into WireWorksConduitConnectable objects and keeps only those that report
 * exactly two connection points. When a junction map is supplied, elements whose ids appear in any
 * document's list are skipped and no other filtering applies. Without the map, the IsPullPoint
 * yes/no parameter and the IsNonElbowFitting test decide which elements to skip, and conduits
 * whose run-id parameters are all blank are skipped too. Settings are read from
 * WorksApplication.SettingsViewModel on every call.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using System.Collections.Generic;
using System.Linq;
using Calrerel.Stratus.Works.Revit.Base;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Interfaces;
using Calrerel.Stratus.Works.Revit.ParameterDefinitions;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class WireWorksConduitConnectableFactory : IWireWorksConnectableFactory
    {
        /// <summary>
        /// Lists of element ids keyed by document. An element is excluded if its id appears in any
        /// list, whichever document that list belongs to.
        /// </summary>
        private readonly Dictionary<Document, List<ElementId>> validJunctionElementIds;

        public WireWorksConduitConnectableFactory(IConduitHelper conduitHelper, Dictionary<Document, List<ElementId>> validJunctionElementIds, bool bIncludeFlexPipe)
        {
            IncludeFlexPipe = bIncludeFlexPipe;
            ConduitHelper = conduitHelper;
            this.validJunctionElementIds = validJunctionElementIds;            
        }

        public bool IncludeFlexPipe { get; set; }

        public IConduitHelper ConduitHelper { get; private set; }
        #region IWireWorksConnectableFactory Members

        public List<ConnectableBase> CreateConnectables(List<Element> elements)
        {
            var connectables = new List<ConnectableBase>();

            foreach (var element in elements)
            {
                // A non-null map switches on junction mode, which skips the pull-point and run-id
                // checks entirely. An empty map excludes nothing, so every element goes on to the
                // connection-point test.
                if (validJunctionElementIds != null)
                {
                    bool isJunctionElement = false;

                    foreach (var kvp in validJunctionElementIds)
                    {
                        if (kvp.Value.Contains(element.Id))
                        {
                            isJunctionElement = true;
                            break;
                        }
                    }

                    if (isJunctionElement) continue;
                }
                else
                {
                    bool isPullPoint = false;

                    // The type's parameter is checked first; the instance's parameter is checked
                    // only if the type does not mark the element as a pull point.
                    var typeId = element.GetTypeId();
                    if (typeId != ElementId.InvalidElementId)
                    {
                        var elementType = element.Document.GetElement(typeId);
                        if (elementType != null)
                        {
                            var p = ParameterHelper.LookupParameter(elementType, WirePullDefinition.IsPullPointParameterName);
                            // The parameter counts only if it is a yes/no parameter that has a
                            // value equal to 1. A missing, unset or differently typed parameter
                            // leaves isPullPoint false.
                            if (p != null && p.Definition.GetDataType() == SpecTypeId.Boolean.YesNo && p.HasValue && p.AsInteger() == 1)
                            {
                                isPullPoint = true;
                            }
                        }
                    }
                    if (!isPullPoint)
                    {
                        var instance = ParameterHelper.LookupParameter(element, WirePullDefinition.IsPullPointParameterName);
                        if (instance != null && instance.Definition.GetDataType() == SpecTypeId.Boolean.YesNo && instance.HasValue && instance.AsInteger() == 1)
                        {
                            isPullPoint = true;
                        }
                    }

                    // Otherwise IsNonElbowFitting decides. It is true for any non-conduit element
                    // whose part type is neither Elbow nor Sleeve, so such elements are skipped as
                    // well.
                    if (!isPullPoint)
                    {
                        isPullPoint = IsNonElbowFitting(element);
                    }

                    // && binds tighter than ||, so an element is skipped if it is a pull point, or
                    // if it is a conduit whose run-id parameters are all blank.
                    if (isPullPoint || element is Conduit && RunIdParametersAreBlank(element))
                    {
                        continue;
                    }
                }

                var connectable = new WireWorksConduitConnectable(element);

                // An element reporting any other number of connection points is dropped without
                // error.
                if (connectable.GetConnectionPoints().Count == 2)
                {
                    connectables.Add(connectable);
                }
            }

            return connectables;
        }

        /// <summary>
        /// Returns false when no run-id parameters are configured (null or an empty list).
        /// Otherwise it returns true only when none of them has a non-blank value on the element.
        /// </summary>
        private bool RunIdParametersAreBlank(Element element)
        {
            if (WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersRunId == null || WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersRunId.Count == 0)
                return false;

            var keysSelectedParameters = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersRunId.Select(x => x.Name);
            // A parameter missing on the element gives null through ?., which counts as blank.
            // Example: with two run-id names, one unset and one holding a value, the method
            // returns false and the conduit is kept.
            return !keysSelectedParameters.Any(x => !string.IsNullOrWhiteSpace(ParameterHelper.LookupParameter(element, x)?.AsValueString()));
        }

        private bool IsNonElbowFitting(Element element)
        {
            // A Conduit always returns false here, so conduits are judged only by the pull-point
            // and run-id checks in CreateConnectables.
            return element is not Conduit && element.GetPartType() != (int)Works.PartType.Elbow && element.GetPartType() != (int)Works.PartType.Sleeve;
        }

        #endregion
    }
}
