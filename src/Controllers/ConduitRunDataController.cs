/*
 * Keeps the table of conduit runs shown in the Conduit Studio pane and carries out every action on
 * it: building one ConduitRunData row per Revit conduit run, matching rows to the model selection,
 * writing edited values to run members, exchanging values with spreadsheets and an attached feeder
 * schedule, and writing bend sheet text files from the geometry of each run. All state is static
 * and shared: ConduitRuns holds the rows, SelectedRuns the checked run ids, and RunId, Param and
 * ParamValue the pending write for WriteToElements. PopulateConduitRuns(UIApplication) caches
 * _uiApp and _feederSchedule, so it must run before commands called with a null UIApplication can
 * do anything. Row values are reached by reflection: the Nth entry of
 * GlobalSettings.DataParameters lives in property ConduitParamNN, so the list must keep its order
 * between filling and reading rows. Methods that set parameters either open their own transaction
 * or expect the caller to hold one.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Windows.Markup;
using ListView = System.Windows.Controls.ListView;
using MessageBox = System.Windows.Forms.MessageBox;
using TextBox = System.Windows.Controls.TextBox;
using View = Autodesk.Revit.DB.View;
using Autodesk.Revit.DB.Structure;
using System.Windows;
using Application = Autodesk.Revit.ApplicationServices.Application;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Logging;
using Calrerel.Stratus.Works.Revit.UserInterface.Views;
using Calrerel.Stratus.Works.Revit.EventHandlers;
using ConduitSize = Calrerel.Stratus.Works.Revit.Models.ConduitSize;
using ParameterValue = Calrerel.Stratus.Works.Revit.Models.ParameterValue;

namespace Calrerel.Stratus.Works.Revit.Controllers
{
    /// <summary>
    /// Being static, every collection and cached value here outlives a single command and is shared
    /// by all documents, so rows built for one document stay in ConduitRuns until
    /// PopulateConduitRuns clears and refills them.
    /// </summary>
    public static class ConduitRunDataController
    {
        /// <summary>
        /// Per-element parameter rows read by SetConduitRunMemberData, which finds an entry by
        /// comparing elementId with the run's id, so only an entry stored under the run id is used
        /// there.
        /// </summary>
        internal static List<ConduitElementData> ElementData { get; set; } = new List<ConduitElementData>();

        /// <summary>
        /// When true, PopulateConduitRuns(UIApplication) passes the active view id so only conduits
        /// in that view become rows; when false it passes ElementId.InvalidElementId to collect
        /// without a view limit.
        /// </summary>
        internal static bool LimitToCurrentView { get; set; } = true;

        /// <summary>
        /// Integer id of the conduit run WriteToElements writes to; SyncRowFromExcel sets it
        /// together with Param and ParamValue just before each call.
        /// </summary>
        internal static int RunId { get; set; }

        /// <summary>
        /// Integer ids of the runs checked in the pane; LocateElements, CheckIdParameter,
        /// PrintBendFile and SyncData each turn them back into ElementIds and look the runs up in
        /// the document.
        /// </summary>
        internal static List<int> SelectedRuns { get; set; } = new List<int>();

        /// <summary>
        /// Parameter name WriteToElements looks up on each run member; in SyncRowFromExcel it is
        /// the spreadsheet column header being imported.
        /// </summary>
        internal static string Param { get; set; }

        /// <summary>
        /// String value WriteToElements sets on the parameter named by Param.
        /// </summary>
        internal static string ParamValue { get; set; }

        /// <summary>
        /// Filled by SyncData with one conduit id per selected run, the first Conduit found among
        /// that run's members.
        /// </summary>
        internal static List<ElementId> SelectedElements { get; set; }

        /// <summary>
        /// Member ids gathered by LocateElements for the current selection request; rebuilt on
        /// every call so earlier requests do not accumulate.
        /// </summary>
        private static List<ElementId> _locateEleIds { get; set; }

        /// <summary>
        /// Observable so a bound list refreshes as rows are added; rows are keyed by RunId, which
        /// PopulateConduitRun uses to update an existing row instead of adding a duplicate.
        /// </summary>
        internal static ObservableCollection<ConduitRunData> ConduitRuns = new ObservableCollection<ConduitRunData>();

        /// <summary>
        /// One representative conduit per run id from the last population, used to reach each
        /// ConduitRun element.
        /// </summary>
        internal static List<Conduit> Conduits = new List<Conduit>();

        /// <summary>
        /// Conduit type names, one per conduit standard, sorted alphabetically; rebuilt from
        /// scratch by GetBendOffsets.
        /// </summary>
        private static List<string> _currentConduitTypes { get; set; }

        /// <summary>
        /// UIApplication cached by PopulateConduitRuns; the dock commands fall back to it when
        /// called with null and return immediately if it was never set.
        /// </summary>
        private static UIApplication _uiApp { get; set; }

        /// <summary>
        /// Feeder schedule read from the document's extensible storage; null means none is
        /// attached. Attach, detach and both sync directions read or replace it.
        /// </summary>
        private static FeederSchedule _feederSchedule { get; set; }

        /// <summary>
        /// Number of elements WriteToElements skipped because another user owns them;
        /// WriteToElementsFromDock and SyncDataFromExcel reset it before writing and show one
        /// warning afterwards when it is above zero.
        /// </summary>
        private static int _errorCount { get; set; }

        /// <summary>
        /// Sheets gathered during one PrintBendFile call; replaced with a new list at the start of
        /// each call and written out only after every sheet has been checked.
        /// </summary>
        internal static List<BendSheet> BendSheetCollection = new List<BendSheet>();

        /// <summary>
        /// Pseudo-columns whose values are computed from the model rather than read from a
        /// parameter. UpdateFeederRules appends a rule for each, and SyncDataFromModel compares
        /// rule names against these exact strings to pick GetSumOfLength or GetSumOfAngle.
        /// </summary>
        internal static List<string> SystemParameters = new List<string>()
        {
            "Sum of Length",
            "Sum of Angle"
        };

        /// <summary>
        /// Entry point when the pane opens: caches uiapp for later null-argument calls, chooses the
        /// view scope from LimitToCurrentView, rebuilds every row, then loads the attached feeder
        /// schedule.
        /// </summary>
        internal static void PopulateConduitRuns(UIApplication uiapp)
        {
            LogManager.Logger.Info("Populate Conduit Runs Initiated.");
            //Populates the list of conduit runs when the form is opened. Called upon form initialization.
            _uiApp = uiapp;
            Document doc = uiapp.ActiveUIDocument.Document;
            ElementId viewId = ElementId.InvalidElementId;
            if (LimitToCurrentView)
            {
                viewId = doc.ActiveView.Id;
            }
            // Rows are rebuilt before the schedule is read, so a storage failure below still
            // leaves a filled table.
            PopulateConduitRuns(doc, viewId);
            try
            {
                // If reading storage throws, the error is logged and shown, and _feederSchedule
                // keeps whatever value it had before.
                _feederSchedule = FeederScheduleExtensibleStorage.GetFeederSchedule(doc);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error getting feeder schedule");
                TaskDialog.Show("Error", ex.Message);
            }

        }

        /// <summary>
        /// Method for populating the conduit run data collection
        /// </summary>
        /// <param name="doc">The <see cref="Document"/>.</param>
        /// <param name="viewId">The view to limit the collection to.</param>
        internal static void PopulateConduitRuns(Document doc, ElementId viewId = null)
        {
            // A missing view id is treated the same as the unlimited scope the UIApplication
            // overload passes when LimitToCurrentView is false.
            if(viewId == null)
            {
                viewId = ElementId.InvalidElementId;
            }
            // Conduits are grouped by RunId and the first of each group kept, so the list holds
            // one conduit per run. Conduits without a run all share the invalid id, collapse into
            // a single entry here and are dropped by the next query.
            Conduits = Utilities.GetElementsOfType(doc, typeof(Conduit), BuiltInCategory.OST_Conduit, viewId)
                            .GroupBy(x => (x as Conduit).RunId)
                            .Select((key, group) => key.First() as Conduit)
                            .ToList();
            // Each representative conduit is turned into its ConduitRun element; conduits with no
            // run are filtered out, and any id that does not resolve to a ConduitRun yields null,
            // which PopulateConduitRun ignores.
            var conduitRunList = Conduits
                                .Where(x => x != null && x.RunId != ElementId.InvalidElementId)
                                .Select(x => doc.GetElement(x.RunId) as ConduitRun)
                                .ToList();


            

            
            //populate the collection with new conduit runs
            ConduitRuns.Clear();
            // Each run is filled in its own try, so one failing run is only logged and the table
            // simply lacks that row while the rest are still built.
            foreach (var conduitRun in conduitRunList)
            {
                try
                {
                    // The member list is what every row value is read from; PopulateConduitRun
                    // skips any ConduitRun entry in it when reading data parameters.
                    var memberIds = Utilities.GetConduitRunMembers(doc, null, conduitRun, true);
                    PopulateConduitRun(doc, conduitRun, memberIds);
                }
                catch(Exception ex)
                {
                    LogManager.Logger.Error(ex, "Error in PopulateConduitRuns-" + ex.Message + ".");
                }
                
            }
        }

        /// <summary>
        /// Builds or refreshes the row for one run. An existing row (same RunId) is updated in
        /// place so bindings on that object keep working; a new row is appended only after every
        /// field is set. With no member ids every data value becomes empty and the bend count zero,
        /// though the length still comes from the run itself, which is how CheckRows adds runs
        /// missing from the table.
        /// </summary>
        internal static void PopulateConduitRun(Document doc, ConduitRun conduitRun, List<ElementId> memberIds = null)
        {
            if (conduitRun == null) { return; }
            if (memberIds == null)
            {
                memberIds = new List<ElementId>();
            }
            try
            {
                // Matching on the integer id makes repeated calls for the same run refresh one row
                // rather than add another.
                var run = ConduitRuns.FirstOrDefault(x => x.RunId == conduitRun.Id.IntegerValue);
                bool runExists = true;
                if(run == null)
                {
                    runExists = false;
                    run = new ConduitRunData();
                }
                run.RunId = conduitRun.Id.IntegerValue;
                var members = memberIds.Select(x => doc.GetElement(x)).ToList();
                var counter = 0;
                // Each data parameter's position in the settings list decides its property: the
                // third parameter (counter 2) goes into ConduitParam03. The value is the first
                // non-empty one found walking the members in list order; if no member has it, an
                // empty string is written so a stale value is cleared. A position with no matching
                // property on ConduitRunData is silently skipped.
                foreach (var dataParam in WorksApplication.SettingsViewModel.GlobalSettings.DataParameters)
                {
                    var value = string.Empty;
                    foreach (var member in members)
                    {
                        if (!(member is ConduitRun))
                        {
                            // The Updateable flag is stored on the shared DataParameter setting
                            // and overwritten on every member read, so it ends up reflecting the
                            // last member queried; SyncRowFromExcel and UpdateFeederRules later
                            // read this flag.
                            value = Utilities.GetParamValue(member, dataParam.Value, out bool updateable);
                            dataParam.Updateable = updateable;
                            if (!string.IsNullOrEmpty(value)) { break; }
                        }
                    }
                    var propName = "ConduitParam" + (counter + 1).ToString("00");
                    var prop = run.GetType()
                                  .GetProperty(propName);
                    prop?.SetValue(run, value);
                    counter++;
                }
                // Size comes from the first member whose calculated size parameter has a value;
                // when none has one, an existing row keeps its previous size.
                foreach(var member in members)
                {
                    var p = Utilities.GetParam(member, null, BuiltInParameter.RBS_CALCULATED_SIZE);
                    if(p != null && p.HasValue)
                    {
                        run.ConduitSize = p.AsString();
                        break;
                    }
                }
                // The run angle is derived by the utility from the full member id list, not from
                // the member elements fetched above.
                run.Angle = Utilities.GetAngleFromRun(doc, memberIds);
                var bendCount = 0;
                var visibleElbows = new List<ElementId>();
                // Counts elbow fittings only, and visibleElbows stops an id listed twice from
                // counting twice: members [conduit, elbow A, conduit, elbow A, elbow B] give a
                // count of 2.
                foreach (var member in members)
                {
                    if ((member.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting)
                        && Utilities.GetPartType(member) == (int)Works.PartType.Elbow)
                    {
                        if (visibleElbows.Contains(member.Id)) { continue; }
                        visibleElbows.Add(member.Id);
                        bendCount++;
                    }
                }
                run.BendCount = bendCount;
                
                
                // Run length is in Revit's internal feet. Imperial multiplies by 12 and formats
                // inches as a fraction using the Rounding setting (10.5 ft is passed as "126");
                // any other standard value converts feet to millimetres with two decimals, so 10.5
                // ft becomes "3200.4mm".
                if (WorksApplication.SettingsViewModel.GlobalSettings.ProjStandard == "Imperial")
                {
                    run.ConduitRunLength = Utilities.ConvertToFraction((conduitRun.Length * 12).ToString(), WorksApplication.SettingsViewModel.GlobalSettings.Rounding);
                }
                else
                {
                    var metricLength = (Math.Round(conduitRun.Length * 12 * 25.4, 2)).ToString();
                    run.ConduitRunLength = metricLength + "mm";
                }
                // Appending last means a failure earlier in the method never leaves a half-filled
                // new row in the table.
                if (!runExists)
                {
                    ConduitRuns.Add(run);
                }
                
            }
            catch(Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in PopulateConduitRun-" + ex.Message + ".");
            }
        }

        /// <summary>
        /// Method for populating the data editor panel in the Conduit Studio dockable pane when a run is selected.
        /// </summary>
        /// <param name="doc">The <see cref="Document"/>.</param>
        /// <param name="memberIds">The conduit/fitting run ids</param>
        /// <returns></returns>
        internal static List<ConduitElementData> GetConduitElementData (Document doc, List<ElementId> memberIds)
        {
            List<ConduitElementData> conduitElementData = new List<ConduitElementData>();
            try
            {
                foreach (ElementId id in memberIds)
                {
                    Element ele = doc.GetElement(id);
                    
                    ConduitElementData eleData = new ConduitElementData()
                    {
                        elementId = id,
                        parameterValues = new List<ParameterValue>()
                    };
                    foreach (var dataParameter in WorksApplication.SettingsViewModel.GlobalSettings.DataParameters)
                    {
                        // At this stage an entry is added only when the member has the parameter
                        // and it holds a value; the gap-filling pass below covers the rest.
                        Parameter param = Utilities.GetParam(ele, dataParameter.Value, BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);
                        if (param != null && param.HasValue)
                        {
                            var value = string.Empty;
                            value = Utilities.GetParamValue(ele, dataParameter.Value, out bool updateable);
                            eleData.parameterValues.Add(new ParameterValue()
                            {
                                Parameter = dataParameter.Value,
                                Value = value,
                                Updateable = updateable
                            });
                        }
                    }
                    conduitElementData.Add(eleData);
                }
                foreach (var dataParameter in WorksApplication.SettingsViewModel.GlobalSettings.DataParameters)
                {
                    // check data parameters for the key to write out
                    var val = conduitElementData
                            .SelectMany(dat => dat.parameterValues)
                            .FirstOrDefault(param => param.Parameter == dataParameter.Value && !string.IsNullOrEmpty(param.Value))?.Value;

                    // Members that had no entry for this parameter get one carrying the run value,
                    // with Updateable left at its default.
                    foreach (var eleData in conduitElementData.Where(x => !x.parameterValues.Exists(y => y.Parameter == dataParameter.Value)))
                    {
                        eleData.parameterValues.Add(new ParameterValue()
                        {
                            Parameter = dataParameter.Value,
                            Value = val
                        });
                    }
                    // Members whose entry is empty take the run value too. Example: members A
                    // (Panel "P2"), B (no Panel) and C (Panel "") all end up showing "P2".
                    foreach (var eleData in conduitElementData.Where(x => x.parameterValues.Exists(y => y.Parameter == dataParameter.Value && string.IsNullOrEmpty(y.Value))))
                    {
                        eleData.parameterValues.Find(y => y.Parameter == dataParameter.Value).Value = val;
                    }
                }
            }
            catch(Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in GetConduitElementData-" + ex.Message + ".");
            }
            
            return conduitElementData;
        }

        /// <summary>
        /// Sets the data parameters for all elements connected to the conduit run when an entry has been added or edited for a conduit.
        /// </summary>
        /// <param name="doc">The <see cref="Document"/>.</param>
        /// <param name="run">The conduit/fitting run</param>
        /// <param name="memberIds">The conduit/fitting run ids</param>
        internal static void SetConduitRunMemberData(Document doc, ConduitRun run, List<ElementId> memberIds)
        {
            // Iterate through each id in the member list
            try
            {
                foreach (ElementId id in memberIds)
                {

                    Element ele = doc.GetElement(id);

                    foreach (var dataParameter in WorksApplication.SettingsViewModel.GlobalSettings.DataParameters)
                    {
                        ConduitElementData eleData = ElementData.Find(x => x.elementId == run.Id);

                        if (eleData == null) { continue; }
                        // Loop through all element data to get the matching row then write out the value
                        var param = eleData.parameterValues.Find(y => y.Parameter == dataParameter.Value);

                        if (param == null) { continue; }
                        // Setting the parameter for every element connected to the conduit run
                        Parameter parameter = Utilities.GetParam(ele, dataParameter.Value, BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);


                        if (parameter != null && !parameter.IsReadOnly)
                        {
                            parameter.Set(param.Value);
                        }
                    }
                }
            }
            catch(Exception ex) 
            {
                LogManager.Logger.Error(ex, "Error in SetConduitRunMemberData-" + ex.Message + ".");
            }
        }

        /// <summary>
        /// Selects the members of the selected conduit runs in the Revit model and zooms to them
        /// </summary>
        /// <param name="uiapp">The <see cref="UIApplication"/>.</param>
        internal static void LocateElements(UIApplication uiapp)
        {
            if(uiapp == null)
            {
                if(_uiApp == null) { return; }
                else if (_uiApp != null) {  uiapp = _uiApp; }
            }

            // Set the UI and DB docs
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;

            // List of element ids to select
            List<ElementId> selectedIds = new List<ElementId>();
            // Reset on each call so only the runs checked now are selected.
            _locateEleIds = new List<ElementId>();
            foreach(var runId in SelectedRuns)
            {
                var conduitRun = doc.GetElement(new ElementId(runId)) as ConduitRun;
                _locateEleIds.AddRange(Utilities.GetConduitRunMembers(doc, null, conduitRun, true));
            }


            try
            {
                // Cycle through the member ids, add them to the selectedIds list
                foreach (ElementId elementId in _locateEleIds)
                {
                    selectedIds.Add(elementId);
                }


                // The selection change and zoom run inside a transaction named "Change Selection",
                // committed even if the zoom fails.
                using (Transaction t = new Transaction(doc))
                {
                    t.Start("Change Selection");
                    // Call the SetElementIds which will select the elements listed in the selection list
                    uiDoc.Selection.SetElementIds(selectedIds);
                    // The inner try lets a zoom failure, such as no open view matching the active
                    // one so FirstOrDefault returns null, be logged without losing the new
                    // selection.
                    try
                    {
                        // Zoom to the elements in view
                        uiDoc.ShowElements(selectedIds);

                        // Get the active view, zoom to it
                        (uiDoc.GetOpenUIViews()).FirstOrDefault(x => x.ViewId == uiDoc.ActiveView.Id).Zoom(0.5);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Logger.Error(ex, ex.Message);
                    }
                    t.Commit();
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in LocateElements-" + ex.Message + ".");
                // Any failure in gathering or selecting is logged and the full exception text is
                // shown to the user.
                TaskDialog.Show("ERROR", ex.ToString());
            }
        }

        /// <summary>
        /// Checks the appropriate checkboxes from selected items from the Revit 3d view.  Can be extended to check any appropriate items selected
        /// </summary>
        /// <param name="uiapp">The <see cref="UIApplication"/>.</param>
        internal static void CheckRows(UIApplication uiapp)
        {
            if (uiapp == null)
            {
                if (_uiApp == null) { return; }
                else if (_uiApp != null) { uiapp = _uiApp; }
            }

            // Get the UI doc, the DB doc, and the active selections
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            Selection sel = uiDoc.Selection;
            // Clearing first makes the checked rows match exactly the current model selection
            // rather than adding to earlier checks.
            foreach (var c in ConduitRuns)
            {
                c.Selected = false;
            }

            // Loop through the selected items
            foreach (ElementId id in sel.GetElementIds())
            {
                Element ele = doc.GetElement(id);

                // If it's a conduit, we want to check the corresponding conduit run
                if (ele is Conduit)
                {
                    

                    var conduit = ele as Conduit;
                    // A conduit with no run yields the invalid id, so no row matches, the document
                    // lookup finds no ConduitRun and PopulateConduitRun returns without adding a
                    // row.
                    var conduitRunId = conduit.RunId.IntegerValue;

                    // Find the matching row
                    var conduitRun = ConduitRuns.FirstOrDefault(x => x.RunId == conduitRunId);

                    // Check the row is it exists
                    if(conduitRun != null)
                    {
                        conduitRun.Selected = true;
                    }
                    else
                    {
                        var conduitRunDoc = doc.GetElement(new ElementId(conduitRunId)) as ConduitRun;
                        PopulateConduitRun(doc, conduitRunDoc);
                        // The row is looked up again after population because PopulateConduitRun
                        // creates a new object rather than returning it.
                        conduitRun = ConduitRuns.FirstOrDefault(x => x.RunId == conduitRunId);
                        if (conduitRun != null)
                        {
                            conduitRun.Selected = true;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Checks only rows with bends from selected items from the Revit 3d view.
        /// </summary>
        /// <param name="uiapp">The <see cref="UIApplication"/>.</param>
        internal static void CheckRowsWithBends(UIApplication uiapp)
        {
            if (uiapp == null)
            {
                if (_uiApp == null) { return; }
                else if (_uiApp != null) { uiapp = _uiApp; }
            }

            // Get the active selections
            Selection sel = uiapp.ActiveUIDocument.Selection;

            //uncheck all conduits
            foreach(var conduit in ConduitRuns)
            {
                conduit.Selected = false;
            }

            // If the list of checked items has items
            if (sel.GetElementIds().Count > 0)
            {
                // Rows CheckRows adds for runs missing from the table carry a bend count of 0, so
                // they are unchecked again by the loop below.
                CheckRows(uiapp);
                foreach(var conduitRun in ConduitRuns)
                {
                    if (conduitRun.Selected && conduitRun.BendCount == 0)
                    {
                        conduitRun.Selected = false;
                    }
                }
            }
            else
            {
                foreach (var conduitRun in ConduitRuns)
                {
                    if (conduitRun.BendCount > 0)
                    {
                        conduitRun.Selected = true;
                    }
                }
            }

        }

        /// <summary>
        /// Method for attaching an excel feeder schedule to the current model.
        /// </summary>
        /// <param name="uiapp">The <see cref="UIApplication"/></param>
        internal static void AttachFeederSchedule(UIApplication uiapp)
        {
            // UIApp null check

            if (uiapp == null)
            {
                if (_uiApp == null) { return; }
                else if (_uiApp != null) { uiapp = _uiApp; }
            }

            LogManager.Logger.Info("Attach Feeder Schedule Dock Command Started.");


            using (frmFeederScheduleSettings form = new frmFeederScheduleSettings(_feederSchedule))
            {
                form.ShowDialog();

                // _feederSchedule is null if window is closed from x button.
                if (form.FeederSchedule != null) { _feederSchedule = form.FeederSchedule; }
            }
            // With no schedule chosen and none attached, the method stops before touching any Key
            // flag, saving or recording analytics.
            if (_feederSchedule == null) { return; }
            // Rules whose column has no matching data parameter are ignored, and data parameters
            // with no rule keep their previous Key flag.
            foreach (var rule in _feederSchedule.FeederRules)
            {
                var dataParam = WorksApplication.SettingsViewModel.GlobalSettings.DataParameters.FirstOrDefault(x => x.ColumnHeader == rule.DataManagerColumn);
                if (dataParam != null)
                {
                    dataParam.Key = rule.Key;
                }
            }



            try
            {
                // A save failure is only logged; the in-memory schedule and Key flags stay updated
                // and analytics are still sent.
                FeederScheduleExtensibleStorage.SaveFeederSchedule(uiapp.ActiveUIDocument.Document, _feederSchedule);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in AttachFeederSchedule-" + ex.Message + ".");
            }

            // Track analytics
            AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands", "Attach Feeder Schedule");
        }

        /// <summary>
        /// Method for detaching any feeder schedule from the current model.
        /// </summary>
        /// <param name="uiapp">The <see cref="UIApplication"/></param>
        internal static void DetachFeederSchedule(UIApplication uiapp)
        {
            // If no UIApp parameter exists, make sure class _uiapp exists, otherwise uiapp will remain null
            if (uiapp == null)
            {
                if (_uiApp == null) { return; }
                else if (_uiApp != null) { uiapp = _uiApp; }
            }

            LogManager.Logger.Info("Detach Feeder Schedule Dock Command Started.");

            try
            {
                // Update the variable to be null
                _feederSchedule = null;
                // Update the stored settings
                FeederScheduleExtensibleStorage.SaveFeederSchedule(uiapp.ActiveUIDocument.Document, _feederSchedule);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in DetachFeederSchedule-" + ex.Message + ".");
            }

            // Track analytics
            AnalyticsController.SubmitWebAnalytics(ApplicationData.APPNAME, "Dock Commands", "Detach Feeder Schedule");
        }

        /// <summary>
        /// Method for syncing a feeder schedule with scheduled values in a spreadsheet.
        /// </summary>
        /// <param name="uiapp">The <see cref="UIApplication"/></param>
        internal static void SyncFeederSchedule(UIApplication uiapp)
        {
            // Check null UIApp
            if (uiapp == null)
            {
                if (_uiApp == null) { return; }
                else if (_uiApp != null) { uiapp = _uiApp; }
            }

            var doc = uiapp.ActiveUIDocument.Document;

            // If file path is null or empty
            if (_feederSchedule == null || string.IsNullOrEmpty(_feederSchedule.FilePath) || _feederSchedule.HeaderRow == 0 || _feederSchedule.FeederRules == null || _feederSchedule.FeederRules.Count == 0)
            {
                AttachFeederSchedule(uiapp);
            }
            if (_feederSchedule == null) { return; }

            // The group merges the import's transaction into one undo step on success and undoes
            // it otherwise. The spreadsheet file write below is outside the model, so a rollback
            // does not revert it.
            TransactionGroup group = new TransactionGroup(doc, "Sync Feeder Schedule");
            group.Start();
            // feederSync true skips the confirmation dialog and makes SyncRowFromExcel obey each
            // rule's Import flag; HeaderRow is the 1-based row in the loaded table holding the
            // column names.
            bool successfulSync = SyncDataFromExcel(uiapp, _feederSchedule.FilePath, true, _feederSchedule.HeaderRow);
            if (successfulSync)
            {
                // Sync to the spreadsheet back from the data manager
                List<FeederUpdate> updates = SyncDataFromModel(uiapp, _feederSchedule.FilePath, _feederSchedule.HeaderRow);
                // The file is rewritten only when at least one cell changed.
                if (updates.Count > 0)
                {
                    Utilities.UpdateDataTable(_feederSchedule.FilePath, updates);
                }
                
            }
            if (successfulSync)
            {
                group.Assimilate();
            }
            else
            {
                group.RollBack();
            }




        }
        /// <summary>
        /// Method for refreshing parameter listener upon opening the dockable panel
        /// </summary>
        /// <param name="uiapp">The <see cref="UIApplication"/></param>
        internal static void RefreshListener(UIApplication uiapp)
        {
            // Check null UIApp
            if (uiapp == null)
            {
                if (_uiApp == null) { return; }
                else if (_uiApp != null) { uiapp = _uiApp; }
            }

            try
            {
                var doc = uiapp.ActiveUIDocument.Document;
                // Parameter updater should never be null, but just to be sure we run the same function it would originally run if null
                if(WorksApplication.ParameterUpdater == null)
                {
                    WorksApplication.ParameterUpdater = new ParameterUpdater(doc, WorksApplication.SettingsViewModel.RevitDependentSettings.RevitApplication.ActiveAddInId);
                    
                }
                if (WorksApplication.ParameterUpdater == null) { return; }
                // Decide whether or not to attach/detach parameter listener based on current settings
                if (WorksApplication.SettingsViewModel.GlobalSettings.AutoSyncRunData)
                {
                    WorksApplication.ParameterUpdater.RegisterTriggers(doc);
                }
                else
                {
                    WorksApplication.ParameterUpdater.UnregisterTriggers();
                }
            }
            catch(Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in RefreshListener-" + ex.Message + ".");
            }
        }

        /// <summary>
        /// Confirms every checked run has a non-empty value in the first data parameter marked
        /// Identifier. The counter counts the non-identifier parameters before it, which equals
        /// that parameter's position, so the value is read from ConduitParamNN. It returns false at
        /// the first empty value, with fieldName set to that parameter's name, or left empty when
        /// no identifier parameter exists; with no checked runs it returns true.
        /// </summary>
        internal static bool CheckIdParameter(Document doc, out string fieldName)
        {
            fieldName = string.Empty;
            foreach (var rowId in SelectedRuns)
            {
                var run = doc.GetElement(new ElementId(rowId)) as ConduitRun;
                var rowData = ConduitRuns.FirstOrDefault(x => x.RunId == run.Id.IntegerValue);
                var counter = 0;
                var value = string.Empty;
                foreach (var dataParam in WorksApplication.SettingsViewModel.GlobalSettings.DataParameters)
                {
                    if (dataParam.Identifier)
                    {
                        var propName = "ConduitParam" + (counter + 1).ToString("00");
                        PropertyInfo prop = rowData.GetType()
                                      .GetProperties()
                                      .FirstOrDefault(x => x.Name == propName);
                        // A missing property leaves value empty, so this run fails the check.
                        if(prop == null) { break; }
                        value = prop.GetValue(rowData, null).ToString();
                        fieldName = dataParam.Value;
                        break;
                    }
                    else
                    {
                        counter++;
                    }
                }
                if (string.IsNullOrEmpty(value))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Finds the runs joined to this run at its two end elements and reads their identifier
        /// values: previous from endElements[0], next from endElements[1]. Outputs start empty and
        /// stay empty for a missing end, a connected run without a row in the table, or no
        /// identifier parameter; an exception is logged and leaves whatever was set so far.
        /// </summary>
        internal static void GetConnectedConduitIds(Document doc, List<Element> endElements, ConduitRunData row, out string currentId, out string nextId, out string previousId)
        {
            currentId = string.Empty;
            nextId = string.Empty;
            previousId = string.Empty;

            try
            {
                // -1 is the starting value for an end that is not looked up, so its row search
                // finds nothing.
                int previousRunId = -1;
                int nextRunId = -1;
                if (endElements.Count > 0)
                {
                    previousRunId = Utilities.GetConnectedRunId(doc, endElements[0], row.RunId);
                }

                if (endElements.Count > 1)
                {
                    nextRunId = Utilities.GetConnectedRunId(doc, endElements[1], row.RunId);
                }
                var previousRow = ConduitRuns.FirstOrDefault(x => x.RunId == previousRunId);
                var nextRow = ConduitRuns.FirstOrDefault(x => x.RunId == nextRunId);
                var counter = 0;

                foreach (var dataParam in WorksApplication.SettingsViewModel.GlobalSettings.DataParameters)
                {
                    if (dataParam.Identifier)
                    {
                        var propName = "ConduitParam" + (counter + 1).ToString("00");
                        PropertyInfo prop = row.GetType()
                                      .GetProperties()
                                      .FirstOrDefault(x => x.Name == propName);
                        currentId = prop.GetValue(row, null).ToString();
                        if (previousRow != null)
                        {
                            previousId = prop.GetValue(previousRow, null).ToString();
                        }
                        // The previous id is already set by this point, so a run with only one
                        // neighbour still reports it.
                        if (nextRow == null) { break; }
                        nextId = prop.GetValue(nextRow, null).ToString();
                        break;
                    }
                    else
                    {
                        counter++;
                    }
                }

            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in GetConnectedConduitIds-" + ex.Message + ".");
            }
        }

        /// <summary>
        /// Builds the data for one run's bend sheet. It reads the run's members and end elements,
        /// names the file after the run's identifier, and creates the file. It then walks the run
        /// from each end, recording a bend line at every elbow: its distance along the run, its
        /// rotation relative to a reference elbow plane, and its angle. Each end gives one bend
        /// option, the options are ordered, and a profile name is chosen. Any exception is logged
        /// and the run gets no sheet, though a file may already have been created.
        /// </summary>
        private static void GenerateBendSheetData(Document doc, string folderPath, int elementRunId)
        {
            try
            {
                var row = ConduitRuns.FirstOrDefault(x => x.RunId == elementRunId);
                if (row == null) { return; }
                var projInfo = doc.ProjectInformation;
                var newSheet = new BendSheet()
                {
                    BendOptions = new List<BendOption>()
                };
                // Only the label printed on the sheet; any standard other than "Imperial" is
                // labelled millimetres.
                var units = "Inches";
                if (WorksApplication.SettingsViewModel.GlobalSettings.ProjStandard != "Imperial")
                {
                    units = "Millimeters";
                }

                var conduitRun = doc.GetElement(new ElementId(elementRunId)) as ConduitRun;
                var memberElements = Utilities.GetConduitRunMembers(doc, null, conduitRun, true);
                var endElements = Utilities.GetLastElementsInRun(doc, memberElements);

                var assemblyName = GetAssemblyNameFromElementIds(doc, memberElements);
                string currentId = string.Empty, nextId = string.Empty, previousId = string.Empty;
                GetConnectedConduitIds(doc, endElements, row, out currentId, out nextId, out previousId);
                // The identifier value becomes the file name, which is why PrintBendFile rejects
                // runs whose identifier is empty.
                var fileName = folderPath + "\\" + currentId + ".txt";

                if (!string.IsNullOrEmpty(WorksApplication.SettingsViewModel.GlobalSettings.SheetMapPath))
                {
                    // SetParameterValueForElementIds opens its own transaction, which Revit
                    // refuses while another transaction is open, so this method has to run outside
                    // one.
                    SetParameterValueForElementIds(doc, memberElements, "Set Sheet Path", WorksApplication.SettingsViewModel.GlobalSettings.SheetMapPath, folderPath);
                }

                // Create the file.

                do
                {
                    // If the name is free, or overwriting is enabled, an empty file is created
                    // (truncating any existing one) and the loop stops. Otherwise "(1)" is
                    // inserted before the extension and the loop repeats while that name also
                    // exists: "A12.txt" becomes "A12(1).txt", then "A12(1)(1).txt". When the
                    // renamed path is free the loop ends without creating it, and the StreamWriter
                    // in ProduceBendSheet creates it later.
                    if (!File.Exists(fileName) || WorksApplication.SettingsViewModel.GlobalSettings.OverwriteBendSheets) { File.Create(fileName).Close(); break; }
                    fileName = fileName.Replace(".txt", "") + "(1).txt";
                } while (File.Exists(fileName));
                
                newSheet.FilePath = fileName;
                newSheet.Units = units;
                newSheet.ProjectNumber = projInfo.Number;
                newSheet.ProjectName = projInfo.Name;
                newSheet.AssemblyName = assemblyName;
                newSheet.PipeIdentification = currentId;
                newSheet.SegmentBefore = previousId;
                newSheet.SegmentAfter = nextId;
                newSheet.ConduitType = conduitRun.Name;
                newSheet.ConduitSize = row.ConduitSize;
                newSheet.CutLength = row.ConduitRunLength;
                var bendProfile = string.Empty;
                // One pass per end element; every pass after the first sets reverseEnds, which the
                // elbow plane and rotation helpers receive so rotations are measured looking from
                // that end.
                for (int i = 0; i < endElements.Count; i++)
                {
                    bendProfile = string.Empty;
                    bool reverseEnds = false;
                    if (i > 0)
                    {
                        reverseEnds = true;
                    }
                    if (reverseEnds)
                    {
                        var preswap = nextId;
                        nextId = previousId;
                        previousId = preswap;
                    }
                    var newOption = new BendOption()
                    {
                        OptionNumber = (i + 1).ToString(),
                        BendLines = new List<BendLine>()
                    };
                    // The walk starts at the end element and seeds the running length with its own
                    // curve length, so distances are measured from the free end of the run. The
                    // end element must have a curve location; otherwise the null cast throws and
                    // this run's sheet is dropped with a logged error.
                    Element prevElement = endElements[i];
                    List<ElementId> visitedElements = new List<ElementId> { prevElement.Id }; // Initialize with the starting element

                    double conduitRunLength = (prevElement.Location as LocationCurve).Curve.Length;
                    int bendNumber = 1;
                    XYZ elbowPlane = null;

                    // Each pass moves to the first connected, not yet visited member among the
                    // current element's connectors. The visited list stops the walk from stepping
                    // back the way it came. Leaving the run's members or reaching an unconnected
                    // last connector sets prevElement to null and ends the walk.
                    do
                    {

                        var connectedElements = Utilities.GetAllConnectors(doc, prevElement, false);
                        foreach (var element in connectedElements)
                        {
                            prevElement = element.conOwner;
                            // An open connector marks the end of the run at this side; clearing
                            // prevElement means the walk stops if no later connector qualifies.
                            if (!element.con.IsConnected)
                            {
                                prevElement = null;
                                continue;
                            }
                            // A neighbour outside this run's members belongs to another run, so
                            // the walk does not cross into it.
                            if (!memberElements.Contains(prevElement.Id))
                            {
                                prevElement = null;
                                continue;
                            }
                            if (visitedElements.Contains(prevElement.Id))
                            {
                                // If the pipe has already contributed to the total length then exit
                                prevElement = null;
                                continue;
                            }
                            else
                            {
                                // Track the contributed pipe segment
                                visitedElements.Add(prevElement.Id);
                            }
                            // At an elbow the running length gains one tangent length, and the
                            // bend distance adds the elbow's adjusted length on top. Example:
                            // running 5.0 ft, tangent 0.25 ft, adjusted 0.1 ft gives 5.35 ft,
                            // printed as the fraction of 64.2 inches or as "1630.68mm". Afterwards
                            // the running length gains the full elbow length and loses the tangent
                            // again, so the next piece starts from the elbow's far end.
                            if (Utilities.GetPartType(prevElement) == (int)Works.PartType.Elbow)
                            {
                                // If the connector is an elbow
                                conduitRunLength = conduitRunLength + Utilities.GetSingleTangentLength(prevElement);

                                var minLengthElbow = Utilities.GetElbowAdjustedLength(doc, prevElement);
                                var measurement = string.Empty;
                                var initialMeasurement = conduitRunLength + minLengthElbow;
                                if (WorksApplication.SettingsViewModel.GlobalSettings.ProjStandard == "Imperial")
                                {
                                    //converts to feet and decimal inches then to fraction string
                                    var decimalLength = (conduitRunLength + minLengthElbow) * 12;
                                    measurement = Utilities.ConvertToFraction(decimalLength.ToString(), WorksApplication.SettingsViewModel.GlobalSettings.Rounding);
                                }
                                else
                                {
                                    //Metric Conversions here
                                    var metricMeasurement = (conduitRunLength + minLengthElbow) * 12 * 25.4;
                                    var assignedMeasurement = Math.Round(metricMeasurement, 2);
                                    measurement = assignedMeasurement.ToString() + "mm";
                                }
                                conduitRunLength = conduitRunLength + Utilities.GetElbowLength(prevElement);
                                conduitRunLength = conduitRunLength + (Utilities.GetSingleTangentLength(prevElement) * -1);
                                double rAngle = 0.0;
                                // The Angle parameter is read in radians and turned into whole
                                // degrees, so 1.5708 becomes 90; a missing parameter leaves 0.
                                var angleParam = Utilities.GetParam(prevElement, "Angle", BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);
                                if (angleParam != null)
                                {
                                    rAngle = angleParam.AsDouble();
                                }
                                if (rAngle > 0)
                                {
                                    rAngle = Math.Round(rAngle * 180 / Math.PI);
                                }
                                XYZ fittingEnd = null;
                                // Finds the elbow connector at the same point (within 0.0001 ft)
                                // as the connector the walk arrived through, which tells the plane
                                // and rotation helpers which end of the elbow is the entry.
                                foreach (var elbowConnectors in Utilities.GetAllConnectors(doc, prevElement, false))
                                {
                                    if (elbowConnectors.conXyz.IsAlmostEqualTo(element.conXyz, .0001))
                                    {
                                        fittingEnd = elbowConnectors.conXyz;
                                    }
                                }
                                if (fittingEnd == null)
                                {
                                    System.Windows.Forms.MessageBox.Show("Something is wrong");
                                }
                                double rotation = 0;
                                // The first elbow defines rotation 0, and its plane normal becomes
                                // the reference for later bends. Its rotation is also added to
                                // bendProfile, which builds strings such as "0, 180, " that are
                                // later matched exactly, trailing separator included, against the
                                // configured bend profiles.
                                if(bendNumber == 1)
                                {
                                    rotation = 0;
                                    bendProfile = bendProfile + rotation.ToString() + ", ";
                                    elbowPlane = Utilities.GetElbowPlane(doc, prevElement, fittingEnd, reverseEnds).Normal;
                                }
                                else
                                {
                                    rotation = Utilities.GetElbowRotation(doc, prevElement, elbowPlane, fittingEnd, reverseEnds);
                                    // Later rotations are brought into the range above -180 up to
                                    // 180: -180 becomes 180, 270 becomes -90 and -200 becomes 160.
                                    if(rotation == -180)
                                    {
                                        rotation = 180;
                                    }
                                    if (rotation > 180)
                                    {
                                        rotation = 0 - (360 - rotation);
                                    }
                                    if(rotation < -180)
                                    {
                                        rotation = Math.Abs(-360 - rotation);
                                    }
                                    bendProfile = bendProfile + rotation.ToString() + ", ";
                                    // In relative mode the reference plane moves to each elbow, so
                                    // each rotation is measured from the previous bend. In
                                    // absolute mode it stays at the first elbow, matching the
                                    // explanation printed on the sheet.
                                    if (WorksApplication.SettingsViewModel.GlobalSettings.RelativeRotations)
                                    {
                                        elbowPlane = Utilities.GetElbowPlane(doc, prevElement, fittingEnd, reverseEnds).Normal;
                                    }
                                }
                                var newBend = new BendLine()
                                {
                                    BendNumber = bendNumber,
                                    Distance = initialMeasurement,
                                    Measurement = measurement,
                                    Rotation = rotation,
                                    Angle = rAngle
                                };
                                newOption.BendLines.Add(newBend);
                                bendNumber++;
                                // Stopping at the elbow makes the next pass continue the walk from
                                // the elbow itself.
                                break; // Break out of the loop once an elbow is found
                            }
                            else if (prevElement is Conduit)
                            {
                                Location location = prevElement.Location;
                                if (location is LocationCurve curve)
                                {
                                    conduitRunLength = conduitRunLength + curve.Curve.Length;
                                    var connectorRunLength = curve.Curve.Length;
                                    var elbowFound = true;
                                    foreach (var connector in Utilities.GetAllConnectors(doc, prevElement, false))
                                    {

                                        if (connector.conOwner is object && Utilities.GetPartType(connector.conOwner) == (int)Works.PartType.Elbow)
                                        {
                                            // An elbow is connected at this end
                                            connectorRunLength = connectorRunLength + Utilities.GetTangentLength(connector.conOwner);
                                        }
                                        else
                                        {
                                            // No elbow is connected at this end
                                            elbowFound = false;
                                            break;
                                        }
                                    }
                                    // A conduit without an elbow at both ends skips the spacing
                                    // check, and the walk still continues from it.
                                    if (!elbowFound) { break; }
                                    var conduitLength = Utilities.GetConduitMinLength(prevElement);
                                    // A reported minimum of 0 disables the check, and rounding
                                    // both sides to three decimals keeps tiny float differences
                                    // from raising it.
                                    if (conduitLength != 0 && (Math.Round(conduitLength, 3) > Math.Round(connectorRunLength, 3)))
                                    {
                                        newSheet.ConduitLengthException = true;
                                        // a conduit portion has 2 fittings but not enough length for them to be properly placed
                                        var metricMeasurement = string.Empty;
                                        if (WorksApplication.SettingsViewModel.GlobalSettings.ProjStandard == "Imperial")
                                        {
                                            //converts to feet and decimal inches 
                                            var decimalLength = conduitLength * 12;
                                            metricMeasurement = Utilities.ConvertToFraction(decimalLength.ToString(), WorksApplication.SettingsViewModel.GlobalSettings.Rounding);
                                        }
                                        else
                                        {

                                            //Metric Conversions here
                                            var checkMetricMeasurement = conduitLength * 12 * 25.4;
                                            var assignedMeasurement = Math.Round(checkMetricMeasurement, 2);
                                            metricMeasurement = assignedMeasurement.ToString() + "mm";
                                        }
                                        newSheet.ConduitLengthError = "Distance between bends below " + metricMeasurement;
                                        break;
                                    }
                                }
                                // Whether or not the check ran, the walk continues from this
                                // conduit on the next pass.
                                break;
                            }
                            else
                            {
                                // Other fittings, such as unions, are passed through without
                                // adding length or a bend line.
                                break;
                            }
                            
                        }
                    } while (prevElement != null);
                    // An option is kept even when its walk found no elbows.
                    newSheet.BendOptions.Add(newOption);
                }

                // For every bend in every option the remaining length (run length minus bend
                // distance) is computed, and the option holding the smallest one, meaning the bend
                // farthest from its start, is remembered. The start value equals the run length,
                // so only a positive distance can win, and ties keep the earlier option.
                var totalLength = conduitRun.Length;
                int bendOption = 0;
                for (int b = 0; b < newSheet.BendOptions.Count; b++)
                {
                    for (int i = 0; i < newSheet.BendOptions[b].BendLines.Count; i++)
                    {
                        if((conduitRun.Length - newSheet.BendOptions[b].BendLines[i].Distance) < totalLength)
                        {
                            totalLength = conduitRun.Length - newSheet.BendOptions[b].BendLines[i].Distance;
                            bendOption = b;
                        }
                    }
                }
                // When that option is the first, or no bend had a positive distance, and there are
                // exactly two options, the options and segment ids are swapped, so the option
                // listed first is the one whose farthest bend is nearer its start. Example: on a
                // 10 ft run, option 0's farthest bend at 7 ft beats option 1's at 6 ft, so option
                // 1 is printed first.
                if(bendOption == 0 && newSheet.BendOptions.Count == 2)
                {
                    var preswap = newSheet.BendOptions[0];
                    newSheet.BendOptions[0] = newSheet.BendOptions[1];
                    newSheet.BendOptions[1] = preswap;

                    var preSegSwap = newSheet.SegmentBefore;
                    newSheet.SegmentBefore = newSheet.SegmentAfter;
                    newSheet.SegmentAfter = preSegSwap;
                }
                // bendProfile still holds the rotations of the last option walked; without an
                // exact match in the configured profiles the sheet is called "Compound".
                var bendProfileName = "Compound";
                if(WorksApplication.SettingsViewModel.GlobalSettings.BendProfiles.Exists(x => x.Bends == bendProfile))
                {
                    bendProfileName = WorksApplication.SettingsViewModel.GlobalSettings.BendProfiles.Find(x => x.Bends == bendProfile).ProfileName;
                }
                newSheet.BendProfile = bendProfileName;
                BendSheetCollection.Add(newSheet);
            }
            
            catch(Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in GenerateBendSheetData-" + ex.Message + ".");
            }
        }

        /// <summary>
        /// Returns the name of the assembly containing the first member that belongs to one, or an
        /// empty string when none does or a lookup fails.
        /// </summary>
        internal static string GetAssemblyNameFromElementIds(Document doc, List<ElementId> memberIds)
        {
            try
            {
                foreach (var memberId in memberIds)
                {
                    var ele = doc.GetElement(memberId);
                    if (ele.AssemblyInstanceId != ElementId.InvalidElementId) {
                        var name = (doc.GetElement(ele.AssemblyInstanceId) as AssemblyInstance).Name;
                        return name;
                    }
                }
            }
            catch(Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in GetAssemblyNameFromElementIds-" + ex.Message + ".");
            }
            return string.Empty;
        }

        /// <summary>
        /// Writes one string value to the named writable parameter of every listed element inside
        /// its own transaction, named by transactionName. Any exception is logged and rolls back
        /// all writes made so far in that call.
        /// </summary>
        internal static void SetParameterValueForElementIds(Document doc, List<ElementId> memberIds, string transactionName, string parameter, string newValue)
        {
            using (Transaction lockTrans = new Transaction(doc))
            {
                try
                {
                    lockTrans.Start(transactionName);
                    foreach (ElementId id in memberIds)
                    {
                        Parameter param = Utilities.GetParam(doc.GetElement(id), parameter, BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);

                        if (param != null && !param.IsReadOnly)
                        {
                            param.Set(newValue);
                        }
                    }
                    lockTrans.Commit();
                }
                catch(Exception ex)
                {
                    LogManager.Logger.Error(ex, "Error in SetParameterValueForElementIds-" + ex.Message + ".");
                    lockTrans.RollBack();
                }
                
            }
        }

        /// <summary>
        /// Asks for an output folder, checks that every checked run has an identifier value, and
        /// builds sheet data for each checked run. If any sheet has bends too close together, it
        /// lists the problems and writes nothing further; otherwise it writes every sheet and opens
        /// the folder. Files created while building sheet data remain even when printing is
        /// refused.
        /// </summary>
        internal static void PrintBendFile(UIApplication uiapp)
        {
            Document doc = uiapp.ActiveUIDocument.Document;
            // Initialize a folder browser dialog.
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            // Set default path in Folder Browser Dialog.

            folderBrowserDialog.SelectedPath = WorksApplication.SettingsViewModel.LocalSettings.DefaultFolderPath;

            // Assign the Folder Browser Dialog selected path to the default folder path.
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                try
                {
                    // The chosen folder is remembered before any check, so the next dialog opens
                    // there even if this run is refused.
                    WorksApplication.SettingsViewModel.LocalSettings.DefaultFolderPath = folderBrowserDialog.SelectedPath;
                    // This feature requires an id value to be present, if the param is empty, something is wrong.
                    
                    if (!CheckIdParameter(doc, out var fieldName))
                    {
                        TaskDialog.Show("Empty Value", "One or more of the conduit runs has an empty ID column.  Populate the " + fieldName + " parameter and try again.");
                        return;
                    }
                    // A new list per call keeps sheets from an earlier print from being written
                    // again.
                    BendSheetCollection = new List<BendSheet>();
                    foreach (var rowId in SelectedRuns)
                    {
                        GenerateBendSheetData(doc, folderBrowserDialog.SelectedPath, rowId);
                    }
                    if (BendSheetCollection.Exists(x => x.ConduitLengthException))
                    {
                        var message = "One or more of the conduit runs has invalid bends.";
                        // Errors are listed while count is at most 3, so four at most; with six
                        // invalid sheets, four are listed and then "2 more error(s)".
                        var count = 0; 
                        var maxDisplay = 3;
                        foreach (var bend in BendSheetCollection.Where(x => x.ConduitLengthException)) 
                        {
                            if (count > maxDisplay)
                            {
                                message = message + Environment.NewLine + string.Format("{0} more error(s)", BendSheetCollection.Count(x => x.ConduitLengthException) - count);
                                break;
                            }
                            message = message + Environment.NewLine + bend.PipeIdentification + ": " + bend.ConduitLengthError;
                            count++;
                        }
                        TaskDialog.Show("Invalid Bends", message);
                        return;
                    }
                    // Writing happens only after every sheet passed the bend spacing check, so a
                    // refused print never leaves partly filled sheets.
                    ProduceBendSheets();
                    // Passing a folder path to the shell opens it in the default file browser.
                    System.Diagnostics.Process.Start(folderBrowserDialog.SelectedPath);
                }
                catch(Exception ex)
                {
                    LogManager.Logger.Error(ex, "Error in PrintBendFile-" + ex.Message + ".");
                }
            }
        }

        /// <summary>
        /// Each sheet is written independently; a failure writing one is logged inside
        /// ProduceBendSheet and the others are still written.
        /// </summary>
        private static void ProduceBendSheets()
        {
            foreach(var bendSheet in BendSheetCollection)
            {
                ProduceBendSheet(bendSheet);
            }
        }

        /// <summary>
        /// Writes one sheet as tab-aligned text: project and pipe header, then one table of bends
        /// per option, then the bend profile name and a note on the rotation mode. A sheet flagged
        /// with a length error gets only the header and the error text. On the path through
        /// PrintBendFile such sheets never reach here.
        /// </summary>
        private static void ProduceBendSheet(BendSheet bendSheet)
        {
            try
            {
                //Produce the bend sheets here
                
                using (StreamWriter sw = new StreamWriter(bendSheet.FilePath))
                {
                    sw.WriteLine("Project Number:\t" + bendSheet.ProjectNumber);
                    sw.WriteLine("Project Name:\t" + bendSheet.ProjectName);
                    sw.WriteLine("Assembly Name:\t" + bendSheet.AssemblyName);
                    sw.WriteLine("");
                    sw.WriteLine("");
                    sw.WriteLine("Pipe Identification:\t" + bendSheet.PipeIdentification);
                    sw.WriteLine("Conduit Type:\t\t" + bendSheet.ConduitType);
                    // The units label is attached to the size line only; measurements carry their
                    // own "mm" suffix or fraction format.
                    sw.WriteLine("Conduit Size (" + bendSheet.Units + "):\t" + bendSheet.ConduitSize);
                    sw.WriteLine("Cut Length:\t\t" + bendSheet.CutLength);
                    sw.WriteLine("");
                    sw.WriteLine("");
                    if (bendSheet.ConduitLengthException)
                    {

                        sw.WriteLine(bendSheet.ConduitLengthError);
                        sw.WriteLine("");
                        sw.WriteLine("");
                        sw.WriteLine("Provided by Contoso Ltd.");
                        return;
                    }
                    var bendProfile = string.Empty;
                    // The first option prints SegmentBefore and SegmentAfter as they are; later
                    // options swap them because they describe the same run walked from the other
                    // end.
                    for (var i = 0; i < bendSheet.BendOptions.Count; i++)
                    {
                        bendProfile = string.Empty;
                        var segmentNearEnd = bendSheet.SegmentAfter;
                        var segmentFarEnd = bendSheet.SegmentBefore;
                        int bendNumber = 1;
                        bool reverseRotations = false;
                        if (i > 0)
                        {
                            reverseRotations = true;
                        }
                        if (reverseRotations)
                        {
                            var preswap = segmentNearEnd;
                            segmentNearEnd = segmentFarEnd;
                            segmentFarEnd = preswap;
                        }
                        sw.WriteLine(string.Format("Option {0}:", i + 1));
                        sw.WriteLine("");
                        sw.WriteLine("Segment Before:\t\t" + segmentFarEnd);
                        sw.WriteLine("----------------------------------------------------------");
                        sw.WriteLine("Bend\t\tMeasure\t\tRotation\tAngle");
                        sw.WriteLine("----------------------------------------------------------");
                        foreach (var bendLine in bendSheet.BendOptions[i].BendLines)
                        {
                            var printLine = string.Format("{0}\t\t", bendNumber);
                            // Measurements longer than 7 characters get one tab and shorter ones
                            // two, keeping the rotation column aligned: "1630.68mm" is 9
                            // characters and gets one tab.
                            printLine = printLine + bendLine.Measurement + (bendLine.Measurement.Length > 7 ? "\t" : "\t\t") ;
                            printLine = printLine + bendLine.Rotation.ToString() + "\t\t";
                            printLine += bendLine.Angle.ToString();
                            sw.WriteLine(printLine);
                            // The profile string is rebuilt from the printed rotations in the same
                            // "0, 90, " format GenerateBendSheetData uses, and after the loop it
                            // holds the last option's rotations, so both lookups agree.
                            bendProfile = bendProfile + bendLine.Rotation.ToString() + ", ";
                            bendNumber++;
                        }
                        sw.WriteLine("----------------------------------------------------------");
                        sw.WriteLine("Segment After:\t\t" + segmentNearEnd);
                        sw.WriteLine("");
                        sw.WriteLine("");
                    }
                    // bend profile should now be checked
                    var bendProfileName = "Compound";
                    if (WorksApplication.SettingsViewModel.GlobalSettings.BendProfiles.Exists(x => x.Bends == bendProfile))
                    {
                        bendProfileName = WorksApplication.SettingsViewModel.GlobalSettings.BendProfiles.Find(x => x.Bends == bendProfile).ProfileName;
                    }
                    sw.WriteLine("----------------------------------------------------------");
                    sw.WriteLine("*NOTE - Positive rotation is clockwise from the end held by the operator looking at the tool.");
                    sw.WriteLine("----------------------------------------------------------");
                    sw.WriteLine("Bend Profile: " + bendProfileName);
                    sw.WriteLine("----------------------------------------------------------");
                    if (WorksApplication.SettingsViewModel.GlobalSettings.RelativeRotations)
                    {
                        sw.WriteLine("Produced using RELATIVE Rotations");
                        sw.WriteLine("Relative mode displays the rotation angle of the conduit");
                        sw.WriteLine("from bend to bend.");

                    }
                    else
                    {
                        sw.WriteLine("Produced using ABSOLUTE Rotations");
                        sw.WriteLine("Absolute mode displays the rotation angle of the conduit");
                        sw.WriteLine("from the initial position with respect to the first bend");
                        sw.WriteLine("starting at 0 degrees.");
                    }
                    sw.WriteLine("----------------------------------------------------------");
                    // The publish date is the local current day in month/day/year form.
                    sw.WriteLine("Date Published: " + DateTime.Today.ToString("MM/dd/yyyy"));
                    sw.WriteLine("");
                    sw.WriteLine("Provided by Contoso Ltd.");

                }
            }
            catch(Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in ProduceBendSheet-" + ex.Message + ".");
            }
        }

        /// <summary>
        /// Runs WriteToElements inside one transaction so a pane edit becomes a single undo step,
        /// resets the skip counter first, and warns once when any element was owned by another
        /// user. The transaction is committed even when some elements were skipped.
        /// </summary>
        internal static void WriteToElementsFromDock(UIApplication uiapp)
        {
            Document doc = uiapp.ActiveUIDocument.Document;
            Transaction t = new Transaction(doc, "Update Element Data");
            t.Start();
            _errorCount = 0;
            WriteToElements(uiapp);
            if(_errorCount > 0)
            {
                TaskDialog.Show("Conduit Studio", "Attempted to update elements that are owned by another user.");
            }
            
            t.Commit();
        }

        /// <summary>
        /// Write out the triggered property to the connected elements
        /// </summary>
        /// <param name="uiapp">The <see cref="UIApplication"/>.</param>
        internal static void WriteToElements(UIApplication uiapp)
        {
            // Set the db doc and find the triggered conduit run
            Document doc = uiapp.ActiveUIDocument.Document;
            ConduitRun run = doc.GetElement(new ElementId(ConduitRunDataController.RunId)) as ConduitRun;

            if (run == null) { return; }

            List<ElementId> ids = Utilities.GetConduitRunMembers(doc, null, run, true);

            // The run element is added so a parameter held on the run itself is also updated.
            ids.Add(new ElementId(ConduitRunDataController.RunId));
            //check to see if element is checked out
            foreach (ElementId eleId in ids)
            {
                CheckoutStatus status = WorksharingUtils.GetCheckoutStatus(doc, eleId);
                // Comparing the enum's name against "OwnedByOtherUser" skips only elements another
                // user holds; elements owned by the current user or by nobody are written.
                if (status.ToString() == "OwnedByOtherUser")
                {
                    _errorCount++;
                    LogManager.Logger.Warn("Could not write to element " + eleId.ToString() + ".  Status: " + status.ToString());
                    continue;
                }
                Parameter param = Utilities.GetParam(doc.GetElement(eleId), Param, BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);

                // Missing or read-only parameters are skipped without counting as errors.
                if (param != null && !param.IsReadOnly)
                {
                    param.Set(ParamValue);
                    continue;

                }
            }
        }

        /// <summary>
        /// Builds a new rule list with one rule per data parameter, then one per system parameter.
        /// Each copies its spreadsheet column and Import and Export flags from the saved rule with
        /// the same column name, defaulting to an empty column and false. Key and Updateable come
        /// from the data parameter; system parameters are never keys or updateable. Saved rules
        /// matching neither list are dropped, and SavedRules itself is not modified.
        /// </summary>
        internal static List<FeederRule> UpdateFeederRules(List<FeederRule> SavedRules)
        {
            var rules = new List<FeederRule>();
            foreach (var dp in WorksApplication.SettingsViewModel.GlobalSettings.DataParameters)
            {
                rules.Add(new FeederRule
                {
                    DataManagerColumn = dp.ColumnHeader,
                    FeederScheduleColumn = SavedRules.Exists(x => x.DataManagerColumn == dp.ColumnHeader) ? SavedRules.FirstOrDefault(x => x.DataManagerColumn == dp.ColumnHeader)?.FeederScheduleColumn : string.Empty,
                    Import = SavedRules.Exists(x => x.DataManagerColumn == dp.ColumnHeader) ? SavedRules.FirstOrDefault(x => x.DataManagerColumn == dp.ColumnHeader).Import : false,
                    Export = SavedRules.Exists(x => x.DataManagerColumn == dp.ColumnHeader) ? SavedRules.FirstOrDefault(x => x.DataManagerColumn == dp.ColumnHeader).Export : false,
                    Key = dp.Key,
                    Updateable = dp.Updateable
                });
            }
            foreach (var systemParameter in SystemParameters)
            {
                rules.Add(new FeederRule
                {
                    DataManagerColumn = systemParameter,
                    FeederScheduleColumn = SavedRules.Exists(x => x.DataManagerColumn == systemParameter) ? SavedRules.FirstOrDefault(x => x.DataManagerColumn == systemParameter).FeederScheduleColumn : string.Empty,
                    Import = SavedRules.Exists(x => x.DataManagerColumn == systemParameter) ? SavedRules.FirstOrDefault(x => x.DataManagerColumn == systemParameter).Import : false,
                    Export = SavedRules.Exists(x => x.DataManagerColumn == systemParameter) ? SavedRules.FirstOrDefault(x => x.DataManagerColumn == systemParameter).Export : false,
                    Key = false,
                    Updateable = false
                });
            }
            return rules;
        }

        /// <summary>
        /// Writes the whole table to a CSV file and opens it with its default program. The columns
        /// are size, one column per data parameter, formatted length, numeric length, angle and
        /// bend count.
        /// </summary>
        internal static void ExportToExcel(UIApplication uiapp)
        {

            UIDocument uidoc = uiapp.ActiveUIDocument;
            Document doc = uidoc.Document;
            Selection selection = uidoc.Selection;
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog()
            {
                InitialDirectory = Convert.ToString(Environment.SpecialFolder.Personal),
                Filter = "Comma Separated (*.CSV)|*.csv|All Files (*.*)|*.*",
                FilterIndex = 1
            };

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                var csv = new StringBuilder();
                // Header columns follow DataParameters order, the same order the ConduitParamNN
                // values are read in below, so headers and values line up.
                var columnHeaders = WorksApplication.SettingsViewModel.GlobalSettings.DataParameters.Select(x => x.ColumnHeader);
                csv.AppendLine("Size," + string.Join(",", columnHeaders) + ",Length,Decimal Length,Angle,Bends");
                foreach (var conduitRun in ConduitRuns)
                {
                    var counter = 0;
                    List<string> paramValues = new List<string>();
                    foreach (var dataParameter in WorksApplication.SettingsViewModel.GlobalSettings.DataParameters)
                    {
                        var propName = "ConduitParam" + (counter + 1).ToString("00");
                        var value = conduitRun.GetType()
                                      .GetProperties()
                                      .FirstOrDefault(x => x.Name == propName)
                                      .GetValue(conduitRun, null);

                        // Commas inside values become hyphens so they cannot split a cell into two
                        // columns.
                        paramValues.Add(value.ToString().Replace(",", "-"));
                        counter++;
                    }
                    var run = doc.GetElement(new ElementId(conduitRun.RunId)) as ConduitRun;
                    // The numeric length is feet rounded to four decimals for Imperial, or
                    // millimetres rounded to a whole number otherwise: 10.5 ft gives 10.5 or 3200.
                    double length = run.Length;
                    if (WorksApplication.SettingsViewModel.GlobalSettings.ProjStandard == "Imperial")
                    {
                        length = Math.Round(length, 4);
                    }
                    else
                    {
                        length = Math.Round(length * 12 * 25.4, 0);
                    }
                    csv.AppendLine(string.Format("{0},{1},{2},{3},{4},{5}", conduitRun.ConduitSize, string.Join(",", paramValues), conduitRun.ConduitRunLength, length, conduitRun.Angle, conduitRun.BendCount));
                }
                File.WriteAllText(saveFileDialog.FileName, csv.ToString());

                System.Diagnostics.Process.Start(saveFileDialog.FileName);
            }

        }

        /// <summary>
        /// Lets the user pick a spreadsheet and imports it interactively: a confirmation is asked,
        /// and the header row is searched for because none is supplied.
        /// </summary>
        internal static void ImportFromExcel(UIApplication uiapp)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog()
            {
                InitialDirectory = Convert.ToString(Environment.SpecialFolder.Personal),
                Filter = "Spreadsheets (*.CSV,*.XLS,*.XLSX)|*.csv;*.xls;*.xlsx|All Files (*.*)|*.*",
                FilterIndex = 1
            };

            if (openFileDialog.ShowDialog() == DialogResult.OK)
            {
                if (string.IsNullOrEmpty(openFileDialog.FileName)) { return; }
                SyncDataFromExcel(uiapp, openFileDialog.FileName);
            }
        }
        /// <summary>
        /// Imports spreadsheet values into the table and model. It finds the spreadsheet column for
        /// each key data parameter, asks for confirmation unless this is a feeder sync, then runs
        /// the modal progress dialog inside one transaction. The transaction is rolled back and
        /// false returned when the request was cancelled; otherwise it is committed and true
        /// returned. AutoSyncRunData is switched off for the import and restored on every exit
        /// after that point.
        /// </summary>
        internal static bool SyncDataFromExcel(UIApplication uiapp, string fileName, bool feederSync = false, int headerRow = 0)
        {
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            DataTable excelData = Utilities.LoadDataTable(fileName);
            bool resetSyncSetting = false;
            if (excelData == null) { return false; }
            if (WorksApplication.SettingsViewModel.GlobalSettings.AutoSyncRunData)
            {
                resetSyncSetting = true;
                WorksApplication.SettingsViewModel.GlobalSettings.AutoSyncRunData = false;
            }

            // Build Excel Column List

            List<string> keyColumns = new List<string>();
            List<DataColumn> excelKeyColumns = new List<DataColumn>();

            // Key columns are matched first by the loaded table's column name, exactly and
            // case-sensitively. Otherwise the cell text in the header row is used; when no header
            // row is known, every row is scanned and the matching row's 1-based number becomes the
            // header row for all later keys.
            foreach (var dataParam in WorksApplication.SettingsViewModel.GlobalSettings.DataParameters.Where(x => x.Key))
            {
                string columnName = dataParam.ColumnHeader;
                DataColumn excelColumn = null;
                foreach (DataColumn col in excelData.Columns)
                {
                    if (columnName == col.ColumnName)
                    {
                        excelColumn = col;
                    }
                }
                if(excelColumn == null)
                {
                    if (headerRow == 0)
                    {
                        // The outer scan keeps going after a match, so a later row containing the
                        // same text replaces both the column and the header row; text found at row
                        // index 2 gives headerRow 3.
                        for (int r = 0; r < excelData.Rows.Count; r++)
                        {
                            DataRow row = excelData.Rows[r];
                            for (int i = 0; i < excelData.Columns.Count; i++)
                            {
                                if (columnName == row[i].ToString())
                                {
                                    excelColumn = excelData.Columns[i];
                                    headerRow = r + 1;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < excelData.Columns.Count; i++)
                        {
                            if (columnName == excelData.Rows[headerRow - 1][i].ToString())
                            {
                                excelColumn = excelData.Columns[i];
                                break;
                            }
                        }
                    }
                }
                // Key parameters with no matching column are left out, and keyColumns and
                // excelKeyColumns are filled in step so the same index refers to the same key in
                // both.
                if(excelColumn != null)
                {
                    keyColumns.Add(columnName);
                    excelKeyColumns.Add(excelColumn);
                }
            }
            if (!excelKeyColumns.Any())
            {
                TaskDialog.Show("Nothing to do", "No columns in the spreadsheet match the key columns of " + string.Join(", ", keyColumns));
                if (resetSyncSetting) { WorksApplication.SettingsViewModel.GlobalSettings.AutoSyncRunData = true; }
                return false;
            }

            // A feeder sync proceeds without asking; interactively, anything other than the first
            // command link, including closing the dialog, cancels.
            var proceed = false;
            if (feederSync)
            {
                proceed = true;
            }
            else
            {

                TaskDialog mainDialog = new TaskDialog("Decision");
                mainDialog.MainContent = "This tool will match key data to the imported spreadsheet data. " + Environment.NewLine + "Are you sure you want to do this?";

                mainDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Yes", "Overwrite with spreadsheet data");
                mainDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "No", "Keep existing values");

                TaskDialogResult tResult = mainDialog.Show();
                switch (tResult)
                {
                    case TaskDialogResult.CommandLink1:
                        proceed = true;
                        break;
                    case TaskDialogResult.CommandLink2:
                        break;
                }
            }

            if (!proceed)
            {
                if (resetSyncSetting) { WorksApplication.SettingsViewModel.GlobalSettings.AutoSyncRunData = true; }
                return false;
            }

            // The counter is reset before the dialog so skips recorded while it runs are reported
            // once below.
            _errorCount = 0;
            Transaction t = new Transaction(doc, "Sync Feeder Schedule");
            t.Start();
            // The progress dialog is given the document, file and header row and runs modally
            // while this transaction is open; RequestHandler.IsCanceled afterwards decides between
            // commit and rollback.
            frmProgressBar progress = new frmProgressBar(feederSync ? "Sync Feeder" : "Import Excel", uiDoc, fileName, headerRow);
            progress.ShowDialog();


            if (resetSyncSetting)
            {
                WorksApplication.SettingsViewModel.GlobalSettings.AutoSyncRunData = true;
            }
            if (_errorCount > 0)
            {
                TaskDialog.Show("Conduit Studio", "Attempted to update elements that are owned by another user.");
            }
            if (RequestHandler.IsCanceled)
            {
                t.RollBack();
                return false;

            }
            else
            {
                t.Commit();
                return true;
            }
        }

        /// <summary>
        /// Applies one spreadsheet row to the table and model. Its key values are read, every table
        /// row whose key properties equal them (ignoring case, all keys together) is found, and
        /// each non-key updateable column is copied into the matching property and written to the
        /// model through WriteToElements. Example: with key Circuit, a row with Circuit "C1" and
        /// Panel "P2" sets Panel to "P2" on every run whose Circuit reads "c1" or "C1".
        /// </summary>
        internal static void SyncRowFromExcel(UIApplication uiapp, DataTable dt, DataRow dr, List<DataColumn> excelKeyColumns, List<string> keyColumns, bool columnNamesInRows, int headerRow, bool feederSync)
        {
            List<string> compVals = new List<string>();
            List<string> keyProperties = new List<string>();
            var counter = 0;
            var keyCounter = 0;
            foreach (var excelKeyColumn in excelKeyColumns)
            {
                // keyCounter first holds the spreadsheet column index for reading the key value
                // and is then reused to count the key parameter's position in DataParameters.
                keyCounter = dt.Columns.IndexOf(excelKeyColumn);
                compVals.Add(dr[keyCounter].ToString());
                keyCounter = 0;
                foreach (var dataParameter in WorksApplication.SettingsViewModel.GlobalSettings.DataParameters)
                {
                    // keyColumns[counter] is the header belonging to the same key as
                    // excelKeyColumn, because both lists were built in step.
                    if (dataParameter.ColumnHeader == keyColumns[counter])
                    {
                        keyProperties.Add("ConduitParam" + (keyCounter + 1).ToString("00"));
                        break;
                    }
                    else
                    {
                        keyCounter++;
                    }
                }
                counter++;
            }
            // When names live in the rows but no header row was given, the first row is assumed to
            // hold them.
            if(headerRow == 0 & columnNamesInRows)
            {
                headerRow = 1;
            }
            foreach (DataColumn dtKeyColumn in dt.Columns)
            {
                int paramColumnIndex = dt.Columns.IndexOf(dtKeyColumn);
                string columnName = dtKeyColumn.ColumnName;
                if (columnNamesInRows)
                {
                    // With names in the rows, the header text comes from the header row cell
                    // rather than the table's generated column name.
                    columnName = dt.Rows[headerRow - 1][paramColumnIndex].ToString();
                }
                var updatedValue = dr[paramColumnIndex].ToString();
                // Key columns only identify rows and are never written back.
                if (!keyColumns.Contains(columnName))
                {
                    var dataParam = WorksApplication.SettingsViewModel.GlobalSettings.DataParameters.FirstOrDefault(x => x.ColumnHeader == columnName);
                    if (dataParam != null && dataParam.Updateable)
                    {
                        // In a feeder sync, a column is imported only when its rule exists and has
                        // Import set; _feederSchedule must be attached for this branch.
                        if (feederSync)
                        {
                            var rule = _feederSchedule.FeederRules.Find(x => x.DataManagerColumn == dataParam.ColumnHeader);

                            if (rule == null)
                            {
                                UpdateFeederRules(_feederSchedule.FeederRules);
                                rule = _feederSchedule.FeederRules.Find(x => x.DataManagerColumn == dataParam.ColumnHeader);
                            }
                            if (rule == null) { continue; }
                            if (!rule.Import) {  continue; }
                        }

                        var paramCounter = 0;
                        var propName = string.Empty;
                        bool updatable = true;
                        foreach (var dataParameter in WorksApplication.SettingsViewModel.GlobalSettings.DataParameters)
                        {
                            if (dataParameter.ColumnHeader == columnName)
                            {
                                propName = "ConduitParam" + (paramCounter + 1).ToString("00");
                                updatable = dataParameter.Updateable;
                                break;
                            }
                            else
                            {
                                paramCounter++;
                            }
                        }
                        // Get the conduit run corresponding to the id
                        List<ConduitRunData> conduitRuns = ConduitRuns.ToList();
                        // Each key narrows the list further, so a run must match every key to
                        // receive the value.
                        for (int k = 0; k < keyProperties.Count; k++)
                        {
                            conduitRuns = conduitRuns.Where(x => x.GetProperty(keyProperties[k]).ToString().ToLower() == compVals[k].ToLower()).ToList();
                        }

                        foreach (var conduitRun in conduitRuns)
                        {
                            if (!string.IsNullOrEmpty(propName))
                            {
                                // A column whose data parameter is not updateable changes no runs.
                                if (!updatable) { continue; }
                                PropertyInfo prop = conduitRun.GetType()
                                              .GetProperties()
                                              .FirstOrDefault(y => y.Name == propName);

                                if (prop == null) { break; }
                                prop.SetValue(conduitRun, updatedValue);
                                // Param, ParamValue and RunId are the inputs WriteToElements
                                // reads, so they are set just before each call; WriteToElements
                                // sets parameters and so must run inside an open transaction.
                                Param = columnName;
                                ParamValue = updatedValue;

                                RunId = conduitRun.RunId;



                                WriteToElements(uiapp);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds the cell changes that copy model values into the spreadsheet. For each table row
        /// it finds the data rows whose key cells equal the row's key values, comparing headers and
        /// cells without case. For every column whose rule has Export set, it takes either a
        /// computed total for system parameters or the row's own property value. Empty values are
        /// not written, and a cell claimed by an earlier table row is kept. _feederSchedule must be
        /// attached.
        /// </summary>
        internal static List<FeederUpdate> SyncDataFromModel(UIApplication uiapp, string fileName, int headerRow = 0)
        {
            List<FeederUpdate> RowUpdates = new List<FeederUpdate>();
            Document doc = uiapp.ActiveUIDocument.Document;
            DataTable excelData = Utilities.LoadDataTable(fileName);
            if (excelData == null) { return new List<FeederUpdate>(); }

            // Build Excel Column List

            List<string> keyColumns = new List<string>();
            List<DataColumn> excelKeyColumns = new List<DataColumn>();
            List<string> keyProperties = new List<string>();
            foreach (var dataParam in WorksApplication.SettingsViewModel.GlobalSettings.DataParameters.Where(x => x.Key))
            {
                string columnName = dataParam.ColumnHeader;
                DataColumn excelColumn = null;
                foreach (DataColumn col in excelData.Columns)
                {
                    // Unlike the import, header matching here ignores case.
                    if (columnName.ToLower() == col.ColumnName.ToLower())
                    {
                        excelColumn = col;
                    }
                }
                if (excelColumn == null)
                {
                    if (headerRow == 0)
                    {
                        for (int r = 0; r < excelData.Rows.Count; r++)
                        {
                            DataRow row = excelData.Rows[r];
                            for (int i = 0; i < excelData.Columns.Count; i++)
                            {
                                if (columnName.ToLower() == row[i].ToString().ToLower())
                                {
                                    excelColumn = excelData.Columns[i];
                                    headerRow = r + 1;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < excelData.Columns.Count; i++)
                        {
                            if (columnName.ToLower() == excelData.Rows[headerRow - 1][i].ToString().ToLower())
                            {
                                excelColumn = excelData.Columns[i];
                                break;
                            }
                        }
                    }
                }
                // The key property name comes from the key parameter's position in DataParameters,
                // the same mapping the rows were filled with.
                int keyCounter = 0;
                if (excelColumn != null)
                {
                    foreach (var dataParameter in WorksApplication.SettingsViewModel.GlobalSettings.DataParameters)
                    {
                        if (dataParameter.ColumnHeader == columnName)
                        {
                            keyProperties.Add("ConduitParam" + (keyCounter + 1).ToString("00"));
                            break;
                        }
                        else
                        {
                            keyCounter++;
                        }
                    }
                    keyColumns.Add(columnName);
                    excelKeyColumns.Add(excelColumn);
                }
            }
            if (!excelKeyColumns.Any())
            {
                TaskDialog.Show("Nothing to do", "No columns in the spreadsheet match the key columns of " + string.Join(", ", keyColumns));
                return new List<FeederUpdate>();
            }
            // A snapshot of the table, also passed to the summing helpers so totals cover every
            // row sharing the key values.
            var rows = ConduitRuns.ToList();
            foreach (var row in rows)
            {
                List<string> compVals = new List<string>();
                foreach (var keyProperty in keyProperties)
                {
                    PropertyInfo prop = row.GetType()
                                  .GetProperties()
                                  .FirstOrDefault(x => x.Name == keyProperty);
                    if (prop == null) { continue; }
                    compVals.Add(prop.GetValue(row).ToString());
                }
                // headerRow is 1-based, so starting the index there begins at the first data row
                // after the header: headerRow 3 means names at index 2 and data from index 3.
                for (int r = headerRow; r < excelData.Rows.Count; r++)
                {
                    var foundMatch = 0;
                    // foundMatch counts every column whose header names a key and whose cell
                    // equals that key's value; a data row is used only when the count equals the
                    // number of keys. With keys Circuit and Panel, both cells must match to reach
                    // 2.
                    for (int c = 0; c < excelData.Columns.Count; c++)
                    {
                        for (var k = 0; k < keyProperties.Count; k++)
                        {
                            if (excelData.Rows[headerRow - 1][c].ToString().ToLower() == keyColumns[k].ToLower()
                                && excelData.Rows[r][c].ToString().ToLower() == compVals[k].ToLower())
                            {
                                foundMatch++;
                            }
                        }
                    }
                    if (foundMatch != keyColumns.Count)
                    {
                        continue;
                    }
                    var dataRow = excelData.Rows[r];
                    // Is keyvalue a duplicate?
                    for (int j = 0; j < excelData.Columns.Count; j++)
                    {
                        // An earlier table row already claimed this cell, so the first matching
                        // table row decides its value.
                        if (RowUpdates.Any(x => x.RowIndex == r && x.ColumnIndex == j))
                        {
                            continue;
                        }
                        string columnHeader = excelData.Rows[headerRow - 1][j].ToString().ToLower();
                        // The rule is found by its spreadsheet column name, ignoring case.
                        var rule = _feederSchedule.FeederRules.Find(x => x.FeederScheduleColumn.ToLower() == columnHeader);

                        if (rule == null)
                        {
                            UpdateFeederRules(_feederSchedule.FeederRules);
                            rule = _feederSchedule.FeederRules.Find(x => x.FeederScheduleColumn.ToLower() == columnHeader);
                        }
                        if (rule != null && rule.Export)
                        {
                            var newValue = string.Empty;

                            // System columns are computed over every table row sharing these key
                            // values, so each matching spreadsheet row receives the same group
                            // total.
                            if (SystemParameters.Contains(rule.DataManagerColumn))
                            {
                                if (rule.DataManagerColumn == "Sum of Angle")
                                {
                                    newValue = GetSumOfAngle(doc, rows, keyProperties, compVals);
                                }
                                else if (rule.DataManagerColumn == "Sum of Length")
                                {
                                    newValue = GetSumOfLength(doc, rows, keyProperties, compVals);
                                }
                            }
                            else
                            {
                                var counter = 0;
                                var dataManagerProperty = string.Empty;
                                foreach (var param in WorksApplication.SettingsViewModel.GlobalSettings.DataParameters)
                                {
                                    if (param.ColumnHeader.ToLower() == rule.DataManagerColumn.ToLower())
                                    {
                                        dataManagerProperty = "ConduitParam" + (counter + 1).ToString("00");
                                        break;
                                    }
                                    else { counter++; }
                                }
                                if (string.IsNullOrEmpty(dataManagerProperty)) { continue; }
                                PropertyInfo prop = row.GetType()
                                                      .GetProperties()
                                                      .FirstOrDefault(x => x.Name == dataManagerProperty);
                                if (prop == null) { continue; }
                                newValue = prop.GetValue(row).ToString();
                            }

                            // Empty model values are skipped, so a blank in the model never clears
                            // a filled spreadsheet cell.
                            if (!string.IsNullOrEmpty(newValue))
                            {
                                RowUpdates.Add(new FeederUpdate()
                                {
                                    RowIndex = r,
                                    ColumnIndex = j,
                                    NewValue = newValue
                                });
                            }
                        }
                    }
                }
            }

            return RowUpdates;
        }

        /// <summary>
        /// Sums the Length of every run whose key properties equal compVals, ignoring case. The
        /// total is returned as feet rounded to four decimals for Imperial, otherwise as
        /// millimetres with two decimals: runs of 10.5 and 4.25 ft give "14.75" or "4495.8".
        /// </summary>
        private static string GetSumOfLength(Document doc, List<ConduitRunData> rows, List<string> keyProperties, List<string> compVals)
        {
            double totalLength = 0;
            List<ConduitRunData> conduitRuns = new List<ConduitRunData>();
            foreach (var r in rows)
            {
                bool isValid = true;
                for (int k = 0; k < keyProperties.Count; k++)
                {
                    if (r.GetType()
                          .GetProperties()
                          .FirstOrDefault(x => x.Name == keyProperties[k])
                          .GetValue(r, null).ToString().ToLower() != compVals[k].ToLower())
                    {
                        isValid = false;
                    }
                }
                if (isValid)
                {
                    conduitRuns.Add(r);
                }
            }
            foreach (var cr in conduitRuns)
            {
                var cnduitRun = doc.GetElement(new ElementId(cr.RunId)) as ConduitRun;
                totalLength = totalLength + cnduitRun.Length;
            }
            if (WorksApplication.SettingsViewModel.GlobalSettings.ProjStandard == "Imperial")
            {
                return Math.Round(totalLength, 4).ToString();
            }
            else
            {
                return Math.Round(totalLength * 12 * 25.4, 2).ToString();
            }
        }
        /// <summary>
        /// Sums the angles of every elbow fitting among the members of all runs whose key
        /// properties equal compVals. Each angle is rounded to whole degrees before adding, so
        /// elbows of 90, 90 and 45 degrees give "225". A member id listed twice is counted twice.
        /// </summary>
        private static string GetSumOfAngle(Document doc, List<ConduitRunData> rows, List<string> keyProperties, List<string> compVals)
        {
            double totalAngle = 0;
            List<ConduitRunData> conduitRuns = new List<ConduitRunData>();
            foreach (var r in rows)
            {
                bool isValid = true;
                for (int k = 0; k < keyProperties.Count; k++)
                {
                    if (r.GetType()
                          .GetProperties()
                          .FirstOrDefault(x => x.Name == keyProperties[k])
                          .GetValue(r, null).ToString().ToLower() != compVals[k].ToLower())
                    {
                        isValid = false;
                    }
                }
                if (isValid)
                {
                    conduitRuns.Add(r);
                }

            }

            var memberIds = new List<ElementId>();
            foreach (var cr in conduitRuns)
            {
                var cnduitRun = doc.GetElement(new ElementId(cr.RunId)) as ConduitRun;
                memberIds.AddRange(Utilities.GetConduitRunMembers(doc, null, cnduitRun, true));
            }
            foreach (var memberId in memberIds)
            {
                var member = doc.GetElement(memberId);
                if (member.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting
                    && Utilities.GetPartType(member) == (int)Works.PartType.Elbow)
                {
                    var angleParam = Utilities.GetParam(member, "Angle", BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);
                    if (angleParam != null)
                    {
                        totalAngle = totalAngle + (Math.Round(angleParam.AsDouble() * 180 / Math.PI));
                    }
                }
            }
            return Math.Round(totalAngle,0).ToString();
        }

        /// <summary>
        /// Builds the bend offset list from the conduit sizes available for the conduit types in the model
        /// </summary>
        public static void GetBendOffsets(UIApplication uiApp)
        {
            // Bend Offsets
            if (uiApp == null) { return; }
            Document doc = uiApp.ActiveUIDocument.Document;

            _currentConduitTypes = new List<string>();
            Dictionary<string, string> conduitTypes = new Dictionary<string, string>();
            List<ConduitSize> conduitsAvailable = new List<ConduitSize>();
            List<BendOffset> foundOffsets = new List<BendOffset>();
            try
            {
                foreach (var offset in WorksApplication.SettingsViewModel.GlobalSettings.BendOffsets)
                {
                    if (offset != null)
                    {
                        offset.Present = false;
                    }
                }
                FilteredElementCollector collector = new FilteredElementCollector(doc);
                collector.OfCategory(BuiltInCategory.OST_Conduit);
                collector.WhereElementIsElementType();
                var allConduitTypes = collector.ToElements();
                foreach (var conduitType in allConduitTypes)
                {
                    // Types are grouped by their conduit standard's display value; the first type
                    // seen for each standard represents it, and later types with the same standard
                    // are not listed.
                    string category = Utilities.GetParam(conduitType, null, BuiltInParameter.CONDUIT_STANDARD_TYPE_PARAM).AsValueString();
                    if (!conduitTypes.ContainsKey(category))
                    {
                        conduitTypes.Add(category, conduitType.Name);
                        _currentConduitTypes.Add(conduitType.Name);
                    }
                }
                _currentConduitTypes.Sort();
                ConduitSizeSettings settings = ConduitSizeSettings.GetConduitSizeSettings(doc);

                foreach (var type in conduitTypes)
                {
                    // Size settings are keyed by standard name, so only the sizes of standards in
                    // use are considered.
                    foreach (var size in settings.Where(x => x.Key == type.Key))
                    {
                        foreach (var diameter in size.Value)
                        {
                            string displaySize = string.Empty;
                            if (WorksApplication.SettingsViewModel.GlobalSettings.ProjStandard == "Imperial")
                            {
                                // Diameters are in feet. Imperial shows the fraction of the inch
                                // value; otherwise the millimetre value rounded to two decimals is
                                // cut to its leading digits, so 0.0625 ft becomes 19.05 mm and
                                // displays as "19".
                                displaySize = Utilities.ConvertToFraction((diameter.NominalDiameter * 12).ToString(), WorksApplication.SettingsViewModel.GlobalSettings.Rounding);
                            }
                            else
                            {
                                var pattern = "\\d+";
                                var metricMeasurement = Math.Round(diameter.NominalDiameter * 12 * 25.4, 2).ToString();

                                Match match = System.Text.RegularExpressions.Regex.Match(metricMeasurement, pattern);
                                displaySize = match.Value;
                            }
                            if (!conduitsAvailable.Where(x => x.ConduitType == size.Key && x.NominalDiameter == diameter.NominalDiameter).Any())
                            {
                                conduitsAvailable.Add(new ConduitSize()
                                {
                                    ConduitType = type.Value,
                                    NominalDiameter = diameter.NominalDiameter,
                                    Size = displaySize
                                });
                            }
                        }

                    }
                }
                foreach (var size in conduitsAvailable)
                {
                    // A diameter match also flags the offset as present; when nothing matches by
                    // diameter or display size, a new offset of zero in the project's units is
                    // created and flagged present.
                    var foundOffset = WorksApplication.SettingsViewModel.GlobalSettings.BendOffsets.Find(x => x != null && x.FamilyType == size.ConduitType && x.ConduitSize == size.NominalDiameter);
                    if (foundOffset != null)
                    {
                        foundOffsets.Add(foundOffset);
                        foundOffset.Present = true;
                    }
                    else if ((foundOffset = WorksApplication.SettingsViewModel.GlobalSettings.BendOffsets.Find(x => x != null && x.FamilyType == size.ConduitType && x.ConduitSizeDisplay == size.Size)) != null)
                    {
                        foundOffsets.Add(foundOffset);
                    }
                    else
                    {
                        var offset = string.Empty;
                        if (WorksApplication.SettingsViewModel.GlobalSettings.ProjStandard == "Imperial")
                        {
                            offset = "0\"";
                        }
                        else
                        {
                            offset = "0mm";
                        }
                        foundOffsets.Add(new BendOffset()
                        {
                            FamilyType = size.ConduitType,
                            ConduitSize = size.NominalDiameter,
                            ConduitSizeDisplay = size.Size,
                            OffsetDisplay = offset,
                            Offset = 0,
                            Present = true
                        });
                    }
                }
            }
            catch(Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in GetBendOffsets-" + ex.Message + ".");
            }
            
            WorksApplication.SettingsViewModel.GlobalSettings.BendOffsets = foundOffsets;
        }

        /// <summary>
        /// Collects the first conduit of each selected conduit run.
        /// </summary>
        /// <param name="uiapp">The <see cref="UIApplication"/>.</param>
        internal static void SyncData(UIApplication uiapp)
        {
            try
            {


                Document doc = uiapp.ActiveUIDocument.Document;

                // List of element ids to select
                SelectedElements = new List<ElementId>();
                foreach (var runId in SelectedRuns)
                {
                    var conduitRun = doc.GetElement(new ElementId(runId)) as ConduitRun;
                    var memberIds = Utilities.GetConduitRunMembers(doc, null, conduitRun, true);
                    Element member = null;
                    foreach (var id in memberIds)
                    {
                        member = doc.GetElement(id);
                        if (member is Conduit)
                        {
                            SelectedElements.Add(member.Id);
                            break;
                        }
                    }
                }


                Transaction t = new Transaction(doc, "Sync Data");
                t.Start();
                if (RequestHandler.IsCanceled)
                {
                    t.RollBack();

                }
                else
                {
                    t.Commit();
                }
            }
            catch(Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in SyncData-" + ex.Message + ".");
            }
        }

        /// <summary>
        /// Opens a "Sync Data" transaction and runs the progress dialog in selection-sync mode with
        /// no file. All changes made while the dialog ran are committed, or rolled back when the
        /// request was cancelled; exceptions are logged.
        /// </summary>
        internal static void SyncSelection(UIApplication uiApp)
        {
            try
            {
                UIDocument uiDoc = uiApp.ActiveUIDocument;
                Document doc = uiDoc.Document;
                Selection sel = uiDoc.Selection;
                Transaction t = new Transaction(doc, "Sync Data");
                t.Start();
                frmProgressBar progress = new frmProgressBar("Sync Selection", uiDoc, "", 0);
                progress.ShowDialog();

                if (RequestHandler.IsCanceled)
                {
                    t.RollBack();

                }
                else
                {
                    t.Commit();
                }
            }
            catch(Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in SyncSelection-" + ex.Message + ".");
            }
        }

        /// <summary>
        /// Writes each value to the named writable parameter of every element, skipping elements
        /// whose current value already equals the new one so unchanged parameters are not set. It
        /// needs an open transaction from the caller, and one exception stops the remaining writes.
        /// </summary>
        internal static void SetParameterValues(Document doc, List<ElementId> elementIds, List<ParameterValue> parameterValues)
        {
            try
            {
                foreach (var parameter in parameterValues)
                {
                    foreach (var elementId in elementIds)
                    {
                        var ele = doc.GetElement(elementId);
                        var p = Utilities.GetParam(ele, parameter.Parameter, BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);
                        if (p != null && !p.IsReadOnly)
                        {
                            var currentValue = Utilities.GetParamValue(ele, parameter.Parameter, out bool updateable);

                            if (currentValue != parameter.Value)
                            {
                                p.Set(parameter.Value);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in SetParameterValues-" + ex.Message + ".");
            }
        }

        /// <summary>
        /// For each non-identifier data parameter, returns at most one value: the first one found,
        /// skipping ConduitRun elements, whose parameter has a value, is updateable and is
        /// non-empty. Empty values are accepted only when allowNulls is set. Example: element A
        /// with Panel "" and B with Panel "P2" give "P2", or "" from A when allowNulls is true.
        /// </summary>
        internal static List<ParameterValue> GetParameterValues(Document doc, List<ElementId> elementIds, bool allowNulls = false)
        {
            List<ParameterValue> parameterValues = new List<ParameterValue>();
            try
            {
                foreach (var dataParameter in WorksApplication.SettingsViewModel.GlobalSettings.DataParameters.Where(x => !x.Identifier))
                {
                    foreach (var elementId in elementIds)
                    {
                        var ele = doc.GetElement(elementId);
                        if (ele is ConduitRun)
                        {
                            continue;
                        }
                        Parameter param = Utilities.GetParam(ele, dataParameter.Value, BuiltInParameter.ALL_MODEL_TYPE_COMMENTS);

                        if (param != null && param.HasValue)
                        {
                            var value = string.Empty;
                            value = Utilities.GetParamValue(ele, dataParameter.Value, out bool updateable);

                            if ((!string.IsNullOrEmpty(value) || allowNulls) && updateable)
                            {
                                parameterValues.Add(new ParameterValue()
                                {
                                    Parameter = dataParameter.Value,
                                    Value = value,
                                    Updateable = updateable
                                });
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in GetParameterValues-" + ex.Message + ".");
            }



            return parameterValues;
        }

        /// <summary>
        /// Starting from a compatible conduit or fitting, collects it and the chain of compatible
        /// elements reached from each of its connectors, adding the RunId of every conduit met. The
        /// returned list therefore mixes element ids and run ids. An incompatible start returns an
        /// empty list.
        /// </summary>
        internal static List<ElementId> GetConnectedConduitElements(Document doc, Element ele)
        {
            List<ElementId> elementIds = new List<ElementId>();
            try
            {
                if (!CheckCompatibleElement(ele, elementIds)) { return elementIds; }
                // Add the initial element (conduit)
                elementIds.Add(ele.Id);
                if(ele is Conduit && !elementIds.Contains((ele as Conduit).RunId))
                {
                    elementIds.Add((ele as Conduit).RunId);
                }
                Element prevElement = ele;

                // Each connector of the start element begins its own chain, and elements already
                // collected are refused, so a chain never runs back over the other one.
                foreach (ConnectorInfo element in Utilities.GetAllConnectors(doc, prevElement, false))
                {
                    prevElement = null;
                    if (CheckCompatibleElement(element.conOwner, elementIds))
                    {
                        elementIds.Add(element.conOwner.Id);
                        if (element.conOwner is Conduit && !elementIds.Contains((element.conOwner as Conduit).RunId))
                        {
                            elementIds.Add((element.conOwner as Conduit).RunId);
                        }
                        prevElement = element.conOwner;

                        do
                        {
                            List<ConnectorInfo> cons = new List<ConnectorInfo>();
                            cons = Utilities.GetAllConnectors(doc, prevElement, false);
                            // prevElement is cleared before the search, so the chain ends when no
                            // neighbour qualifies.
                            prevElement = null;
                            foreach (ConnectorInfo nextElement in cons)
                            {
                                prevElement = null;
                                if (CheckCompatibleElement(nextElement.conOwner, elementIds))
                                {
                                    elementIds.Add(nextElement.conOwner.Id);
                                    if (nextElement.conOwner is Conduit && !elementIds.Contains((nextElement.conOwner as Conduit).RunId))
                                    {
                                        elementIds.Add((nextElement.conOwner as Conduit).RunId);
                                    }
                                    prevElement = nextElement.conOwner;
                                    // Only the first qualifying neighbour is followed; at a branch
                                    // the remaining neighbours are not explored.
                                    break;

                                }
                            }

                        } while (prevElement != null);
                    }
                }
            }
            catch(Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in GetConnectedConduitElements-" + ex.Message + ".");
            }


            return elementIds;
        }

        /// <summary>
        /// Accepts an element only when it is not null and not already collected, and is either a
        /// conduit or a conduit fitting whose part type is elbow or union.
        /// </summary>
        private static bool CheckCompatibleElement(Element ele, List<ElementId> elementIds)
        {
            try
            {
                if (ele == null) { return false; }
                if (elementIds.Contains(ele.Id)) { return false; }

                if (ele.Category.Id.IntegerValue != (int)BuiltInCategory.OST_Conduit
                    && ele.Category.Id.IntegerValue != (int)BuiltInCategory.OST_ConduitFitting)
                { return false; }
                //check elbow part type
                if ((ele.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting) && (Utilities.GetPartType(ele) != (int)Works.PartType.Elbow && Utilities.GetPartType(ele) != (int)Works.PartType.Union))
                {
                    return false;
                }
            }
            catch(Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in CheckCompatibleElement-" + ex.Message + ".");
            }
            return true;
        }
    }
}
