/*
 * Node roles, with Normal as the default zero value.
 */
namespace Calrerel.Stratus.Works.Revit.Enums
{
    public enum NodeType
    {
        Normal, 
        Branch, 
        TapBranch, 
        Termination
    }
}
