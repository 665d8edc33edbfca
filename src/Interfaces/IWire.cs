namespace Calrerel.Stratus.Works.Revit.Interfaces
{
    /// <summary>
    /// A wire group of one type and size; Quantity is the conductor count.
    /// </summary>
    public interface IWire
    {
        string Database { get; set; }
        string Gauge { get; set; }
        string ID { get; set; }
        string Insulation { get; set; }
        string Material { get; set; }
        int Quantity { get; }
        double ReelTension { get; }
        WireType WireType { get; set; }
    }
}
