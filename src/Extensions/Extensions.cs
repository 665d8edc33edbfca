/*
 * Reads a named public property by reflection on the compile-time type T, not the runtime type.
 */
using System.Reflection;

namespace Calrerel.Stratus.Works.Revit.Extensions
{
    public static class Extensions
    {
        public static object GetProperty<T>(this T obj, string name) where T : class
        {
            return typeof(T).GetProperty(name).GetValue(obj);
        }
    }
}
