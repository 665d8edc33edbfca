/*
 * Rebuilds conduit runs in a Revit document by deleting conduits and conduit fittings and creating
 * new ones of the same type at the same place, so the new elements get run assignments again.
 * ChangeConduitDisplayToFittings and CreateMissingConduitRuns choose what to replace and open one
 * transaction. Inside it they call ReplaceConduits or ReplaceConduitFittings, copy configured
 * parameter values onto the resulting runs, regenerate, join coincident open connectors with
 * CloseNewConnections, and then update the lists the caller passed in.
 * GetAllConduitsFittingsAndRunsFor gathers every run reachable from a set of changed ids by
 * spreading through fittings that share runs. Document-wide conduit and fitting collections can be
 * cached in static maps keyed by document path. The list helpers compare elements by ElementId
 * rather than by reference.
 */
namespace Calrerel.Stratus.Works.Revit.Helpers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Electrical;
    using Autodesk.Revit.DB.Plumbing;
    using Calrerel.Common.UI;
    using Calrerel.Stratus.Works.Revit.Application;
    using Calrerel.Stratus.Works.Revit.Caches;
    using Calrerel.Stratus.Works.Revit.Constants;
    using Calrerel.Stratus.Works.Revit.Extensions;
    using Calrerel.Stratus.Works.Revit.Interfaces;
    using Calrerel.Stratus.Works.Revit.Logging;
    using Calrerel.Stratus.Works.Revit.Models;

    using Math = System.Math;

    /// <summary>
    /// Singleton with a private constructor; apart from the Instance property, every member is
    /// static except GetAllConduitsFittingsAndRunsFor, which implements the interface.
    /// </summary>
    public class ConduitHelper : IConduitHelper
    {
        /// <summary>
        /// Conduit arrays keyed by Document.PathName, filled only when UseCachedDocumentCollections
        /// is true. Each entry is the snapshot taken on first request, so conduits created or
        /// deleted afterwards are not reflected until ClearCachedDocumentCollections runs.
        /// </summary>
        public static Dictionary<string, Element []> AllDocumentConduitMap = new Dictionary<string, Element []>();
        /// <summary>
        /// Same as the conduit map, but holding family instances in the conduit fitting category
        /// for each document path.
        /// </summary>
        public static Dictionary<string, Element []> AllDocumentConduitFittingsMap = new Dictionary<string, Element []>();

        private static ConduitHelper instance = null;

        /// <summary>
        /// When true, GetAllConduitForDocument and GetAllConduitFittingsForDocument return and
        /// reuse the cached arrays instead of running a new collector each time.
        /// </summary>
        public static bool UseCachedDocumentCollections { get; set; }

        /// <summary>
        /// Empties both maps so the next cached request collects again from the current document.
        /// </summary>
        public static void ClearCachedDocumentCollections()
        {
            ConduitHelper.AllDocumentConduitMap.Clear();
            ConduitHelper.AllDocumentConduitFittingsMap.Clear();
        }

        /// <summary>
        /// Creates the single instance lazily on first access and returns that same object on every
        /// later access.
        /// </summary>
        public static ConduitHelper Instance
        {
            get
            {
                if (ConduitHelper.instance == null)
                {
                    ConduitHelper.instance = new ConduitHelper();
                }

                return ConduitHelper.instance;
            }
        }

        /// <summary>
        /// Works in one of two modes. When changedPartIds is non-null, the bends come from those
        /// ids, and conduits among the same ids that share a bend's run are appended to
        /// conduitList. When it is null, the bends come from conduitFittingList and conduitList is
        /// left as given. Bends that are assembly members or sit in a group are skipped. Every run
        /// found is processed in one transaction. conduitList, conduitFittingList and
        /// conduitRunList are modified in place. Returns true when at least one run was processed
        /// and no exception escaped. Otherwise the error is logged and shown, and false is
        /// returned.
        /// </summary>
        public static bool ChangeConduitDisplayToFittings(Document document, List<Element> conduitList, List<Element> conduitFittingList, List<Element> conduitRunList, List<ElementId> changedPartIds)
        {
            bool conduitTransactionsMade = false;
            ProgressDialog progressDialog = null;
            try
            {
                // Only the keys are consulted: any element that belongs to an assembly is excluded
                // from replacement in both modes.
                Dictionary<ElementId, ElementId> elementAssemblyMap = GetElementAssemblyMap(document);
                var conduitRunIdsList = new List<ElementId>();
                var angleConduitFittingList = new List<Element>();
                if (changedPartIds != null)
                {
                    // Assembly members are filtered out by id before GetElement runs, so their
                    // elements are never fetched.
                    foreach (ElementId elementId in changedPartIds.Where(x => !elementAssemblyMap.Keys.Contains(x)))
                    {
                        var element = document.GetElement(elementId);
                        // IsBend returns false for a null or invalid element, so GroupId is only
                        // read when the element exists and is a valid bend.
                        if (IsBend(element) && element.GroupId == ElementId.InvalidElementId)
                        {
                            angleConduitFittingList.Add(element);
                            // Each run the bend belongs to is recorded once, and the conduit
                            // search below runs only the first time a run id is seen.
                            foreach (ElementId id in element.GetConduitRunIds())
                            {
                                if (!conduitRunIdsList.Contains(id))
                                {
                                    conduitRunIdsList.Add(id);
                                    // Rescans the whole changed-id set for conduits on this run.
                                    // The null and IsValidObject checks drop ids whose elements
                                    // are gone. Conduits added here are what the per-run lookup
                                    // inside the transaction finds later.
                                    foreach (var conduit in changedPartIds.Select(document.GetElement).Where(e => e != null && e.IsValidObject && e is Conduit && e.GetConduitRunIds().Contains(id)))
                                    {
                                        AddElementToListWithoutDuplicates(conduitList, conduit);
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    // The foreach cast throws if conduitFittingList holds anything other than a
                    // FamilyInstance. The outer catch then reports it and the method returns
                    // false.
                    foreach (FamilyInstance fitting in conduitFittingList)
                    {
                        if (IsBend(fitting) && !elementAssemblyMap.Keys.Contains(fitting.Id) && fitting.GroupId == ElementId.InvalidElementId)
                        {
                            angleConduitFittingList.Add(fitting);
                            foreach (ElementId id in fitting.GetConduitRunIds())
                            {
                                if (!conduitRunIdsList.Contains(id))
                                {
                                    conduitRunIdsList.Add(id);
                                }
                            }
                        }
                    }
                }

                // The progress dialog appears only in whole-list mode and only when there is work.
                // Its count is the number of runs, and it advances once per run below.
                if (changedPartIds == null && conduitRunIdsList.Count > 0)
                {
                    progressDialog = new ProgressDialog("Stratus Works - Change Conduit Display to Fittings", conduitRunIdsList.Count);
                    progressDialog.Show();
                }

                // With no runs found, no transaction is opened and the method returns false.
                if (conduitRunIdsList.Count > 0)
                {
                    conduitTransactionsMade = true;
                    using (var trans = new Transaction(document, "Stratus Works Change Conduit to Display Fitting Lines"))
                    {
                        // The returned preprocessor is passed down to the replace methods, which
                        // use it to check out each element before changing it.
                        var failureHandlingOptions = WorkSharingFailuresPreprocessor.ApplyToTransaction(trans);
                        trans.Start();
                        foreach (var runId in conduitRunIdsList)
                        {
                            progressDialog?.Increment();
                            var newElements = new List<Element>();
                            var runElement = document.GetElement(runId);
                            // The old run is dropped from the caller's list because replacing its
                            // bends leaves it out of date. Runs that the new elements belong to
                            // are added back at the end of this iteration.
                            RemoveElementFromList(conduitRunList, runElement);
                            // The run's existing conduits are not recreated, but they go into
                            // newElements so that parameter copying and connector joining cover
                            // them as well. For example, with conduits A and B and bend F on run
                            // 5, newElements becomes A, B and the replacement of F.
                            var conduitFound = conduitList.Where(x => x.GetConduitRunIds().Contains(runId)).ToList();
                            newElements.AddRange(conduitFound);
                            var angleConduitFittingListFound = new List<Element>();
                            foreach (var fitting in angleConduitFittingList)
                            {
                                var fittingRunList = fitting.GetConduitRunIds();
                                // A bend is handled under the first run it lists. Because it is
                                // also removed from angleConduitFittingList right after, a bend
                                // that sits between two runs is replaced only once.
                                if (fittingRunList.Count > 0 && fittingRunList[0] == runId)
                                {
                                    angleConduitFittingListFound.Add(fitting);
                                }
                            }

                            // Old bends are removed from the caller's fitting list before they are
                            // deleted, and their replacements are appended two lines later. This
                            // keeps the list holding live elements only.
                            RemoveElementListFromList(conduitFittingList, angleConduitFittingListFound);
                            RemoveElementListFromList(angleConduitFittingList, angleConduitFittingListFound);
                            var newConduitFittings = ReplaceConduitFittings(document, angleConduitFittingListFound, failureHandlingOptions);
                            conduitFittingList.AddRange(newConduitFittings);
                            newElements.AddRange(newConduitFittings);
                            // Copies the configured cleanup parameter values from the new elements
                            // onto the runs they currently belong to.
                            UpdateNewConduitRunParameterValues(document, newElements);
                            try
                            {
                            // Regenerating before CloseNewConnections makes connector positions of
                            // the freshly created elements current for the distance comparisons.
                            document.Regenerate();
                            }
                            catch (Exception)
                            {
                            // Sometimes Revit throws up on regen, but it still works. hack...
                            }
                            CloseNewConnections(newElements);
                            try
                            {
                            // A second regenerate after joining connectors, so that the run ids
                            // read below reflect the new connections. Errors here are ignored in
                            // the same way.
                            document.Regenerate();
                            }
                            catch (Exception)
                            {
                            }

                            // Cleared after reconnection and before the new elements' run ids are
                            // read back.
                            ElementIdToRunIdsCache.Clear();
                            foreach (var element in newElements)
                            {
                                var conduitRunIds = element.GetConduitRunIds();
                                foreach (var id in conduitRunIds)
                                {
                                    var conduitRun = document.GetElement(id);
                                    if (conduitRun != null && conduitRun.IsValidObject)
                                    {
                                        // Only runs that still exist are added, and duplicates by
                                        // id are skipped because several new elements usually
                                        // share one run.
                                        AddElementToListWithoutDuplicates(conduitRunList, conduitRun);
                                    }
                                }
                            }
                        }

                        // One commit covers all runs. If an exception is thrown before this point,
                        // the using block disposes the transaction without committing it.
                        trans.Commit();
                    }
                }

                if (progressDialog != null)
                {
                    progressDialog.Close();
                    progressDialog = null;
                }
            }
            catch (Exception e)
            {
                // The dialog is closed before the message box opens, and the full exception text
                // is shown to the user.
                LogManager.Logger.Error(e, "There was an unexpected error in the conduit change display to fittings function");
                if (progressDialog != null)
                {
                    progressDialog.Close();
                    progressDialog = null;
                }

                MessageBox.Show("There was an unexpected error in the conduit change display to fittings function.\n\n" + e.ToString(), ApplicationData.APPNAME);
                conduitTransactionsMade = false;
            }

            return conduitTransactionsMade;
        }

        /// <summary>
        /// Targets conduits whose RunId is invalid and fittings of any kind, not only bends, that
        /// report no run ids, and replaces all of them in one transaction. conduitRunsCreated is
        /// filled after the commit with the runs the new elements belong to, without duplicates.
        /// Returns true when any such element was found and nothing threw. An exception is only
        /// logged, and false is returned.
        /// </summary>
        public static bool CreateMissingConduitRuns(Document document, List<Element> conduitList, List<Element> conduitFittingList, out List<Element> conduitRunsCreated)
        {
            bool conduitTransactionsMade = false;
            conduitRunsCreated = new List<Element>();
            try
            {
                var conduitToAdd = new List<Element>();
                var conduitFittingsToAdd = new List<Element>();
                // Cast throws if the list holds anything other than Conduit. The shared catch
                // below then logs it and the method returns false.
                foreach (Conduit conduit in conduitList.Cast<Conduit>())
                {
                    if (conduit.RunId == ElementId.InvalidElementId && conduit.IsValidObject)
                    {
                        conduitToAdd.Add(conduit);
                        conduitTransactionsMade = true;
                    }
                }

                // Unlike ChangeConduitDisplayToFittings, this selection is not limited to bends,
                // assemblies or groups: every run-less fitting in the list is replaced.
                foreach (FamilyInstance conduitFitting in conduitFittingList.Cast<FamilyInstance>())
                {
                    if (conduitFitting.GetConduitRunIds().Count == 0 && conduitFitting.IsValidObject)
                    {
                        conduitFittingsToAdd.Add(conduitFitting);
                        conduitTransactionsMade = true;
                    }
                }

                if (conduitTransactionsMade)
                {
                    using (var trans = new Transaction(document, "Stratus Works Fix Conduit Run After Change Type"))
                    {
                        var failureHandlingOptions = WorkSharingFailuresPreprocessor.ApplyToTransaction(trans);
                        trans.Start();
                        var newElements = new List<Element>();
                        // Conduits are replaced before fittings, and both results go into one list
                        // so that the update, regeneration and joining steps treat them together.
                        newElements.AddRange(ReplaceConduits(document, conduitToAdd, failureHandlingOptions));
                        newElements.AddRange(ReplaceConduitFittings(document, conduitFittingsToAdd, failureHandlingOptions));
                        UpdateNewConduitRunParameterValues(document, newElements);
                        try
                        {
                        document.Regenerate();
                        }
                        catch (Exception)
                        {
                        // Sometimes Revit throws up on regen, but it still works. hack...
                        }
                        CloseNewConnections(newElements);
                        try
                        {
                        document.Regenerate();
                        }
                        catch (Exception)
                        {
                        }

                        ElementIdToRunIdsCache.Clear();
                        foreach (var element in newElements)
                        {
                            // The setting is read for each element. When it is on, the saved
                            // values are applied a second time, after reconnection, in addition to
                            // the call already made inside the replace methods.
                            if (WorksApplication.SettingsViewModel.LocalSettings.FixRunAfterChangeType)
                            {
                                CloneParametersFromSavedElements(element, failureHandlingOptions);
                            }
                        }

                        trans.Commit();

                        // Run ids are read after the commit and only from elements that are still
                        // valid.
                        foreach (var element in newElements.Where(x => x.IsValidObject))
                        {
                            var conduitRunIds = element.GetConduitRunIds();
                            foreach (var id in conduitRunIds)
                            {
                                var conduitRun = document.GetElement(id);
                                if (conduitRun != null && conduitRun.IsValidObject)
                                {
                                    AddElementToListWithoutDuplicates(conduitRunsCreated, conduitRun);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(e, "There was an unexpected error in the create missing conduit runs function");
                conduitTransactionsMade = false;
            }

            return conduitTransactionsMade;
        }

        /// <summary>
        /// For each conduit that can be checked out and has a LocationCurve, creates a conduit of
        /// the same type and level between the same end points. It copies parameters, corrects the
        /// position and applies saved values. Elements that fail checkout or have no curve are
        /// neither replaced nor deleted. Old conduits are deleted only after the loop, so they stay
        /// readable while the new ones are built. Returns the new conduits only.
        /// </summary>
        private static List<Element> ReplaceConduits(Document document, List<Element> conduitsToReplace, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            var newConduits = new List<Element>();
            var conduitsReplaced = new List<Element>();
            foreach (var existingElement in conduitsToReplace)
            {
                if (workSharingFailuresPreprocessor.CheckoutElement(existingElement))
                {
                    var existingLocation = existingElement.GetLocation() as LocationCurve;
                    if (existingLocation != null)
                    {
                        var start = existingLocation.Curve.GetEndPoint(0);
                        var end = existingLocation.Curve.GetEndPoint(1);
                        var newElement = Conduit.Create(document, existingElement.GetTypeId(), start, end, existingElement.LevelId);
                        newConduits.Add(newElement);
                        // Parameters are copied from the old conduit while it still exists; it is
                        // deleted later in this method.
                        ParameterHelper.CloneParameterValues(existingElement, newElement);

                        // Check a new element location and try to move if necessary ... apparently the create function can not always hit the points.
                        var newLocation = newElement.GetLocation() as LocationCurve;
                        if (newLocation != null)
                        {
                            var newStart = newLocation.Curve.GetEndPoint(0);
                            var newEnd = newLocation.Curve.GetEndPoint(1);
                            // Only the start point is compared. For example, if the created start
                            // lands 0.001 away from the old start, the whole conduit is shifted by
                            // start minus newStart, which also moves its end by the same offset.
                            if (start.DistanceTo(newStart) > 0.0001)
                            {
                                newElement.GetLocation().Move(start - newStart);
                            }
                        }

                        // Saved values, when a nearby saved entry exists, are applied after the
                        // plain copy, so they override the copied values.
                        CloneParametersFromSavedElements(newElement, workSharingFailuresPreprocessor);
                        conduitsReplaced.Add(existingElement);
                    }
                }
            }

            foreach (var conduitToDelete in conduitsReplaced)
            {
                // Skips any old element that is no longer valid by the time deletion runs.
                if (conduitToDelete.IsValidObject)
                {
                        document.Delete(conduitToDelete.Id);
                }
            }

            return newConduits;
        }

        /// <summary>
        /// Recreates each fitting as a new instance of the same symbol and level. The new instance
        /// is built at the origin, rotated until its X and Y axes match the old transform, and then
        /// moved to the old origin. Afterwards it copies parameters, corrects the location point
        /// and applies saved values. Old fittings are deleted after the loop. Fittings without a
        /// LocationPoint are left untouched. Returns only the new instances.
        /// </summary>
        private static List<Element> ReplaceConduitFittings(Document document, List<Element> conduitFittingsToReplace, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            var newConduitFittings = new List<Element>();
            var conduitFittingsReplaced = new List<Element>();
            foreach (FamilyInstance existingElement in conduitFittingsToReplace.Cast<FamilyInstance>())
            {
                if (workSharingFailuresPreprocessor.CheckoutElement(existingElement) || existingElement.Symbol == null)
                {
                    var existingLocation = existingElement.GetLocation() as LocationPoint;
                    if (existingLocation != null)
                    {
                        // Level stays null when the old instance has no level id or that id does
                        // not resolve to a Level, and null is then passed to NewFamilyInstance.
                        Level level = null;
                        if (existingElement.LevelId != ElementId.InvalidElementId)
                        {
                            level = document.GetElement(existingElement.LevelId) as Level;
                        }

                        // Placed at XYZ.Zero so that the rotations below, which all use axis lines
                        // starting at the origin, turn the instance in place without shifting its
                        // origin.
                        var newElement = document.Create.NewFamilyInstance(XYZ.Zero, existingElement.Symbol, level, Autodesk.Revit.DB.Structure.StructuralType.NonStructural);
                        newConduitFittings.Add(newElement);

                        // Need to move the new element to match the general location of the old element.
                        var oldTransform = existingElement.GetTransform();
                        var newTransform = newElement.GetTransform();

                        // First need to match the angles between the two ... these are general 3D bends that are being moved.
                        const double Error = 0.0000001;
                        // First alignment step: turn BasisX onto the old BasisX unless the two
                        // already agree within Error.
                        if (!newTransform.BasisX.IsAlmostEqualTo(oldTransform.BasisX, Error))
                        {
                            // When the two X axes point in opposite directions their cross product
                            // is zero and gives no usable axis, so the rotation is made about
                            // BasisZ, which is perpendicular to both.
                            if (newTransform.BasisX.IsAlmostEqualTo(-oldTransform.BasisX, Error))
                            {
                                // Angle is 180 degree to original angle.
                                var direction = newTransform.BasisX.AngleOnPlaneTo(oldTransform.BasisX, newTransform.BasisZ);
                                var newTransLine = Line.CreateBound(XYZ.Zero, newTransform.BasisZ);
                                newElement.GetLocation().Rotate(newTransLine, direction);
                            }
                            else
                            {
                                // Basis X is not the same angle... find cross product of the two and create a new temporary axis line....
                                var axisLineEnd = newTransform.BasisX.CrossProduct(oldTransform.BasisX).Normalize();
                                var direction = newTransform.BasisX.AngleOnPlaneTo(oldTransform.BasisX, axisLineEnd);
                                var newTransLine = Line.CreateBound(XYZ.Zero, axisLineEnd);
                                newElement.GetLocation().Rotate(newTransLine, direction);
                            }
                        }

                        // The transform is read again after the first rotation. Second step: spin
                        // about the now-matching X axis until BasisY lines up with the old BasisY.
                        newTransform = newElement.GetTransform();
                        var direction2 = newTransform.BasisY.AngleOnPlaneTo(oldTransform.BasisY, newTransform.BasisX);

                        // Check for decent threshold since we are getting floating errors (not a huge worry because any point
                        // this will be checked is so small it will never matter.
                        if (Math.Abs(direction2) > 0.0001)
                        {
                            var newTransLine = Line.CreateBound(XYZ.Zero, newTransform.BasisX);
                            newElement.GetLocation().Rotate(newTransLine, direction2);
                        }

                        // The origin is still at zero after rotations about lines through the
                        // origin, so moving by the old origin puts it in the old position.
                        newElement.GetLocation().Move(oldTransform.Origin);

                        newTransform = newElement.GetTransform();

                        ParameterHelper.CloneParameterValues(existingElement, newElement);
                        // Regenerate so that the location point read next reflects the copied
                        // parameter values.
                        document.Regenerate();

                        var newLocation = newElement.GetLocation() as LocationPoint;
                        // A final correction based on the location point rather than the transform
                        // origin. It applies only when the two differ by more than 0.0001.
                        if (newLocation != null && existingLocation.Point.DistanceTo(newLocation.Point) > 0.0001)
                        {
                            newElement.GetLocation().Move(existingLocation.Point - newLocation.Point);
                        }

                        document.Regenerate();
                        CloneParametersFromSavedElements(newElement, workSharingFailuresPreprocessor);
                        conduitFittingsReplaced.Add(existingElement);
                    }
                }
            }

            // Deletion waits until every replacement is built, and skips any old fitting that is
            // no longer valid.
            foreach (var conduitFittingToDelete in conduitFittingsReplaced)
            {
                if (conduitFittingToDelete.IsValidObject)
                {
                        document.Delete(conduitFittingToDelete.Id);
                }
            }

            return newConduitFittings;
        }

        /// <summary>
        /// For each new element and each ConduitRun it belongs to, every configured cleanup
        /// parameter is looked up on the run and set to the value the new element holds for it. If
        /// several new elements share a run, the run is written once per element, so the last
        /// element processed decides the final value.
        /// </summary>
        private static void UpdateNewConduitRunParameterValues(Document document, List<Element> NewElements)
        {
            foreach (var newElement in NewElements)
            {
                var conduitRunIds = newElement.GetConduitRunIds();
                foreach (var id in conduitRunIds)
                {
                    var conduitRun = document.GetElement(id) as ConduitRun;
                    if (conduitRun != null)
                    {
                        foreach (SetupParameter parameterInfo in WorksApplication.SettingsViewModel.RevitDependentSettings.AllCleanUpParameters)
                        {
                            // A 36-character ID is treated as the text form of a shared parameter
                            // GUID. Any other ID is compared with the string form of a non-shared
                            // parameter's integer id.
                            var useGuid = parameterInfo.ID.Length == 36;
                            var guid = Guid.Empty;
                            if (useGuid)
                            {
                                guid = new Guid(parameterInfo.ID);
                            }

                            foreach (Parameter parameter in conduitRun.Parameters)
                            {
                                // A parameter passes this filter in two cases: a shared parameter
                                // whose GUID equals guid in GUID mode, or a non-shared parameter
                                // whose id string equals ID otherwise. Everything else is skipped.
                                if (!useGuid || !parameter.IsShared || parameter.GUID != guid)
                                {
                                    if (useGuid || parameter.IsShared)
                                    {
                                        continue;
                                    }

                                    if (parameter.Id.IntegerValue.ToString() != parameterInfo.ID)
                                    {
                                        continue;
                                    }
                                }

                                // If the new element has no matching parameter, the value stays
                                // empty and the run parameter is compared with and set to that
                                // empty string.
                                string parameterValue = string.Empty;
                                // The new element's parameter is found with the same GUID or id
                                // rule that was used for the run.
                                foreach (Parameter linkParam in newElement.Parameters)
                                {
                                    if (!useGuid || !linkParam.IsShared || linkParam.GUID != guid)
                                    {
                                        if (useGuid || linkParam.IsShared)
                                        {
                                            continue;
                                        }

                                        if (linkParam.Id.IntegerValue.ToString() != parameterInfo.ID)
                                        {
                                            continue;
                                        }
                                    }

                                    parameterValue = linkParam.AsString();
                                    break;
                                }

                                // The loop stops at the first matching run parameter whether it is
                                // already equal, read-only, set, or fails. Only one parameter per
                                // configured entry is ever touched.
                                if (ParameterHelper.GetParameterValue(parameter) == parameterValue || parameter.IsReadOnly)
                                {
                                    break;
                                }

                                try
                                {
                                    ParameterHelper.SetParameterValue(parameter, parameterValue);
                                    break;
                                }
                                catch (Exception ex)
                                {
                                    // A failed set is logged at info level and does not stop the
                                    // remaining cleanup parameters.
                                    LogManager.Logger.InfoFormat("Error setting parameter value {0}: {1}", parameterValue, ex.Message);
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Collects every unconnected connector on the valid new conduits and MEP family instances.
        /// Each connector is then joined to the first other collected connector that lies within
        /// 0.0001 of it, has a radius within 0.000001 of its own, and belongs to a different
        /// element. For example, a new bend end lying on an open conduit end of the same radius
        /// gets connected to it.
        /// </summary>
        private static void CloseNewConnections(List<Element> NewElements)
        {
            var connectors = new List<Connector>();
            foreach (var newElement in NewElements)
            {
                if (newElement.IsValidObject)
                {
                    ConnectorManager manager = null;
                    if (newElement is Conduit)
                    {
                        manager = (newElement as Conduit).ConnectorManager;
                    }
                    else if (newElement is FamilyInstance && (newElement as FamilyInstance).MEPModel != null)
                    {
                        manager = (newElement as FamilyInstance).MEPModel.ConnectorManager;
                    }

                    if (manager != null)
                    {
                        foreach (Connector connector in manager.Connectors)
                        {
                            if (!connector.IsConnected)
                            {
                                connectors.Add(connector);
                            }
                        }
                    }
                }
            }

            foreach (var connectorOne in connectors)
            {
                foreach (var connectorTwo in connectors)
                {
                    // Check position and radius
                    if (connectorOne != connectorTwo && !connectorOne.IsConnected && !connectorTwo.IsConnected && connectorOne.Origin.DistanceTo(connectorTwo.Origin) < 0.0001 && Math.Abs(connectorOne.Radius - connectorTwo.Radius) < 0.000001 && connectorOne.Owner.Id != connectorTwo.Owner.Id)
                    {
                        connectorOne.ConnectTo(connectorTwo);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Finds the saved conduit data nearest to the element, passing 0.25 as the limit to the
        /// search. Values are applied only when a match exists and the element can be checked out.
        /// Used by both replace methods and by CreateMissingConduitRuns.
        /// </summary>
        public static void CloneParametersFromSavedElements(Element toElement, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
        {
            var savedValue = ConduitData.FindNearestConduitData(WorksApplication.SettingsViewModel.RevitDependentSettings.SavedElements, toElement, 0.25);
            if (savedValue != null && workSharingFailuresPreprocessor.CheckoutElement(toElement))
            {
                ApplyParameterValuesTo(toElement, savedValue.Parameters);
            }
        }

        /// <summary>
        /// Each saved parameter is matched by GUID when its GUID text has 36 characters, and by the
        /// integer id string of a non-shared parameter otherwise. Only the first matching parameter
        /// is set. A failed set is ignored silently and ends the search for that saved parameter.
        /// </summary>
        private static void ApplyParameterValuesTo(Element toElement, IEnumerable<ConduitParameter> conduitParameters)
        {
            foreach (var conduitParameter in conduitParameters)
            {
                bool useGuid = false;
                Guid guid = Guid.Empty;
                if (!string.IsNullOrEmpty(conduitParameter.GUID) && conduitParameter.GUID.Length == 36)
                {
                    useGuid = true;
                    guid = new Guid(conduitParameter.GUID);
                }

                foreach (Parameter parameter in toElement.Parameters)
                {
                    if (!useGuid || !parameter.IsShared || parameter.GUID != guid)
                    {
                        if (useGuid || parameter.IsShared)
                        {
                            continue;
                        }

                        if (parameter.Id.IntegerValue.ToString() != conduitParameter.ID)
                        {
                            continue;
                        }
                    }

                    try
                    {
                        ParameterHelper.SetParameterValue(parameter, conduitParameter.Value);
                        break;
                    }
                    catch
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Does its work only when changedPartIds is non-null; with null, it returns four empty
        /// lists. It starts from the run ids of the changed elements and widens that set through
        /// fittings that share runs. It then returns those runs, their conduits and their fittings,
        /// plus any FlexPipe among the changed elements.
        /// </summary>
        public void GetAllConduitsFittingsAndRunsFor(Document doc, List<ElementId> changedPartIds, out List<Element> conduitList, out List<Element> conduitFittingList, out List<Element> conduitRunList, out List<Element> flexPipeList)
        {
            conduitList = new List<Element>();
            conduitFittingList = new List<Element>();
            conduitRunList = new List<Element>();
            flexPipeList = new List<Element>();

            var conduitRunIdsInvolved = new List<ElementId>();

            if (changedPartIds != null)
            {
                foreach (var id in changedPartIds)
                {
                    var element = doc.GetElement(id);
                    foreach (var runId in element.GetConduitRunIds())
                    {
                        if (!conduitRunIdsInvolved.Contains(runId))
                        {
                            conduitRunIdsInvolved.Add(runId);
                        }
                    }

                    if (element is FlexPipe)
                    {
                        flexPipeList.Add(element);
                    }
                }

                // Need to iterate multiple times.... there in no list of fittings being deleted or added... why not?????
                var allConduit = GetAllConduitForDocument(doc);
                var allConduitFittings = GetAllConduitFittingsForDocument(doc);
                // Widening example: a changed conduit is on run A, fitting F1 touches A and B, and
                // F2 touches B and C. Pass one adds B, and adds C too if F2 comes after F1 in the
                // array; otherwise C is added on pass two. The loop ends after the first pass that
                // adds nothing.
                var loopCount = 0;
                var oldIdCount = conduitRunIdsInvolved.Count;
                var doneLooking = false;
                while (!doneLooking)
                {
                    foreach (var fitting in allConduitFittings)
                    {
                        foreach (var id in fitting.GetConduitRunIds())
                        {
                            if (conduitRunIdsInvolved.Contains(id))
                            {
                                foreach (var newId in fitting.GetConduitRunIds())
                                {
                                    if (!conduitRunIdsInvolved.Contains(newId))
                                    {
                                        conduitRunIdsInvolved.Add(newId);
                                    }
                                }

                                // Once one id of the fitting matches, all of its ids have been
                                // added, so checking the rest is unnecessary.
                                break;
                            }
                        }
                    }

                    // Break when we find nothing new.
                    if (conduitRunIdsInvolved.Count == oldIdCount || loopCount > 1000)
                    {
                        doneLooking = true;
                    }

                    oldIdCount = conduitRunIdsInvolved.Count;
                    loopCount++;
                }

                // Now we have all run ids involved...
                foreach (var id in conduitRunIdsInvolved)
                {
                    var conduitRun = doc.GetElement(id) as ConduitRun;
                    if (conduitRun != null)
                    {
                        AddElementToListWithoutDuplicates(conduitRunList, conduitRun);
                    }
                }

                // Now get everything with a run on the list....
                foreach (var conduitRun in conduitRunList.Cast<ConduitRun>())
                {
                    if (conduitRun != null)
                    {
                        // No duplicate check is needed here: each conduit has one RunId, and
                        // conduitRunList holds each run once, so a conduit is matched at most
                        // once.
                        foreach (var conduit in allConduit.Where(x => ((Conduit)x).RunId == conduitRun.Id))
                        {
                            conduitList.Add(conduit);
                        }

                        foreach (var fitting in allConduitFittings.Where(x => x.GetConduitRunIds().Contains(conduitRun.Id)))
                        {
                            // A fitting can sit on two listed runs, so it is added without
                            // duplicates.
                            AddElementToListWithoutDuplicates(conduitFittingList, fitting);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// With caching on, the first call for a document path collects and stores the conduits,
        /// and later calls return that same array.
        /// </summary>
        public static Element[] GetAllConduitForDocument(Document doc)
        {
            if (UseCachedDocumentCollections)
            {
                if (!AllDocumentConduitMap.ContainsKey(doc.PathName))
                {
                    AllDocumentConduitMap[doc.PathName] = new FilteredElementCollector(doc).OfClass(typeof(Conduit)).ToArray();
                }

                return AllDocumentConduitMap[doc.PathName];
            }

            return new FilteredElementCollector(doc).OfClass(typeof(Conduit)).ToArray();
        }

        /// <summary>
        /// Fittings are collected as family instances in the conduit fitting category, with the
        /// same path-keyed caching rule as conduits.
        /// </summary>
        public static Element[] GetAllConduitFittingsForDocument(Document doc)
        {
            if (UseCachedDocumentCollections)
            {
                if (!AllDocumentConduitFittingsMap.ContainsKey(doc.PathName))
                {
                    AllDocumentConduitFittingsMap[doc.PathName] = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_ConduitFitting).ToArray();
                }

                return AllDocumentConduitFittingsMap[doc.PathName];
            }

            return new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_ConduitFitting).ToArray();
        }

        /// <summary>
        /// Runs and electrical equipment are always collected fresh; they are not cached.
        /// </summary>
        public static Element[] GetAllConduitRunsForDocument(Document doc)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(ConduitRun)).ToArray();
        }

        public static Element[] GetAllElectricalEquipmentForDocument(Document doc)
        {
            return new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_ElectricalEquipment).ToArray();
        }

        /// <summary>
        /// Maps each assembly member id to its assembly id. If an id appears in more than one
        /// assembly, the assembly collected last wins.
        /// </summary>
        private static Dictionary<ElementId, ElementId> GetElementAssemblyMap(Document doc)
        {
            var assemblyMap = new Dictionary<ElementId, ElementId>();
            foreach (AssemblyInstance assembly in new FilteredElementCollector(doc).OfClass(typeof(AssemblyInstance)).OfCategory(BuiltInCategory.OST_Assemblies))
            {
                foreach (var memberId in assembly.GetMemberIds())
                {
                    assemblyMap[memberId] = assembly.Id;
                }
            }

            return assemblyMap;
        }

        /// <summary>
        /// True only for a valid family instance in the conduit fitting category whose "Bend or
        /// Fitting" parameter shows exactly "Bend". A null element, an invalid element or a missing
        /// parameter all give false.
        /// </summary>
        public static bool IsBend(Element element)
        {
            if (element != null)
            {
                if (element.IsValidObject && element is FamilyInstance && element.Category != null && element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting)
                {
                    var param = ParameterHelper.LookupParameter(element, "Bend or Fitting");
                    if (param != null && param.AsValueString() == "Bend")
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static void AddElementsToListWithoutDuplicates(List<Element> list, IEnumerable<Element> elements)
        {
            foreach (var element in elements)
            {
                AddElementToListWithoutDuplicates(list, element);
            }
        }

        /// <summary>
        /// A null list or null element is ignored. The duplicate test is by ElementId, and each add
        /// scans the list linearly.
        /// </summary>
        public static void AddElementToListWithoutDuplicates(List<Element> list, Element element)
        {
            if (list != null && element != null && !ElementListContains(list, element))
            {
                list.Add(element);
            }
        }

        /// <summary>
        /// Compares by Id rather than by reference, so two Element objects for the same model
        /// element count as the same.
        /// </summary>
        public static bool ElementListContains(List<Element> list, Element element)
        {
            foreach (var testElement in list)
            {
                if (testElement.Id == element.Id)
                {
                    return true;
                }
            }

            return false;
        }

        public static void RemoveElementListFromList(List<Element> list, List<Element> elementsToRemove)
        {
            foreach (var element in elementsToRemove)
            {
                RemoveElementFromList(list, element);
            }
        }

        /// <summary>
        /// Removes every entry whose Id matches the given element. Decrementing i after RemoveAt
        /// re-examines the slot the next item shifted into; for example, removing A from [A, A, B]
        /// leaves [B].
        /// </summary>
        public static void RemoveElementFromList(List<Element> list, Element element)
        {
            if (list != null && element != null)
            {
                for (var i = 0; i < list.Count; i++)
                {
                    if (list[i].Id == element.Id)
                    {
                        list.RemoveAt(i--);
                    }
                }
            }
        }

        /// <summary>
        /// Private, so the Instance property is the only way to obtain an object of this class.
        /// </summary>
        private ConduitHelper()
        {
        }
    }
}
