/*
 * Plain holders pairing a Revit element id with named string parameter values, each flagged for
 * whether it may be updated.
 */
using Autodesk.Revit.DB;

using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class ConduitElementData
    {
        public ElementId elementId { get; set; }

        public List<ParameterValue> parameterValues { get; set; }
    }

    public class ParameterValue
    {
        public string Parameter { get; set; }

        public string Value { get; set; }

        public bool Updateable { get; set; }
    }
}
