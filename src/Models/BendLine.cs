/*
 * Plain data for one bend: its number, measurement text, and numeric distance, rotation and angle.
 */
namespace Calrerel.Stratus.Works.Revit.Models
{
    public class BendLine
    {
        public int BendNumber { get; set; }
        public string Measurement { get; set; }
        public double Distance { get; set; }
        public double Rotation { get; set; }
        public double Angle { get; set; }
    }
}
