/*
 * Request codes for dockable pane actions, where None is the zero value.
 */
namespace Calrerel.Stratus.Works.Revit.Enums
{
    public enum DockablePaneRequestId
    {
        None,
        SchematicLoadFeederSchedule,
        SchematicPlaceElement,
        SchematicPropertyChanged,
        SchematicSelectElement,
        SchematicZoomElement,
        PullCalculatorExecute,
        PullCalculatorSelectRun,
        PullCalculatorZoomRun,
        SchematicExportConduitLength,
        MultiTrimConduitsToCorner,
        SpaceParallelConduits,
        /// <summary>
        /// Members from here on have fixed numbers, while the earlier members count from 0 to 11,
        /// so 12 and 13 are unused.
        /// </summary>
        ConnectOffset = 14,
        ConnectKick = 15,
        PlaceVerticalConduit = 16,
        DrawParallelConduits = 17,
        DrawKicks = 18,
        DrawOffsets = 19,
        ExportPanelSchedules = 20
    }
}
