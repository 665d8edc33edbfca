/*
 * Holds a bend length as text, empty by default.
 */
namespace Calrerel.Stratus.Works.Revit.Models
{
    public class BendLength
    {
        public string Value { get; set; } = string.Empty;
    }
}
