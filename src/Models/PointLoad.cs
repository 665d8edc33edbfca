namespace Calrerel.Stratus.Works.Revit.Models {
    /// <summary>
    /// Structure to hold load and offset details for Revit point load creation.
    /// </summary>
    public class PointLoad {
        /// <summary>
        /// Plain value holder: all three values are fixed at construction and cannot be changed
        /// from outside the class.
        /// </summary>
        public PointLoad(bool isAbove, double load, double offset) {
            IsAbove = isAbove;
            Load = load;
            Offset = offset;
        }

        public bool IsAbove { get; private set; }
        public double Load { get; private set; }
        public double Offset { get; private set; }
    }
}
