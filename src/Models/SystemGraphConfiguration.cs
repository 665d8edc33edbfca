/*
 * Groups the five factories that create connectables for cable tray, conduit, duct, pipe and
 * wire-works conduit elements, all supplied together at construction. The setters are private, so
 * the set stays fixed for whoever holds this object, and the last factory is typed as
 * IWireWorksConnectableFactory rather than IConnectableFactory.
 */
namespace Calrerel.Stratus.Works.Revit.Models
{
    using Calrerel.Stratus.Works.Revit.Interfaces;

    public class SystemGraphConfiguration
    {

        /// <summary>
        /// Arguments are stored as given; nothing here checks them for null.
        /// </summary>
        public SystemGraphConfiguration(IConnectableFactory cableTrayConnectableFactory,
            IConnectableFactory conduitConnectableFactory,
            IConnectableFactory ductConnectableFactory,
            IConnectableFactory pipeConnectableFactory,
            IWireWorksConnectableFactory wireWorksConduitConnectableFactory)
        {
            this.CableTrayConnectableFactory = cableTrayConnectableFactory;
            this.ConduitConnectableFactory = conduitConnectableFactory;
            this.DuctConnectableFactory = ductConnectableFactory;
            this.PipeConnectableFactory = pipeConnectableFactory;
            this.WireWorksConduitConnectableFactory = wireWorksConduitConnectableFactory;
        }

        public IConnectableFactory CableTrayConnectableFactory { get; private set; }
        public IConnectableFactory ConduitConnectableFactory { get; private set; }
        public IConnectableFactory DuctConnectableFactory { get; private set; }
        public IConnectableFactory PipeConnectableFactory { get; private set; }
        public IWireWorksConnectableFactory WireWorksConduitConnectableFactory { get; private set; }
    }
}
