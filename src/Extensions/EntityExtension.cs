/*
 * Thin generic wrappers that forward list and dictionary values to Entity.Set, with or without a
 * display unit given as a ForgeTypeId.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.Extensions
{
    public static class EntityExtension
    {
        /// <summary>
        /// T is inferred from the argument, so callers can pass an IList straight through to the
        /// matching generic Entity.Set overload.
        /// </summary>
        public static void SetWrapper<T>(this Entity entity, Field field, IList<T> value)
        {
            entity.Set(field, value);
        }

        public static void SetWrapper<T>(this Entity entity, Field field, IList<T> value, ForgeTypeId displayUnitType)
        {
            entity.Set(field, value, displayUnitType);
        }

        public static void SetWrapper<TKey, TValue>(this Entity entity, Field field, IDictionary<TKey, TValue> value)
        {
            entity.Set(field, value);
        }

        public static void SetWrapper<TKey, TValue>(
            this Entity entity, Field field, IDictionary<TKey, TValue> value, ForgeTypeId displayUnitType)
        {
            entity.Set(field, value, displayUnitType);
        }
    }
}
