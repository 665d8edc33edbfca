using Autodesk.Revit.DB;

namespace Calrerel.Stratus.Works.Revit.Extensions
{
    public static class JtElementIdExtensionMethods
    {
        /// <summary>
        /// Return true if the ElementId is invalid.
        /// </summary>
        public static bool IsInvalid( this ElementId id )
        {
            // ElementId overloads ==, so this compares values, not references.
            return ElementId.InvalidElementId == id;
        }

        /// <summary>
        /// Return true if the ElementId is valid.
        /// </summary>
        public static bool IsValid( this ElementId id )
        {
            return !id.IsInvalid();
        }
    }
}
