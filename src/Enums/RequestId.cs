/*
 * Codes naming requested operations, such as splitting runs, Excel exchange and feeder schedules,
 * with None as the zero value.
 */
namespace Calrerel.Stratus.Works.Revit.Enums
{
    public enum RequestId
    {
        /// <summary>
        /// No member has an explicit number, so inserting one shifts the value of every member
        /// after it.
        /// </summary>
        None,
        DoSomething,
        SingleSplit,
        SplitRun,
        SplitToFitting,
        MultiSplitAligned,
        MultiSplit,
        AlignCouplings,
        DecoupleRun,
        SplitRunMultiple,
        SplitRunMultipleAligned,
        SplitRunMultipleToFitting,
        SplitRunMultipleToFittingAligned,
        DisplaySelection,
        PopulateConduitRuns,
        LocateRun,
        WriteToElements,
        PrintBendFile,
        CheckRows,
        CheckRowsWithBends,
        ExportToExcel,
        AutoNumberDataManager,
        SyncData,
        ImportFromExcel,
        RefreshParameterListener, 
        AttachFeederSchedule,
        DetachFeederSchedule,
        SyncFeederSchedule
    }
}
