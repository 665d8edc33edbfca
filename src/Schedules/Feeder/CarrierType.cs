namespace Calrerel.Stratus.Works.Revit.Schedules.Feeder
{
    /// <summary>
    /// Carrier of a feeder, parsed from its carrier size label (ExcelImporter.ParseCarrierInformation).
    /// </summary>
    public enum CarrierType
    {
        Unspecified,
        Conduit,
        Flex,
        CableTray
    }
}
