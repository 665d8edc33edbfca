/*
 * Runs dock-panel commands inside Revit's API context: a caller stores a RequestId through
 * DockRequest.Make, the paired external event is raised, and Revit later calls Execute, which
 * takes that request and dispatches it to the matching controller. DockRequest keeps the pending
 * id in an int field swapped atomically, plus a copy in the settings view model that Take falls
 * back on when the field is empty. Execute returns early when the license manager reports no
 * license, and otherwise runs one switch case per RequestId. Every case that runs a command logs a
 * start message, calls a controller inside try/catch so failures become error dialogs, then
 * submits a web analytics event; the split cases also clear ConduitInfo.isEnabled while their
 * command runs.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Controllers;
using Calrerel.Stratus.Works.Revit.Managers;
using Calrerel.Stratus.Works.Revit.Services;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.Application;
using static Calrerel.Stratus.Works.Revit.Helpers.Utilities;
using Calrerel.Stratus.Works.Revit.Logging;


namespace Calrerel.Stratus.Works.Revit.EventHandlers
{
    /// <summary>
    /// The request to run is not passed in by Revit but read from the DockRequest holder, so it has
    /// to be stored through Make (or already sit in the settings value) before the event is raised;
    /// otherwise Execute finds None and returns without doing anything.
    /// </summary>
    public class RequestHandler : IExternalEventHandler
    {
        #region Public Methods

        /// <summary>
        /// Static, so one collection is shared by every handler instance and by any other code that
        /// reads it; nothing in Execute reads or changes it.
        /// </summary>
        internal static ObservableCollection<Information> ColInformation = new ObservableCollection<Information>();
        /// <summary>
        /// Shared static object; Execute only touches its isEnabled flag, setting it false while a
        /// split command runs and back to true afterwards.
        /// </summary>
        internal static ConduitInfo ConduitInfo { get; set; } = new ConduitInfo();
        /// <summary>
        /// Static value shared by all handler instances; Execute neither reads nor assigns it.
        /// </summary>
        internal static long RunId;

        /// <summary>
        /// Return the name of the external event handler
        /// </summary>
        /// <returns></returns>
        public string GetName()
        {
            // Fixed label handed back to Revit for this handler; it stays the same whichever
            // request is being processed.
            return "Conduit Studio Request Handler";
        }

        /// Execute the external event. This method is invoked if and only if the external event is raised by a call of ExternalEvent.Raise, 
        /// and external event is idle.
        /// All external event handlers should make sure Revit document is left in a valid state when the external event handler 
        /// returns. Revit API is so designed that the document is not really modified until the Execute() method is finished. 
        /// This means all Revit functions are applied to a copy of the original document which represent the current state of Revit. 
        /// After Execute() is finished, Revit will lock the document and compare the modified version with the original and commit 
        /// the changes (or rollback when the external event handler throws any exception, or a Revit API exception on which Revit 
        /// does not allow further changes to the document, for example, the firing of Element.ElementDeleted event). When the Document
        /// is locked, all functions related to Document modification become invalid, otherwise Revit will throw an exceptioin when 
        /// the external event handler returns.
        /// <param>
        /// uiapp provides access to the context in which the external event handler is executed.
        /// - You could use this object obtaining access to the Revit application, UIDocument as well as the access to the underlying 
        /// Document object.
        /// - DO NOT write it after the external event handler returns. (Don't save it in global variables either)
        /// </param>
        public void Execute(UIApplication uiapp)
        {
            // Creates the holder on the first run so that the Request property returns this stored
            // instance from then on instead of a new empty one each time.
            if (m_request == null) m_request = new DockRequest();
            var uidoc = uiapp.ActiveUIDocument;
            var doc = uidoc.Document;

            // The license check comes before Take, so when unlicensed the pending request is left
            // in the holder's field untouched and is picked up by the next Execute that passes the
            // check.
            if (!WorksApplication.LicenseManager.ApplicationIsLicensed)
                return;

            // Take consumes the pending request; if the field held none it returns the value saved
            // in settings. Example: after Make(SplitRun) and a raise, Take returns SplitRun and
            // resets the field to None. The switch has no default branch, so a value with no
            // matching case falls through and Execute simply returns.
            switch (Request.Take())
            {
                // Returning here also skips logging and analytics; Revit finishes the event with
                // no work done.
                case RequestId.None:
                    {
                        // no request at this time -> we can delay a little
                        return;
                    }
                // Each split-type case has the same shape: clear ConduitInfo.isEnabled, call
                // FocusActiveView, run the ConduitSplitController command, show any exception
                // message in an error dialog, restore the flag in finally, then submit analytics.
                case RequestId.SingleSplit:
                    {
                        LogManager.Logger.Info("Single Split Dock Command Started.");
                        try
                        {
                            // Cleared before FocusActiveView and the command so the flag is
                            // already false for their whole duration; the finally block below sets
                            // it back.
                            ConduitInfo.isEnabled = false;
                            FocusActiveView(uiapp, uidoc);
                            ConduitSplitController.SingleSplitCommand(uiapp);
                            
                        }
                        catch (Exception e)
                        {
                            // Exceptions are shown by message only and not rethrown, so Execute
                            // returns normally to Revit and control moves on to the analytics call
                            // below.
                            TaskDialog.Show("Error", e.Message);
                        }
                        finally
                        {
                            // Being in finally, this runs whether the command finished or threw;
                            // without it a single failure would leave the flag false after the
                            // command ended.
                            ConduitInfo.isEnabled = true;
                        }

                        // Placed after the try block, so the analytics event is sent on success
                        // and on a caught failure alike, while an exception thrown by this call
                        // itself is not caught here.
                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands", "Single Split");

                        break;
                    }

                // Same pattern as SingleSplit, with SplitRunCommand as the controller call and its
                // own log text and analytics label.
                case RequestId.SplitRun:
                    {
                        LogManager.Logger.Info("Split Run Dock Command Started.");
                        try
                        {
                            ConduitInfo.isEnabled = false;
                            FocusActiveView(uiapp, uidoc);
                            ConduitSplitController.SplitRunCommand(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        finally
                        {
                            ConduitInfo.isEnabled = true;
                        }

                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands",
                            "Split Run");

                        break;
                    }

                // Same pattern again; only the controller method, the log message and the
                // analytics label change from case to case.
                case RequestId.SplitToFitting:
                    {
                        LogManager.Logger.Info("Split To Fitting Dock Command Started.");
                        try
                        {
                            ConduitInfo.isEnabled = false;
                            FocusActiveView(uiapp, uidoc);
                            ConduitSplitController.SplitToFittingCommand(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        finally
                        {
                            ConduitInfo.isEnabled = true;
                        }

                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands",
                            "Split To Fitting");

                        break;
                    }

                // MultiSplit sits after MultiSplitAligned in the enum but before it here; order in
                // the switch has no effect because each case matches by value.
                case RequestId.MultiSplit:
                    {
                        LogManager.Logger.Info("Multi Split Dock Command Started.");
                        try
                        {
                            ConduitInfo.isEnabled = false;
                            FocusActiveView(uiapp, uidoc);
                            ConduitSplitController.MultiSplitCommand(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        finally
                        {
                            ConduitInfo.isEnabled = true;
                        }

                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands",
                            "Split Multiple");

                        break;
                    }

                case RequestId.MultiSplitAligned:
                    {
                        LogManager.Logger.Info("Multi Split Aligned Dock Command Started.");
                        try
                        {
                            ConduitInfo.isEnabled = false;
                            FocusActiveView(uiapp, uidoc);
                            ConduitSplitController.MultiSplitAlignedCommand(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        finally
                        {
                            ConduitInfo.isEnabled = true;
                        }

                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands",
                            "Split Multiple Aligned");

                        break;
                    }

                // Same guarded pattern, with the finally block restoring the flag before the
                // analytics call just as in the other split cases.
                case RequestId.AlignCouplings:
                    {
                        LogManager.Logger.Info("Align Couplings Dock Command Started.");
                        try
                        {
                            ConduitInfo.isEnabled = false;
                            FocusActiveView(uiapp, uidoc);
                            ConduitSplitController.AlignCouplingsCommand(uiapp);
                            
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        finally
                        {
                            ConduitInfo.isEnabled = true;
                            
                        }
                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands",
                            "Align Couplings");
                        break;
                    }

                // Decouple follows the same sequence of disabling the flag, focusing the view and
                // calling the controller, even though it is not a split.
                case RequestId.DecoupleRun:
                    {
                        LogManager.Logger.Info("Decouple Run Dock Command Started.");
                        try
                        {
                            ConduitInfo.isEnabled = false;
                            FocusActiveView(uiapp, uidoc);
                            ConduitSplitController.DecoupleRunCommand(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        finally
                        {
                            ConduitInfo.isEnabled = true;
                        }
                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands",
                            "Decouple Run");
                        break;
                    }
                // This case and the three after it are the last to clear ConduitInfo.isEnabled and
                // call FocusActiveView; each maps to its own SplitRunMultiple controller method.
                case RequestId.SplitRunMultiple:
                    {
                        LogManager.Logger.Info("Split Run Multiple Dock Command Started.");
                        try
                        {
                            ConduitInfo.isEnabled = false;
                            FocusActiveView(uiapp, uidoc);
                            ConduitSplitController.SplitRunMultipleCommand(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        finally
                        {
                            ConduitInfo.isEnabled = true;
                        }
                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands",
                            "Split Run Multiple");
                        break;
                    }
                case RequestId.SplitRunMultipleAligned:
                    {
                        LogManager.Logger.Info("Split Run Multiple Aligned Dock Command Started.");
                        try
                        {
                            ConduitInfo.isEnabled = false;
                            FocusActiveView(uiapp, uidoc);
                            ConduitSplitController.SplitRunMultipleAlignedCommand(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        finally
                        {
                            ConduitInfo.isEnabled = true;
                        }
                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands",
                            "Split Run Multiple Aligned");
                        break;
                    }
                case RequestId.SplitRunMultipleToFitting:
                    {
                        LogManager.Logger.Info("Split Run Multiple To Fitting Dock Command Started.");
                        try
                        {
                            ConduitInfo.isEnabled = false;
                            FocusActiveView(uiapp, uidoc);
                            ConduitSplitController.SplitRunMultipleToFittingCommand(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        finally
                        {
                            ConduitInfo.isEnabled = true;
                        }
                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands",
                            "Split Run Multiple To Fitting");
                        break;
                    }
                case RequestId.SplitRunMultipleToFittingAligned:
                    {
                        LogManager.Logger.Info("Split Run Multiple To Fitting Aligned Dock Command Started.");
                        try
                        {
                            ConduitInfo.isEnabled = false;
                            FocusActiveView(uiapp, uidoc);
                            ConduitSplitController.SplitRunMultipleToFittingAlignedCommand(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        finally
                        {
                            ConduitInfo.isEnabled = true;
                        }
                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands",
                            "Split Run Multiple To Fitting Aligned");
                        break;
                    }
                // Unlike the split cases, this one neither clears ConduitInfo.isEnabled nor calls
                // FocusActiveView and has no finally block; the same holds for every case below
                // it.
                case RequestId.DisplaySelection:
                    {
                        LogManager.Logger.Info("Display Selection Dock Command Started.");
                        try
                        {
                            ConduitSplitController.DisplaySelectionCommand(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        // The analytics label is free text passed to the analytics call and does
                        // not have to match the enum member name.
                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands", "Display Selection Lengths");
                        break;
                    }
                // This and the following cases up to SyncFeederSchedule call
                // ConduitRunDataController, apart from AutoNumberDataManager, which calls
                // AutoNumberController.
                case RequestId.PopulateConduitRuns:
                    {
                        LogManager.Logger.Info("Populate Conduit Runs Dock Command Started.");
                        try
                        {
                            ConduitRunDataController.PopulateConduitRuns(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands", "Refresh Conduit Runs");
                        break;
                    }
                // The log text names located elements while the analytics label names conduit
                // runs; both are plain strings with no link to the enum value.
                case RequestId.LocateRun:
                    {

                        LogManager.Logger.Info("Locate Elements Dock Command Started.");
                        try
                        {
                            ConduitRunDataController.LocateElements(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands", "Locate Conduit Runs");
                        break;
                    }
                // Same try/catch shape as the other data cases: a failure from the controller
                // becomes an error dialog and the analytics event is still sent.
                case RequestId.WriteToElements:
                    {
                        LogManager.Logger.Info("Write To Elements Dock Command Started.");
                        try
                        {
                            ConduitRunDataController.WriteToElementsFromDock(uiapp);
                        }
                        catch (Exception e)
                        {


                            TaskDialog.Show("Error", e.Message);
                        }
                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands", "Edit Conduit Run Table Data");
                        break;
                    }
                case RequestId.PrintBendFile:
                    {
                        LogManager.Logger.Info("Print Bend File Dock Command Started.");
                        try
                        {
                            ConduitRunDataController.PrintBendFile(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands", "Generate Bend File");
                        break;
                    }
                case RequestId.CheckRows:
                    {
                        LogManager.Logger.Info("Check Rows Dock Command Started.");
                        try
                        {
                            ConduitRunDataController.CheckRows(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands", "Check Selected Rows");
                        break;
                    }
                case RequestId.CheckRowsWithBends:
                    {
                        LogManager.Logger.Info("Check Rows With Bends Dock Command Started.");
                        try
                        {
                            ConduitRunDataController.CheckRowsWithBends(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands", "Check Selected Rows With Bends");
                        break;
                    }
                case RequestId.ExportToExcel:
                    {
                        LogManager.Logger.Info("Export To Excel Dock Command Started.");
                        try
                        {
                            ConduitRunDataController.ExportToExcel(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands", "Export Table to CSV");
                        break;
                    }
                case RequestId.ImportFromExcel:
                    {
                        LogManager.Logger.Info("Import From Excel Dock Command Started.");
                        try
                        {
                            ConduitRunDataController.ImportFromExcel(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands", "Export Table to CSV");
                        break;
                    }
                // The only case here that goes to AutoNumberController rather than
                // ConduitRunDataController; error handling and analytics are the same.
                case RequestId.AutoNumberDataManager:
                    {
                        LogManager.Logger.Info("Auto Number Dock Command Started.");
                        try
                        {
                            AutoNumberController.AutoNumberDataManager(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands",
                            "Autonumber Conduit Runs");
                        break;
                    }
                case RequestId.SyncData:
                    {
                        LogManager.Logger.Info("Sync Data Dock Command Started.");
                        try
                        {
                            ConduitRunDataController.SyncData(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands",
                            "Sync Data");
                        break;
                    }
                case RequestId.RefreshParameterListener:
                    {
                        LogManager.Logger.Info("Refresh Listener Dock Command Started.");
                        try
                        {
                            ConduitRunDataController.RefreshListener(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands",
                            "Sync Data");
                        break;
                    }
                // The three feeder schedule cases differ only in the controller method they call,
                // their log text and their analytics label.
                case RequestId.AttachFeederSchedule:
                    {
                        LogManager.Logger.Info("Attach Feeder Schedule Dock Command Started.");
                        try
                        {
                            ConduitRunDataController.AttachFeederSchedule(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands",
                            "Attach Feeder Schedule");
                        break;
                    }
                case RequestId.DetachFeederSchedule:
                    {
                        LogManager.Logger.Info("Detach Feeder Schedule Dock Command Started.");
                        try
                        {
                            ConduitRunDataController.DetachFeederSchedule(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands",
                            "Detach Feeder Schedule");
                        break;
                    }
                case RequestId.SyncFeederSchedule:
                    {
                        LogManager.Logger.Info("Sync Feeder Schedule Dock Command Started.");
                        try
                        {
                            ConduitRunDataController.SyncFeederSchedule(uiapp);
                        }
                        catch (Exception e)
                        {
                            TaskDialog.Show("Error", e.Message);
                        }
                        AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands",
                            "Sync Feeder Schedule");
                        break;
                    }
                // Has a case so the value matches explicitly, but it logs nothing, runs nothing
                // and sends no analytics.
                case RequestId.DoSomething:
                    {


                        break;
                    }
            }


        }

        #endregion



        /// <summary>
        /// Pending-request holder; null until the first Execute creates it, after which the Request
        /// property returns this same instance.
        /// </summary>
        private DockRequest m_request;

        /// <summary>
        /// Static, with a public getter and internal setter; nothing in this class reads it or
        /// changes it from its initial false.
        /// </summary>
        public static bool IsCanceled { get; internal set; } = false;

        /// <summary>
        /// Static wrapper over _isEnabled; it is a separate flag from ConduitInfo.isEnabled, which
        /// is the one Execute toggles, and this class never assigns it.
        /// </summary>
        internal static bool isEnabled
        {
            get => _isEnabled;
            set => _isEnabled = value;
        }
        /// <summary>
        /// Starts true and is shared by every instance because it is static.
        /// </summary>
        private static bool _isEnabled = true;




        /// <summary>
        /// Returns the stored holder, or a new throwaway DockRequest while m_request is still null;
        /// Make on such a throwaway only updates the settings value, because the new holder's own
        /// field is discarded right away.
        /// </summary>
        internal DockRequest Request
        {
            get { return m_request ?? new DockRequest(); }
        }
        /// <summary>
        /// Holds a single pending RequestId, so a second Make before the next Take replaces the
        /// first request rather than queueing it.
        /// </summary>
        public class DockRequest
        {
            /// <summary>
            /// Kept as an int because Interlocked.Exchange works on int rather than on the enum; it
            /// starts as None, meaning nothing is pending.
            /// </summary>
            private int m_request = (int)RequestId.None;

            public RequestId Take()
            {
                // Exchange returns the old value and writes None in one atomic step, so two Take
                // calls can never both get the same request from this field, even when Make runs
                // on another thread.
                var request = (RequestId)Interlocked.Exchange(
                  ref m_request, (int)RequestId.None);

                // With nothing pending in the field, this falls back to the RequestId kept in
                // settings. Take never writes that value, so it is returned again on later calls.
                // Example: Make(CheckRows) then two Execute calls; the first gets CheckRows from
                // the field, the second gets CheckRows from settings.
                if (request == RequestId.None)
                {
                    return WorksApplication.SettingsViewModel.RevitDependentSettings.RequestId;
                }

                return request;
            }

            /// <summary>
            /// Writes the settings copy before the field, so by the time Take can see the new value
            /// in the field the settings fallback already holds the same request.
            /// </summary>
            public void Make(RequestId request)
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.RequestId = request;
                // The previous field value returned by Exchange is ignored, so any request still
                // pending is overwritten.
                Interlocked.Exchange(ref m_request, (int)request);
            }
        }

        /// <summary>
        /// Every member, including None and DoSomething, has its own case in Execute; a new member
        /// needs a matching case there, or Execute will take it and do nothing. DockRequest stores
        /// these values as int and casts them back in Take.
        /// </summary>
        public enum RequestId
        {
            /// <summary>
            /// Marks an empty holder: Take falls back to settings when it reads it from the field,
            /// and Execute returns straight away if Take returns it.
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
}
