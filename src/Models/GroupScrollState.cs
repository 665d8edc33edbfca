/*
 * Pairs a group name string with a flag recording whether it's expanded.
 */
namespace Calrerel.Stratus.Works.Revit.Models
{
    class GroupScrollState
    {
        public string Group { get; set; }
        public bool IsExpanded { get; set; }
    }
}
