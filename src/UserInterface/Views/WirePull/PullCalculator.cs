/*
 * Runs a wire-pull check over the conduit systems of a Revit document and keeps one result per
 * system in a project object, which is saved as a JSON string in extensible storage on the
 * document's project information. UpdateProjectFromRevitModel sets a global in-command flag and a
 * shared worksharing processor, then opens a single transaction and calls ProcessRevitModel.
 * ProcessRevitModel builds the system graphs and, for each graph, checks the wires, the conduit
 * fill and the jam ratio. When those checks pass it runs the pull calculation and queues conduit
 * run parameter writes, then applies all queued writes at once. The outcome of those writes
 * decides whether the transaction commits or rolls back. Output collects a text report and raises
 * PropertyChanged, Retrieve loads saved data unless the constructor is told to reset, and Store
 * writes the data back.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Calrerel.Stratus.Works.Revit.Constants;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views.WirePull
{
    /// <summary>
    /// Holds the state for one document: its project results and the report text. The report is
    /// exposed through INotifyPropertyChanged so a bound view sees every change to Output.
    /// </summary>
    public class PullCalculator : INotifyPropertyChanged
    {
        // Per document
        private Autodesk.Revit.DB.Document _document;
        /// <summary>
        /// Null only until Retrieve, a full update or an incremental update creates it. Retrieve
        /// always leaves it non-null, even when loading fails.
        /// </summary>
        private Calrerel.Stratus.Works.Revit.Models.ConduitPullProject _project;
        /// <summary>
        /// Report text, reset to a "RESULTS" header at the start of each ProcessRevitModel run and
        /// then appended to for every system graph.
        /// </summary>
        private string _Output = "";

        //----------------------------------------------------------------
        public PullCalculator(Autodesk.Revit.DB.Document document, bool resetData)
        {
            // The document reference is kept for the lifetime of this object; the Document
            // property and SetAllNodesToResults read it back.
            _document = document;
            _project = null;

            // With resetData set, nothing is loaded. The project stays null until the next update
            // creates one.
            if (!resetData)
            {
                // Retrieve reads the stored JSON from the project information and falls back to an
                // empty project if nothing can be read.
                Retrieve();
            }
        }

        //----------------------------------------------------------------
        public void UpdateProjectFromRevitModel(List<ElementId> changedPartIds = null, bool bForceUpdate = false)
        {
            // Invalid and family documents return here silently, before the in-command flag or the
            // worksharing processor is touched.
            if (_document == null || !_document.IsValidObject || _document.IsFamilyDocument)
            {
                return;
            }

            // Only a full run that is not forced asks for confirmation. Calls that pass a list of
            // changed ids, such as OnRevitDocumentChange with a non-null list, never prompt.
            if (changedPartIds == null && !bForceUpdate)
            {
                // Should we display message ?
                if (MessageBox.Show("This command may take several minutes for large projects." + System.Environment.NewLine + System.Environment.NewLine + @"Are you ready to begin?",
                                    ApplicationData.APPNAME,
                                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    // Declining returns before the in-command flag is set, so no cleanup is needed
                    // on this path.
                    return;
                }
            }

            //----------------------------------------------------------------
            // Update settings so we know were are in a gfx update session
            WorksApplication.SettingsViewModel.RevitDependentSettings.InWirePullCalculatorCommand = true;

            // The flag reset and the processor clear below sit after the try/catch, so they run
            // whether the transaction work finishes normally or throws into the catch.
            try
            {
                using (Transaction transaction = new Transaction(_document, ApplicationData.APPNAME + " Wire Pull Calculator"))
                {
                    // The preprocessor is attached to this transaction. It is also published
                    // through the static WireWorksConduitConnectable.WorkSharingProcessor so that
                    // connectables created during the run can use it. The static is set back to
                    // null after the try/catch.
                    Calrerel.Stratus.Works.Revit.Application.WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor = Calrerel.Stratus.Works.Revit.Application.WorkSharingFailuresPreprocessor.ApplyToTransaction(transaction);
                    Calrerel.Stratus.Works.Revit.Models.WireWorksConduitConnectable.WorkSharingProcessor = workSharingFailuresPreprocessor;

                    // The transaction must be started before ProcessRevitModel, because that
                    // method creates parameters and filters and writes results into elements.
                    transaction.Start();

                    Calrerel.Stratus.Works.Revit.Helpers.ElementParameterUpdateManager.ParameterUpdateResult parameterResult;

                    // All element writes for the run happen inside this one transaction, so the
                    // commit or rollback chosen below applies to the whole run at once.
                    ProcessRevitModel(_document, changedPartIds, workSharingFailuresPreprocessor, out parameterResult);

                    // SucceededWithErrors means some queued parameter updates were blocked by
                    // worksharing. The user then decides whether to keep the partial changes.
                    if (parameterResult.Result == Calrerel.Stratus.Works.Revit.Helpers.ElementParameterUpdateManager.ParameterUpdateResult.UpdateResult.SucceededWithErrors)
                    {
                        List<string> errorMessages = new List<string>();

                        foreach (Element elem in parameterResult.WorksharingElementFailures)
                        {
                            // Each blocked element is listed as "id:name:category". A null Id or
                            // Category leaves that part blank instead of throwing.
                            errorMessages.Add(elem.Id?.ToString() + ":" + elem.Name + ":" + elem.Category?.ToString());
                        }

                        Calrerel.Stratus.Works.Revit.Helpers.WireWorksMessageBox wireWorksMessageBox = new Helpers.WireWorksMessageBox("WireWorks Parameter Update Manager",
                                                                       "The following items were not updated due to worksharing conflicts:", errorMessages,
                                                                       true, "Click yes to continue partially updated, or click no to rollback changes");
                        wireWorksMessageBox.ShowDialog();

                        // Only an explicit Yes commits the partial update. Every other dialog
                        // result rolls back every change made in this run.
                        if (wireWorksMessageBox.Result == MessageBoxResult.Yes)
                        {
                            transaction.Commit();
                        }
                        else
                        {
                            transaction.RollBack();
                        }
                    }
                    else if (parameterResult.Result == Calrerel.Stratus.Works.Revit.Helpers.ElementParameterUpdateManager.ParameterUpdateResult.UpdateResult.Failed)
                    {
                        MessageBox.Show("The current operation failed while updating parameters. All changes are being rolled back. Please try the command again",
                                        "Failed to Update Parameters", MessageBoxButton.OK, MessageBoxImage.Warning);

                        // A Failed result discards everything, including parameters and filters
                        // created during the run.
                        transaction.RollBack();
                    }
                    else
                    {
                        // Any other result commits the whole run.
                        transaction.Commit();
                    }
                }
            }
            catch (Exception exception)
            {
                // The exception is logged, and the full exception text is also shown to the user.
                Calrerel.Stratus.Works.Revit.Application.LogManager.Logger.Error(exception, @"There was a problem in the wire pull calculator command.");

                MessageBox.Show(@"There was a problem in the wire pull calculator command." + "\n\n" + exception.ToString(), ApplicationData.APPNAME);
            }

            //----------------------------------------------------------------
            Calrerel.Stratus.Works.Revit.Models.WireWorksConduitConnectable.WorkSharingProcessor = null;
            // Update settings so we know we are not in gfx update session anymore
            WorksApplication.SettingsViewModel.RevitDependentSettings.InWirePullCalculatorCommand = false;
        }

        //----------------------------------------------------------------
        private void ProcessRevitModel(Autodesk.Revit.DB.Document document, List<ElementId> changedPartIds, Calrerel.Stratus.Works.Revit.Application.WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor, out Calrerel.Stratus.Works.Revit.Helpers.ElementParameterUpdateManager.ParameterUpdateResult parameterResult)
        {
            // Declared outside the try so the catch can close the dialog if an exception occurs
            // mid-loop.
            Calrerel.Common.UI.ProgressDialog progressDialog = null;
            // The out parameter stays null unless the loop completes and ExecuteElementUpdates
            // returns.
            parameterResult = null;

            try
            {
                // Create parameters and filters for results
                Calrerel.Stratus.Works.Revit.ParameterDefinitions.WirePullDefinition.CreateConduitPullProjectParametersAndFilters(_document);

                // Start out results from scratch if a full update
                if (changedPartIds == null)
                {
                    // On a full run the project is created if missing and its results are cleared,
                    // so stale systems disappear. An incremental run keeps existing results and
                    // replaces them one system at a time further down.
                    if (_project == null)
                    {
                        _project = new Calrerel.Stratus.Works.Revit.Models.ConduitPullProject();
                    }

                    _project.Results.Clear();
                }

                // changedPartIds is passed through unchanged, and the connectable factory is built
                // on ConduitHelper.Instance. Every graph returned is processed by the loop below.
                List<Calrerel.Stratus.Works.Revit.Models.SystemGraph> systemGraphs = Calrerel.Stratus.Works.Revit.Helpers.SystemGraphHelper.GetSystemGraphs(_document, Calrerel.Stratus.Works.Revit.Application.LogManager.Logger, new Calrerel.Stratus.Works.Revit.Models.SystemGraphConfiguration(null, null, null, null, new Calrerel.Stratus.Works.Revit.Models.WireWorksConduitConnectableFactory(Calrerel.Stratus.Works.Revit.Helpers.ConduitHelper.Instance, null, false)), changedPartIds);

                if (changedPartIds == null)
                {
                    // A progress dialog is shown only on full runs. Its maximum is the graph
                    // count, and it advances once per graph.
                    progressDialog = new Calrerel.Common.UI.ProgressDialog(Calrerel.Stratus.Works.Revit.Constants.ApplicationData.APPNAME + " - Wire Pull Calculator", systemGraphs.Count);
                    progressDialog.Show();
                }

                // Gather RunID Parameter
                string runIDParameter = string.Empty;

                // Resolves the run ID parameter name. The first source is the RunIDMapping in the
                // Excel import configuration of the current electrical schematic project. The
                // fallback is the first selected global RunId parameter. An exception anywhere
                // here is swallowed, keeping whatever name was found so far, possibly none.
                try
                {
                    if ((Calrerel.Stratus.Works.Revit.DocumentManager.DocumentDataManager.Instance.CurrentDocumentData != null) &&
                        (Calrerel.Stratus.Works.Revit.DocumentManager.DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic != null) &&
                        (Calrerel.Stratus.Works.Revit.DocumentManager.DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic.Project != null))
                    {
                        Calrerel.Stratus.Works.Revit.Schedules.Feeder.ExcelImportConfiguration excelImportConfiguration = null;
                        excelImportConfiguration = Calrerel.Stratus.Works.Revit.DocumentManager.DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic.Project.GetConfiguration();

                        if (excelImportConfiguration != null)
                        {
                            if (excelImportConfiguration.WorksheetMap != null)
                            {
                                if (excelImportConfiguration.WorksheetMap.RunIDMapping != null)
                                {
                                    runIDParameter = excelImportConfiguration.WorksheetMap.RunIDMapping.ParameterName;
                                }
                            }
                        }
                    }

                    // A name that is only whitespace counts as missing, so the global setting is
                    // used instead.
                    if (string.IsNullOrEmpty(runIDParameter) || string.IsNullOrEmpty(runIDParameter.Trim()))
                    {
                        if (WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersRunId != null && WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersRunId.Count > 0)
                        {
                            runIDParameter = WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersRunId[0].Name;
                        }
                    }
                }
                catch (Exception)
                {
                }

                // This replaces the previous report rather than appending to it. Each later +=
                // also raises PropertyChanged.
                Output = @"RESULTS" + System.Environment.NewLine;

                foreach (Calrerel.Stratus.Works.Revit.Models.SystemGraph systemGraph in systemGraphs)
                {
                    if (progressDialog != null)
                    {
                        progressDialog?.Increment();
                    }

                    // Wire parameters on every element of the graph are upgraded before the anchor
                    // conduit's wires are read below.
                    UpgradeWireParameters(document, systemGraph, workSharingFailuresPreprocessor);

                    // One results object per graph. RunID stays empty when no run ID parameter
                    // name was found or the anchor is not a WireWorksConduitConnectable.
                    Calrerel.Stratus.Works.Revit.Models.ConduitPullResults results = new Calrerel.Stratus.Works.Revit.Models.ConduitPullResults(systemGraph)
                    {
                        RunID = String.Empty,
                    };

                    if (!string.IsNullOrEmpty(runIDParameter))
                    {
                        if ((systemGraph.SystemNode != null) && (systemGraph.SystemNode.AnchorConnectable != null))
                        {
                            if (systemGraph.SystemNode.AnchorConnectable is Calrerel.Stratus.Works.Revit.Models.WireWorksConduitConnectable)
                            {
                                results.RunID = (systemGraph.SystemNode.AnchorConnectable as Calrerel.Stratus.Works.Revit.Models.WireWorksConduitConnectable).GetParameterValue(runIDParameter);
                            }
                        }
                    }

                    // Stays 0 unless the anchor is a conduit with wires. It is later handed to the
                    // pull settings.
                    double conduitInsideDiameter = 0.0d;
                    // Tracks the wire record with the lowest tensile strength seen so far. It
                    // doubles as the "wire found" flag for the checks below.
                    Calrerel.Stratus.Works.Revit.Models.WireRecord wire = null;
                    // These three lists are parallel: entry i of each belongs to the same wire
                    // entry and is always added or cleared together.
                    List<Calrerel.Stratus.Works.Revit.Models.WireRecord> wiresList = new List<Calrerel.Stratus.Works.Revit.Models.WireRecord>();
                    List<int> wiresQuantityList = new List<int>();
                    List<double> wiresReelResistanceList = new List<double>();

                    // The anchor is read through the IConduit interface; if it is not a conduit,
                    // none of the wire lists are filled and the system ends up Invalid.
                    Calrerel.Stratus.Works.Revit.Interfaces.IConduit currentConduit = systemGraph.SystemNode.AnchorConnectable as Calrerel.Stratus.Works.Revit.Interfaces.IConduit;

                    if (currentConduit != null)
                    {
                        if (currentConduit.Wires != null && currentConduit.Wires.Count > 0)
                        {
                            conduitInsideDiameter = currentConduit.DiameterInside;
                            // NumWires sums the quantities of every wire entry, including entries
                            // that the loop below may reject.
                            results.NumWires = currentConduit.Wires.Sum(x => x.Quantity);

                            List<string> wireIDlist = new List<string>();

                            foreach (var w in currentConduit.Wires)
                            {
                                // Each wire entry is resolved against the wire database by its
                                // database name and ID.
                                Calrerel.Stratus.Works.Revit.Models.WireRecord wr = Calrerel.Stratus.Works.Revit.Models.WireDatabase.GetRecordByDatabaseAndId(w.Database, w.ID);

                                // An entry is accepted only if its record exists and its quantity
                                // is positive. A quantity of zero or less takes the same path as
                                // an unknown wire.
                                if (wr != null && w.Quantity > 0)
                                {
                                    wiresList.Add(wr);
                                    wiresQuantityList.Add(w.Quantity);
                                    wiresReelResistanceList.Add(w.ReelTension);

                                    // Example: strengths of 500, then 300, then 400. The first two
                                    // entries lower the minimum and the third does not. So wire
                                    // ends at 300, WireID lists only the first two entries, and
                                    // WireDatabase comes from the second.
                                    if (wire == null || wr.TensileStrength < wire.TensileStrength)
                                    {
                                        results.WireDatabase = w.Database;
                                        wireIDlist.Add(string.Format("{0} - {1}", w.Quantity, w.ID));

                                        wire = wr;
                                    }
                                }
                                else
                                {
                                    // The first bad entry empties all lists and nulls wire, so the
                                    // check below marks the whole system Invalid. The break skips
                                    // the remaining entries, while IDs collected earlier still
                                    // reach WireID.
                                    wire = null;
                                    wiresList.Clear();
                                    wiresQuantityList.Clear();
                                    wiresReelResistanceList.Clear();

                                    Output += System.Environment.NewLine + "ERROR - CANNOT FIND WIRE NAMED '" + w.Database + " : " + w.ID + "' FOR" + systemGraph.OutputTextShort() + System.Environment.NewLine;

                                    break;
                                }
                            }

                            if (wireIDlist.Count > 0)
                            {
                                // IDs are joined with a newline plus a space, so a multi-wire ID
                                // shows one "quantity - ID" pair per line.
                                results.WireID = string.Join(System.Environment.NewLine + " ", wireIDlist);
                            }
                        }
                    }

                    // A null wire covers three cases: no conduit anchor, no wires, or a rejected
                    // entry. Each of these marks every conduit in the graph Invalid and skips the
                    // fill, jam and pull steps.
                    if (wire == null || wiresList.Count == 0 || wiresList.Count != wiresQuantityList.Count || wiresList.Count != wiresReelResistanceList.Count)
                    {
                        results.TensionResult = "Invalid";
                        results.SidewallPressureResult = "Invalid";
                        results.TotalBendAngleResult = "Invalid";
                        // Pushes the Invalid results onto the anchor conduit, its single
                        // connections and all child nodes of the graph.
                        SetAllNodesToResults(systemGraph.SystemNode, results);

                        Output += System.Environment.NewLine + "ERROR - NO WIRE ASSIGNED FOR" + systemGraph.OutputTextShort() + System.Environment.NewLine;
                    }
                    else if (results.NumWires < 1)
                    {
                        results.TensionResult = "Invalid";
                        results.SidewallPressureResult = "Invalid";
                        results.TotalBendAngleResult = "Invalid";
                        SetAllNodesToResults(systemGraph.SystemNode, results);

                        Output += System.Environment.NewLine + "ERROR - CONDUCTOR QUANTITY MUST BE GREATER THAN ZERO FOR" + systemGraph.OutputTextShort() + System.Environment.NewLine;
                    }
                    else
                    {
                        string suffixText = "";
                        bool exceedsLimits = false;

                        if (systemGraph.SystemNode != null && systemGraph.SystemNode.AnchorConnectable != null)
                        {
                            // The setting is a percentage: a value of 40 becomes a ratio of 0.40.
                            double allowableFillArea = WorksApplication.SettingsViewModel.GlobalSettings.AllowableFillValue / 100d;

                            currentConduit = systemGraph.SystemNode.AnchorConnectable as Calrerel.Stratus.Works.Revit.Interfaces.IConduit;

                            if (currentConduit != null)
                            {
                                // Both areas use the same length unit, so their ratio is unitless.
                                // Example: inside diameter 1.0 gives an area of about 0.785. Three
                                // wires of diameter 0.3 give about 0.212. The ratio of about 0.27
                                // reports 27.0%, which is within a 40% limit.
                                double conduitArea = (Math.PI) * (currentConduit.DiameterInside / 2d) * (currentConduit.DiameterInside / 2d);
                                double totalWireArea = 0.0d;

                                for (int i = 0; i < wiresList.Count; i++)
                                {
                                    double wiresArea = wiresQuantityList[i] * (Math.PI) * (wiresList[i].Diameter / 2d) * (wiresList[i].Diameter / 2d);

                                    totalWireArea += wiresArea;
                                }

                                double actualAreaRatio = totalWireArea / conduitArea;

                                results.AllowableFillPercent = allowableFillArea * 100d;
                                results.ActualFillPercent = actualAreaRatio * 100d;

                                // Overfill sets TensionResult to "Exceeds Fill". Setting
                                // exceedsLimits skips both the jam check and the pull calculation.
                                if (actualAreaRatio > allowableFillArea)
                                {
                                    results.TensionResult = "Exceeds Fill";
                                    results.SidewallPressureResult = "Invalid";
                                    results.TotalBendAngleResult = "Invalid";
                                    SetAllNodesToResults(systemGraph.SystemNode, results);

                                    Output += System.Environment.NewLine + "ERROR - TOTAL WIRE AREA " + @"[" + (actualAreaRatio * 100d).ToString("F1") + "%] EXCEEDS ALLOWABLE FILL AREA " + @"[" + (allowableFillArea * 100d).ToString("F1") + @"%] IN CONDUIT FOR" + systemGraph.OutputTextShort() + System.Environment.NewLine;

                                    exceedsLimits = true;
                                }
                                else
                                {
                                    // Passing messages go into suffixText, which is written to the
                                    // report only if the pull calculation runs.
                                    suffixText += System.Environment.NewLine + "TOTAL WIRE AREA " + @"[" + (actualAreaRatio * 100d).ToString("F1") + "%] IS WITHIN THE ALLOWABLE FILL AREA " + @"[" + (allowableFillArea * 100d).ToString("F1") + @"%]";
                                }
                            }
                        }

                        // Determine if the jam ratio is out of range
                        if (!exceedsLimits && systemGraph.SystemNode != null && systemGraph.SystemNode.AnchorConnectable != null)
                        {
                            // The jam check runs only for more than two wires in total. Each wire
                            // entry is checked only when its own quantity is above one.
                            if (results.NumWires > 2)
                            {
                                double lowRange = WorksApplication.SettingsViewModel.GlobalSettings.JamRatioLowValue;
                                double highRange = WorksApplication.SettingsViewModel.GlobalSettings.JamRatioHighValue;

                                currentConduit = systemGraph.SystemNode.AnchorConnectable as Calrerel.Stratus.Works.Revit.Interfaces.IConduit;

                                if (currentConduit != null)
                                {
                                    for (int i = 0; i < wiresList.Count; i++)
                                    {
                                        if (wiresQuantityList[i] > 1)
                                        {
                                            // Example: inside diameter 1.0 and wire diameter 0.35
                                            // give 1.05 × 1.0 / 0.35 = 3.0. With a range of 2.8 to
                                            // 3.2 that is a jam. The bounds are strict, so a ratio
                                            // equal to either bound is not a jam.
                                            double jamRatio = 1.05d * currentConduit.DiameterInside / wiresList[i].Diameter;

                                            // Overwritten for each entry checked, so JamRatio
                                            // holds the last ratio computed before the loop ends
                                            // or breaks.
                                            results.JamRatio = jamRatio;

                                            if (lowRange < jamRatio && jamRatio < highRange)
                                            {
                                                results.TensionResult = "Jam Possible";
                                                results.SidewallPressureResult = "Invalid";
                                                results.TotalBendAngleResult = "Invalid";
                                                SetAllNodesToResults(systemGraph.SystemNode, results);

                                                Output += System.Environment.NewLine + "ERROR - WIRE JAM RATIO " + @"[" + jamRatio.ToString("F2") + @"] IS IN JAM RATIO RANGE " + @"[" + lowRange.ToString("F2") + " - " + highRange.ToString("F2") + @"] IN CONDUIT FOR" + systemGraph.OutputTextShort() + System.Environment.NewLine;

                                                exceedsLimits = true;

                                                // The first entry in the jam range marks the system
                                                // and stops the loop. Passing text gathered for
                                                // earlier entries is then dropped with suffixText.
                                                break;
                                            }

                                            suffixText += System.Environment.NewLine + @"CALCULATED WIRE JAM RATIO OF " + @"[" + jamRatio.ToString("F2") + @"] IS OUTSIDE THE JAM RATIO RANGE " + @"[" + lowRange.ToString("F2") + " - " + highRange.ToString("F2") + @"]";
                                        }
                                    }
                                }
                            }
                        }

                        if (!exceedsLimits)
                        {
                            // The safety factor setting is a percentage and is divided by 100,
                            // like the fill value. The other limits are passed as stored.
                            Calrerel.Stratus.Works.Revit.Application.ConduitPullSettings settings = new Calrerel.Stratus.Works.Revit.Application.ConduitPullSettings
                            {
                                SafetyFactor = WorksApplication.SettingsViewModel.GlobalSettings.SafetyFactorValue / 100.0d,
                                MaximumTotalBendAngle = WorksApplication.SettingsViewModel.GlobalSettings.MaximumTotalBendAngleValue,
                                UseReelResistanceMultiplier = WorksApplication.SettingsViewModel.GlobalSettings.ReelResistanceUseMultiplier,
                                ReelResistanceMultiplier = WorksApplication.SettingsViewModel.GlobalSettings.ReelResistanceMultiplierValue,
                                ConduitInsideDiameter = conduitInsideDiameter,
                                MaximumPullLength = WorksApplication.SettingsViewModel.GlobalSettings.MaximumPullLengthValue
                            };

                            // The parallel lists are copied into the settings in the same order,
                            // keeping the indexes aligned.
                            for (int i = 0; i < wiresList.Count; i++)
                            {
                                settings.Wires.Add(wiresList[i]);
                                settings.WiresQuantity.Add(wiresQuantityList[i]);
                                settings.WiresReelResistance.Add(wiresReelResistanceList[i]);
                            }

                            // The wire configuration text is stored on the results before the
                            // calculation runs.
                            results.WireConfiguration = settings.WireConfiguration();

                            // The calculator receives the results by ref and fills them.
                            // CalculatePull returns report text, to which the passing fill and jam
                            // messages are appended.
                            Calrerel.Stratus.Works.Revit.Services.ConduitPullCalculator calculator = new Calrerel.Stratus.Works.Revit.Services.ConduitPullCalculator(systemGraph, settings, ref results);
                            Output += calculator.CalculatePull() + suffixText + System.Environment.NewLine;

                            // Only queues run parameter updates. They are applied once for all
                            // graphs by ExecuteElementUpdates after the loop. Invalid, overfilled
                            // and jammed systems never queue run parameters.
                            SetConduitRunParameters(results, _document);
                        }
                    }

                    // A full run simply appends, since the results were cleared above. An
                    // incremental run replaces the entry for this system or appends a new one.
                    if (changedPartIds == null)
                    {
                        _project.Results.Add(results);
                    }
                    else
                    {
                        if (_project == null)
                        {
                            // The project can still be null here if the calculator was built with
                            // resetData and its first update is incremental.
                            _project = new Calrerel.Stratus.Works.Revit.Models.ConduitPullProject();
                        }

                        bool foundResult = false;

                        for (int i = 0; i < _project.Results.Count; i++)
                        {
                            // A stored result matches when its UniqueIds contain the anchor's
                            // UniqueId. Only the first match is replaced.
                            if (_project.Results[i].UniqueIds.Contains(systemGraph.SystemNode.AnchorConnectable.UniqueId))
                            {
                                foundResult = true;

                                _project.Results[i] = results;

                                break;
                            }
                        }

                        if (!foundResult)
                        {
                            _project.Results.Add(results);
                        }
                    }
                }

                // Applies every queued update in one call. Its result is what
                // UpdateProjectFromRevitModel uses to choose commit or rollback.
                parameterResult = Calrerel.Stratus.Works.Revit.Helpers.ElementParameterUpdateManager.Instance.ExecuteElementUpdates(_document, workSharingFailuresPreprocessor);

                if (progressDialog != null)
                {
                    progressDialog.Close(); progressDialog = null;
                }
            }
            catch (Exception exception)
            {
                // On any exception the dialog is closed, the error is logged and shown, and
                // parameterResult is left null.
                if (progressDialog != null)
                {
                    progressDialog.Close(); progressDialog = null;
                }

                Calrerel.Stratus.Works.Revit.Application.LogManager.Logger.Error(exception, @"There was a problem collecting conduit data in the wire pull calculator.");

                MessageBox.Show(@"There was a problem collecting conduit data in the wire pull calculator." + "\n\n" + exception.ToString(), ApplicationData.APPNAME);
            }
        }

        //-------------------------------------------------------------------
        private void UpgradeWireParameters(Document document, Calrerel.Stratus.Works.Revit.Models.SystemGraph systemGraph, Calrerel.Stratus.Works.Revit.Application.WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            // Visits every connectable in the graph, not just the anchor. Connectables whose
            // element no longer exists in the document are skipped.
            foreach (Calrerel.Stratus.Works.Revit.Interfaces.IConnectable c in systemGraph.GetAllConnectables())
            {
                Element elem = document.GetElement(c.UniqueId);

                if (elem != null)
                {
                    Wire.UpgradeWireParameters(elem, workSharingFailuresPreprocessor);
                }
            }
        }

        //------------------------------------------------------------------
        private void SetConduitRunParameters(Calrerel.Stratus.Works.Revit.Models.ConduitPullResults conduitPullResults, Document document)
        {
            // The shared update manager collects writes here; nothing is written until
            // ExecuteElementUpdates runs.
            Calrerel.Stratus.Works.Revit.Helpers.ElementParameterUpdateManager elementParameterUpdateManager = Calrerel.Stratus.Works.Revit.Helpers.ElementParameterUpdateManager.Instance;

            // Conduit runs are found from the first UniqueId of the results only; FirstOrDefault
            // yields null when the list is empty.
            string firstUniqueID = conduitPullResults.UniqueIds.FirstOrDefault();

            // The cache supplies the conduit run ids for that element; ids that do not resolve to
            // a ConduitRun are skipped below.
            ICollection<ElementId> conduitRunIdCollection = Calrerel.Stratus.Works.Revit.Caches.ElementIdToRunIdsCache.GetConduitRunIds(document.GetElement(firstUniqueID));

            // set conduit run parameters
            foreach (ElementId runId in conduitRunIdCollection)
            {
                Autodesk.Revit.DB.Electrical.ConduitRun conduitRun = document.GetElement(runId) as Autodesk.Revit.DB.Electrical.ConduitRun;

                if (conduitRun != null)
                {
                    bool haveTensionStart = false;
                    bool haveTensionMax = false;
                    bool haveSidewallMax = false;

                    // Scans the run's shared parameters for three GUIDs: tension start, maximum
                    // tension and sidewall pressure. When Rows is null or empty, no flags get set,
                    // so the result text parameters below are left unchanged as well.
                    foreach (Parameter p in conduitRun.Parameters)
                    {
                        if (p.IsShared)
                        {
                            Guid guid = p.GUID;

                            if (conduitPullResults.Rows != null && conduitPullResults.Rows.Count > 0)
                            {
                                // Tension start comes from the first row of the results; the
                                // maximums come from the results object itself.
                                double firstResultTensionStart = conduitPullResults.Rows.First().TensionStart;

                                if (guid == Calrerel.Stratus.Works.Revit.ParameterDefinitions.WirePullDefinition.TensionStartParameterGuid) // TENSION START
                                {
                                    // An infinite value is never written, but the flag is still
                                    // set, so the matching result text can still be written.
                                    if (!double.IsInfinity(firstResultTensionStart) &&
                                        !Calrerel.Stratus.Works.Revit.Helpers.ParameterHelper.CompareParameterValues(p, firstResultTensionStart))
                                    {
                                        // An update is queued only when the new value differs from
                                        // the parameter's current value, which avoids needless
                                        // writes to the element.
                                        elementParameterUpdateManager.AddUpdateData(conduitRun, p, firstResultTensionStart);
                                    }

                                    haveTensionStart = true;
                                }
                                else if (guid == Calrerel.Stratus.Works.Revit.ParameterDefinitions.WirePullDefinition.TensionEndParameterGuid) // TENSION MAX
                                {
                                    if (!double.IsInfinity(conduitPullResults.MaxTension) &&
                                        !Calrerel.Stratus.Works.Revit.Helpers.ParameterHelper.CompareParameterValues(p, conduitPullResults.MaxTension))
                                    {
                                        elementParameterUpdateManager.AddUpdateData(conduitRun, p, conduitPullResults.MaxTension);
                                    }

                                    haveTensionMax = true;
                                }
                                else if (guid == Calrerel.Stratus.Works.Revit.ParameterDefinitions.WirePullDefinition.SidewallPressureParameterGuid) // SIDEWALL PRESSURE
                                {
                                    if (!double.IsInfinity(conduitPullResults.MaxSidewallPressure) &&
                                        !Calrerel.Stratus.Works.Revit.Helpers.ParameterHelper.CompareParameterValues(p, conduitPullResults.MaxSidewallPressure))
                                    {
                                        elementParameterUpdateManager.AddUpdateData(conduitRun, p, conduitPullResults.MaxSidewallPressure);
                                    }

                                    haveSidewallMax = true;
                                }

                                // Stops scanning once all three parameters have been found.
                                if (haveTensionStart && haveTensionMax && haveSidewallMax)
                                {
                                    break;
                                }
                            }
                        }
                    }

                    // TensionResult text is written only to runs that carry the maximum tension
                    // parameter, and only if it differs from the stored text.
                    if (haveTensionMax)
                    {
                        foreach (Parameter p in conduitRun.Parameters)
                        {
                            if (p.IsShared && p.GUID == Calrerel.Stratus.Works.Revit.ParameterDefinitions.WirePullDefinition.TensionResultParameterGuid && 
                                !Calrerel.Stratus.Works.Revit.Helpers.ParameterHelper.CompareParameterValues(p, conduitPullResults.TensionResult))
                            {
                                elementParameterUpdateManager.AddUpdateData(conduitRun, p, conduitPullResults.TensionResult);

                                break;
                            }
                        }
                    }

                    // SidewallPressureResult text follows the same rule, gated on the sidewall
                    // pressure parameter.
                    if (haveSidewallMax)
                    {
                        foreach (Parameter p in conduitRun.Parameters)
                        {
                            if (p.IsShared && p.GUID == Calrerel.Stratus.Works.Revit.ParameterDefinitions.WirePullDefinition.SidewallPressureResultParameterGuid && 
                                !Calrerel.Stratus.Works.Revit.Helpers.ParameterHelper.CompareParameterValues(p, conduitPullResults.SidewallPressureResult))
                            {
                                elementParameterUpdateManager.AddUpdateData(conduitRun, p, conduitPullResults.SidewallPressureResult);

                                break;
                            }
                        }
                    }
                }
            }
        }

        //------------------------------------------------------------------
        private void SetAllNodesToResults(Calrerel.Stratus.Works.Revit.Models.SystemNode node, Calrerel.Stratus.Works.Revit.Models.ConduitPullResults conduitPullResults)
        {
            // Needs a node, an anchor with a non-empty UniqueId, and a document. If any is
            // missing, this node and its whole subtree are skipped, because the child loop sits
            // inside this check.
            if (node != null && node.AnchorConnectable != null && !string.IsNullOrEmpty(node.AnchorConnectable.UniqueId) && Document != null)
            {
                if (node.AnchorConnectable is Calrerel.Stratus.Works.Revit.Interfaces.IConduit)
                {
                    // Results are written only while the anchor's element still exists and is
                    // valid in the document.
                    Element elem = Document.GetElement(node.AnchorConnectable.UniqueId);

                    if (elem != null && elem.IsValidObject)
                    {
                        (node.AnchorConnectable as Calrerel.Stratus.Works.Revit.Interfaces.IConduit).SetPullCalculationResult(0.0d, conduitPullResults, true);

                        // Conduits on either side of each single connection receive the same
                        // results, with 0.0 as the first argument as for the anchor.
                        foreach (Calrerel.Stratus.Works.Revit.Models.Connection c in node.SingleConnections)
                        {
                            if (c.Connectable1 is Calrerel.Stratus.Works.Revit.Interfaces.IConduit)
                            {
                                (c.Connectable1 as Calrerel.Stratus.Works.Revit.Interfaces.IConduit).SetPullCalculationResult(0.0d, conduitPullResults, true);
                            }

                            if (c.Connectable2 is Calrerel.Stratus.Works.Revit.Interfaces.IConduit)
                            {
                                (c.Connectable2 as Calrerel.Stratus.Works.Revit.Interfaces.IConduit).SetPullCalculationResult(0.0d, conduitPullResults, true);
                            }
                        }
                    }
                }

                // Recurses depth-first through child nodes, so one call covers the whole tree of
                // the graph.
                foreach (Calrerel.Stratus.Works.Revit.Models.SystemNode subNode in node.ChildNodes)
                {
                    SetAllNodesToResults(subNode, conduitPullResults);
                }
            }
        }

        //----------------------------------------------------------------
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged for the given name; nothing happens when there are no
        /// subscribers.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        //----------------------------------------------------------------
        public Autodesk.Revit.DB.Document Document
        {
            // Returns the document passed to the constructor; SetAllNodesToResults reads it
            // through this property.
            get { return _document; }
        }

        public Calrerel.Stratus.Works.Revit.Models.ConduitPullProject Project
        {
            // Null only if no Retrieve or update has created a project yet.
            get { return _project; }
        }

        public string Output
        {
            // The report text built during the last ProcessRevitModel run.
            get { return _Output; }
            set
            {
                // Every assignment, including the += appends, goes through this setter.
                _Output = value;

                // Raised on every set, even when the text does not change.
                NotifyPropertyChanged("Output");
            }
        }

        //----------------------------------------------------------------
        internal void Store()
        {
            // SetEntity modifies the document, so Revit requires an open transaction. Otherwise it
            // throws, and the catch only logs the error.
            try
            {
                // For some document, ProjectInformation is null. For example, the project environment rfa. 
                if (_document.ProjectInformation == null) { return; }

                // Stays empty when there is no project, so an empty string is stored.
                string jsonStr = "";

                // The whole project is serialized to one JSON string.
                if (_project != null)
                {
                    jsonStr = _project.GetJSON();
                }

                // The entity holds a single string field carrying the whole project as JSON.
                Entity entity = new Entity(ElectricalWirePullCalculatorDataSchema);
                Field field = ElectricalWirePullCalculatorDataSchema.GetField(_ElectricalWirePullCalculatorDataSchemaJSONField);
                entity.Set(field, jsonStr);

                // Setting the entity replaces any earlier data of this schema on the project
                // information.
                _document.ProjectInformation.SetEntity(entity);
            }
            catch (Exception exception)
            {
                Calrerel.Stratus.Works.Revit.Application.LogManager.Logger.Error(exception, @"Unable to store electrical wire pull calculator data in document's project information.");
            }
        }

        //
        // READ
        //
        private static Guid _ElectricalWirePullCalculatorDataSchemaGuid = new Guid("31F26826-1979-4215-9B14-8AC7CF5A28B2");
        /// <summary>
        /// Field name shared by the schema builder, Store and Retrieve; all three must agree.
        /// </summary>
        private static string _ElectricalWirePullCalculatorDataSchemaJSONField = "JSON";
        /// <summary>
        /// Cached for the whole session and shared by every calculator instance.
        /// </summary>
        private static Schema _ElectricalWirePullCalculatorDataSchema = null;

        internal void Retrieve()
        {
            try
            {
                // Documents without project information skip loading and fall through to the
                // empty-project fallback.
                if (_document.ProjectInformation != null)
                {
                    string data = "";

                    // Any entity found is read only when its schema GUID matches the calculator's
                    // schema.
                    Entity entity = _document.ProjectInformation.GetEntity(ElectricalWirePullCalculatorDataSchema);

                    // With no matching entity, data stays empty.
                    if (entity != null && entity.SchemaGUID == _ElectricalWirePullCalculatorDataSchemaGuid)
                    {
                        data = entity.Get<string>(ElectricalWirePullCalculatorDataSchema.GetField(_ElectricalWirePullCalculatorDataSchemaJSONField));
                    }

                    // Whatever CreateFromJsonString returns is kept; a null result is replaced
                    // below.
                    _project = Calrerel.Stratus.Works.Revit.Models.ConduitPullProject.CreateFromJsonString(data);
                }
            }
            catch (Exception exception)
            {
                Calrerel.Stratus.Works.Revit.Application.LogManager.Logger.Error(exception, @"Unable to retrieve electrical wire pull calculator data from document's project information.");
            }

            // Runs after the try/catch, so a failed read still leaves a usable empty project.
            if (_project == null)
            {
                _project = new Calrerel.Stratus.Works.Revit.Models.ConduitPullProject();
            }
        }

        //
        // EXTENSION
        //

        private static Schema ElectricalWirePullCalculatorDataSchema
        {
            get
            {
                // The schema is looked up, or built if not yet registered, only once and cached in
                // a static field for later calls.
                if (_ElectricalWirePullCalculatorDataSchema == null)
                {
                    // Lookup finds the schema if it is already registered in the session.
                    _ElectricalWirePullCalculatorDataSchema = Schema.Lookup(_ElectricalWirePullCalculatorDataSchemaGuid);
                }

                if (_ElectricalWirePullCalculatorDataSchema == null)
                {
                    // Otherwise a new public read/write schema with the same GUID is built, so
                    // later lookups find it.
                    SchemaBuilder schemaBuilder = new SchemaBuilder(_ElectricalWirePullCalculatorDataSchemaGuid);
                    schemaBuilder.SetReadAccessLevel(AccessLevel.Public);
                    schemaBuilder.SetWriteAccessLevel(AccessLevel.Public);
                    schemaBuilder.SetVendorId("CALREREL");
                    schemaBuilder.SetSchemaName("ElectricalWirePullCalculatorData");

                    // create single string field to hold everything
                    schemaBuilder.AddSimpleField(_ElectricalWirePullCalculatorDataSchemaJSONField, typeof(string)).SetDocumentation("JSON electrical wire pull calculator data");

                    // Finish registers the schema and returns it for caching.
                    _ElectricalWirePullCalculatorDataSchema = schemaBuilder.Finish();
                }

                // Both Store and Retrieve get the schema through this property.
                return _ElectricalWirePullCalculatorDataSchema;
            }
        }

        /// <summary>
        /// Forwards document changes to an incremental update. A non-null list skips the prompt and
        /// replaces only the affected results.
        /// </summary>
        internal void OnRevitDocumentChange(List<ElementId> changedPartIds)
        {
            // bForceUpdate is left false, so a null list here still brings up the confirmation
            // prompt.
            UpdateProjectFromRevitModel(changedPartIds);
        }
    }
}
