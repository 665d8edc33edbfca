/*
 * Returns the family name and type name of a family instance's symbol. Either method gives an
 * empty string instead of null when the symbol is missing or has no name. The family name comes
 * from FamilySymbolExtensions.GetFamilyName.
 */
using Autodesk.Revit.DB;


namespace Calrerel.Stratus.Works.Revit.Extensions
{
    public static class FamilyInstanceExtensions
    {
        public static string GetFamilyName(this FamilyInstance familyInstance)
        {
            string familyName = string.Empty;

            if (familyInstance.Symbol is not null)
            {
                familyName = familyInstance.Symbol.GetFamilyName();
            }

            return familyName;
        }

        public static string GetFamilyTypeName(this FamilyInstance familyInstance)
        {
            string typeName = string.Empty;

            if (familyInstance.Symbol is not null)
            {
                typeName = familyInstance.Symbol.Name ?? string.Empty;
            }

            return typeName;
        }
    }
}
