using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Media;

namespace Calrerel.Stratus.Works.Revit.Models
{
    /// <summary>
    /// Combined Conduit Run Data.
    /// </summary>
    public class CombinedConduitRunData : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets the run id.
        /// </summary>
        /// <value>The run id.</value>
        public string RunID { get; set; }

        /// <summary>
        /// Gets or sets the run id background color.
        /// </summary>
        /// <value>The run id background color.</value>
        public Brush RunIDBackgroundColor { get; set; }

        /// <summary>
        /// Gets or sets the sets.
        /// </summary>
        /// <value>The sets.</value>
        public int Sets { get; set; }

        /// <summary>
        /// Gets or sets the feeder sets.
        /// </summary>
        /// <value>The feeder sets.</value>
        public int FeederSets { get; set; }

        /// <summary>
        /// Gets or sets the background color of the feeder sets.
        /// </summary>
        /// <value>The background color of the feeder sets.</value>
        public Brush FeederSetsBackgroundColor { get; set; }

        /// <summary>
        /// Gets or sets the carrier type.
        /// </summary>
        /// <value>The carrier type.</value>
        public string CarrierType { get; set; }

        /// <summary>
        /// Gets or sets the carrier size.
        /// </summary>
        /// <value>The carrier size.</value>
        public string CarrierSize { get; set; }

        /// <summary>
        /// Gets or sets the carrier type string.
        /// </summary>
        /// <value>The carrier type string.</value>
        public string CarrierTypeString { get; set; }

        /// <summary>
        /// Gets or sets the color of the carrier background.
        /// </summary>
        /// <value>The color of the carrier background.</value>
        public Brush CarrierBackgroundColor { get; set; }

        /// <summary>
        /// Gets or sets the wire quantity.
        /// </summary>
        /// <value>The wire quantity.</value>
        public int WireQuantity { get; set; }

        /// <summary>
        /// Gets or sets the type of the  wire.
        /// </summary>
        /// <value>The type of the  wire.</value>
        public string WireType { get; set; }

        /// <summary>
        /// Gets or sets the size of the wire.
        /// </summary>
        /// <value>The size of the wire.</value>
        public string WireSize { get; set; }

        /// <summary>
        /// Gets or sets the wire insulation.
        /// </summary>
        /// <value>The wire insulation.</value>
        public string WireInsulation { get; set; }

        /// <summary>
        /// Gets or sets the color of the wire background.
        /// </summary>
        /// <value>The color of the wire background.</value>
        public Brush WireBackgroundColor { get; set; }

        /// <summary>
        /// Gets or sets the phase wire quantity.
        /// </summary>
        /// <value>The phase wire quantity.</value>
        public int PhaseWireQuantity { get; set; }

        /// <summary>
        /// Gets or sets the type of the phase wire.
        /// </summary>
        /// <value>The type of the phase wire.</value>
        public string PhaseWireType { get; set; }

        /// <summary>
        /// Gets or sets the size of the phase wire.
        /// </summary>
        /// <value>The size of the phase wire.</value>
        public string PhaseWireSize { get; set; }

        /// <summary>
        /// Gets or sets the phase wire insulation.
        /// </summary>
        /// <value>The phase wire insulation.</value>
        public string PhaseWireInsulation { get; set; }

        /// <summary>
        /// Gets or sets the color of the phase wire background.
        /// </summary>
        /// <value>The color of the phase wire background.</value>
        public Brush PhaseWireBackgroundColor { get; set; }

        /// <summary>
        /// Gets or sets the neutral wire quantity.
        /// </summary>
        /// <value>The neutral wire quantity.</value>
        public int NeutralWireQuantity { get; set; }

        /// <summary>
        /// Gets or sets the type of the neutral wire.
        /// </summary>
        /// <value>The type of the neutral wire.</value>
        public string NeutralWireType { get; set; }

        /// <summary>
        /// Gets or sets the size of the neutral wire.
        /// </summary>
        /// <value>The size of the neutral wire.</value>
        public string NeutralWireSize { get; set; }

        /// <summary>
        /// Gets or sets the neutral wire insulation.
        /// </summary>
        /// <value>The neutral wire insulation.</value>
        public string NeutralWireInsulation { get; set; }

        /// <summary>
        /// Gets or sets the color of the neutral wire background.
        /// </summary>
        /// <value>The color of the neutral wire background.</value>
        public Brush NeutralWireBackgroundColor { get; set; }

        /// <summary>
        /// Gets or sets the ground wire quantity.
        /// </summary>
        /// <value>The ground wire quantity.</value>
        public int GroundQuantity { get; set; }

        /// <summary>
        /// Gets or sets the type of the ground wire.
        /// </summary>
        /// <value>The type of the ground wire.</value>
        public string GroundType { get; set; }

