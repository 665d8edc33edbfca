/*
 * Pairs a profile name with its bends, both held as text.
 */
namespace Calrerel.Stratus.Works.Revit.Models
{
    public class BendProfile
    {
        public string ProfileName { get; set; }
        public string Bends { get; set; }
    }
}
