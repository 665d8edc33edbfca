namespace Calrerel.Stratus.Works
{
    /// <summary>
    /// The fitting part types the conduit tools compare with a fitting's part type as an int,
    /// so each takes Revit's value. Sleeve is the coupling that the conduit split places (Union).
    /// </summary>
    public enum PartType
    {
        Elbow = 5,
        Union = 13,
        Sleeve = Union
    }
}
