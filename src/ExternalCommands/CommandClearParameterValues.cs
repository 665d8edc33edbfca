/*
 * Clears chosen parameter values on the conduits the user selected in Revit. The selection is
 * filtered to conduit elements and then expanded through ConduitHelper into every conduit,
 * fitting, run and, if enabled, flex conduit connected to it. Parameter names come from the from
 * and to parameter lists in global settings, from the worksheet map of the current document's
 * electrical schematic project, and from the cleanup parameters. The code then sets each of those
 * parameters to an empty string on every element inside one transaction, and reads each value back
 * to log whether the clear worked.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.DocumentManager;
using Calrerel.Stratus.Works.Revit.Filters;
using Calrerel.Stratus.Works.Revit.Helpers;

using Calrerel.Stratus.Works.Revit.Logging;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    [Transaction(TransactionMode.Manual)]
    public class CommandClearParameterValues : IExternalCommand
    {
        /// <summary>
        /// Revit calls this entry point; it passes the active UIDocument on and reports Succeeded
        /// even when DoExecute stops early.
        /// </summary>
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            DoExecute(revit.Application.ActiveUIDocument);

            return Result.Succeeded;
        }

        /// <summary>
        /// Lets other code run the same clear on a UIDocument it already holds, without needing
        /// ExternalCommandData.
        /// </summary>
        internal void Execute(UIDocument uidoc)
        {
            DoExecute(uidoc);
        }

        private void DoExecute(UIDocument uidoc)
        {
            // A failed license check ends the command without showing a message here.
            if (WorksApplication.LicenseManager.CheckApplicationIsLicensed(true) == false)
            {
                return;
            }
            var elements = new List<Element>(); // This should be all the elements.

            var existingConduits = new List<ElementId>();
            List<string> allSettingsParameters;

            // With a null document or selection nothing is collected, so the empty-list message
            // below is shown.
            if (uidoc != null && uidoc.Selection != null)
            {
                // The CategoryFlexPipe setting is passed to the filter, so flex pipe selections
                // pass the filter only when that setting allows it.
                var selectionFilter = new ConduitFilter(true, true,
                    WorksApplication.SettingsViewModel.GlobalSettings.CategoryFlexPipe);

                foreach (var eId in uidoc.Selection.GetElementIds())
                {
                    var element = uidoc.Document.GetElement(eId);

                    if (selectionFilter.AllowElement(element))
                    {
                        existingConduits.Add(eId);
                    }
                }

                // Get a list of all the conduits we are dealing with.
                List<Element> conduits, conduitFittings, conduitRuns, flexConduits;
                // Expands the filtered selection into its conduits, fittings, runs and flex
                // conduits.
                ConduitHelper.Instance.GetAllConduitsFittingsAndRunsFor(uidoc.Document, existingConduits, out conduits, out conduitFittings, out conduitRuns, out flexConduits);

                // The collected lists are appended in a fixed order: conduits, then fittings, then
                // runs, then flex conduits.
                elements.Clear();
                if (conduits != null && conduits.Count > 0)
                {
                    elements.AddRange(conduits);
                }

                if (conduitFittings != null && conduitFittings.Count > 0)
                {
                    elements.AddRange(conduitFittings);
                }

                if (conduitRuns != null && conduitRuns.Count > 0)
                {
                    elements.AddRange(conduitRuns);
                }

                // Flex conduits are added only when the CategoryFlexPipe setting is on.
                if (WorksApplication.SettingsViewModel.GlobalSettings.CategoryFlexPipe)
                {
                    elements.AddRange(flexConduits);
                }
            }

            if (elements.Count == 0)
            {
                MessageBox.Show("Please select one or more conduit parts first.", ApplicationData.APPNAME);
                return;
            }
            // Names are appended from four sources without removing duplicates, so a name listed
            // in two sources is looked up and cleared twice on each element.
            allSettingsParameters = new List<string>();
            foreach (var setupParam in WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersFrom)
            {
                allSettingsParameters.Add(setupParam.Name);
            }

            foreach (var setupParam in WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersTo)
            {
                allSettingsParameters.Add(setupParam.Name);
            }

            // Each link in the chain is checked for null, so a document with no schematic project
            // just skips the worksheet-mapped names.
            if (DocumentDataManager.Instance.CurrentDocumentData != null
                && DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic != null
                && DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic.Project != null)
            {
                var configuration = DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic.Project.GetConfiguration();
                if (configuration != null && configuration.WorksheetMap != null)
                {
                    allSettingsParameters.AddRange(configuration.WorksheetMap.GetAllMappedParameterNames());
                }
            }

            foreach (var setupParam in WorksApplication.SettingsViewModel.RevitDependentSettings.AllCleanUpParameters)
            {
                allSettingsParameters.Add(setupParam.Name);
            }

            if (allSettingsParameters.Count == 0)
            {
                MessageBox.Show("No parameters found to clear from settings.", ApplicationData.APPNAME);
                return;
            }

            try
            {
                // All elements are cleared in one transaction, so the whole clear is a single undo
                // step. If an exception escapes before Commit, disposing the transaction rolls
                // back every change.
                using (var trans = new Transaction(uidoc?.Document, ApplicationData.APPNAME + " Clear Parameter Values"))
                {
                    // The failures preprocessor is attached before Start so it handles failures
                    // raised while this transaction runs.
                    WorkSharingFailuresPreprocessor.ApplyToTransaction(trans);
                    trans.Start();

                    foreach (var element in elements)
                    {
                        LogManager.Logger.Info("Clearing parameter values for " + element.Name + " " + element.Id.ToString());
                        foreach (var parameterName in allSettingsParameters)
                        {
                            // Elements that do not have a given parameter are skipped for that
                            // name.
                            var parameter = ParameterHelper.LookupParameter(element, parameterName);
                            if (parameter == null)
                            {
                                continue;
                            }
                            // This per-parameter catch logs the error and moves on, so one bad
                            // parameter does not stop the others or abort the transaction.
                            try
                            {
                                var originalValue = ParameterHelper.GetParameterValue(parameter);
                                ParameterHelper.SetParameterValue(parameter, string.Empty);

                                // Reading the value back confirms the clear worked; a parameter
                                // that keeps a value is logged as a warning, not treated as an
                                // error.
                                if (string.IsNullOrEmpty(ParameterHelper.GetParameterValue(parameter)))
                                {
                                    LogManager.Logger.Info("Cleared parameter value for " + element.Name + " " + element.Id.ToString() +
                                        " - " + parameterName + " | Original value: " + originalValue);
                                }
                                else
                                {
                                    LogManager.Logger.Warn("Failed to clear parameter value for " + element.Name +
                                        " - " + parameterName + " Original value: " + originalValue);
                                }
                            }
                            catch (System.Exception ex)
                            {
                                LogManager.Logger.Error(ex, ex.Message);
                            }
                        }
                    }

                    trans.Commit();
                }
            }
            catch (Exception ex)
            {
                // Errors that reach this point are logged and shown to the user with the full
                // exception text.
                LogManager.Logger.Error(ex, "There was a problem in the clear parameter values command.");
                MessageBox.Show("There was a problem in the clear parameter values command.\n\n" + ex.ToString(), ApplicationData.APPNAME);
            }
        }
    }
}
