/*
 * Returns the name of a symbol's family, or an empty string when the family is missing or its name
 * is null.
 */
using Autodesk.Revit.DB;

namespace Calrerel.Stratus.Works.Revit.Extensions
{
    public static class FamilySymbolExtensions
    {
        public static string GetFamilyName(this FamilySymbol familySymbol)
        {
            string familyName = string.Empty;

            if (familySymbol.Family is not null)
            {
                familyName = familySymbol.Family.Name ?? string.Empty;
            }

            return familyName;
        }
    }
}
