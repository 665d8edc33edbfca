using Autodesk.Revit.DB;

namespace Calrerel.Stratus.Works.Revit.Extensions
{
    public static class JtBuiltInCategoryExtensionMethods
    {
        /// <summary>
        /// Return a human-readable description
        /// for this built-in category value.
        /// </summary>
        public static string Description( this BuiltInCategory bic )
        {
            // Remove OST_ prefix.

            string s = bic.ToString().ToLower();
            // Drops the four-character prefix, then the last character. Example: OST_Walls gives
            // "ost_walls", then "walls", then "wall".
            s = s.Substring( 4 );
            s = s.Substring( 0, s.Length - 1 );

            return s;
        }
    }
}
