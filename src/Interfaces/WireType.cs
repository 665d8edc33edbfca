namespace Calrerel.Stratus.Works.Revit.Interfaces
{
    /// <summary>
    /// Role of a wire group in a feeder. Wire is not the default value, so a wire-type field that
    /// fails to parse does not read as Wire.
    /// </summary>
    public enum WireType
    {
        Wire = 1,
        Phase,
        Neutral,
        Ground
    }
}
