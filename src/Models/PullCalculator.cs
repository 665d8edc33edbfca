/*
 * Runs the wire pull calculation over conduit systems in the Revit model and saves the results as
 * JSON in the project information. UpdateProjectFromRevitModel opens one transaction and calls
 * ProcessRevitModel, which builds system graphs, checks fill and jam ratio for each graph, and
 * runs the pull calculation when both pass. It then queues conduit run parameter writes and
 * applies them with ElementParameterUpdateManager. The commit or rollback choice depends on the
 * parameter update result. Results go into a ConduitPullProject that Retrieve loads from an
 * Extensible Storage entity and Store writes back. Output collects a text report and raises
 * PropertyChanged for bound views.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Calrerel.Common.UI;
using Calrerel.Stratus.Works.Revit.Application; //WorkSharingFailuresPreprocessor
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Interfaces;
using Calrerel.Stratus.Works.Revit.ParameterDefinitions; //WirePullDefinition
using Calrerel.Stratus.Works.Revit.Schedules.Feeder; //ExcelImportConfiguration
using Calrerel.Stratus.Works.Revit.Services; //ConduitPullCalculator
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.ExtensibleStorage;

using Document = Autodesk.Revit.DB.Document;
using Element = Autodesk.Revit.DB.Element;

namespace Calrerel.Stratus.Works.Revit.Models
{
    /// <summary>
    /// Holds one document's pull project and report text. The constructor loads any stored project,
    /// so Project is never null after construction.
    /// </summary>
    public class PullCalculator : INotifyPropertyChanged
    {
        /// <summary>
        /// The Revit document read and modified by every operation here. It is set once in the
        /// constructor.
        /// </summary>
        private Document _document = null;
        /// <summary>
        /// The persisted project whose Results list one ConduitPullResults per calculated system
        /// graph. Retrieve always replaces it with a non-null instance.
        /// </summary>
        private ConduitPullProject _project = null;
        /// <summary>
        /// Backing text for Output. It is reset to a header at the start of each calculation and
        /// appended to for each graph.
        /// </summary>
        private string _Output = "";

        /// <summary>
        /// Stores the document and then loads any saved project from its project information,
        /// falling back to an empty project.
        /// </summary>
        public PullCalculator(Document document)
        {
            this._document = document;
            this._project = null;

            this.Retrieve();
        }

        /// <summary>
        /// Recalculates either every system (changedPartIds null) or only the graphs that touch the
        /// given element ids. bForceUpdate only suppresses the confirmation prompt for a full run.
        /// All model changes happen in one transaction, which is committed or rolled back as a
        /// whole.
        /// </summary>
        public void UpdateProjectFromRevitModel(List<ElementId> changedPartIds = null, bool bForceUpdate = false)
        {
            // Returns without doing anything for a missing or closed document, and for family
            // documents.
            if ((this._document is null) || !this._document.IsValidObject || this._document.IsFamilyDocument)
            {
                return;
            }

            // The prompt appears only for a full run started without bForceUpdate. Incremental
            // runs from document changes never prompt. Answering No returns before the flag and
            // transaction are touched.
            if ((changedPartIds is null) && !bForceUpdate)
            {
                if (System.Windows.MessageBox.Show("This command may take several minutes for large projects." + Environment.NewLine + Environment.NewLine +
                    "Are you ready to begin?", ApplicationData.APPNAME, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }
            }

            // This flag is raised for the whole run and lowered at the end even after an
            // exception, because the catch below swallows every exception.
            WorksApplication.SettingsViewModel.RevitDependentSettings.InWirePullCalculatorCommand = true;

            try
            {
                // The using block disposes the transaction on every path. A transaction that was
                // started but never committed is rolled back by Revit on disposal.
                using (Transaction docTransaction = new Transaction(_document, ApplicationData.APPNAME + " Wire Pull Calculator"))
                {
                    // One preprocessor is shared by this transaction, the static
                    // WorkSharingProcessor of the connectables, wire parameter upgrades and the
                    // final element updates. This lets all worksharing failures from the run be
                    // reported together.
                    WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor = WorkSharingFailuresPreprocessor.ApplyToTransaction(docTransaction);
                    WireWorksConduitConnectable.WorkSharingProcessor = workSharingFailuresPreprocessor;

                    docTransaction.Start();

                    ElementParameterUpdateManager.ParameterUpdateResult parameterResult = null;
                    // ProcessRevitModel catches its own exceptions and may leave parameterResult
                    // null. In that case reading Result below throws into the outer catch, and the
                    // started transaction is disposed without a commit.
                    ProcessRevitModel(this._document, changedPartIds, workSharingFailuresPreprocessor, out parameterResult);

                    // Partial success means some elements could not be edited because of
                    // worksharing. The user chooses whether to keep the edits that succeeded or
                    // undo everything.
                    if (parameterResult.Result == ElementParameterUpdateManager.ParameterUpdateResult.UpdateResult.SucceededWithErrors)
                    {
                        List<string> strings = new List<string>();
                        foreach (Element failureElement in parameterResult.WorksharingElementFailures)
                        {
                            // Each line shows id, name and category, separated by colons. The
                            // null-conditional operators keep a missing id or category from
                            // throwing.
                            strings.Add(failureElement.Id?.ToString() + ":" + failureElement.Name + ":" + failureElement.Category?.ToString());
                        }

                        WireWorksMessageBox cbox = new WireWorksMessageBox("WireWorks Parameter Update Manager", "The following items were not updated due to worksharing conflicts:",
                            strings, true, "Click yes to continue partially updated, or click no to rollback changes");
                        cbox.ShowDialog();
                        if (cbox.Result == MessageBoxResult.Yes)
                        {
                            docTransaction.Commit();
                        }
                        else
                        {
                            docTransaction.RollBack();
                        }
                    }
                    else if (parameterResult.Result == ElementParameterUpdateManager.ParameterUpdateResult.UpdateResult.Failed)
                    {
                        // On a full failure nothing is kept. The user is told, and the whole
                        // transaction is undone.
                        MessageBox.Show("The current operation failed while updating parameters. All changes are being rolled back. Please try the command again",
                            "Failed to Update Parameters", MessageBoxButton.OK, MessageBoxImage.Warning);
                        docTransaction.RollBack();
                    }
                    else
                    {
                        // Any other result is committed as is.
                        docTransaction.Commit();
                    }
                }
            }
            catch (Exception excThrown)
            {
                // Logs the exception and shows it with its stack trace. The method then continues
                // to the cleanup below instead of rethrowing.
                LogManager.Logger.Error(excThrown, "There was a problem in the wire pull calculator command.");

                System.Windows.MessageBox.Show("There was a problem in the wire pull calculator command.\n\n" + excThrown, ApplicationData.APPNAME);
            }

            // Clears the shared static preprocessor so connectables used outside this command do
            // not keep a reference to a finished transaction.
            WireWorksConduitConnectable.WorkSharingProcessor = null;
            WorksApplication.SettingsViewModel.RevitDependentSettings.InWirePullCalculatorCommand = false;
        }

        /// <summary>
        /// Must run inside an open transaction, because it creates parameters and filters and
        /// applies element updates. Each graph gets a ConduitPullResults that is either marked
        /// Invalid or filled by ConduitPullCalculator. Parameter writes are only queued during the
        /// loop and applied at the end, and the outcome of that step comes back through
        /// parameterResult.
        /// </summary>
        private void ProcessRevitModel(Document document, List<ElementId> changedPartIds, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor, out ElementParameterUpdateManager.ParameterUpdateResult parameterResult)
        {
            ProgressDialog progress = null;
            parameterResult = null;
            try
            {
                // Ensures the project parameters and filters used by the pull results exist before
                // any value is written to them.
                WirePullDefinition.CreateConduitPullProjectParametersAndFilters(_document);

                // A full run rebuilds Results from scratch. An incremental run keeps existing
                // entries and replaces only the ones for recalculated graphs.
                if (changedPartIds is null)
                {
                    this._project.Results.Clear();
                }

                //Get every system that has wire worked into it
                var systemGraphs = SystemGraphHelper.GetSystemGraphs(this._document, LogManager.Logger,
                    new SystemGraphConfiguration(null, null, null, null, new WireWorksConduitConnectableFactory(ConduitHelper.Instance, null, false)), changedPartIds);

                // The progress dialog is shown only for full runs, with one step per graph.
                // Incremental runs triggered by document changes stay silent.
                if (changedPartIds is null)
                {
                    progress = new ProgressDialog(ApplicationData.APPNAME + " - Wire Pull Calculator", systemGraphs.Count);
                    progress.Show();
                }

                //Feeder
                string runIDParameter = string.Empty;
                // Looks up the run ID parameter name from the electrical schematic's import
                // configuration. Any missing link in the chain, or an exception, leaves it empty,
                // so RunID stays empty for every result.
                try
                {
                    if ((DocumentManager.DocumentDataManager.Instance.CurrentDocumentData != null) && 
                        (DocumentManager.DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic != null) &&
                        (DocumentManager.DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic.Project != null))
                    {
                        ExcelImportConfiguration configuration = null;
                        configuration = DocumentManager.DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic.Project.GetConfiguration();
                        if ((configuration != null) && (configuration.WorksheetMap != null) && (configuration.WorksheetMap.RunIDMapping != null))
                        {
                            runIDParameter = configuration.WorksheetMap.RunIDMapping.ParameterName;
                        }
                    }
                }
                catch (Exception exc)
                {
                    LogManager.Logger.Error(exc, exc.Message);
                }

                //Do all calculations
                Output = "RESULTS" + Environment.NewLine;

                // Each system graph produces exactly one ConduitPullResults, whichever branch
                // below it takes. It is then added to Results or replaces a matching entry. Wire
                // parameters on the graph's elements are upgraded first.
                foreach (SystemGraph systemGraph in systemGraphs)
                {
                    if (!(progress is null))
                    {
                        progress.Increment();
                    }

                    //Update wire parameters
                    UpgradeWireParameters(document, systemGraph, workSharingFailuresPreprocessor);

                    ConduitPullResults conduitPullResults = new ConduitPullResults(systemGraph);
                    conduitPullResults.RunID = string.Empty;
                    // RunID is read from the anchor element only when it is a
                    // WireWorksConduitConnectable and a parameter name was configured.
                    if (!string.IsNullOrEmpty(runIDParameter) && (systemGraph.SystemNode != null) && (systemGraph.SystemNode.AnchorConnectable != null) &&
                        (systemGraph.SystemNode.AnchorConnectable is WireWorksConduitConnectable))
                    {
                        conduitPullResults.RunID = (systemGraph.SystemNode.AnchorConnectable as WireWorksConduitConnectable).GetParameterValue(runIDParameter);
                    }

                    // These three lists are kept parallel, with one entry per distinct wire type.
                    // An index refers to the same wire in all three, and later steps rely on this.
                    double conduitDiameterInside = 0;
                    WireRecord heavyWireRecord = null;
                    List<WireRecord> wires = new List<WireRecord>();
                    List<int> wiresQuantity = new List<int>();
                    List<double> wiresReelTension = new List<double>();

                    //Get conduit values
                    IConduit conduit = systemGraph.SystemNode.AnchorConnectable as IConduit;
                    // A graph without a conduit anchor, or with no wires, skips collection.
                    // heavyWireRecord then stays null and the graph is marked Invalid below.
                    if (!(conduit is null) && !(conduit.Wires is null) && (conduit.Wires.Count > 0))
                    {
                        conduitDiameterInside = conduit.DiameterInside;

                        // NumWires sums the quantities of every wire on the conduit, before any
                        // record lookup. For example, 3 of one type and 1 of another gives 4.
                        conduitPullResults.NumWires = conduit.Wires.Sum(x => x.Quantity);

                        List<string> wireNames = new List<string>();

                        foreach (IWire wire in conduit.Wires)
                        {
                            // Each wire is resolved to its database record, which supplies the
                            // diameter and tensile strength used in the fill, jam and pull steps.
                            WireRecord wireRecord = WireDatabase.GetRecordByDatabaseAndId(wire.Database, wire.ID);
                            if ((wireRecord != null) && (wire.Quantity > 0))
                            {
                                wires.Add(wireRecord);
                                wiresQuantity.Add(wire.Quantity);
                                wiresReelTension.Add(wire.ReelTension);

                                // Keeps the record with the lowest TensileStrength seen so far in
                                // heavyWireRecord. Its database becomes the result's WireDatabase,
                                // and a "quantity - id" name is recorded each time the held record
                                // changes.
                                if ((heavyWireRecord is null) || (wireRecord.TensileStrength < heavyWireRecord.TensileStrength))
                                {
                                    conduitPullResults.WireDatabase = wire.Database;
                                    wireNames.Add(string.Format("{0} - {1}", wire.Quantity, wire.ID));
                                    heavyWireRecord = wireRecord;
                                }
                            }
                            else
                            {
                                // A wire with no record, or with a quantity that is not positive,
                                // discards everything collected for this conduit and stops the
                                // loop. The graph then falls into the Invalid branch, with this
                                // error added to the report.
                                heavyWireRecord = null;
                                wires.Clear();
                                wiresQuantity.Clear();
                                wiresReelTension.Clear();

                                Output += Environment.NewLine + "ERROR - CANNOT FIND WIRE NAMED '" + wire.Database + " : " + wire.ID + "' FOR" + systemGraph.OutputTextShort() +
                                    Environment.NewLine;
                                break;
                            }
                        }

                        // Names are joined with a newline plus a space, so WireID shows one wire
                        // per line.
                        if (wireNames.Count > 0)
                        {
                            conduitPullResults.WireID = string.Join(Environment.NewLine + " ", wireNames);
                        }
                    }

                    // Missing wire data or mismatched list lengths mark all three results Invalid
                    // on every conduit of the graph. No fill, jam or pull calculation is
                    // attempted.
                    if ((heavyWireRecord is null) || (wires.Count == 0) || (wires.Count != wiresQuantity.Count) || (wires.Count != wiresReelTension.Count))
                    {
                        conduitPullResults.TensionResult = "Invalid";
                        conduitPullResults.SidewallPressureResult = "Invalid";
                        conduitPullResults.TotalBendAngleResult = "Invalid";
                        SetAllNodesToResults(systemGraph.SystemNode, conduitPullResults);
                        Output += Environment.NewLine + "ERROR - NO WIRE ASSIGNED FOR" + systemGraph.OutputTextShort() + Environment.NewLine;
                    }
                    else if (conduitPullResults.NumWires < 1)
                    {
                        // This branch is taken when the summed quantity is below one even though a
                        // record was found.
                        conduitPullResults.TensionResult = "Invalid";
                        conduitPullResults.SidewallPressureResult = "Invalid";
                        conduitPullResults.TotalBendAngleResult = "Invalid";
                        SetAllNodesToResults(systemGraph.SystemNode, conduitPullResults);
                        Output += Environment.NewLine + "ERROR - CONDUCTOR QUANTITY MUST BE GREATER THAN ZERO FOR" + systemGraph.OutputTextShort() + Environment.NewLine;
                    }
                    else
                    {
                        // The fill and jam checks set this flag to skip the pull calculation.
                        // Their results have already been written to the graph's nodes when that
                        // happens.
                        bool bStopCalculation = false;

                        //Get max fill ratio
                        string fillOutput = "";
                        if ((systemGraph.SystemNode != null) && (systemGraph.SystemNode.AnchorConnectable != null))
                        {
                            // The setting is a percentage, so 40 becomes 0.40 here.
                            double maxFillRatio = WorksApplication.SettingsViewModel.GlobalSettings.AllowableFillValue / 100.0;

                            conduit = systemGraph.SystemNode.AnchorConnectable as IConduit;
                            if (!(conduit is null))
                            {
                                // conduitRadius holds the conduit's inside cross-sectional area,
                                // and wireRadius below holds quantity times one wire's area. Both
                                // are in the same units, so their ratio is a fill fraction.
                                double conduitRadius = Math.PI * (conduit.DiameterInside / 2) * (conduit.DiameterInside / 2);

                                double allWiresAreaSum = 0;
                                for (int iWire = 0; iWire < wires.Count; iWire++)
                                {
                                    double wireRadius = wiresQuantity[iWire] * Math.PI * (wires[iWire].Diameter / 2) * (wires[iWire].Diameter / 2);
                                    allWiresAreaSum += wireRadius;
                                }

                                // Worked example: inside diameter 1.0 gives 0.785, and three wires
                                // of diameter 0.3 give 3 × 0.0707 = 0.212. The fill ratio is 0.27
                                // (27%), which passes a 40% allowance.
                                double fillRatio = allWiresAreaSum / conduitRadius;
                                conduitPullResults.AllowableFillPercent = maxFillRatio * 100;
                                conduitPullResults.ActualFillPercent = fillRatio * 100;

                                // Exceeding the fill marks Tension as "Exceeds Fill" and the other
                                // two results Invalid, then stops this graph's calculation.
                                if (fillRatio > maxFillRatio)
                                {
                                    conduitPullResults.TensionResult = "Exceeds Fill";
                                    conduitPullResults.SidewallPressureResult = "Invalid";
                                    conduitPullResults.TotalBendAngleResult = "Invalid";
                                    SetAllNodesToResults(systemGraph.SystemNode, conduitPullResults);
                                    Output += Environment.NewLine + "ERROR - TOTAL WIRE AREA [" + (fillRatio * 100).ToString("F1") + "%] EXCEEDS ALLOWABLE FILL AREA [" +
                                        (maxFillRatio * 100).ToString("F1") + "%] IN CONDUIT FOR" + systemGraph.OutputTextShort() + Environment.NewLine;
                                    bStopCalculation = true;
                                }
                                else
                                {
                                    fillOutput += Environment.NewLine + "TOTAL WIRE AREA [" + (fillRatio * 100).ToString("F1") + "%] IS WITHIN THE ALLOWABLE FILL AREA [" +
                                        (maxFillRatio * 100).ToString("F1") + "%]";
                                }
                            }
                        }


                        //Get JamRatio
                        if (!bStopCalculation && (systemGraph.SystemNode != null) && (systemGraph.SystemNode.AnchorConnectable != null) && (conduitPullResults.NumWires > 2))
                        {
                            // The jam check runs only when the conduit holds more than two wires
                            // in total, and only if the fill check passed.
                            double jamRatioRange1 = WorksApplication.SettingsViewModel.GlobalSettings.JamRatioLowValue;
                            double jamRatioRange2 = WorksApplication.SettingsViewModel.GlobalSettings.JamRatioHighValue;

                            conduit = systemGraph.SystemNode.AnchorConnectable as IConduit;
                            if (!(conduit is null))
                            {
                                for (int iWireToIgnore = 0; iWireToIgnore < wires.Count; iWireToIgnore++)
                                {
                                    // Only a wire type pulled in quantity greater than one is
                                    // tested, using that type's own diameter. JamRatio ends up
                                    // holding the last value computed.
                                    if (wiresQuantity[iWireToIgnore] > 1)
                                    {
                                        // Worked example: inside diameter 1.0 and wire diameter
                                        // 0.35 give 1.05 × 1.0 / 0.35 = 3.0.
                                        double jamRatio = 1.05 * conduit.DiameterInside / wires[iWireToIgnore].Diameter;
                                        conduitPullResults.JamRatio = jamRatio;
                                        // The bounds are exclusive, so a ratio equal to either
                                        // configured value is treated as outside the jam range.
                                        // Inside the range, the current results are written to the
                                        // nodes and the remaining wires are not checked.
                                        if (jamRatioRange1 < jamRatio && jamRatio < jamRatioRange2)
                                        {
                                            SetAllNodesToResults(systemGraph.SystemNode, conduitPullResults);
                                            Output += Environment.NewLine + "ERROR - WIRE JAM RATIO [" + jamRatio.ToString("F2") + "] IS IN JAM RATIO RANGE [" +
                                                jamRatioRange1.ToString("F2") + " - " + jamRatioRange2.ToString("F2") + "] IN CONDUIT FOR" +
                                                systemGraph.OutputTextShort() + Environment.NewLine;
                                            bStopCalculation = true;
                                            break;
                                        }
                                        else
                                        {
                                            fillOutput += Environment.NewLine + "CALCULATED WIRE JAM RATIO OF [" + jamRatio.ToString("F2") + "] IS OUTSIDE THE JAM RATIO RANGE [" +
                                                jamRatioRange1.ToString("F2") + " - " + jamRatioRange2.ToString("F2") + "]";
                                        }
                                    }
                                }
                            }
                        }

                        if (!bStopCalculation)
                        {
                            // The safety factor setting is divided by 100. The conduit diameter
                            // here is the one read during wire collection.
                            ConduitPullSettings conduitPullSettings = new ConduitPullSettings()
                            {
                                SafetyFactor = WorksApplication.SettingsViewModel.GlobalSettings.SafetyFactorValue / 100,
                                MaximumTotalBendAngle = WorksApplication.SettingsViewModel.GlobalSettings.MaximumTotalBendAngleValue,
                                UseReelResistanceMultiplier = WorksApplication.SettingsViewModel.GlobalSettings.ReelResistanceUseMultiplier,
                                ReelResistanceMultiplier = WorksApplication.SettingsViewModel.GlobalSettings.ReelResistanceMultiplierValue,
                                ConduitInsideDiameter = conduitDiameterInside,
                                MaximumPullLength = WorksApplication.SettingsViewModel.GlobalSettings.MaximumPullLengthValue
                            };

                            // Copies the parallel wire, quantity and reel tension lists into the
                            // settings in the same order, so their indexes still match.
                            for (int iWire = 0; iWire < wires.Count; iWire++)
                            {
                                conduitPullSettings.Wires.Add(wires[iWire]);
                                conduitPullSettings.WiresQuantity.Add(wiresQuantity[iWire]);
                                conduitPullSettings.WiresReelResistance.Add(wiresReelTension[iWire]);
                            }

                            conduitPullResults.WireConfiguration = conduitPullSettings.WireConfiguration();

                            // The calculator receives the results by ref and fills them in. Its
                            // returned report text is appended together with the fill and jam
                            // notes.
                            ConduitPullCalculator calc = new ConduitPullCalculator(systemGraph, conduitPullSettings, ref conduitPullResults);
                            Output += calc.CalculatePull() + fillOutput + Environment.NewLine;

                            // Only results that finished the calculation queue conduit run
                            // parameter writes. Invalid or stopped graphs do not.
                            SetConduitRunParameters(conduitPullResults, this._document);
                        }
                    }

                    // An incremental run replaces the first stored result whose UniqueIds contains
                    // this graph's anchor id, and appends the new result if none matches.
                    if (changedPartIds == null)
                    {
                        this._project.Results.Add(conduitPullResults);
                    }
                    else
                    {
                        bool bFound = false;
                        for (int iResult = 0; iResult < this._project.Results.Count; iResult++)
                        {
                            if (this._project.Results[iResult].UniqueIds.Contains(systemGraph.SystemNode.AnchorConnectable.UniqueId))
                            {
                                bFound = true;
                                this._project.Results[iResult] = conduitPullResults;
                                break;
                            }
                        }

                        if (!bFound)
                        {
                            this._project.Results.Add(conduitPullResults);
                        }
                    }
                }

                //Update parameters
                parameterResult = ElementParameterUpdateManager.Instance.ExecuteElementUpdates(this._document, workSharingFailuresPreprocessor);

                // By this point ExecuteElementUpdates has applied every write queued during the
                // loop through the shared preprocessor.
                if (!(progress is null))
                {
                    progress.Close();
                    progress = null;
                }
            }
            catch (Exception excThrown)
            {
                // The dialog is closed before the error message so it does not stay open behind
                // it. parameterResult stays null on this path.
                if (!(progress is null))
                {
                    progress.Close();
                    progress = null;
                }

                LogManager.Logger.Error(excThrown, "There was a problem collecting conduit data in the wire pull calculator.");

                System.Windows.MessageBox.Show("There was a problem collecting conduit data in the wire pull calculator.\n\n" + excThrown, ApplicationData.APPNAME);
            }
        }

        /// <summary>
        /// Visits every connectable in the graph and upgrades the wire parameters of each element
        /// that still resolves in the document. Ids that no longer resolve are skipped.
        /// </summary>
        private void UpgradeWireParameters(Document document, SystemGraph systemGraph, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            foreach (IConnectable connectable in systemGraph.GetAllConnectables())
            {
                Element element = document.GetElement(connectable.UniqueId);
                if (!(element is null))
                {
                    UserInterface.Views.WirePull.Wire.UpgradeWireParameters(element, workSharingFailuresPreprocessor);
                }
            }
        }

        /// <summary>
        /// Queues writes of start tension, maximum tension, maximum sidewall pressure and their two
        /// result texts onto the shared parameters of each conduit run containing the graph's first
        /// element. Nothing is written here. The queue is applied later by ExecuteElementUpdates.
        /// </summary>
        private void SetConduitRunParameters(ConduitPullResults conduitPullResults, Document document)
        {
            var updateManager = ElementParameterUpdateManager.Instance;

            // Only the first unique id is used. An empty UniqueIds list gives null here.
            string elementID = conduitPullResults.UniqueIds.FirstOrDefault();

            //Conduit Runs should be able to be found easily using any conduit since they are all in the same Conduit Run.  Assume that and just use the FirstOrDefault property
            var conduitRunIDs = Caches.ElementIdToRunIdsCache.GetConduitRunIds(document.GetElement(elementID));

            // A value is queued only when it is finite and differs from what the parameter already
            // holds, so unchanged runs add nothing to the update.
            foreach (ElementId conduitRunId in conduitRunIDs)
            {
                ConduitRun conduitRun = document.GetElement(conduitRunId) as ConduitRun;
                if (!(conduitRun is null))
                {
                    bool bFoundTensionStart = false;
                    bool bFoundTensionEnd = false;
                    bool bFoundSidewall = false;

                    foreach (Parameter conduitRunSharedParameter in conduitRun.Parameters)
                    {
                        if (conduitRunSharedParameter.IsShared)
                        {
                            Guid paramGUID = conduitRunSharedParameter.GUID;

                            // Rows must contain at least one row once a shared parameter is found,
                            // because First throws on an empty sequence. That exception would end
                            // the whole pass in ProcessRevitModel's catch.
                            double tensionStart = conduitPullResults.Rows.First().TensionStart;

                            if (paramGUID == WirePullDefinition.TensionStartParameterGuid)
                            {
                                if (!double.IsInfinity(tensionStart) && !ParameterHelper.CompareParameterValues(conduitRunSharedParameter, tensionStart))
                                {
                                    updateManager.AddUpdateData(conduitRun, conduitRunSharedParameter, tensionStart);
                                }
                                bFoundTensionStart = true;
                            }
                            else if (paramGUID == WirePullDefinition.TensionEndParameterGuid)
                            {
                                if (!double.IsInfinity(conduitPullResults.MaxTension) && !ParameterHelper.CompareParameterValues(conduitRunSharedParameter, conduitPullResults.MaxTension))
                                {
                                    updateManager.AddUpdateData(conduitRun, conduitRunSharedParameter, conduitPullResults.MaxTension);
                                }
                                bFoundTensionEnd = true;
                            }
                            else if (paramGUID == WirePullDefinition.SidewallPressureParameterGuid)
                            {
                                if (!double.IsInfinity(conduitPullResults.MaxSidewallPressure) && !ParameterHelper.CompareParameterValues(conduitRunSharedParameter, conduitPullResults.MaxSidewallPressure))
                                {
                                    updateManager.AddUpdateData(conduitRun, conduitRunSharedParameter, conduitPullResults.MaxSidewallPressure);
                                }
                                bFoundSidewall = true;
                            }

                            // Stops scanning parameters once all three numeric parameters have
                            // been seen.
                            if (bFoundTensionStart && bFoundTensionEnd && bFoundSidewall)
                            {
                                break;
                            }
                        }
                    }

                    // The tension result text is written only when the run has the numeric tension
                    // end parameter.
                    if (bFoundTensionEnd)
                    {
                        foreach (Parameter conduitRunSharedParameter in conduitRun.Parameters)
                        {
                            if (conduitRunSharedParameter.IsShared && conduitRunSharedParameter.GUID == WirePullDefinition.TensionResultParameterGuid &&
                                !ParameterHelper.CompareParameterValues(conduitRunSharedParameter, conduitPullResults.TensionResult))
                            {
                                updateManager.AddUpdateData(conduitRun, conduitRunSharedParameter, conduitPullResults.TensionResult);
                                break;
                            }
                        }
                    }

                    // Likewise, the sidewall result text is written only when the run has the
                    // numeric sidewall pressure parameter.
                    if (bFoundSidewall)
                    {
                        foreach (Parameter conduitRunSharedParameter in conduitRun.Parameters)
                        {
                            if (conduitRunSharedParameter.IsShared && conduitRunSharedParameter.GUID == WirePullDefinition.SidewallPressureResultParameterGuid &&
                                !ParameterHelper.CompareParameterValues(conduitRunSharedParameter, conduitPullResults.SidewallPressureResult))
                            {
                                updateManager.AddUpdateData(conduitRun, conduitRunSharedParameter, conduitPullResults.SidewallPressureResult);
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Walks the node tree depth-first, writing the same results into slot 0 of each conduit
        /// anchor and of every conduit on either side of its single connections. Children are
        /// visited even when a node's anchor is not a conduit. A node with no anchor or unique id
        /// stops the descent below it.
        /// </summary>
        private void SetAllNodesToResults(SystemNode node, ConduitPullResults conduitPullResults)
        {
            if (node != null && node.AnchorConnectable != null && !string.IsNullOrEmpty(node.AnchorConnectable.UniqueId) && this.Document != null)
            {
                // A conduit anchor whose element was deleted or is no longer valid is skipped, but
                // its children are still visited.
                if (node.AnchorConnectable is IConduit)
                {
                    //Verify that the element still exists
                    Element element = this.Document.GetElement(node.AnchorConnectable.UniqueId);
                    if (element != null && element.IsValidObject)
                    {
                        (node.AnchorConnectable as IConduit).SetPullCalculationResult(0, conduitPullResults, true);
                        foreach (Connection connection in node.SingleConnections)
                        {
                            if (connection.Connectable1 is IConduit)
                            {
                                (connection.Connectable1 as IConduit).SetPullCalculationResult(0, conduitPullResults, true);
                            }
                            if (connection.Connectable2 is IConduit)
                            {
                                (connection.Connectable2 as IConduit).SetPullCalculationResult(0, conduitPullResults, true);
                            }
                        }
                    }
                }

                foreach (SystemNode childNode in node.ChildNodes)
                {
                    this.SetAllNodesToResults(childNode, conduitPullResults);
                }
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when there are subscribers, with the given property name.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public Document Document => this._document;

        public ConduitPullProject Project => this._project;

        /// <summary>
        /// Every assignment raises PropertyChanged("Output"), so each append during a calculation
        /// notifies bound views.
        /// </summary>
        public string Output 
        {
            get
            {
                return this._Output;
            }
            set
            {
                this._Output = value;
                this.NotifyPropertyChanged("Output");
            }
        }

        #region Storage Stuff

        /// <summary>
        /// The schema identifier and its single string field name. They must stay the same for
        /// Retrieve to find data saved by Store.
        /// </summary>
        private static Guid _ElectricalWirePullCalculatorDataSchemaGuid = new Guid("31F26826-1979-4215-9B14-8AC7CF5A28B2");
        private static string _ElectricalWirePullCalculatorDataSchemaJSONField = "JSON";
        private static Schema _ElectricalWirePullCalculatorDataSchema = null;

        /// <summary>
        /// Replaces the entity on the project information with one holding the project's JSON.
        /// Changing the document requires an open transaction from the caller. Failures are only
        /// logged.
        /// </summary>
        internal void Store()
        {
            try
            {
                // Documents without project information are left untouched.
                if (this._document.ProjectInformation == null)
                {
                    return;
                }

                string szJSON = "";
                if (this._project != null)
                {
                    szJSON = this._project.GetJSON(false);
                }

                // With no project, the field receives the string's initial value.
                Entity entity = new Entity(ElectricalWirePullCalculatorDataSchema);
                Field field = ElectricalWirePullCalculatorDataSchema.GetField(_ElectricalWirePullCalculatorDataSchemaJSONField);
                entity.Set<string>(field, szJSON);

                this._document.ProjectInformation.SetEntity(entity);
            }
            catch (Exception exc)
            {
                LogManager.Logger.Error(exc, "Unable to store electrical wire pull calculator data in document's project information.");
            }
        }

        /// <summary>
        /// Loads the project from the stored entity. Missing project information, a null result
        /// from CreateFromJsonString or any exception all leave an empty new project.
        /// </summary>
        internal void Retrieve()
        {
            //Deseralize items in JSON format
            try
            {
                if (this._document.ProjectInformation != null)
                {
                    string szJSON = "";

                    Entity entity = this._document.ProjectInformation.GetEntity(ElectricalWirePullCalculatorDataSchema);
                    // Only an entity carrying this schema's GUID is read. Otherwise szJSON keeps
                    // its initial value and is still passed to CreateFromJsonString.
                    if (entity != null && entity.SchemaGUID == _ElectricalWirePullCalculatorDataSchemaGuid)
                    {
                        szJSON = entity.Get<string>(ElectricalWirePullCalculatorDataSchema.GetField(_ElectricalWirePullCalculatorDataSchemaJSONField));
                    }

                    this._project = ConduitPullProject.CreateFromJsonString(szJSON);
                }
            }
            catch (Exception exc)
            {
                LogManager.Logger.Error(exc, "Unable to retrieve electrical wire pull calculator data from document's project information.");
            }

            // Guarantees a non-null project for ProcessRevitModel, which uses Results without
            // checking.
            if (this._project == null)
            {
                this._project = new ConduitPullProject();
            }
        }

        /// <summary>
        /// Builds the schema on first use and caches it in a static field, so the schema is created
        /// once and shared by every instance. Read and write access are both restricted to the
        /// vendor level.
        /// </summary>
        private static Schema ElectricalWirePullCalculatorDataSchema
        {
            get
            {
                if (_ElectricalWirePullCalculatorDataSchema == null)
                {
                    SchemaBuilder schemaBuilder = new SchemaBuilder(_ElectricalWirePullCalculatorDataSchemaGuid);
                    schemaBuilder.SetReadAccessLevel(AccessLevel.Vendor);
                    schemaBuilder.SetWriteAccessLevel(AccessLevel.Vendor);
                    schemaBuilder.SetVendorId("CALREREL");
                    schemaBuilder.SetSchemaName("ElectricalWirePullCalculatorData");
                    FieldBuilder fieldBuilder = schemaBuilder.AddSimpleField(_ElectricalWirePullCalculatorDataSchemaJSONField, typeof(string));
                    fieldBuilder.SetDocumentation("JSON electrical wire pull calculator data");

                    _ElectricalWirePullCalculatorDataSchema = schemaBuilder.Finish();
                }
                return _ElectricalWirePullCalculatorDataSchema;
            }
        }


        #endregion

        /// <summary>
        /// Recalculates only the graphs touching the changed ids, with no prompt. A null list here
        /// would instead start a full run and show the confirmation prompt.
        /// </summary>
        internal void OnRevitDocumentChange(List<ElementId> changedPartIds)
        {
            this.UpdateProjectFromRevitModel(changedPartIds);
        }
    }
}
