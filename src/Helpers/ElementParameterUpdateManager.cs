/*
 * Queues parameter changes per element and applies them in one pass. Callers add values through
 * the singleton Instance with AddUpdateData. ExecuteElementUpdates checks elements out when the
 * document is workshared and skips and reports any element that cannot be checked out. It then
 * sets the remaining values, clears the queue and drops the singleton, so the next Instance call
 * starts fresh. Any exception gives a Failed result instead of propagating.
 */
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Application;
using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    public class ElementParameterUpdateManager
    {
        /// <summary>
        /// Instance creates this lazily and Clear resets it to null. Code still holding the old
        /// reference after Clear keeps a separate, emptied object.
        /// </summary>
        private static ElementParameterUpdateManager _Instance;
        private Dictionary<ElementId, ElementParameterUpdateDefinition> UpdateDictionary = new Dictionary<ElementId, ElementParameterUpdateDefinition>();

        public static ElementParameterUpdateManager Instance
        {
            get
            {
                if (ElementParameterUpdateManager._Instance == null)
                {
                    ElementParameterUpdateManager._Instance = new ElementParameterUpdateManager();
                }
                return ElementParameterUpdateManager._Instance;
            }
        }

        /// <summary>
        /// Returns Succeeded when every queued element was checked out and updated, and
        /// SucceededWithErrors with the skipped elements when some were not. Clear runs only when
        /// no exception occurs, so after a Failed result the pending updates are still queued on
        /// this instance.
        /// </summary>
        public ParameterUpdateResult ExecuteElementUpdates(Document doc, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            var worksharingElementFailures = new List<Element>();
            try
            {
                // Checkout all the elements to be changed
                if (doc.IsWorkshared)
                {
                    workSharingFailuresPreprocessor.CheckoutElements(doc, UpdateDictionary.Keys);
                }

                //  Go through the dictionary of elements and apply their parameter value changes
                foreach (var item in UpdateDictionary)
                {
                    var definition = item.Value;
                    var element = doc.GetElement(definition.ElementID);
                    // This per-element check also runs for documents that are not workshared.
                    // Whatever it returns decides whether the element is updated or listed as a
                    // failure.
                    if (!workSharingFailuresPreprocessor.CheckoutElement(element))
                    {
                        worksharingElementFailures.Add(element);
                        continue;
                    }

                    foreach (var parameterChange in definition.ParameterUpdates)
                    {
                        var parameter = parameterChange.Key;
                        var value = parameterChange.Value;
                        ParameterHelper.SetParameterValueWithRetry(parameter, value);
                    }
                }

                // Clear out list and prepare for a new instance of manager
                this.Clear();
                if (worksharingElementFailures.Count == 0)
                {
                    return new ParameterUpdateResult()
                    {
                        Result = ParameterUpdateResult.UpdateResult.Succeeded,
                        WorksharingElementFailures = worksharingElementFailures
                    };
                }

                return new ParameterUpdateResult()
                {
                    Result = ParameterUpdateResult.UpdateResult.SucceededWithErrors,
                    WorksharingElementFailures = worksharingElementFailures
                };
            }
            catch
            {
                // The failure list here holds only the elements skipped before the exception was
                // thrown.
                return new ParameterUpdateResult() 
                {
                    Result = ParameterUpdateResult.UpdateResult.Failed,
                    WorksharingElementFailures = worksharingElementFailures 
                };
            }
        }

        public class ParameterUpdateResult
        {
            public UpdateResult Result { get; set; }
            public List<Element> WorksharingElementFailures { get; set; }
            public enum UpdateResult
            {
                Succeeded,
                SucceededWithErrors,
                Failed
            }
        }

        /// <summary>
        /// This function is for a parameter whose value is a double; the value is stored as its string form.
        /// </summary>
        /// <param name="element"></param>
        /// <param name="parameter"></param>
        /// <param name="value"></param>
        public void AddUpdateData(Element element, Parameter parameter, double value)
        {
            this.AddUpdateData(element, parameter, value.ToString());
        }

        /// <summary>
        /// This function is for a parameter that does not require any manipulation to its current value
        /// </summary>
        /// <param name="element"></param>
        /// <param name="parameter"></param>
        /// <param name="value"></param>
        public void AddUpdateData(Element element, Parameter parameter, string value)
        {
            // Queuing a parameter that is already pending for this element overwrites its value
            // instead of adding a second change.
            if (UpdateDictionary.ContainsKey(element.Id))
            {
                UpdateDictionary[element.Id].AddParameterValueChangeForElement(parameter, value);
            }
            else
            {
                var definition = new ElementParameterUpdateDefinition(element.Id);
                definition.AddParameterValueChangeForElement(parameter, value);
                this.UpdateDictionary.Add(element.Id, definition);
            }
        }

        public void Clear()
        {
            this.UpdateDictionary.Clear();
            // Also nulls the singleton, so the next Instance access builds a new, empty manager.
            _Instance = null;
        }
        
    }
}
