/*
 * Plain IWire implementation describing one wire group: database, gauge, ID, insulation, material,
 * quantity, reel tension and type. The parameterless constructor gives empty strings, zero
 * quantity and tension, and the Wire type. The IWire constructor copies every member of another
 * wire. The WireRecord constructor takes the identity fields from a database record but quantity
 * and reel tension from the caller, which is how SourceInformationConnector builds its Wires.
 */
namespace Calrerel.Stratus.Works.Revit.Models
{
    using Calrerel.Stratus.Works.Revit.Interfaces;

    public class SourceInformationConnectorWire : IWire
    {
        public SourceInformationConnectorWire()
        {
            this.Database = string.Empty;
            this.Gauge = string.Empty;
            this.ID = string.Empty;
            this.Insulation = string.Empty;
            this.Material = string.Empty;
            this.Quantity = 0;
            this.ReelTension = 0.0;
            this.WireType = WireType.Wire;
        }

        public SourceInformationConnectorWire(IWire wire)
        {
            this.Database = wire.Database;
            this.Gauge = wire.Gauge;
            this.ID = wire.ID;
            this.Insulation = wire.Insulation;
            this.Material = wire.Material;
            this.Quantity = wire.Quantity;
            this.ReelTension = wire.ReelTension;
            this.WireType = wire.WireType;
        }

        public SourceInformationConnectorWire(WireRecord wire, int quantity, double reelTension)
        {
            this.Database = wire.Database;
            this.Gauge = wire.Gauge;
            this.ID = wire.ID;
            this.Insulation = wire.Insulation;
            this.Material = wire.Material;
            this.Quantity = quantity;
            this.ReelTension = reelTension;
            this.WireType = wire.WireType;
        }

        public string Database { get; set; }
        public string Gauge { get; set; }
        public string ID { get; set; }
        public string Insulation { get; set; }
        public string Material { get; set; }
        public int Quantity { get; set; }
        public double ReelTension { get; set; }
        public WireType WireType { get; set; }
    }
}
