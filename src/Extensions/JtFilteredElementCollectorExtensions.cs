using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Stratus.Works.Revit.Extensions
{
    public static class JtFilteredElementCollectorExtensions
    {
        /// <summary>
        /// Shorthand for repeated code typing and error prone inaccurate System.Type expressions.
        /// </summary>
        public static FilteredElementCollector OfClass<T>( this FilteredElementCollector collector ) where T : Element
        {
            // The filter is applied to the collector itself, which is returned for chaining.
            return collector.OfClass( typeof( T ) );
        }

        /// <summary>
        /// Shorthand for repeated code typing and error prone inaccurate System.Type expressions,
        /// and LINQ OfType cast conversions.  Something of a unification of FilteredElementCollector.OfClass
        /// with LINQ OfType.
        /// </summary>
        public static IEnumerable<T> OfType<T>( this FilteredElementCollector collector ) where T : Element
        {
            // Enumerable.OfType is named explicitly. Written as collector.OfType<T>(), the call
            // would bind back to this extension and recurse.
            return Enumerable.OfType<T>( OfClass<T>( collector ) );
        }
    }
}
