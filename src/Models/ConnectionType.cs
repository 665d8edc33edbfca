namespace Calrerel.Stratus.Works.Revit.Models
{
    /// <summary>
    /// How a connectable meets the next one at a connection.
    /// </summary>
    public enum ConnectionType
    {
        Unspecified,
        Standard,
        Normal,
        Tap,
        Terminating,
        Fitting,
        Connected
    }
}
