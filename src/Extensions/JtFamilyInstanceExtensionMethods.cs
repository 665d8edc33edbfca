/*
 * Reads a built-in string parameter from a family instance, with the enum value made from an
 * integer through Enum.ToObject. An empty string is returned when the instance has no such
 * parameter.
 */
using Autodesk.Revit.DB;
using System;

namespace Calrerel.Stratus.Works.Revit.Extensions
{
    public static class JtFamilyInstanceExtensionMethods
    {
        public static string GetColumnLocationMark( this FamilyInstance f )
        {
            Parameter p = f.get_Parameter( (BuiltInParameter)Enum.ToObject( typeof( BuiltInParameter ), -1002563 ) ); // COLUMN_LOCATION_MARK

            return ( null == p ) ? string.Empty : p.AsString();
        }
    }
}
