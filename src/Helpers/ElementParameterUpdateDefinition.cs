using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    /// <summary>
    /// Collects the pending parameter values for one element. A parameter added twice keeps only
    /// the last value.
    /// </summary>
    public class ElementParameterUpdateDefinition
    {
        private ElementId elementID;
        private Dictionary<Parameter, string> parameterUpdates = new Dictionary<Parameter, string>();

        public ElementParameterUpdateDefinition(ElementId elementId)
        {
            this.elementID = elementId;
        }

        public ElementId ElementID { get { return this.elementID; } }

        /// <summary>
        /// The live dictionary is returned, so callers that change it change the pending updates
        /// directly.
        /// </summary>
        public Dictionary<Parameter, string> ParameterUpdates { get { return this.parameterUpdates; } }

        /// <summary>
        /// This will add a Parameter value to be updated for the current element
        /// </summary>
        /// <param name="p">Which parameter is the value to be changed</param>
        /// <param name="newValue">The new value for the parameter</param>
        public void AddParameterValueChangeForElement(Parameter p, string newValue)
        {
            if (this.parameterUpdates.ContainsKey(p))
            {
                this.parameterUpdates[p] = newValue;
                return;
            }
            this.parameterUpdates.Add(p, newValue);
        }

        /// <summary>
        /// Merges the given updates, and incoming values replace existing ones for the same
        /// parameter.
        /// </summary>
        public void AddRangeParameterValueChangeForElement(Dictionary<Parameter, string> updates)
        {
            foreach (var item in updates)
            {
                if (this.parameterUpdates.ContainsKey(item.Key))
                {
                    this.parameterUpdates[item.Key] = item.Value;
                    continue;
                }

                this.parameterUpdates.Add(item.Key, item.Value);
            }
        }
    }
}
