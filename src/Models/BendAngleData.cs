/*
 * Exposes a bend angle as text over a private double; text that fails to parse is ignored, keeping
 * the previous value.
 */
namespace Calrerel.Stratus.Works.Revit.Models
{
    public class BendAngleData
    {
        public string BendAngleString {
            get { return BendAngleDouble.ToString(); }
            set
            {
                if (double.TryParse(value, out double result))
                {
                    BendAngleDouble = result;
                }
            }
        }
        private double BendAngleDouble { get; set; }
    }
}
