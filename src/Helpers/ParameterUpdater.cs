/*
 * Keeps data parameters in sync along conduit runs as a Revit dynamic model updater. The
 * constructor registers it for a document under a fixed updater id. When AutoSyncRunData is on, it
 * also adds triggers for geometry changes of conduits and conduit fittings and for changes to the
 * configured data parameters. When a trigger fires, Execute gathers each modified element's
 * connected conduit elements through ConduitRunDataController, reads their parameter values and
 * writes them back across that set. UnregisterTriggers drops the triggers while the updater stays
 * registered, and RegisterTriggers adds them again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Controllers;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    public class ParameterUpdater : IUpdater
    {
        private AddInId mAddinId;

        /// <summary>
        /// Pairs the add-in id with a fixed GUID, so every instance refers to the same
        /// registration; registering, the trigger methods and GetUpdaterId all rely on it.
        /// </summary>
        private UpdaterId mUpdaterId;

        public ParameterUpdater(Document doc, AddInId id)
        {
            mAddinId = id;
            mUpdaterId = new UpdaterId(mAddinId, new Guid("4F1432C1-5797-411B-AF93-99FB5ECFD618"));

            // Registers first because both trigger methods do nothing for an updater that is not
            // registered.
            RegisterUpdater(doc);
            if (WorksApplication.SettingsViewModel.GlobalSettings.AutoSyncRunData)
            {
                RegisterTriggers(doc);
            }
        }

        public void RegisterUpdater(Document doc)
        {
            // An earlier registration with this id for the document is removed first, triggers
            // included, so building a new instance re-registers instead of colliding with the old
            // one.
            if (UpdaterRegistry.IsUpdaterRegistered(mUpdaterId, doc))
            {
                UpdaterRegistry.RemoveAllTriggers(mUpdaterId);
                UpdaterRegistry.UnregisterUpdater(mUpdaterId, doc);
            }

            UpdaterRegistry.RegisterUpdater(this, doc);
        }

        public void UnregisterTriggers()
        {

            // Triggers are removed for the updater id as a whole, not per document; errors are
            // logged and not rethrown.
            if (null != mUpdaterId)
            {
                if (UpdaterRegistry.IsUpdaterRegistered(mUpdaterId))
                {
                    try
                    {
                        UpdaterRegistry.RemoveAllTriggers(mUpdaterId);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Logger.Error(ex, $"Error in UnregisterTriggers-{ex.Message}.");
                    }
                }
            }
        }
        public void RegisterTriggers(Document doc)
        {
            // When unlicensed it returns before touching triggers, so any triggers already added
            // stay in place.
            if (!WorksApplication.LicenseManager.ApplicationIsLicensed)
            {
                return;
            }

            if (null != mUpdaterId)
            {
                if (UpdaterRegistry.IsUpdaterRegistered(mUpdaterId))
                {
                    try
                    {
                        // Clearing first makes repeated calls replace the trigger set instead of
                        // stacking duplicates.
                        UpdaterRegistry.RemoveAllTriggers(mUpdaterId);

                        var conduitFilter = new ElementCategoryFilter(BuiltInCategory.OST_Conduit);

                        // A geometry change of any conduit or conduit fitting fires the updater.
                        UpdaterRegistry.AddTrigger(mUpdaterId, conduitFilter,
                            Element.GetChangeTypeGeometry());

                        var tubeFilter = new ElementCategoryFilter(BuiltInCategory.OST_ConduitFitting);
                        UpdaterRegistry.AddTrigger(mUpdaterId, tubeFilter,
                            Element.GetChangeTypeGeometry());


                        var conduitCollector = new FilteredElementCollector(doc);
                        conduitCollector.OfCategory(BuiltInCategory.OST_Conduit).WhereElementIsNotElementType();
                        // Only the first conduit is examined, since both paths break, as a sample
                        // of which configured data parameters exist. A document with no conduits
                        // gets no parameter triggers.
                        foreach (var conduit in conduitCollector)
                        {
                            try
                            {
                                var conduitFittingFilter = new ElementMulticategoryFilter(
                                    new System.Collections.Generic.List<BuiltInCategory>
                                        { BuiltInCategory.OST_Conduit, BuiltInCategory.OST_ConduitFitting });
                                //it would be nice if we can narrow the parameters to just the ones that we want to check per element, but due to the way that
                                //connectors can affect other parameters when they're changed; we have to monitor the parameters on ALL the elements.
                                foreach (var dataParameter in WorksApplication.SettingsViewModel.GlobalSettings.DataParameters.Where(x => !x.Identifier))
                                {
                                    // Data parameters flagged Identifier are left out. For each
                                    // other one found on the sample conduit, a change of that
                                    // parameter on any conduit or fitting fires the updater.
                                    var conduitParam = Utilities.GetParam(conduit, dataParameter.Value);
                                    if (null != conduitParam)
                                    {
                                        UpdaterRegistry.AddTrigger(mUpdaterId, conduitFittingFilter,
                                            Element.GetChangeTypeParameter(conduitParam));
                                    }
                                }

                                break;
                            }
                            catch (Exception ex)
                            {
                                TaskDialog.Show("Error", ex.Message);
                                break;
                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Logger.Error(ex, $"Error in RegisterTriggers-{ex.Message}.");
                        System.Windows.Forms.MessageBox.Show(ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Runs inside the transaction that changed the elements. Conduits are deduplicated by
        /// RunId, so each run is processed once per call, while other elements such as fittings are
        /// processed every time. Example: with conduits A and B on run R plus fitting F modified, A
        /// and F are processed and B is skipped.
        /// </summary>
        public void Execute(UpdaterData data)
        {
            if (WorksApplication.SettingsViewModel.GlobalSettings.AutoSyncRunData)
            {
                if (data.GetModifiedElementIds().Any())
                {
                    Document document = data.GetDocument();
                    try
                    {
                        var conduitRunIds = new List<ElementId>();
                        foreach (var resultId in data.GetModifiedElementIds())
                        {
                            var resultElement = document.GetElement(resultId);
                            if (resultElement != null && resultElement is Conduit)
                            {
                                if (!conduitRunIds.Contains((resultElement as Conduit).RunId))
                                {
                                    conduitRunIds.Add((resultElement as Conduit).RunId);
                                }
                                else
                                {
                                    continue;
                                }
                            }

                            // The values read from the connected elements are written back to the
                            // same elements, inside the triggering transaction.
                            var elements = ConduitRunDataController.GetConnectedConduitElements(document, resultElement);
                            var values = ConduitRunDataController.GetParameterValues(document, elements, true);
                            ConduitRunDataController.SetParameterValues(document, elements, values);

                        }
                    }
                    catch (Exception ex)
                    {
                        // An exception stops processing of the remaining ids; it is logged and
                        // shown to the user.
                        LogManager.Logger.Error(ex, $"Error in ParameterUpdater-{ex.Message}.");
                        TaskDialog.Show("Conduit Studio AutoSync", ex.Message);
                    }
                }

            }
        }

        public string GetAdditionalInformation()
        {
            return "N/A";
        }

        public ChangePriority GetChangePriority()
        {
            // Sets where this updater runs in Revit's ordering of updaters.
            return ChangePriority.Annotations;
        }

        public UpdaterId GetUpdaterId()
        {
            return mUpdaterId;
        }

        public string GetUpdaterName()
        {
            // Name Revit reports for this updater.
            return "ParameterUpdater";
        }

    }
}
