/*
 * Pairs a data field name with the parameter it maps to.
 */
namespace Calrerel.Stratus.Works.Revit.Models
{
    public class ParameterMapping
    {
        public string Field { get; set; }
        public string Parameter { get; set; }
    }
}
