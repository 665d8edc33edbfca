namespace Calrerel.Stratus.Works.Revit.Models
{
    /// <summary>
    /// How a connectable meets the next one at a connection. SystemGraphBuilder orders a run by its
    /// unspecified connections and tells only taps apart, so every end-to-end kind the connectables
    /// set is an unspecified connection.
    /// </summary>
    public enum ConnectionType
    {
        Unspecified,
        Standard = Unspecified,
        Normal = Unspecified,
        Terminating = Unspecified,
        Fitting = Unspecified,
        Connected = Unspecified,
        Tap
    }
}
