using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    /// <summary>
    /// Finds family types (FamilySymbols) in a document by family and type name. A missing type
    /// gives null, or false from DoesFamilyTypeExist.
    /// </summary>
    public static class FamilyHelper
    {
        /// <summary>
        /// The first type of the named family, or null when no such family is loaded.
        /// </summary>
        public static Element GetDefaultFamilyType(Document document, string familyName)
        {
            return GetFamilySymbols(document).FirstOrDefault(x => x.FamilyName == familyName);
        }

        /// <summary>
        /// The type of that family and name in the category, or null when there is none.
        /// </summary>
        public static Element GetFamilyType(Document document, BuiltInCategory category, string familyName, string typeName)
        {
            return new FilteredElementCollector(document)
                .OfClass(typeof(FamilySymbol))
                .OfCategory(category)
                .Cast<FamilySymbol>()
                .FirstOrDefault(x => x.FamilyName == familyName && x.Name == typeName);
        }

        public static bool DoesFamilyTypeExist(Document document, BuiltInCategory category, string familyName, string typeName)
        {
            return GetFamilyType(document, category, familyName, typeName) != null;
        }

        /// <summary>
        /// Activates the named type so it can be placed and returns it; null when there is none.
        /// </summary>
        public static FamilySymbol Activate(Document document, string familyName, string typeName)
        {
            FamilySymbol familySymbol = GetFamilySymbols(document).FirstOrDefault(x => x.FamilyName == familyName && x.Name == typeName);
            if (familySymbol != null && !familySymbol.IsActive)
            {
                familySymbol.Activate();
            }

            return familySymbol;
        }

        private static IEnumerable<FamilySymbol> GetFamilySymbols(Document document)
        {
            return new FilteredElementCollector(document).OfClass(typeof(FamilySymbol)).Cast<FamilySymbol>();
        }
    }
}
