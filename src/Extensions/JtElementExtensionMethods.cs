using Autodesk.Revit.DB;

namespace Calrerel.Stratus.Works.Revit.Extensions
{
    public static class JtElementExtensionMethods
    {
        /// <summary>
        /// Return true if this element represents a physical 
        /// object, i.e. not a category, view, constraint, 
        /// rule, etc.
        /// The check is very weak since we have to exclude 
        /// view-specific annotation element categories only 
        /// for backwards compatibility reasons.
        /// </summary>
        public static bool IsPhysicalElement( this Element e )
        {
            // Elements without a category never count as physical.
            if( e.Category == null )
            {
                return false;
            }

            // Exclude view-specific annotation and 
            // all other non-physical elements.

            if( e.ViewSpecific )
            {
                return false;
            }

            // One further category is excluded by its integer id.
            if( -2008107 == e.Category.Id.IntegerValue )
            {
                return false;
            }

            // This also fails to exclude Point Cloud category.

            return e.Category.CategoryType == CategoryType.Model && e.Category.CanAddSubcategory;
        }

        /// <summary>
        /// Only for elements located by a curve. For any other Location, lc is null and reading
        /// Curve throws.
        /// </summary>
        public static Curve GetCurve( this Element e )
        {
            LocationCurve lc = e.Location as LocationCurve;
            return lc.Curve;
        }
    }
}
