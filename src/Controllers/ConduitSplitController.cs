/*
 * Splits Revit conduit into pieces no longer than a configured maximum by inserting union
 * couplings. It can walk along a whole run, split several parallel runs together and line their
 * couplings up. It also aligns or removes existing couplings and totals the lengths of a
 * selection. The command methods check the license and hand off to SplitSelect or
 * MultiSplitSelect, which prompt for picks and call Split repeatedly; each Split call returns the
 * next element to split, and that result drives the loop. Split, GetNextElements and the connector
 * helpers share static state (length budget, bend count, reference point, auto-number counter),
 * which the select methods reset before each pick. Ids touched along the way gather in
 * ElementsToUpdate and are refreshed through ConduitRunDataController at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.EventHandlers;
using Calrerel.Stratus.Works.Revit.Filters;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Logging;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.UserInterface.Views;

namespace Calrerel.Stratus.Works.Revit.Controllers
{
    public static class ConduitSplitController
    {
        /// <summary>
        /// Length budget carried from one Split call into the next, such as what is left of
        /// MaxLength after an elbow or a short straight. Split caps its maximum by this value when
        /// it is positive, then zeroes it after reading. The select methods set it to 0 before each
        /// element.
        /// </summary>
        private static double _remainderLength;
        /// <summary>
        /// Shortened maximum used while MultiSplitSelect retries a pass whose couplings could not
        /// be aligned. Split uses it instead of MaxLength when it is positive and smaller. It goes
        /// back to 0 after a kept pass or when the retries run out.
        /// </summary>
        private static double _multiRemainderLength;
        /// <summary>
        /// Reference point for the next split: first the picked point, then the location of the
        /// last placed coupling. Split measures from the conduit end nearest to it.
        /// </summary>
        private static XYZ _mouseLocation;
        /// <summary>
        /// Ids of picked elements, their conduit runs and the elements Split returned, collected
        /// for UpdateSplitElements. It can hold null entries, which that method skips.
        /// </summary>
        private static readonly List<ElementId> ElementsToUpdate = new List<ElementId>();
        /// <summary>
        /// Start points of each conduit that Split handles; Split appends to it, and
        /// MultiSplitSelect starts a new list on every pass.
        /// </summary>
        private static List<XYZ> _referenceLocations = new List<XYZ>();
        /// <summary>
        /// Next auto-number value. 0 means it has not been loaded yet, so Split reads it from
        /// StartingNumber on first use. Each select command resets it, and MultiSplitSelect
        /// restores it when a pass is undone.
        /// </summary>
        private static int _currentNumber;
        /// <summary>
        /// Number of elbows walked past while Split looks for a split point beyond a short piece;
        /// it is compared with MaxBends. Callers set it to 0 before each Split call.
        /// </summary>
        private static int _bendCount;
        /// <summary>
        /// Will split a single element and pick the single placed coupling as a union fitting.  Will attempt to space the split at max length from the beginning of the element.  
        /// If connected to another element, will try to split until that element has been processed.
        /// </summary>
        private static void SplitSelect(UIDocument uiDoc, Document doc, bool splitRun, bool onlyStraights)
        {
            // The auto-number dialog appears only when both settings are on. Closing it without a
            // true result ends the command before anything is picked.
            if (WorksApplication.SettingsViewModel.GlobalSettings.OpenAutoNumberSettings && WorksApplication.SettingsViewModel.LocalSettings.AutoNumber)
            {
                using (frmAutoNumber frmto = new frmAutoNumber(false))
                {
                    frmto.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    frmto.ShowDialog();
                    if (!frmto.DialogResult.GetValueOrDefault())
                        return;
                }
            }
            // Each run of the command starts with an empty update list and numbering at 0, so
            // numbers continue from the saved StartingNumber.
            ElementsToUpdate.Clear();
            _currentNumber = 0;
            Reference pickedObject = null;
            do
            {
                ElementId placedTeeID = null;
                _mouseLocation = null;
                pickedObject = null;
                ISelectionFilter selFilterComp = new ConduitSelectionFilter();
                try
                {
                    // PickObject throws OperationCanceledException on ESC. The catch leaves the
                    // loop, which is the normal way to reach UpdateSplitElements.
                    pickedObject = uiDoc.Selection.PickObject(ObjectType.Element, selFilterComp, "Select element or ESC to exit the command");
                }
                catch (Autodesk.Revit.Exceptions.OperationCanceledException ex)
                {
                    LogManager.Logger.Error(ex, "User escaped from command");
                    break;
                }
                _mouseLocation = pickedObject.GlobalPoint;
                if (pickedObject == null) continue;
                Element ele = doc.GetElement(pickedObject.ElementId);
                // A missing element or one outside the conduit and conduit-fitting categories ends
                // the command at once, skipping the update pass for everything collected so far.
                if (ele == null)
                {
                    //Wrong element picked.  Return and start again.
                    return;
                }
                if (ele.Category.Id.IntegerValue != (int)BuiltInCategory.OST_Conduit && ele.Category.Id.IntegerValue != (int)BuiltInCategory.OST_ConduitFitting)
                {
                    //Wrong element picked.  Return and start again.
                    return;
                }
                // Every new pick starts with the full MaxLength budget, so leftovers from the
                // previous pick cannot shorten it.
                _remainderLength = 0;
                Transaction transaction = new Transaction(doc, "Split Element");
                transaction.Start();
                // placedTeeID holds the element to split next. It starts as the picked element and
                // is replaced by each Split result.
                placedTeeID = pickedObject.ElementId;
                if (!ElementsToUpdate.Contains<ElementId>(placedTeeID))
                {
                    ElementsToUpdate.Add(placedTeeID);
                }

                // With LftDocShown set, the picked conduit's run is queued too, so its stored data
                // is refreshed afterward.
                if (ele is Conduit && WorksApplication.SettingsViewModel.RevitDependentSettings.LftDocShown)
                {
                    Autodesk.Revit.DB.Electrical.ConduitRun run = doc.GetElement(((Conduit)ele)?.RunId) as ConduitRun;
                    if (run != null && !ElementsToUpdate.Contains(run.Id))
                        ElementsToUpdate.Add(run.Id);
                }

                // Run mode keeps splitting whatever Split returns until it returns null. That
                // happens when the rest fits within the limits or a coupling or another element
                // stops the walk.
                if (splitRun)
                {
                    //Split each element from here until last element has been split
                    do
                    {
                        try
                        {
                            _bendCount = 0;
                            LogManager.Logger.Info("Split Method Initiated.");
                            try
                            {
                                Element placedElement = null;
                                // Errors thrown out of Split are logged here so that the commit
                                // below still runs; Split also catches its own errors and returns
                                // null.
                                placedTeeID = Split(doc, placedTeeID, _mouseLocation, onlyStraights, false, transaction, out placedElement);
                                // When a coupling was placed, the next measurement starts from it,
                                // so the next piece's start is the end nearest the coupling.
                                // Example, with MaxLength 10 and MinLength 1: a 25-foot straight
                                // is split 10 from the picked end, then 10 from the coupling on
                                // the 15-foot remainder, which leaves 5.
                                if (placedElement != null)
                                {
                                    //Update point reference to new location if last ele was a bend.
                                    Utilities.GetElementLocation(out _mouseLocation, placedElement);
                                }
                            }
                            catch (Exception ex)
                            {
                                LogManager.Logger.Error(ex, ex.Message);
                            }
                            // Commits each split and starts the same Transaction object again, so
                            // the next Split works on the regenerated model and every split is its
                            // own undo step.
                            transaction.Commit();
                            transaction.Start();
                            // The final null result is added here as well; UpdateSplitElements
                            // skips null ids.
                            if (!ElementsToUpdate.Contains(placedTeeID))
                            {
                                ElementsToUpdate.Add(placedTeeID);
                            }
                        }
                        catch (Exception ex)
                        {
                            TaskDialog.Show("Error", "There was an issue splitting." + Environment.NewLine + ex.Message);
                        }
                    } while (placedTeeID != null);
                }
                else
                {
                    // Single mode makes one Split call per pick and does not follow what Split
                    // returns.
                    try
                    {
                        _bendCount = 0;
                        LogManager.Logger.Info("Split Method Initiated.");
                        Element placedElement = null;
                        placedTeeID = Split(doc, placedTeeID, _mouseLocation, onlyStraights, false, transaction, out placedElement);
                        if (!ElementsToUpdate.Contains(placedTeeID))
                        {
                            ElementsToUpdate.Add(placedTeeID);
                        }
                    }
                    catch (Exception ex)
                    {
                        TaskDialog.Show("Error", "There was an issue splitting." + Environment.NewLine + ex.Message);
                    }
                }
                // Closes the transaction for this pick; in run mode this is the one restarted
                // after the last split.
                transaction.Commit();
            } while (pickedObject != null); //Loop back to beginning until user presses ESC
            // Refreshes run data for everything collected across all picks of this command.
            UpdateSplitElements(doc);
        }

        /// <summary>
        /// Splits several parallel conduits together, one split per element per pass. When aligned
        /// is set, it lines the new couplings up and retries with a shorter maximum if they cannot
        /// be aligned. Reference points per element live in two pairs of dictionaries. The pair
        /// ending in 1 drives the inner loop in run mode. The pair ending in 2 carries the next
        /// pieces into another outer pass in non-run mode. The outer loop ends on ESC, on an empty
        /// element list, or when both working dictionaries are empty.
        /// </summary>
        private static void MultiSplitSelect(UIDocument uiDoc, Document doc, bool splitRun, bool aligned, bool onlyStraights)
        {
            if (WorksApplication.SettingsViewModel.GlobalSettings.OpenAutoNumberSettings && WorksApplication.SettingsViewModel.LocalSettings.AutoNumber)
            {
                using (frmAutoNumber frmto = new frmAutoNumber(false))
                {
                    frmto.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterScreen;
                    frmto.ShowDialog();
                    if (!frmto.DialogResult.GetValueOrDefault())
                        return;
                }
            }
            ElementsToUpdate.Clear();
            _currentNumber = 0;
            IList<Reference> pickedObjects = null;
            var placedTeeID = new List<ElementId>();
            // Element id to reference point for the current pass in run mode. It is kept as a copy
            // so that a failed alignment can rerun the same elements from the same points.
            var previousPlacedTeeID1 = new Dictionary<ElementId, XYZ>();
            var workingPlacedTeeID1 = new Dictionary<ElementId, XYZ>();
            // Element id to reference point in non-run mode. It is filled once from the picked
            // point, and later from the coupling locations of the previous pass.
            var previousPlacedTeeID2 = new Dictionary<ElementId, XYZ>();
            var workingPlacedTeeID2 = new Dictionary<ElementId, XYZ>();
            // Maps each newly placed coupling to the element id Split returned after placing it;
            // alignment works on the keys, and the values are queued as the next elements.
            var placedBends = new Dictionary<ElementId, ElementId>();
            ElementId placedTeeId = null;
            do
            {
                _mouseLocation = null;
                pickedObjects = null;
                placedTeeID.Clear();
                previousPlacedTeeID1.Clear();

                // An existing selection is used instead of picking. Pieces carried over from the
                // last non-run pass (below) replace it.
                if (uiDoc.Selection.GetElementIds().Count > 0)
                {
                    placedTeeID = uiDoc.Selection.GetElementIds().ToList();
                }

                // Non-run continuation: the pieces returned by the last pass are split next, each
                // from its own coupling location.
                if (workingPlacedTeeID2.Count > 0)
                {
                    placedTeeID = workingPlacedTeeID2.Keys.ToList();
                    previousPlacedTeeID2 = new Dictionary<ElementId, XYZ>(workingPlacedTeeID2);
                    workingPlacedTeeID2.Clear();
                }

                try
                {
                    // PickObjects is asked for only when neither the selection nor the last pass
                    // gave elements. The first pick's point becomes the start reference.
                    if (placedTeeID.Count == 0)
                    {
                        ISelectionFilter selFilter = new ConduitSelectionFilter();
                        pickedObjects = uiDoc.Selection.PickObjects(ObjectType.Element, selFilter, "Select elements and click Finish or ESC to exit the command");
                        _mouseLocation = pickedObjects[0].GlobalPoint;
                    }
                }
                catch
                {
                    // ESC or any other picking failure clears the element list, which ends the
                    // command at the empty check below.
                    workingPlacedTeeID2.Clear();
                    previousPlacedTeeID1.Clear();
                    placedTeeID.Clear();
                }

                try
                {
                    ISelectionFilter selFilterComp = new ConduitSelectionFilter();
                    // The point pick is asked for on every pass, including when elements came from
                    // the selection or the last pass. Its point replaces the start reference, and
                    // ESC here also clears the list and ends the command.
                    _mouseLocation = uiDoc.Selection.PickObject(ObjectType.Element, selFilterComp, "Select element point or ESC to exit the command").GlobalPoint;
                }
                catch
                {
                    workingPlacedTeeID2.Clear();
                    previousPlacedTeeID1.Clear();
                    placedTeeID.Clear();
                }

                if (pickedObjects != null && pickedObjects.Any())
                {
                    foreach (Reference pick in pickedObjects)
                    {
                        placedTeeID.Add(pick.ElementId);
                    }
                }

                // In non-run mode the picked point is given to every element only when no
                // carried-over points exist.
                if (!splitRun && previousPlacedTeeID2.Count == 0)
                {
                    foreach (ElementId teeId in placedTeeID)
                    {
                        previousPlacedTeeID2.Add(teeId, _mouseLocation);
                    }
                }

                // An empty list here ends the outer loop and goes on to the update pass.
                if (placedTeeID.Count == 0) break;

                // Rejects the command on any non-conduit element. It also rejects a conduit whose
                // run matches that of the conduit checked just before it in the list, since each
                // element should lie on a separate parallel run.
                var firstRun = ElementId.InvalidElementId;
                foreach (ElementId teeId in placedTeeID)
                {
                    var ele = doc.GetElement(teeId);
                    if (ele.Category.Id.IntegerValue != (int)BuiltInCategory.OST_Conduit && ele.Category.Id.IntegerValue != (int)BuiltInCategory.OST_ConduitFitting)
                    {
                        //Wrong element picked.  Return and start again.
                        return;
                    }

                    if (ele is Conduit)
                    {
                        if (((Conduit)ele)?.RunId == firstRun && firstRun != ElementId.InvalidElementId)
                        {
                            TaskDialog.Show("Error", "You have selected multiple conduit straights from the same run.  Select parallel conduit from different runs.");
                            return;
                        }
                        firstRun = ((Conduit)ele)?.RunId;
                    }
                }

                // Counts the alignment retries for this set of elements; from 25 on, a failed pass
                // is kept as it is.
                int errorCount = 0;
                // tGroup wraps all passes for one selection. groupAll wraps a single pass, so a
                // failed alignment can undo that pass's splits with RollBack.
                TransactionGroup tGroup = new TransactionGroup(doc, "Split Multiple");
                tGroup.Start();
                do
                {
                    TransactionGroup groupAll = new TransactionGroup(doc, "Split and Align");
                    groupAll.Start();

                    _referenceLocations = new List<XYZ>();
                    placedBends.Clear();
                    // After a kept run-mode pass or a failed aligned pass, the elements and points
                    // stored then are worked on now, and a copy is kept in the previous
                    // dictionary.
                    if (workingPlacedTeeID1.Count > 0)
                    {
                        placedTeeID = workingPlacedTeeID1.Keys.ToList();
                        previousPlacedTeeID1 = new Dictionary<ElementId, XYZ>(workingPlacedTeeID1);
                        workingPlacedTeeID1.Clear();
                    }
                    else
                    {
                        // On the first pass in run mode, each element starts from the picked
                        // point.
                        foreach (var teeId in placedTeeID)
                        {
                            if (splitRun)
                            {
                                previousPlacedTeeID1.Add(teeId, _mouseLocation);
                            }
                        }
                    }

                    //Start first transaction
                    Transaction transaction1 = new Transaction(doc, "Split Element");
                    transaction1.Start();

                    // Saved so that an undone pass can give back the numbers Split assigned during
                    // it.
                    var tempAutonumber = _currentNumber;
                    foreach (var teeId in placedTeeID)
                    {
                        Element selectedElement = doc.GetElement(teeId);

                        if (!ElementsToUpdate.Contains(teeId))
                        {
                            ElementsToUpdate.Add(teeId);
                        }

                        if (selectedElement is Conduit && WorksApplication.SettingsViewModel.RevitDependentSettings.LftDocShown)
                        {
                            Autodesk.Revit.DB.Electrical.ConduitRun run = doc.GetElement(((Conduit)selectedElement as Conduit)?.RunId) as ConduitRun;
                            if (run != null && !ElementsToUpdate.Contains(run.Id))
                                ElementsToUpdate.Add(run.Id);
                        }

                        // A missing or wrong element rolls back this pass and assimilates what
                        // earlier passes committed, then returns without the update pass.
                        if (selectedElement == null)
                        {
                            transaction1.RollBack();
                            groupAll.RollBack();
                            tGroup.Assimilate();
                            return;
                        }
                        if (selectedElement.Category.Id.IntegerValue != (int)BuiltInCategory.OST_Conduit && selectedElement.Category.Id.IntegerValue != (int)BuiltInCategory.OST_ConduitFitting)
                        {
                            //Wrong element picked.  Return and start again.
                            transaction1.RollBack();
                            groupAll.RollBack();
                            tGroup.Assimilate();
                            return;
                        }
                        // Each element gets the full budget; only _multiRemainderLength shortens
                        // it on retries.
                        _remainderLength = 0;
                        placedTeeId = teeId;

                        if (splitRun)
                        {
                            try
                            {
                                _bendCount = 0;
                                // Each element is split from its own stored point, so every
                                // parallel run measures from its own side.
                                if (previousPlacedTeeID1.ContainsKey(placedTeeId))
                                {
                                    _mouseLocation = previousPlacedTeeID1.Where(x => x.Key == placedTeeId).FirstOrDefault().Value;
                                }
                                LogManager.Logger.Info("Split Method Initiated.");
                                Element placedElement = null;
                                placedTeeId = Split(doc, placedTeeId, _mouseLocation, onlyStraights, aligned, transaction1, out placedElement);
                                if (placedTeeId != null)
                                {
                                    if (placedElement != null && placedTeeId != null)
                                    {
                                        // Only couplings that were placed and followed by another
                                        // element are recorded. These are the ones aligned and
                                        // carried into the next pass.
                                        placedBends.Add(placedElement.Id, placedTeeId);
                                    }
                                    if (!ElementsToUpdate.Contains(placedTeeId))
                                    {
                                        ElementsToUpdate.Add(placedTeeId);
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                TaskDialog.Show("Error", "There was an issue splitting." + Environment.NewLine + ex.Message);
                            }
                        }
                        else
                        {
                            try
                            {
                                _bendCount = 0;
                                if (previousPlacedTeeID2.ContainsKey(placedTeeId))
                                {
                                    _mouseLocation = previousPlacedTeeID2.Where(x => x.Key == placedTeeId).FirstOrDefault().Value;
                                }
                                LogManager.Logger.Info("Split Method Initiated.");
                                Element placedElement = null;
                                placedTeeId = Split(doc, placedTeeId, _mouseLocation, onlyStraights, aligned, transaction1, out placedElement);
                                if (placedElement != null && placedTeeId != null)
                                {
                                    placedBends.Add(placedElement.Id, placedTeeId);
                                }
                                if (!ElementsToUpdate.Contains(placedTeeId))
                                {
                                    ElementsToUpdate.Add(placedTeeId);
                                }
                            }
                            catch (Exception ex)
                            {
                                TaskDialog.Show("Error", "There was an issue splitting." + Environment.NewLine + ex.Message);
                            }
                        }
                    }
                    // The splits of this pass are committed inside groupAll, so they can still be
                    // undone as a whole below.
                    transaction1.Commit();
                    bool goodFacingDirection = true;
                    Transaction transaction2 = new Transaction(doc, "Align couplings");
                    // Alignment needs at least two couplings whose first connectors lie along the
                    // same axis in either direction.
                    if (aligned && placedBends.Count > 1)
                    {
                        goodFacingDirection = CheckFacingDirection(doc, placedBends.Keys.ToList());
                        if (goodFacingDirection)
                        {
                            transaction2.Start();
                            // Each coupling in turn is tried as the fixed reference, and
                            // AlignCouplings moves the others to it inside transaction2. The first
                            // reference that aligns and keeps every split element's run within
                            // MaxLength is committed. Otherwise the moves are rolled back and the
                            // next coupling is tried.
                            foreach (var keyValuePair in placedBends)
                            {
                                var placedCoupling = doc.GetElement(keyValuePair.Key);
                                if (placedCoupling == null)
                                {
                                    goodFacingDirection = false;
                                    break;
                                }
                                Utilities.GetElementLocation(out XYZ referenceLocation, placedCoupling);
                                LogManager.Logger.Info("Align Couplings Method Initiated.");
                                goodFacingDirection = AlignCouplings(doc, placedBends.Keys.ToList(), referenceLocation);
                                if (goodFacingDirection)
                                {
                                    // placedTeeID still lists the elements split this pass. Moving
                                    // couplings changes their lengths, so each run is checked
                                    // again against MaxLength, with both rounded to 3 places.
                                    foreach (var teeId in placedTeeID)
                                    {
                                        var ele = doc.GetElement(teeId) as Conduit;
                                        if (ele == null)
                                        {
                                            goodFacingDirection = false;
                                            break;
                                        }
                                        var run = doc.GetElement(ele.RunId) as ConduitRun;
                                        if (run == null || Math.Round(run.Length, 3) > Math.Round(WorksApplication.SettingsViewModel.LocalSettings.MaxLength, 3))
                                        {
                                            goodFacingDirection = false;
                                            break;
                                        }
                                    }
                                }
                                if (goodFacingDirection)
                                {
                                    transaction2.Commit();
                                    break;
                                }
                                transaction2.RollBack();
                                transaction2.Start();
                            }
                        }
                    }
                    // Failed alignment: the whole pass is undone and the same elements are rerun
                    // with a maximum cut by one more MinLength each time. Example: MaxLength 10
                    // and MinLength 1 give maxima 9, 8 and so on down to 1; the next step gives 0,
                    // which is below MinLength, so the loop stops with the pass undone.
                    if (aligned && !goodFacingDirection && errorCount < 25)
                    {
                        LogManager.Logger.Info($"Align Couplings Failed. Error Count {errorCount}");
                        if(transaction2.HasStarted())
                            transaction2.RollBack();
                        groupAll.RollBack();
                        workingPlacedTeeID2.Clear();
                        if (WorksApplication.SettingsViewModel.LocalSettings.AutoNumber)
                        {
                            _currentNumber = tempAutonumber;
                        }
                        // A MinLength of 0 or less would not shorten anything, so 1.0 is used as
                        // the step instead.
                        var minLengthFailSafe = 1.0;
                        if (WorksApplication.SettingsViewModel.LocalSettings.MinLength > 0)
                        {
                            minLengthFailSafe = WorksApplication.SettingsViewModel.LocalSettings.MinLength;
                        }
                        _multiRemainderLength = WorksApplication.SettingsViewModel.LocalSettings.MaxLength - (minLengthFailSafe * (errorCount + 1));
                        if (_multiRemainderLength < WorksApplication.SettingsViewModel.LocalSettings.MinLength)
                        {
                            _multiRemainderLength = 0;
                            break;
                        }
                        errorCount += 1;
                        // Run mode retries from the first previous dictionary and non-run mode
                        // from the second; both hold the points the failed pass started from.
                        workingPlacedTeeID1 = new Dictionary<ElementId, XYZ>(splitRun ? previousPlacedTeeID1 : previousPlacedTeeID2);
                    }
                    else
                    {
                        // Reached when alignment succeeded, when aligned is off, or after 25
                        // failed retries. The pass is kept by assimilating groupAll into tGroup.
                        LogManager.Logger.Info("Align Couplings Success.");
                        errorCount = 0;
                        if (transaction2.HasStarted())
                            transaction2.RollBack();
                        groupAll.Assimilate();
                        _multiRemainderLength = 0;
                        // Each next element is queued with its coupling's location as its
                        // reference point. In run mode this repeats the inner loop; in non-run
                        // mode it waits for the next outer pass.
                        foreach (var keyValuePair in placedBends)
                        {
                            var ele = doc.GetElement(keyValuePair.Key);
                            XYZ location = _mouseLocation;
                            if (ele != null)
                            {
                                Utilities.GetElementLocation(out location, ele);
                                if (splitRun)
                                {
                                    workingPlacedTeeID1.Add(keyValuePair.Value, location);
                                }
                                else
                                {
                                    workingPlacedTeeID2.Add(keyValuePair.Value, location);
                                }
                            }
                        }
                    }
                } while (workingPlacedTeeID1.Count > 0);
                // Merges all passes for this selection into one undo step.
                tGroup.Assimilate();
            } while (workingPlacedTeeID1.Count > 0 || workingPlacedTeeID2.Count > 0); //Loop back to beginning until user presses ESC

            UpdateSplitElements(doc);
        }

        /// <summary>
        /// When LftDocShown is set, refreshes stored run data for each id in ElementsToUpdate. A
        /// conduit refreshes its run and a run refreshes itself. An id whose element no longer
        /// exists, such as a piece Split deleted, has its ConduitRunData entry removed by integer
        /// id. An exception ends the pass and is logged.
        /// </summary>
        private static void UpdateSplitElements(Document doc)
        {
            try
            {
                if (WorksApplication.SettingsViewModel.RevitDependentSettings.LftDocShown)
                {
                    foreach (var eleId in ElementsToUpdate)
                    {
                        if (eleId == null) continue;
                        var ele = doc.GetElement(eleId);

                        if (ele is Conduit)
                        {
                            Autodesk.Revit.DB.Electrical.ConduitRun run = doc.GetElement(((Conduit)ele)?.RunId) as ConduitRun;

                            ConduitRunDataController.PopulateConduitRun(doc, run, null);
                        }

                        if (ele is ConduitRun)
                        {
                            ConduitRun run = ele as ConduitRun;

                            ConduitRunDataController.PopulateConduitRun(doc, run, null);
                        }

                        if (ele == null)
                        {
                            ConduitRunData rundata = ConduitRunDataController.ConduitRuns.FirstOrDefault(x => x.RunId == eleId.IntegerValue);
                            if (rundata != null)
                                ConduitRunDataController.ConduitRuns.Remove(rundata);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in UpdateSplitElements-" + ex.Message + ".");
            }
        }

        /// <summary>
        /// Returns true when the Z axis of connector 1 on every coupling is parallel, in either
        /// direction within 0.001, to that on the first coupling. A missing element gives false,
        /// and an empty list gives true. An exception is logged and the value so far is returned,
        /// so it can still be true.
        /// </summary>
        private static bool CheckFacingDirection(Document doc, List<ElementId> couplings)
        {
            bool correctFacingDirection = true;
            try
            {
                XYZ facingDirection = null;
                foreach (var placedCouplingId in couplings)
                {
                    var placedCoupling = doc.GetElement(placedCouplingId);
                    if (placedCoupling == null)
                    {
                        correctFacingDirection = false;
                        break;
                    }

                    GetConnectors(placedCoupling, out Connector c1, out Connector c2);
                    if (facingDirection == null)
                    {
                        // The first coupling sets the axis that all the others are compared with.
                        facingDirection = c1.CoordinateSystem.BasisZ;
                    }
                    else if (!c1.CoordinateSystem.BasisZ.IsAlmostEqualTo(facingDirection, 0.001) && !c1.CoordinateSystem.BasisZ.IsAlmostEqualTo(facingDirection.Negate(), 0.001))
                    {
                        correctFacingDirection = false;
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in CheckFacingDirection-" + ex.Message + ".");
            }
            return correctFacingDirection;
        }

        /// <summary>
        /// Keeps the coupling nearest alignPoint in place and moves every other coupling along its
        /// own conduit span to the reference's nearest point on that span. A coupling fails if its
        /// span is not parallel to the reference coupling, is shorter than the minimum, or the
        /// projections below disagree. After the first failure, no further couplings are moved. The
        /// result is false on any failure.
        /// </summary>
        private static bool AlignCouplings(Document doc, List<ElementId> placedCouplings, XYZ alignPoint)
        {
            bool goodFacingDirection = true;
            Element nearestElement = null;
            XYZ referenceLocation = null;
            double nearestElementDistance = double.MaxValue;

            if (!CheckFacingDirection(doc, placedCouplings))
            {
                return false;
            }

            try
            {
                foreach (var placedCouplingId in placedCouplings)
                {
                    var placedCoupling = doc.GetElement(placedCouplingId);
                    if (placedCoupling != null)
                    {
                        Utilities.GetElementLocation(out XYZ location, placedCoupling);
                        // The reference is the coupling whose location is closest to alignPoint;
                        // its two connectors give the axis every other span must match.
                        if (location.DistanceTo(alignPoint) < nearestElementDistance)
                        {
                            nearestElement = placedCoupling;
                            referenceLocation = location;
                            nearestElementDistance = location.DistanceTo(alignPoint);
                        }
                    }
                }

                if (nearestElement == null)
                {
                    return false;
                }
                GetConnectors(nearestElement, out Connector con1, out Connector con2);
                if (con1 == null || con2 == null)
                {
                    return false;
                }

                var alignLine = Line.CreateBound(con1.Origin, con2.Origin);


                foreach (var placedCouplingId in placedCouplings)
                {
                    if (placedCouplingId == nearestElement.Id)
                    {
                        continue;
                    }
                    if (goodFacingDirection)
                    {
                        var placedTee = doc.GetElement(placedCouplingId);
                        XYZ location = null;
                        if (placedTee != null)
                        {
                            Utilities.GetElementLocation(out location, placedTee);
                        }

                        // The first connector returned becomes con1Info and each later one
                        // replaces con2Info, so for a two-connector coupling these are its two
                        // sides.
                        var allConnectors = new List<ConnectorInfo>();
                        allConnectors = Utilities.GetAllConnectors(doc, placedTee, false);
                        ConnectorInfo con1Info = null;
                        ConnectorInfo con2Info = null;
                        foreach (var con in allConnectors)
                        {
                            if (con1Info == null)
                            {
                                con1Info = con;
                            }
                            else
                            {
                                con2Info = con;
                            }
                        }

                        if (con1Info == null || con2Info == null || location == null)
                        {
                            goodFacingDirection = false;
                            continue;
                        }

                        var con1Location = con1Info.con.Origin;
                        var con2Location = con2Info.con.Origin;

                        // When a side connects to a conduit, that conduit's far end (the end not
                        // at the connection point) is used instead. The span then covers both
                        // neighbouring conduits.
                        if (con1Info.conOwner is Conduit)
                        {
                            LocationCurve curveLoc = (((Element)(con1Info.conOwner as Conduit))?.Location) as LocationCurve;
                            if (curveLoc != null)
                            {
                                XYZ p1 = curveLoc.Curve.GetEndPoint(0);
                                XYZ p2 = curveLoc.Curve.GetEndPoint(1);
                                con1Location = p1;
                                if (con1Info.conXyz.IsAlmostEqualTo(p1))
                                    con1Location = p2;
                            }
                        }
                        if (con2Info.conOwner is Conduit)
                        {
                            LocationCurve curveLoc = (((Element)(con2Info.conOwner as Conduit))?.Location) as LocationCurve;
                            if (curveLoc != null)
                            {
                                XYZ p1 = curveLoc.Curve.GetEndPoint(0);
                                XYZ p2 = curveLoc.Curve.GetEndPoint(1);
                                con2Location = p1;
                                if (con2Info.conXyz.IsAlmostEqualTo(p1))
                                    con2Location = p2;
                            }
                        }

                        // Fallback distance, used in place of MinLength when the span is not
                        // longer than MinLength.
                        double mlfs = 0.0098;
                        

                        // Both ends go through Utilities.GetEndPoint with the span length, the two
                        // ends and MinLength (or mlfs) as arguments. The result, newLine, is the
                        // span within which the coupling may be placed.
                        XYZ newCon1Location = Utilities.GetEndPoint(con1Location.DistanceTo(con2Location), con1Location, con2Location, (((con1Location.DistanceTo(con2Location) - WorksApplication.SettingsViewModel.LocalSettings.MinLength) > 0) ? WorksApplication.SettingsViewModel.LocalSettings.MinLength : mlfs));
                        XYZ newCon2Location = Utilities.GetEndPoint(con2Location.DistanceTo(con1Location), con2Location, con1Location, (((con2Location.DistanceTo(con1Location) - WorksApplication.SettingsViewModel.LocalSettings.MinLength) > 0) ? WorksApplication.SettingsViewModel.LocalSettings.MinLength : mlfs));
                        Line newLine = Line.CreateBound(newCon1Location, newCon2Location);

                        // The span must be parallel to the reference coupling's axis within 0.001,
                        // in either direction; otherwise this coupling fails.
                        if (!newLine.Direction.IsAlmostEqualTo(alignLine.Direction, 0.001) && !newLine.Direction.IsAlmostEqualTo(-alignLine.Direction, 0.001))
                        {
                            goodFacingDirection = false;
                            continue;
                        }

                        // A span shorter than MinLength (or mlfs when MinLength is 0 or less)
                        // leaves no room to place the coupling.
                        if (newLine.Length < ((WorksApplication.SettingsViewModel.LocalSettings.MinLength > 0) ? WorksApplication.SettingsViewModel.LocalSettings.MinLength : mlfs))
                        {
                            goodFacingDirection = false;
                            continue;
                        }

                        // projectLine runs between points 20 feet out along each connector's Z
                        // axis from conXyz. The move is allowed only when the reference's nearest
                        // point on newLine matches its nearest point on projectLine within 0.001.
                        // Project on a bound line stops at its ends, so when the lines are
                        // collinear, a reference beyond newLine's ends fails.
                        Line projectLine = Line.CreateBound(con1Info.conXyz + con1Info.con.CoordinateSystem.BasisZ * 20, con2Info.conXyz + con2Info.con.CoordinateSystem.BasisZ * 20);
                        XYZ locationOne = newLine.Project(referenceLocation).XYZPoint;
                        XYZ locationTwo = projectLine.Project(referenceLocation).XYZPoint;
                        if (!locationOne.IsAlmostEqualTo(locationTwo, 0.001))
                        {
                            goodFacingDirection = false;
                        }

                        if (goodFacingDirection)
                        {
                            // Moves the coupling by the offset from its current location to the
                            // reference's nearest point on its span.
                            XYZ translationVector = (locationOne - location);
                            placedTee.Location.Move(translationVector);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in AlignCouplings-" + ex.Message + ".");
            }
            // Moves made before a failure are not undone here; callers roll back their transaction
            // when this returns false.
            return goodFacingDirection;
        }

        /// <summary>
        /// Removes each given coupling that is connected on both sides and rejoins its neighbours.
        /// Two conduit neighbours are merged into one conduit; any other pair is connected
        /// directly. Each coupling is handled in its own try, so one failure is logged and the rest
        /// still go ahead.
        /// </summary>
        private static void DecoupleRun(Document doc, List<ElementId> placedCouplings)
        {
            foreach (var placedCouplingId in placedCouplings)
            {
                try
                {
                    var placedTee = doc.GetElement(placedCouplingId);

                    var allConnectors = new List<ConnectorInfo>();
                    allConnectors = Utilities.GetAllConnectors(doc, placedTee, false);
                    ConnectorInfo con1 = null;
                    ConnectorInfo con2 = null;
                    foreach (var con in allConnectors)
                    {
                        if (con1 == null)
                        {
                            con1 = con;
                        }
                        else
                        {
                            con2 = con;
                        }
                    }

                    // Couplings missing a connection on either side are left as they are.
                    if (con1 != null && con2 != null && con1.con.IsConnected && con2.con.IsConnected)
                    {
                        //Get connectors for element 1
                        var eleCons1 = new List<ConnectorInfo>();
                        // For each neighbour, the last owner other than the coupling found among
                        // its connectors is kept, so that it can be reattached after the merge.
                        eleCons1 = Utilities.GetAllConnectors(doc, con1.conOwner, false);

                        //Get connectors for element 2
                        var eleCons2 = new List<ConnectorInfo>();
                        eleCons2 = Utilities.GetAllConnectors(doc, con2.conOwner, false);

                        Element ele1Connected = null;
                        Element ele2Connected = null;

                        foreach (var con in eleCons1)
                        {
                            if (con.conOwner != null && con.conOwner.Id != placedCouplingId)
                            {
                                ele1Connected = con.conOwner;
                            }
                        }
                        foreach (var con in eleCons2)
                        {
                            if (con.conOwner != null && con.conOwner.Id != placedCouplingId)
                            {
                                ele2Connected = con.conOwner;
                            }
                        }

                        // The coupling and both neighbours are disconnected from everything before
                        // deletion, which leaves the neighbours free to reshape and reconnect.
                        DisconnectElement(doc, placedTee);
                        if (con1.conOwner != null)
                        {
                            DisconnectElement(doc, con1.conOwner);
                        }
                        if (con2.conOwner != null)
                        {
                            DisconnectElement(doc, con2.conOwner);
                        }

                        //Delete placed Coupling
                        doc.Delete(placedCouplingId);

                        //Align two bends if they are conduit.
                        if (con1.conOwner is Conduit && con2.conOwner is Conduit)
                        {
                            //Get location curves
                            LocationCurve curveLoc1 = (((Element)(con1.conOwner as Conduit))?.Location) as LocationCurve;
                            // The first conduit is stretched over both conduits' outer ends and
                            // the second conduit is deleted.
                            LocationCurve curveLoc2 = (((Element)(con2.conOwner as Conduit))?.Location) as LocationCurve;

                            //Get location points
                            XYZ p1 = curveLoc1.Curve.GetEndPoint(0);
                            XYZ p2 = curveLoc1.Curve.GetEndPoint(1);
                            XYZ p3 = curveLoc2.Curve.GetEndPoint(0);
                            XYZ p4 = curveLoc2.Curve.GetEndPoint(1);

                            //Set defaults to end points
                            XYZ pt1 = p2;
                            // pt1 becomes the end of the first conduit farther from the second
                            // conduit's start, and pt2 the end of the second farther from the
                            // first's end. Example: (0,0,0)-(5,0,0) and (5,0,0)-(9,0,0) give pt1
                            // (0,0,0) and pt2 (9,0,0), one 9-foot line.
                            XYZ pt2 = p4;

                            //Find closest points to each other and confirm new location vectors
                            if (p1.DistanceTo(p3) > p2.DistanceTo(p3))
                            {
                                pt1 = p1;
                            }
                            if (p3.DistanceTo(p2) > p4.DistanceTo(p2))
                            {
                                pt2 = p3;
                            }

                            //Create new location curve 
                            Line locationCurve = Line.CreateBound(pt1, pt2);

                            //Set new location curve
                            curveLoc1.Curve = locationCurve;

                            //Remove second bend
                            doc.Delete(con2.conOwner.Id);

                            //Connect all connected elements to the new curve after bends have been combined
                            if (ele1Connected != null)
                            {
                                // The outer neighbours collected earlier are joined back to the
                                // merged conduit at its two new ends.
                                Utilities.Connect(pt1, con1.conOwner, ele1Connected);
                            }
                            if (ele2Connected != null)
                            {
                                Utilities.Connect(pt2, con1.conOwner, ele2Connected);
                            }

                        }
                        else
                        {
                            //Just connect bends directly back together.
                            Utilities.Connect(con2.conXyz, con1.conOwner, con2.conOwner);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure for one coupling is logged and the loop moves on to the next.
                    LogManager.Logger.Error(ex, "Error in DecoupleRun-" + ex.Message + ".");
                }
            }
        }

        /// <summary>
        /// Returns the connectors with Id 1 and Id 2 from a FamilyInstance's MEP connector manager.
        /// Either one stays null if it is absent. Both stay null for any element that is not a
        /// FamilyInstance, or when reading throws, in which case the error is logged.
        /// </summary>
        private static void GetConnectors(Element ele, out Connector con1, out Connector con2)
        {
            con1 = null;
            con2 = null;
            FamilyInstance cpu = ele as FamilyInstance;
            if (cpu == null)
            {
                return;
            }
            try
            {
                var connectorManager = cpu.MEPModel.ConnectorManager;
                var allConnectors = connectorManager.Connectors;
                var ii = allConnectors.ForwardIterator();
                while (ii.MoveNext())
                {
                    var conn = ii.Current as Connector;
                    if (conn != null && conn.Id == 1)
                    {
                        con1 = conn;
                    }
                    if (conn != null && conn.Id == 2)
                    {
                        con2 = conn;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in GetConnectors-" + ex.Message + ".");
            }
        }

        /// <summary>
        /// Splits one element per pick without walking the run, with bends considered. Every
        /// command here returns at once when LFTConnect.CheckLicense fails, and logs any exception
        /// from the worker instead of passing it on.
        /// </summary>
        internal static void SingleSplitCommand(UIApplication uiapp)
        {
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            if (!LFTConnect.CheckLicense())
                return;
            //Select and split
            try
            {
                SplitSelect(uiDoc, doc, false, false);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in SingleSplitCommand-" + ex.Message + ".");
            }
        }
        /// <summary>
        /// Picks one element at a time and splits along its run, with bends counted toward the
        /// length.
        /// </summary>
        internal static void SplitRunCommand(UIApplication uiapp)
        {
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            if (!LFTConnect.CheckLicense())
                return;
            //Select and split
            try
            {
                SplitSelect(uiDoc, doc, true, false);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in SplitSelect-" + ex.Message + ".");
            }
        }
        /// <summary>
        /// Run splitting where elbows are not counted into _bendCount and a short straight followed
        /// by a conduit ends the walk.
        /// </summary>
        internal static void SplitToFittingCommand(UIApplication uiapp)
        {
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            if (!LFTConnect.CheckLicense())
                return;
            //Select and split
            try
            {
                SplitSelect(uiDoc, doc, true, true);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in SplitToFittingCommand-" + ex.Message + ".");
            }
        }
        /// <summary>
        /// Splits several parallel elements once per pass, carrying the pieces into later passes
        /// and aligning the couplings.
        /// </summary>
        internal static void MultiSplitAlignedCommand(UIApplication uiapp)
        {
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            if (!LFTConnect.CheckLicense())
                return;
            //Multi select and split.
            try
            {
                MultiSplitSelect(uiDoc, doc, false, true, false);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in MultiSplitAlignedCommand-" + ex.Message + ".");
            }
        }
        /// <summary>
        /// Splits several parallel runs along their length without aligning couplings.
        /// </summary>
        internal static void SplitRunMultipleCommand(UIApplication uiapp)
        {
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            if (!LFTConnect.CheckLicense())
                return;
            //Multi select and split.
            try
            {
                MultiSplitSelect(uiDoc, doc, true, false, false);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in SplitRunMultipleCommand-" + ex.Message + ".");
            }
        }
        /// <summary>
        /// Splits several parallel runs along their length and aligns each set of couplings,
        /// retrying with shorter maxima when alignment fails.
        /// </summary>
        internal static void SplitRunMultipleAlignedCommand(UIApplication uiapp)
        {
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            if (!LFTConnect.CheckLicense())
                return;
            //Multi select and split.
            try
            {
                MultiSplitSelect(uiDoc, doc, true, true, false);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in SplitRunMultipleAlignedCommand-" + ex.Message + ".");
            }
        }
        /// <summary>
        /// Multi-run splitting in straights-only mode, without alignment.
        /// </summary>
        internal static void SplitRunMultipleToFittingCommand(UIApplication uiapp)
        {
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            if (!LFTConnect.CheckLicense())
                return;
            //Multi select and split.
            try
            {
                MultiSplitSelect(uiDoc, doc, true, false, true);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in SplitRunMultipleToFittingCommand-" + ex.Message + ".");
            }
        }
        /// <summary>
        /// Multi-run splitting in straights-only mode, with alignment retries.
        /// </summary>
        internal static void SplitRunMultipleToFittingAlignedCommand(UIApplication uiapp)
        {
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            if (!LFTConnect.CheckLicense())
                return;
            //Multi select and split.
            try
            {
                MultiSplitSelect(uiDoc, doc, true, true, true);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in SplitRunMultipleToFittingAlignedCommand-" + ex.Message + ".");
            }
        }
        /// <summary>
        /// Splits several parallel elements per pass, with no run walking and no alignment.
        /// </summary>
        internal static void MultiSplitCommand(UIApplication uiapp)
        {
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            if (!LFTConnect.CheckLicense())
                return;
            //Multi select and split.
            try
            {
                MultiSplitSelect(uiDoc, doc, false, false, false);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in MultiSplitCommand-" + ex.Message + ".");
            }
        }

        /// <summary>
        /// Aligns the union couplings in the current selection to the one nearest a picked point,
        /// in a single transaction that is rolled back when AlignCouplings reports a failure.
        /// </summary>
        internal static void AlignCouplingsCommand(UIApplication uiapp)
        {
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            _mouseLocation = null;
            if (!LFTConnect.CheckLicense()) return;
            var placedCouplings = new List<ElementId>();
            foreach (ElementId placedId in uiDoc.Selection.GetElementIds())
            {
                Element ele = doc.GetElement(placedId);
                // Only conduit fittings whose part type is Union are kept; anything else in the
                // selection is ignored.
                if (ele != null && ele.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting && Utilities.GetPartType(ele) == (int)PartType.Union)
                {
                    placedCouplings.Add(placedId);
                }
            }

            if (placedCouplings.Count == 0) return;
            try
            {
                _mouseLocation = uiDoc.Selection.PickObject(ObjectType.Element, new CouplingSelectionFilter(doc), "Select element point or ESC to exit the command").GlobalPoint;
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException ex)
            {
                LogManager.Logger.Error(ex, "User escaped from command");
                return;
            }
            // Checked after the pick, so with a single coupling selected the point is still asked
            // for before nothing is done.
            if (placedCouplings.Count <= 1) return;
            if (_mouseLocation == null)
            {
                return;
            }
            Transaction transaction = new Transaction(doc, "Align Couplings");
            transaction.Start();
            LogManager.Logger.Info("Align Couplings Method Initiated.");
            if (AlignCouplings(doc, placedCouplings, _mouseLocation))
                transaction.Commit();
            else
                transaction.RollBack();
        }

        /// <summary>
        /// With a selection, every union coupling in it is removed in one transaction. Without one,
        /// the user picks couplings one at a time, each removed in its own transaction, until ESC.
        /// </summary>
        internal static void DecoupleRunCommand(UIApplication uiapp)
        {
            UIDocument uiDoc = uiapp.ActiveUIDocument;
            Document doc = uiDoc.Document;
            if (!LFTConnect.CheckLicense()) return;
            if (uiDoc.Selection.GetElementIds().Any())
            {
                var placedCouplings = new List<ElementId>();
                foreach (ElementId placedId in uiDoc.Selection.GetElementIds())
                {
                    Element ele = doc.GetElement(placedId);
                    if (ele != null && ele.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting && Utilities.GetPartType(ele) == (int)PartType.Union)
                    {
                        placedCouplings.Add(placedId);
                    }
                }

                if (placedCouplings.Count > 0)
                {
                    Transaction transaction = new Transaction(doc, "Decouple Run");
                    transaction.Start();
                    DecoupleRun(doc, placedCouplings);
                    transaction.Commit();
                }
            }
            else
            {
                var placedCouplings = new List<ElementId>();
                Reference placedCoupling = null;
                do
                {
                    placedCouplings = new List<ElementId>();
                    ISelectionFilter selFilter = new CouplingSelectionFilter(doc);
                    try
                    {
                        placedCoupling = uiDoc.Selection.PickObject(ObjectType.Element, selFilter, "Select element or ESC to exit the command");
                    }
                    catch (Autodesk.Revit.Exceptions.OperationCanceledException ex)
                    {
                        LogManager.Logger.Error(ex, "User escaped from command");
                        break;
                    }

                    // The list always holds the pick at this point, so the loop ends only through
                    // ESC.
                    placedCouplings.Add(placedCoupling.ElementId);

                    Transaction transaction = new Transaction(doc, "Decouple Run");
                    transaction.Start();
                    DecoupleRun(doc, placedCouplings);
                    transaction.Commit();
                } while (placedCouplings.Any());
            }
        }

        /// <summary>
        /// Splits one conduit, or the conduit beyond a given fitting, so that the piece from the
        /// end nearest primaryPoint meets the length rules, and places a union coupling at the
        /// split. It returns the element to split next: the far piece, or the far neighbour when
        /// that piece was too short to keep. It returns null when no split is needed or possible,
        /// and when it does not split it auto-numbers the element first. placedCoupling receives
        /// the new coupling or null. It reads and writes the static budget fields and may commit
        /// and restart trans.
        /// </summary>
        private static ElementId Split(Document doc, ElementId elementId, XYZ primaryPoint, bool onlyStraights, bool skipRounding, Transaction trans, out Element placedCoupling)
        {
            try
            {
                Element ele = doc.GetElement(elementId);
                // Without a reference point there is no end to measure from, so nothing is split.
                if (primaryPoint == null)
                {
                    placedCoupling = null;
                    return null;
                }

                // A fitting is measured (elbow length, or the span between connectors 1 and 2),
                // and the walk moves to the first element past its side farther from primaryPoint.
                // Anything but a conduit there ends with null.
                if (ele.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting)
                {
                    var partType = Utilities.GetPartType(ele);
                    double length = 0;
                    Connector connector1 = null;
                    Connector connector2 = null;
                    if (partType == (int)PartType.Elbow)
                    {
                        length = Utilities.GetElbowLength(ele);
                        GetConnectors(ele, out connector1, out connector2);
                    }
                    else
                    {
                        GetConnectors(ele, out connector1, out connector2);
                        if (connector1 != null && connector2 != null)
                        {
                            length = connector1.Origin.DistanceTo(connector2.Origin);
                        }
                    }

                    // prevAdjust is the fitting's connector nearest primaryPoint, so
                    // GetNextElements skips the side already covered.
                    var prevAdjust = connector1?.Origin;

                    if (connector1?.Origin.DistanceTo(primaryPoint) > connector2?.Origin.DistanceTo(primaryPoint))
                        prevAdjust = connector2.Origin;

                    var elements = GetNextElements(doc, ele, prevAdjust);
                    if (elements[0] is Conduit)
                        ele = elements[0];
                    else
                    {
                        placedCoupling = null;
                        return null;
                    }

                    //Adjust remainder.
                    if (length > 0)
                    {
                        // The fitting's length is taken from the budget. Example, MaxLength 10
                        // with a 1.5 elbow: no budget gives 8.5 for the next conduit, and a budget
                        // of 3 becomes 1.5.
                        if (_remainderLength > 0)
                        {
                            _remainderLength -= length;
                        }
                        else
                        {
                            _remainderLength = (WorksApplication.SettingsViewModel.LocalSettings.MaxLength - length);
                        }
                    }
                }
                var loc = ele.Location as LocationCurve;

                // From here ele must be a conduit; anything else throws, and the outer catch then
                // returns null.
                ConduitRun run = doc.GetElement(((Conduit)ele)?.RunId) as ConduitRun;

                var ptOne = loc.Curve.GetEndPoint(0);
                var ptTwo = loc.Curve.GetEndPoint(1);

                XYZ modifiedPoint = null;

                Conduit newConduit = null;

                bool isReverse = false;

                // Swaps the ends so that ptOne is always the one nearest primaryPoint; every split
                // distance below is measured from ptOne.
                if (primaryPoint.DistanceTo(ptOne) > primaryPoint.DistanceTo(ptTwo))
                {
                    XYZ temp = ptTwo;
                    ptTwo = ptOne;
                    ptOne = temp;
                }
                _referenceLocations.Add(ptOne);
                Element bendToCombineLater = null;

                // Lengths and limits are rounded to 4 places so that values differing only by
                // floating error compare as equal.
                var len = loc.Curve.Length;
                len = Math.Round(len,4);

                double maxLength = Math.Round(WorksApplication.SettingsViewModel.LocalSettings.MaxLength, 4);
                double minLength = Math.Round(WorksApplication.SettingsViewModel.LocalSettings.MinLength, 4);

                // The smallest positive cap wins. Example: MaxLength 10, _multiRemainderLength 8
                // and _remainderLength 3 give maxLength 3.
                if (_multiRemainderLength > 0 && _multiRemainderLength < maxLength)
                    maxLength = Math.Round(_multiRemainderLength, 4);

                if(_remainderLength > 0 && _remainderLength < maxLength)
                    maxLength = Math.Round(_remainderLength, 4);

                // The carried budget is used once, so a later call starts without it unless this
                // call sets it again.
                _remainderLength = 0;

                // Long enough that the far piece keeps at least MinLength after a split at
                // maxLength. Example: maxLength 10, MinLength 1, len 25 splits 10 from ptOne.
                if (len > maxLength + minLength)
                {
                    modifiedPoint = Utilities.GetEndPoint(len, ptOne, ptTwo, maxLength);
                }

                // Too long for one piece but too short to leave MinLength after a maxLength split.
                // The split goes MinLength plus a 0.02 margin short of the far end before
                // rounding. Example: max 10, min 1, len 10.5 passes 9.48 to Utilities.RoundDown.
                if (len > maxLength && len <= maxLength + minLength)
                {
                    var failSafe = 0.02;
                    var newMaxLength = WorksApplication.SettingsViewModel.LocalSettings.MaxLength;
                    if (_multiRemainderLength > 0)
                        newMaxLength = _multiRemainderLength;
                    // requiredRemainingLengthBeforeRounding is how far the cap was cut below the
                    // full maximum. It is added before Utilities.RoundDown and taken off after, so
                    // the rounding acts on the sum rather than on the short length alone.
                    var requiredRemainingLengthBeforeRounding = newMaxLength - maxLength;
                    var newSplitLength = Utilities.RoundDown((requiredRemainingLengthBeforeRounding + (len - WorksApplication.SettingsViewModel.LocalSettings.MinLength - failSafe)), skipRounding) - requiredRemainingLengthBeforeRounding;

                    // A rounded split shorter than MinLength is raised to MinLength.
                    if (newSplitLength < minLength)
                    {
                        newSplitLength = minLength;
                    }
                    modifiedPoint = Utilities.GetEndPoint(len, ptOne, ptTwo, newSplitLength);
                    isReverse = true;
                }

                // The piece fits within the cap, so whether to split depends on what lies beyond
                // its far end.
                if (len <= maxLength)
                {
                    //Find all elements connected from here.
                    var newElements = GetNextElements(doc, ele, ptOne);

                    // If the whole run is shorter than the cap, nothing beyond is considered and
                    // the piece stays whole.
                    if (run != null && run.Length < maxLength)
                        newElements.Clear();

                    if (newElements.Count == 0)
                        modifiedPoint = null;

                    //If starting position is outside of conduit length then don't bother looking at bends.  Just split as normal.
                    if (run == null || onlyStraights || _bendCount >= WorksApplication.SettingsViewModel.LocalSettings.MaxBends && WorksApplication.SettingsViewModel.LocalSettings.MaxBends > 0)
                    {
                        // Straights-only path, also taken when there is no run or once a positive
                        // MaxBends is reached. Elbows beyond add to the length but not to
                        // _bendCount. A coupling ends without a split, and so does a conduit or
                        // other element reached while the total is under the cap. Otherwise the
                        // piece is split near its far end.
                        double bendLength = 0;
                        foreach (Element newEle in newElements)
                        {
                            var newElepartType = Utilities.GetPartType(newEle);

                            if (newElepartType == (int)PartType.Union) //new element is a coupling. Don't split.
                            {
                                modifiedPoint = null;
                                break;
                            }

                            // Elbows are skipped only while the total is under the cap and the
                            // bend limit allows it; reaching the cap falls through to the split
                            // below.
                            if (len + bendLength < maxLength)
                            {
                                if (_bendCount < WorksApplication.SettingsViewModel.LocalSettings.MaxBends || WorksApplication.SettingsViewModel.LocalSettings.MaxBends <= 0)
                                {
                                    if (newElepartType == (int)PartType.Elbow)
                                    {
                                        bendLength += Utilities.GetElbowLength(newEle);
                                        continue;
                                    }

                                    modifiedPoint = null;
                                    break;
                                }
                            }


                            //all elements are conduit and within range.  Split.

                            var failSafe = 0.02;
                            // Same split formula as the case above: MinLength plus 0.02 short of
                            // the far end before rounding.
                            var newMaxLength = WorksApplication.SettingsViewModel.LocalSettings.MaxLength;
                            if (_multiRemainderLength > 0)
                                newMaxLength = _multiRemainderLength;
                            var requiredRemainingLengthBeforeRounding = (newMaxLength) - maxLength;
                            var newSplitLength = Utilities.RoundDown((requiredRemainingLengthBeforeRounding + (len - WorksApplication.SettingsViewModel.LocalSettings.MinLength - failSafe)), skipRounding) - requiredRemainingLengthBeforeRounding;

                            // A negative split length shows the dialog and leaves the piece
                            // unsplit.
                            if (newSplitLength < 0)
                            {
                                TaskDialog.Show("Error", "No splitting point was found.  Please check your split settings.");
                                break;
                            }

                            if (newSplitLength < minLength)
                            {
                                newSplitLength = minLength;
                            }
                            modifiedPoint = Utilities.GetEndPoint(len, ptOne, ptTwo, newSplitLength);
                            isReverse = true;
                            break;
                        }
                    }
                    else
                    {
                        // Bend-aware path. Elbows beyond the far end add to bendLength and
                        // _bendCount. If the next conduit is reached under the cap, the leftover
                        // budget is carried into it. If the total reaches the cap first, this
                        // piece is split near its far end.
                        double bendLength = 0;
                        //get all new elements connected to new element until length has reached.
                        foreach (Element newEle in newElements)
                        {
                            var newElepartType = Utilities.GetPartType(newEle);

                            if (newElepartType == (int)PartType.Union) //new element is a coupling. Don't split.
                            {
                                modifiedPoint = null;
                                break;
                            }
                            if (len + bendLength < maxLength)
                            {
                                // A conduit reached while length plus bends is under the cap
                                // decides whether the budget moves on to it or this piece is
                                // split.
                                if (newEle is Conduit)
                                {
                                    // Budget left after this piece and the elbows. Example:
                                    // maxLength 10, len 4, one 1.5 elbow leaves 4.5.
                                    _remainderLength = maxLength - (len + bendLength);
                                    var newRun = newEle as Conduit;
                                    var nextLength = ((ConduitRun)doc.GetElement(((Conduit)newRun).RunId)).Length;

                                    // The split moves to the next conduit only if the budget
                                    // exceeds MinLength and that conduit's run still has more than
                                    // the budget left. Example: budget 4.5, next run 12, and 12 -
                                    // 5.5 = 6.5 > 4.5, so it moves on.
                                    if (_remainderLength > minLength && (nextLength - (len+bendLength)) > _remainderLength)
                                    {
                                        LogManager.Logger.Info("Split Method Initiated.");
                                        // The next conduit is split from ptOne with the carried
                                        // budget, and its result is returned; this piece stays
                                        // whole.
                                        var value = Split(doc, newEle.Id, ptOne, onlyStraights, skipRounding, trans, out placedCoupling);
                                        _remainderLength = 0;
                                        return value;
                                    }

                                    var failSafe = 0.02;
                                    var newMaxLength = WorksApplication.SettingsViewModel.LocalSettings.MaxLength;
                                    if (_multiRemainderLength > 0)
                                        newMaxLength = _multiRemainderLength;
                                    var requiredRemainingLengthBeforeRounding = (newMaxLength) - maxLength;
                                    var newSplitLength = Utilities.RoundDown((requiredRemainingLengthBeforeRounding + (len - WorksApplication.SettingsViewModel.LocalSettings.MinLength - failSafe)), skipRounding) - requiredRemainingLengthBeforeRounding;

                                    if (newSplitLength < 0)
                                    {
                                        TaskDialog.Show("Error", "Calculated split length is less than Minimum Conduit Length.");
                                        break;
                                    }

                                    if (newSplitLength < minLength)
                                        newSplitLength = minLength;

                                    // lengthUsedAfterRounding is what lies between the split point
                                    // and MinLength short of the far end. What remains from the
                                    // cap after MinLength, the bends and that stretch is carried
                                    // on. Example: max 10, min 1, bends 1.5, len 6, rounded split
                                    // 4.5 gives 0.5 used and 7 carried.
                                    var lengthUsedAfterRounding = len - WorksApplication.SettingsViewModel.LocalSettings.MinLength - newSplitLength;

                                    _remainderLength = (maxLength - (minLength + bendLength)) - lengthUsedAfterRounding;

                                    modifiedPoint = Utilities.GetEndPoint(len, ptOne, ptTwo, newSplitLength);
                                    bendToCombineLater = newEle;
                                    isReverse = true;
                                    break;
                                }

                                // Elbows count toward both the length and the bend limit before
                                // the next element is checked.
                                if (newElepartType == (int)PartType.Elbow)
                                {
                                    _bendCount += 1;
                                    bendLength += Utilities.GetElbowLength(newEle);
                                    continue;
                                }

                                // A fitting that is neither a coupling nor an elbow ends the walk
                                // without a split.
                                modifiedPoint = null;
                                break;
                            }

                            
                            // Length plus bends has reached the cap, so this piece is split near
                            // its far end with the same formula.
                            var maxFailSafe = 0.02;
                            var newTotalMaxLength = WorksApplication.SettingsViewModel.LocalSettings.MaxLength;
                            if (_multiRemainderLength > 0)
                                newTotalMaxLength = _multiRemainderLength;
                            var maxRequiredRemainingLengthBeforeRounding = (newTotalMaxLength) - maxLength;
                            var maxNewSplitLength = Utilities.RoundDown((maxRequiredRemainingLengthBeforeRounding + (len - WorksApplication.SettingsViewModel.LocalSettings.MinLength - maxFailSafe)), skipRounding) - maxRequiredRemainingLengthBeforeRounding;

                            if (maxNewSplitLength < 0)
                            {
                                // A negative length leaves the piece unsplit, without a dialog.
                                break;
                            }

                            if (maxNewSplitLength < minLength)
                            {
                                maxNewSplitLength = minLength;
                            }
                            modifiedPoint = Utilities.GetEndPoint(len, ptOne, ptTwo, maxNewSplitLength);
                            isReverse = true;
                            break;
                        }
                    }
                }
                // No split: the element is auto-numbered if enabled, and null tells the caller the
                // walk is over.
                if (modifiedPoint == null)
                {
                    if (WorksApplication.SettingsViewModel.LocalSettings.AutoNumber)
                    {
                        // Commits and restarts the caller's transaction so numbering works on
                        // committed changes; the caller still gets an open transaction back.
                        trans.Commit();
                        trans.Start();

                        // 0 means the counter was not loaded in this command, so it starts from
                        // the saved StartingNumber.
                        if (_currentNumber == 0)
                            _currentNumber = Convert.ToInt32(WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.StartingNumber);

                        string prefixText = AutoNumberController.GetPrefix(ele, WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.Prefix);
                        string numberFormat = AutoNumberController.GetNumberFormat();

                        //Checks for the mark parameter on each element, and sets autonuber
                        AutoNumberController.SetAutoNumber(doc, ele, prefixText, _currentNumber.ToString(numberFormat));
                        _currentNumber++;

                        // Writes the next number back, so the following piece or the next command
                        // continues from it.
                        WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.StartingNumber = _currentNumber.ToString(numberFormat);
                    }
                    //Can't split.
                    placedCoupling = null;
                    return null;
                }

                // Member data for ele's run is loaded before the geometry changes;
                // SetConduitRunMemberData below receives the same list with the coupling added.
                ConduitRunDataController.ElementData.Clear();
                var run2 = doc.GetElement(((Conduit)ele)?.RunId) as ConduitRun;
                var newList = Utilities.GetConduitRunMembers(doc, null, run2, true);

                ConduitRunDataController.ElementData.AddRange(ConduitRunDataController.GetConduitElementData(doc, newList).Where(x => run2 != null && x.elementId == run2.Id));
                //Collect the connected elements
                GetConnectedElements(doc, ele, ptOne, out Connector con1, out Connector con2);

                // Before disconnecting, con1 is taken as the neighbour connector at ptOne and con2
                // as the one at the far end, so both can be reattached afterward.
                DisconnectElement(doc, ele);

                //Copy the element
                var eleIds = Autodesk.Revit.DB.ElementTransformUtils.CopyElement(doc, ele.Id, modifiedPoint - ptOne).ToList();
                // The copy is offset by modifiedPoint - ptOne, and its curve is then replaced with
                // the far segment.
                if (eleIds != null && eleIds.Count > 0)
                {
                    newConduit = doc.GetElement(eleIds.FirstOrDefault()) as Conduit;
                }

                //Create a new line between the available endpoint and the end location for the copied element.  Set the original element new line.

                var newLocation = ele.Location as LocationCurve;
                var newCurve = newConduit.Location as LocationCurve;

                //Create two new curves to split the element.
                var mainCurve = Line.CreateBound(ptOne, modifiedPoint);
                // ele keeps ptOne to the split point. The far piece exists only when the split is
                // not at ptTwo and the remaining segment is at least 0.05 long.
                Line secondCurve = null;
                if (!modifiedPoint.IsAlmostEqualTo(ptTwo))
                {
                    secondCurve = Line.CreateBound(modifiedPoint, ptTwo);
                }
                if (secondCurve != null && secondCurve.Length < 0.05)
                    secondCurve = null;

                //Set the original element/elements to their new curves.
                var originalCurve = newLocation.Curve;
                newLocation.Curve = mainCurve;
                if (secondCurve != null)
                    newCurve.Curve = secondCurve;

                //Get the original element connector that is closest to the end of the new duct location.  
                var newConnector = Utilities.GetConnectorClosestTo(ele, modifiedPoint);

                // Each piece's connector nearest the split point is used. For branches that set
                // isReverse, the order passed to NewUnionFitting is swapped.
                var newConnector1 = Utilities.GetConnectorClosestTo((Element)newConduit, modifiedPoint);

                if (isReverse)
                {
                    var tempConnector = newConnector;
                    newConnector = newConnector1;
                    newConnector1 = tempConnector;
                }
                placedCoupling = null;
                try
                {
                    // Placement errors are logged; a null result is handled below.
                    placedCoupling = doc.Create.NewUnionFitting(newConnector1, newConnector);
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error(ex, ex.Message);
                }
                // Regenerates so that connector positions and the new fitting reflect the changed
                // curves before they are read.
                doc.Regenerate();

                // No coupling: the original curve is restored, the copy deleted and the neighbours
                // reconnected. Returning null ends the caller's walk.
                if (placedCoupling == null)
                {
                    newLocation.Curve = originalCurve;
                    doc.Delete(newConduit.Id);
                    doc.Regenerate();
                    if (con1 != null)
                    {
                        ReconnectElement(doc, ele, con1);
                    }
                    if (con2 != null)
                    {
                        ReconnectElement(doc, ele, con2);
                    }
                    return null;
                }
                // Moves the coupling by the gap between the split point and ele's connector
                // nearest it, so the coupling sits at the split point.
                if (secondCurve != null)
                {
                    XYZ cnPT = Utilities.GetConnectorClosestTo(ele, modifiedPoint).Origin;
                    XYZ finalTranslationVector = modifiedPoint - cnPT;

                    if (modifiedPoint.DistanceTo(cnPT) > 0)
                    {
                        placedCoupling.Location.Move(finalTranslationVector);
                    }
                }

                var wsid = ele.WorksetId.IntegerValue;
                // In a workshared model, the coupling and the copy are put on ele's workset.
                if (doc.IsWorkshared)
                {
                    placedCoupling.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.ELEM_PARTITION_PARAM)?.Set(wsid);
                    newConduit.get_Parameter(Autodesk.Revit.DB.BuiltInParameter.ELEM_PARTITION_PARAM)?.Set(wsid);
                }

                newList.Add(placedCoupling.Id);
                ConduitRunDataController.SetConduitRunMemberData(doc, run2, newList);

                //If no new curve then reconnect existing.
                if (secondCurve == null)
                {
                    //Delete split element
                    doc.Delete(newConduit.Id);

                    // The far piece was too short to keep, so the copy is deleted and the far
                    // neighbour attaches to the coupling; returning that neighbour continues the
                    // walk from it.
                    if (con1 != null)
                    {
                        ReconnectElement(doc, ele, con1);
                    }
                    if (con2 != null)
                    {
                        ReconnectElement(doc, placedCoupling, con2);
                    }

                    if (WorksApplication.SettingsViewModel.LocalSettings.AutoNumber)
                    {
                        trans.Commit();
                        trans.Start();

                        if (_currentNumber == 0)
                            _currentNumber = Convert.ToInt32(WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.StartingNumber);

                        string prefixText = AutoNumberController.GetPrefix(ele, WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.Prefix);
                        string numberFormat = AutoNumberController.GetNumberFormat();

                        AutoNumberController.SetAutoNumber(doc, ele, prefixText, _currentNumber.ToString(numberFormat));
                        _currentNumber++;

                        WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.StartingNumber = _currentNumber.ToString(numberFormat);
                    }

                    //Return connected element.
                    return con2.Owner.Id;

                }
                //Reconnect split element
                if (con1 != null)
                {
                    // Normal split: ele rejoins its ptOne neighbour and the far piece takes over
                    // the far neighbour, then ele is numbered and the far piece is returned.
                    ReconnectElement(doc, ele, con1);
                }
                if (con2 != null)
                {
                    ReconnectElement(doc, newConduit, con2);
                }

                if (WorksApplication.SettingsViewModel.LocalSettings.AutoNumber)
                {
                    trans.Commit();
                    trans.Start();

                    if (_currentNumber == 0)
                        _currentNumber = Convert.ToInt32(WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.StartingNumber);

                    string prefixText = AutoNumberController.GetPrefix(ele, WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.Prefix);
                    string numberFormat = AutoNumberController.GetNumberFormat();

                    AutoNumberController.SetAutoNumber(doc, ele, prefixText, _currentNumber.ToString(numberFormat));
                    _currentNumber++;

                    WorksApplication.SettingsViewModel.GlobalSettings.AutoNumberOptions.StartingNumber = _currentNumber.ToString(numberFormat);
                }

                if (bendToCombineLater != null && newConduit == null)
                {
                    return bendToCombineLater.Id;
                }
                //Return new element.
                return newConduit.Id;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in Split-" + ex.Message + ".");
                placedCoupling = null;
                return null;
            }

        }

        /// <summary>
        /// Walks outward from ele's connectors, skipping the connector at endPoint1. It collects
        /// connected elements depth-first through fittings and stops at the first conduit reached.
        /// Example: a straight whose far end meets an elbow and then a conduit gives [elbow,
        /// conduit]. Errors are logged and the elements found so far are returned.
        /// </summary>
        private static List<Element> GetNextElements(Document doc, Element ele, XYZ endPoint1)
        {
            var returnElements = new List<Element>();
            try
            {
                foreach (var con in Utilities.GetAllConnectors(doc, ele, false))
                {
                    // Unconnected connectors, ones with no owner, and the one at endPoint1 (the
                    // side being walked from) are skipped.
                    if (!con.con.IsConnected || con.conOwner == null || con.conXyz.IsAlmostEqualTo(endPoint1)) continue;

                    returnElements.Add(con.conOwner);

                    // Reaching a conduit stops the scan of this element's remaining connectors, so
                    // a list ends with the first conduit found.
                    if (con.conOwner is Conduit)
                        break;

                    // A fitting is followed onward, skipping its connector at the point just
                    // entered from.
                    returnElements.AddRange(GetNextElements(doc, con.conOwner, con.conXyz));
                }


            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in GetNextElements-" + ex.Message + ".");
            }
            return returnElements;
        }

        /// <summary>
        /// Finds the neighbour connectors attached to ele. con1 is the one at startingPoint and
        /// con2 is any other; if several match, the last one wins. Both stay null when nothing is
        /// connected or reading fails.
        /// </summary>
        private static void GetConnectedElements(Document doc, Element ele, XYZ startingPoint, out Connector con1, out Connector con2)
        {
            Connector foundCon1 = null;
            Connector foundCon2 = null;
            try
            {
                foreach (var con in Utilities.GetAllConnectors(doc, ele, false))
                {
                    if (con.con.IsConnected)
                    {
                        foreach (var connectedCon in Utilities.GetAllConnectors(doc, con.conOwner, false))
                        {
                            if (connectedCon.con.IsConnectedTo(con.con))
                            {
                                if (con.conXyz.IsAlmostEqualTo(startingPoint))
                                {
                                    foundCon1 = connectedCon.con;
                                }
                                else
                                {
                                    foundCon2 = connectedCon.con;
                                }
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in GetConnectedElements-" + ex.Message + ".");
            }
            con1 = foundCon1;
            con2 = foundCon2;

        }

        /// <summary>
        /// Disconnects every neighbour connector from ele, so ele can be reshaped or copied without
        /// dragging its neighbours along. Errors are logged.
        /// </summary>
        private static void DisconnectElement(Document doc, Element ele)
        {
            try
            {
                foreach (var con in Utilities.GetAllConnectors(doc, ele, false))
                {
                    if (con.con.IsConnected)
                    {
                        foreach (var connectedCon in Utilities.GetAllConnectors(doc, con.conOwner, false))
                        {
                            if (connectedCon.con.IsConnectedTo(con.con))
                            {
                                connectedCon.con.DisconnectFrom(con.con);
                            }
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in DisconnectElement-" + ex.Message + ".");
            }
        }

        /// <summary>
        /// Connects con to each free connector of ele whose origin lies within a 0.25 tolerance of
        /// it. A connector already in use or farther away is left alone.
        /// </summary>
        private static void ReconnectElement(Document doc, Element ele, Connector con)
        {
            try
            {
                foreach (var connectedCon in Utilities.GetAllConnectors(doc, ele, false))
                {
                    if (connectedCon.con.Origin.IsAlmostEqualTo(con.Origin, 0.25) && !connectedCon.con.IsConnected)
                    {
                        connectedCon.con.ConnectTo(con);
                    }
                }

            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in ReconnectElement-" + ex.Message + ".");
            }
        }
        /// <summary>
        /// Collects the existing elements in the current selection and passes them to
        /// DisplaySelection.
        /// </summary>
        internal static void DisplaySelectionCommand(UIApplication uiapp)
        {
            try
            {
                UIDocument uiDoc = uiapp.ActiveUIDocument;
                Document doc = uiDoc.Document;
                var placedElems = new List<Element>();
                foreach (var placedId in uiDoc.Selection.GetElementIds())
                {
                    var ele = doc.GetElement(placedId);
                    if(ele != null)
                        placedElems.Add(ele);
                }
                DisplaySelection(placedElems);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in DisplaySelectionCommand-" + ex.Message + ".");
            }
        }
        /// <summary>
        /// Fills RequestHandler.ConduitInfo with three totals. The selection total sums the
        /// selected conduit curves, elbow lengths and other fitting spans. The run total sums the
        /// lengths of the distinct runs of the selected conduits. The gap total adds the spans of
        /// non-elbow fittings to the run total. If no conduit, run or conduit fitting is selected,
        /// nothing is written.
        /// </summary>
        internal static void DisplaySelection(List<Element> elements)
        {
            bool hasValidSelection = false;
            Document doc = null;
            foreach (var ele in elements)
            {
                // The document is taken from the first valid element, since the list carries none
                // itself.
                if (ele is Conduit || ele is ConduitRun || ele.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting)
                {
                    hasValidSelection = true;
                    doc = ele.Document;
                    break;
                }
            }

            if (!hasValidSelection) return;

            double duplicateConduitLength = 0;
            double totalConduitLength = 0;
            var runList = new List<ConduitRun>();
            foreach (var ele in elements)
            {
                // Each conduit adds its curve length, and its run is listed once, matched by
                // UniqueId.
                if (ele is Conduit conduit)
                {
                    Element newEle = doc.GetElement(conduit.RunId);
                    var run = newEle as ConduitRun;
                    if (run != null && !runList.Any(x => x.UniqueId == run.UniqueId))
                    {
                        runList.Add(run);
                    }
                    LocationCurve locCurve = (ele.Location) as LocationCurve;
                    if (locCurve != null)
                    {
                        duplicateConduitLength += locCurve.Curve.Length;
                    }
                }
                else
                {
                    if (Utilities.GetPartType(ele) == (int)PartType.Elbow)
                    {
                        duplicateConduitLength += Utilities.GetElbowLength(ele);

                        var allConnectors = Utilities.GetAllConnectors(doc, ele, false);
                        foreach (var con in allConnectors)
                        {
                            if (con.conOwner is Conduit conduit1)
                            {
                                Element newEle = doc.GetElement(conduit1.RunId);
                                var run = newEle as ConduitRun;
                                if (run != null && runList.Any(x => x.Id == conduit1.RunId) && runList.All(x => x.Id != run.Id))
                                    runList.Add(run);
                            }
                        }

                        continue;
                    }

                    // Other fittings, such as couplings, add the distance between connectors 1 and
                    // 2.
                    GetConnectors(ele, out Connector con1, out Connector con2);
                    if (con1 != null && con2 != null)
                    {
                        duplicateConduitLength += con1.Origin.DistanceTo(con2.Origin);
                    }
                }
            }

            // Run lengths are summed once per distinct run, however many of its conduits were
            // selected.
            foreach (var run in runList)
            {
                totalConduitLength += run.Length;
            }

            double totalLength = totalConduitLength;
            // The spans of non-elbow fittings in the selection are added to the run total to give
            // the length including gaps.
            foreach (var ele in elements)
            {
                if (ele.Category.Id.IntegerValue == (int)BuiltInCategory.OST_ConduitFitting && Utilities.GetPartType(ele) != (int)PartType.Elbow)
                {
                    GetConnectors(ele, out Connector con1, out Connector con2);
                    if (con1 != null && con2 != null)
                    {
                        totalLength += con1.Origin.DistanceTo(con2.Origin);
                    }
                }
            }

            RequestHandler.ConduitInfo.totalLengthWithGaps = totalLength;
            RequestHandler.ConduitInfo.totalLengthWithoutGaps = totalConduitLength;
            RequestHandler.ConduitInfo.totalSelectionLength = duplicateConduitLength;


            // Imperial display converts feet to inches (× 12) and formats them through
            // ConvertToFraction with the Rounding setting.
            if (WorksApplication.SettingsViewModel.GlobalSettings.ProjStandard == "Imperial")
            {
                RequestHandler.ConduitInfo.strTotalLengthWithGaps = Utilities.ConvertToFraction((totalLength * 12).ToString(), WorksApplication.SettingsViewModel.LocalSettings.Rounding);
                RequestHandler.ConduitInfo.strTotalLengthWithoutGaps = Utilities.ConvertToFraction((totalConduitLength * 12).ToString(), WorksApplication.SettingsViewModel.LocalSettings.Rounding);
                RequestHandler.ConduitInfo.strTotalSelectionLength = Utilities.ConvertToFraction((duplicateConduitLength * 12).ToString(), WorksApplication.SettingsViewModel.LocalSettings.Rounding);
            }
            else
            {
                // Other standards show whole millimetres: feet × 12 × 25.4, rounded to 2 places,
                // then the first run of digits is kept. Example: 3.5 ft gives 1066.8, shown as
                // "1066mm".
                string convertToMM = Regex.Match(Math.Round(totalLength * 12 * 25.4, 2).ToString(), @"\d+").Value;
                RequestHandler.ConduitInfo.strTotalLengthWithGaps = convertToMM + "mm";

                convertToMM = Regex.Match(Math.Round(totalConduitLength * 12 * 25.4, 2).ToString(), @"\d+").Value;
                RequestHandler.ConduitInfo.strTotalLengthWithoutGaps = convertToMM + "mm";

                convertToMM = Regex.Match(Math.Round(duplicateConduitLength * 12 * 25.4, 2).ToString(), @"\d+").Value;
                RequestHandler.ConduitInfo.strTotalSelectionLength = convertToMM + "mm";
            }
        }
    }
}
