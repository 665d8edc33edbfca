/*
 * Treats two Revit categories as equal when their element ids match, with a null on either side
 * never counting as equal, and hashes each category by its id's integer value.
 */
namespace Calrerel.Stratus.Works.Revit.EventHandlers
{
    using System.Collections.Generic;

    using Autodesk.Revit.DB;

    internal class CategoryComparer : IEqualityComparer<Category>
    {
        public bool Equals(Category x, Category y)
        {
            if (null == x || null == y)
            {
                return false;
            }

            return x.Id.Equals(y.Id);
        }

        public int GetHashCode(Category obj)
        {
            return obj.Id.IntegerValue;
        }
    }
}