        /// <summary>
        /// Gets or sets the size of the ground wire.
        /// </summary>
        /// <value>The size of the ground wire.</value>
        public string GroundSize { get; set; }

        /// <summary>
        /// Gets or sets the ground wire insulation.
        /// </summary>
        /// <value>The ground wire insulation.</value>
        public string GroundInsulation { get; set; }

        /// <summary>
        /// Gets or sets the color of the ground wire background.
        /// </summary>
        /// <value>The color of the ground wire background.</value>
        public Brush GroundBackgroundColor { get; set; }

        /// <summary>
        /// Gets or sets the conduit length.
        /// </summary>
        /// <value>The conduit length.</value>
        public double ConduitLength { get; set; }

        /// <summary>
        /// Gets or sets the color of the conduit length background.
        /// </summary>
        /// <value>The color of the conduit length background.</value>
        public Brush ConduitLengthBackgroundColor { get; set; }

        /// <summary>
        /// Gets or sets the conductor bending list.
        /// </summary> 
        public System.Collections.Generic.List<double> BendAngles { get; set; }

        /// <summary>
        /// Gets or sets the background color of the conductor bending list.
        /// </summary>
        /// <value>The color of the conductor bending list background.</value>
        public Brush BendAnglesBackgroundColor { get; set; }

        /// <summary>
        /// Gets or sets the wire length.
        /// </summary>
        /// <value>The wire length.</value>
        public double WireLength { get; set; }

        /// <summary>
        /// Gets or sets the ground length.
        /// </summary>
        /// <value>The ground length.</value>
        public double GroundLength { get; set; }

        /// <summary>
        /// Gets or sets the circuit length.
        /// </summary>
        /// <value>The circuit length.</value>
        public double CircuitLength { get; set; }

        /// <summary>
        /// Gets or sets the number of junctions.
        /// </summary>
        /// <value>The number of junctions.</value>
        public int NumJunctions { get; set; }

        /// <summary>
        /// Gets or sets the custom parameter 1.
        /// </summary>
        /// <value>The custom parameter 1.</value>
        public string Custom1 { get; set; }

        /// <summary>
        /// Gets or sets the custom parameter 2.
        /// </summary>
        /// <value>The custom parameter 2.</value>
        public string Custom2 { get; set; }

        /// <summary>
        /// Gets or sets the custom parameter 3.
        /// </summary>
        /// <value>The custom parameter 3.</value>
        public string Custom3 { get; set; }

        /// <summary>
        /// Gets or sets the custom parameter 4.
        /// </summary>
        /// <value>The custom parameter 4.</value>
        public string Custom4 { get; set; }

        /// <summary>
        /// Gets or sets the custom parameter 5.
        /// </summary>
        /// <value>The custom parameter 5.</value>
        public string Custom5 { get; set; }

        /// <summary>
        /// Gets or sets the custom parameter 6.
        /// </summary>
        /// <value>The custom parameter 6.</value>
        public string Custom6 { get; set; }

        /// <summary>
        /// Gets or sets the custom parameter 7.
        /// </summary>
        /// <value>The custom parameter 7.</value>
        public string Custom7 { get; set; }

        /// <summary>
        /// Gets or sets the custom parameter 8.
        /// </summary>
        /// <value>The custom parameter 8.</value>
        public string Custom8 { get; set; }

        /// <summary>
        /// Gets or sets the custom parameter 9.
        /// </summary>
        /// <value>The custom parameter 9.</value>
        public string Custom9 { get; set; }

        /// <summary>
        /// Gets or sets the custom parameter background color.
        /// </summary>
        /// <value>The custom parameter background color.</value>
        public Brush CustomBackgroundColor { get; set; }

        /// <summary>
        /// Gets or sets the status.
        /// </summary>
        /// <value>The status.</value>
        public string Status { get; set; }

        /// <summary>
        /// Gets or sets the background color of the status.
        /// </summary>
        /// <value>The background color of the status.</value>
        public Brush StatusBackgroundColor { get; set; }

        /// <summary>
        /// Occurs when a property is changed.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Notifies the container that a property was changed.
        /// </summary>
        /// <param name="propertyName">The name of the property that has changed.</param>
        protected void NotifyPropertyChanged(string propertyName)
        {
            // The event is raised only when there are subscribers, because calling a null delegate
            // would throw. The handler is read twice, so a subscriber removed on another thread
            // between the check and the call could leave it null. This code does not guard against
            // that.
            if (PropertyChanged != null)
            {
                // Each call sends exactly the name it is given. An empty or null name tells WPF
                // bindings that every property may have changed.
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Notifies all the properties that have been changed.
        /// </summary>
        public virtual void NotifyPropertiesChanged()
        {
        }
    }
}
