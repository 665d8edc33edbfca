/*
 * Wraps an array of items of any type in a Data property.
 */
#nullable disable

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class ArrayResult<T>
    {
        public T[] Data { get; set; }
    }
}
