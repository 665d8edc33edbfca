/*
 * Hooks the add-in into Revit's application events and turns model changes into deferred work that
 * runs when Revit goes idle. The DocumentChanged handler filters the deleted, added and modified
 * ids of each committed or redone transaction into shared lists and flags on
 * RevitDependentSettings. Application_Idling later reads those flags to run conduit run cleanup,
 * schematic updates and wire pull recalculation, and empties the five id lists when it reaches its
 * end. The document created and opened handlers set both WorksApplication.ActiveRevitDocument and
 * DocumentDataManager's current document, and view activation switches the latter when the path
 * differs. The saving-as, saved-as, closing and closed pairs carry a document key across the two
 * halves of each operation through two maps, and two built-in commands get a before-execute hook
 * that snapshots the current selection.
 */
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Events;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using Calrerel.Stratus.Works.Revit.ExternalCommands;
using Calrerel.Stratus.Works.Revit.Models;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Calrerel.Stratus.Works.Revit.DocumentManager;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Common;
using Calrerel.Stratus.Works.Revit.Filters;
using Calrerel.Stratus.Works.Revit.Enums;

namespace Calrerel.Stratus.Works.Revit.EventHandlers
{
    /// <summary>
    /// This class contains methods subscribed to Revit events.
    /// </summary>
    public class RevitEventHandlers
    {
        /// <summary>
        /// Registers Revit events.
        /// </summary>
        /// <param name="application">The Revit UI Controlled application.</param>
        public void Register(UIControlledApplication application)
        {
            // The handlers are instance methods, so the -= lines in Unregister detach them only
            // when called on this same instance; a different RevitEventHandlers object would
            // produce delegates with another target that do not match.
            application.ControlledApplication.DocumentCreated += ControlledApplicationOnDocumentCreated;
            // DocumentChanged goes to ControlledApplication_DocumentModified, which only records
            // ids and sets flags; the Revit API does not allow the document to be modified inside
            // this event, so the actual updates wait for the Idling handler.
            application.ControlledApplication.DocumentChanged += ControlledApplication_DocumentModified;
            application.ControlledApplication.DocumentOpened += ControlledApplication_DocumentOpened;
            application.ControlledApplication.DocumentClosing += ControlledApplication_DocumentClosing;
            application.ControlledApplication.DocumentClosed += ControlledApplication_DocumentClosed;
            application.ControlledApplication.DocumentSavingAs += ControlledApplication_DocumentSavingAs;
            application.ControlledApplication.DocumentSavedAs += ControlledApplication_DocumentSavedAs;
            // Synchronizing sets ApplicationSynchronized, which makes the next DocumentChanged
            // call return early; Idling also resets it, so the flag lasts until whichever of the
            // two runs first.
            application.ControlledApplication.DocumentSynchronizingWithCentral += ControlledApplication_DocumentSynchronizingWithCentral;
            // Idling fires repeatedly while Revit waits for input, so its handler returns as soon
            // as there is no settings model or no usable project document.
            application.Idling += Application_Idling;
            application.ViewActivated += Application_ViewActivated;

            // Register pre command executed handlers
            RegisterBeforeCommandExecutedEventHandler(application, "ID_CHANGE_CURVE_TYPE", BeforeChangeOrReapplyTypeCommandExecuted);
            RegisterBeforeCommandExecutedEventHandler(application, "ID_REAPPLY_TYPE", BeforeChangeOrReapplyTypeCommandExecuted);
        }

        /// <summary>
        /// This method used when a blank project is started.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The controlled application-level document created event args.</param>
        private void ControlledApplicationOnDocumentCreated(object sender, DocumentCreatedEventArgs e)
        {
            // Idling and DocumentModified read the static ActiveRevitDocument, while the schematic
            // and pull calculator are reached through DocumentDataManager, so a new blank project
            // has to be set in both places.
            WorksApplication.ActiveRevitDocument = e.Document;
            DocumentDataManager.Instance.SetCurrentDocument(e.Document, false);
        }

        /// <summary>
        /// Unregisters Revit events.
        /// </summary>
        /// <param name="application">The Revit UI Controlled application.</param>
        public void Unregister(UIControlledApplication application)
        {
            // Removing a handler that was never added has no effect in C#, so calling Unregister a
            // second time does nothing further.
            application.ControlledApplication.DocumentCreated -= ControlledApplicationOnDocumentCreated;
            application.ControlledApplication.DocumentChanged -= ControlledApplication_DocumentModified;
            application.ControlledApplication.DocumentOpened -= ControlledApplication_DocumentOpened;
            application.ControlledApplication.DocumentClosing -= ControlledApplication_DocumentClosing;
            application.ControlledApplication.DocumentClosed -= ControlledApplication_DocumentClosed;
            application.ControlledApplication.DocumentSavingAs -= ControlledApplication_DocumentSavingAs;
            application.ControlledApplication.DocumentSavedAs -= ControlledApplication_DocumentSavedAs;
            application.ControlledApplication.DocumentSynchronizingWithCentral -= ControlledApplication_DocumentSynchronizingWithCentral;
            application.Idling -= Application_Idling;
            application.ViewActivated -= Application_ViewActivated;
        }

        /// <summary>
        /// Modifies application behavior on idling.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The event arguments.</param>
        private void Application_Idling(object sender, IdlingEventArgs e)
        {
            // Until SettingsViewModel exists every idle tick is a no-op, and nothing in the id
            // lists or flags is touched.
            if (WorksApplication.SettingsViewModel == null)
            {
                return;
            }

            // The sender of Idling is the UIApplication; it is stored on RevitDependentSettings on
            // each tick that gets this far, before the document checks below.
            WorksApplication.SettingsViewModel.RevitDependentSettings.RevitUIApplication = (UIApplication)sender;
            // Family documents and the state with no open document are skipped entirely, so
            // pending flags and id lists stay as they are until a project view is active again.
            if (WorksApplication.SettingsViewModel.RevitDependentSettings.RevitUIApplication.ActiveUIDocument == null || WorksApplication.SettingsViewModel.RevitDependentSettings.RevitUIApplication.ActiveUIDocument.Document.IsFamilyDocument)
            {
                return;
            }

            // Pending settings are written to ActiveRevitDocument, not necessarily the document
            // shown in the active view. The flag is cleared only after SaveDataToDocument returns,
            // so if that call throws the flag stays set.
            if (WorksApplication.SettingsNeedSaved)
            {
                DocumentDataManager.Instance.SaveDataToDocument(WorksApplication.ActiveRevitDocument);
                WorksApplication.SettingsNeedSaved = false;
            }

            // Clearing ApplicationSynchronized here bounds its effect: if no DocumentChanged
            // consumed it since the synchronize, it is dropped at the next idle tick that reaches
            // this point.
            if (WorksApplication.SettingsViewModel.RevitDependentSettings.ApplicationSynchronized)
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.ApplicationSynchronized = false;
            }

            // The handler also returns when a previous pass left InApplicationIdlingUpdates set,
            // so the update stages below do not start while that guard is on.
            UIApplication uiApplication = sender as UIApplication;
            if (uiApplication?.ActiveUIDocument?.Document == null || WorksApplication.SettingsViewModel.RevitDependentSettings.InApplicationIdlingUpdates)
            {
                return;
            }

            // The auto-number change flag is only reset here; no work is done for it in this
            // handler.
            if (WorksApplication.SettingsViewModel.RevitDependentSettings.HasAutoNumberSettingsChanged)
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.HasAutoNumberSettingsChanged = false;
            }

            // The five modify-panel flags are checked in a fixed order and only the first one set
            // is handled per tick. Its flag is reset before the command runs, and the early return
            // skips the license check and all background updates. Example: with both the schematic
            // and wire flags set, FindInSchematic runs now and the wire selection runs on the next
            // tick. Pending id lists are not cleared on these returns, so they are processed on a
            // later pass.
            if (WorksApplication.SettingsViewModel.RevitDependentSettings.ModifyPanelSchematicSelectionClicked)
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.ModifyPanelSchematicSelectionClicked = false;
                // FindInSchematic and FindInWirePull receive the UIApplication, while the wire
                // selection, clear values and select connected commands receive the active
                // UIDocument.
                CommandFindInSchematic commandFindInSchematic = new CommandFindInSchematic();
                commandFindInSchematic.Execute(uiApplication);
                return;
            }

            if (WorksApplication.SettingsViewModel.RevitDependentSettings.ModifyPanelWirePullSelectionClicked)
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.ModifyPanelWirePullSelectionClicked = false;
                CommandFindInWirePull commandFindInWirePull = new CommandFindInWirePull();
                commandFindInWirePull.Execute(uiApplication);
                return;
            }

            if (WorksApplication.SettingsViewModel.RevitDependentSettings.ModifyPanelWireSelectionClicked)
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.ModifyPanelWireSelectionClicked = false;
                CommandWireSelection commandWireSelection = new CommandWireSelection();
                commandWireSelection.Execute(uiApplication.ActiveUIDocument);
                return;
            }

            if (WorksApplication.SettingsViewModel.RevitDependentSettings.ModifyPanelClearValuesClicked)
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.ModifyPanelClearValuesClicked = false;
                CommandClearParameterValues commandClearParameterValues = new CommandClearParameterValues();
                commandClearParameterValues.Execute(uiApplication.ActiveUIDocument);
                return;
            }

            if (WorksApplication.SettingsViewModel.RevitDependentSettings.ModifyPanelSelectConnectedClicked)
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.ModifyPanelSelectConnectedClicked = false;
                CommandSelectConnected commandSelectConnected = new CommandSelectConnected();
                commandSelectConnected.Execute(uiApplication.ActiveUIDocument);
                return;
            }

            // The license is rechecked at most once per five minutes after an earlier check:
            // MinValue marks that no check has happened yet, and an unlicensed state is not
            // rechecked from here. Example: with a check stamped at 10:00, the condition first
            // holds on an idle tick after 10:05.
            if (DateTime.Now.Subtract(WorksApplication.LicenseManager.LicenseCheckTimeStamp) > TimeSpan.FromMinutes(5)
                && WorksApplication.LicenseManager.LicenseCheckTimeStamp != DateTime.MinValue
                && WorksApplication.LicenseManager.ApplicationIsLicensed)
            {
                WorksApplication.LicenseManager.HaveCheckedForLicense = false;
                WorksApplication.LicenseManager.CheckApplicationIsLicensed(true);
            }

            // Set before any update runs, so the DocumentChanged events raised by the cleanup,
            // schematic and pull updates below are ignored by
            // ControlledApplication_DocumentModified instead of feeding back into the pending
            // lists.
            WorksApplication.SettingsViewModel.RevitDependentSettings.InApplicationIdlingUpdates = true;

            try
            {
                // Any one of three local settings enables the cleanup branch; the cleanup command
                // is not told which of them is on.
                if (WorksApplication.SettingsViewModel.LocalSettings.AutomaticConduitRunCleanup || WorksApplication.SettingsViewModel.LocalSettings.FixRunAfterChangeType || WorksApplication.SettingsViewModel.LocalSettings.AutomaticChangeConduitDisplayToFittings)
                {
                    if (WorksApplication.SettingsViewModel.RevitDependentSettings.ConduitRunCleanupNeeded)
                    {
                        if (WorksApplication.SettingsViewModel.RevitDependentSettings.AddedElementIdsConduit.Count > 0 || WorksApplication.SettingsViewModel.RevitDependentSettings.ModifiedElementIdsConduit.Count > 0)
                        {
                            // Only conduit ids are cleaned up, added ones first and then modified
                            // ones; an element both added and modified since the last pass appears
                            // twice in this list.
                            var elementIds = new System.Collections.Generic.List<ElementId>();
                            elementIds.AddRange(WorksApplication.SettingsViewModel.RevitDependentSettings.AddedElementIdsConduit);
                            elementIds.AddRange(WorksApplication.SettingsViewModel.RevitDependentSettings.ModifiedElementIdsConduit);

                            var selectedElementIds = new System.Collections.Generic.List<ElementId>();
                            // The current selection is passed along separately from the changed
                            // ids.
                            if (uiApplication.ActiveUIDocument.Selection != null)
                            {
                                selectedElementIds.AddRange(uiApplication.ActiveUIDocument.Selection.GetElementIds());
                            }

                            CommandConduitRunCleanup commandConduitRunCleanup = new CommandConduitRunCleanup();
                            // The cleanup runs against ActiveRevitDocument, which DocumentModified
                            // last set from the document that raised the change.
                            commandConduitRunCleanup.ExecuteOnElementIds(WorksApplication.ActiveRevitDocument, elementIds, selectedElementIds);
                        }
                    }
                }
                // ConduitRunCleanupNeeded is reset whether or not the branch ran, so a change
                // recorded while all three settings were off is dropped rather than applied when
                // one of them is turned on later.
                WorksApplication.SettingsViewModel.RevitDependentSettings.ConduitRunCleanupNeeded = false;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "There was an unexpected error in the idling event for conduit run cleanup.");
                MessageBox.Show("There was an unexpected error in the idling event for conduit run cleanup.\n\n" + ex, ApplicationData.APPNAME);
                WorksApplication.SettingsViewModel.RevitDependentSettings.ConduitRunCleanupNeeded = false;
            }

            try
            {
                if (WorksApplication.SettingsViewModel.LocalSettings.AutomaticElectricalSchematicUpdates)
                {
                    if (WorksApplication.SettingsViewModel.RevitDependentSettings.SchematicUpdateNeeded)
                    {
                        // The schematic gets deleted ids unfiltered, added and modified ids each
                        // merged with conduit first and then equipment and rooms, and whether the
                        // recorded operation was a redo.
                        if (WorksApplication.SettingsViewModel.RevitDependentSettings.DeletedElementIds.Count > 0
                            || WorksApplication.SettingsViewModel.RevitDependentSettings.AddedElementIdsConduit.Count > 0
                            || WorksApplication.SettingsViewModel.RevitDependentSettings.AddedElementIdsEquipmentAndRooms.Count > 0
                            || WorksApplication.SettingsViewModel.RevitDependentSettings.ModifiedElementIdsConduit.Count > 0
                            || WorksApplication.SettingsViewModel.RevitDependentSettings.ModifiedElementIdsEquipmentAndRooms.Count > 0)
                        {
                            var addedElementIdsList = new System.Collections.Generic.List<ElementId>();
                            addedElementIdsList.AddRange(WorksApplication.SettingsViewModel.RevitDependentSettings.AddedElementIdsConduit);
                            addedElementIdsList.AddRange(WorksApplication.SettingsViewModel.RevitDependentSettings.AddedElementIdsEquipmentAndRooms);

                            var modifiedElementIdsList = new System.Collections.Generic.List<ElementId>();
                            modifiedElementIdsList.AddRange(WorksApplication.SettingsViewModel.RevitDependentSettings.ModifiedElementIdsConduit);
                            modifiedElementIdsList.AddRange(WorksApplication.SettingsViewModel.RevitDependentSettings.ModifiedElementIdsEquipmentAndRooms);

                            // Operation holds whatever ProcessElementIdsAndAddToList recorded
                            // last, so if a commit and a redo both happened since the previous
                            // tick, only the later one decides the redo argument.
                            DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic.OnRevitDocumentChange(
                                WorksApplication.SettingsViewModel.RevitDependentSettings.DeletedElementIds,
                                addedElementIdsList,
                                modifiedElementIdsList,
                                WorksApplication.SettingsViewModel.RevitDependentSettings.Operation == UndoOperation.TransactionRedone);
                        }
                    }
                }
                WorksApplication.SettingsViewModel.RevitDependentSettings.SchematicUpdateNeeded = false;

                // This block does not depend on AutomaticElectricalSchematicUpdates: it sends only
                // the equipment and room additions with an empty modified list. If the schematic
                // branch above also ran on this tick, those added ids reach OnRevitDocumentChange
                // twice.
                if (WorksApplication.SettingsViewModel.RevitDependentSettings.InPlacePartCommand)
                {
                    var elementIds = new System.Collections.Generic.List<ElementId>();
                    elementIds.AddRange(WorksApplication.SettingsViewModel.RevitDependentSettings.AddedElementIdsEquipmentAndRooms);

                    DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic.OnRevitDocumentChange(
                        WorksApplication.SettingsViewModel.RevitDependentSettings.DeletedElementIds,
                        elementIds,
                        new System.Collections.Generic.List<ElementId>(),
                        WorksApplication.SettingsViewModel.RevitDependentSettings.Operation == UndoOperation.TransactionRedone);

                    // Clearing the list here keeps the additions from being sent again by any
                    // later step of this pass.
                    WorksApplication.SettingsViewModel.RevitDependentSettings.AddedElementIdsEquipmentAndRooms.Clear();
                    WorksApplication.SettingsViewModel.RevitDependentSettings.InPlacePartCommand = false;
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "There was an unexpected error in the idling event for the electrical schematic update.");
                MessageBox.Show("There was an unexpected error in the idling event for the electrical schematic update.\n\n" + ex, ApplicationData.APPNAME);
                WorksApplication.SettingsViewModel.RevitDependentSettings.SchematicUpdateNeeded = false;
            }

            try
            {
                if (WorksApplication.SettingsViewModel.LocalSettings.AutomaticWirePullCalculations)
                {
                    if (WorksApplication.SettingsViewModel.RevitDependentSettings.WirePullCalcsUpdateNeeded)
                    {
                        if (WorksApplication.SettingsViewModel.RevitDependentSettings.DeletedElementIds.Count > 0
                            || WorksApplication.SettingsViewModel.RevitDependentSettings.AddedElementIdsConduit.Count > 0
                            || WorksApplication.SettingsViewModel.RevitDependentSettings.ModifiedElementIdsConduit.Count > 0)
                        {
                            // Unlike the schematic call, the pull calculator gets deleted, added
                            // and modified conduit ids in one list with nothing marking which is
                            // which, and equipment and room ids are left out.
                            var elementIds = new System.Collections.Generic.List<ElementId>();
                            elementIds.AddRange(WorksApplication.SettingsViewModel.RevitDependentSettings.DeletedElementIds);
                            elementIds.AddRange(WorksApplication.SettingsViewModel.RevitDependentSettings.AddedElementIdsConduit);
                            elementIds.AddRange(WorksApplication.SettingsViewModel.RevitDependentSettings.ModifiedElementIdsConduit);

                            // DeletedElementIds can hold ids of any category, because deletions
                            // are recorded before any filter is applied.
                            DocumentDataManager.Instance.CurrentDocumentData.PullCalculator.OnRevitDocumentChange(elementIds);
                        }
                    }
                }
                WorksApplication.SettingsViewModel.RevitDependentSettings.WirePullCalcsUpdateNeeded = false;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "There was an unexpected error in the idling event for wire pull calculations.");
                MessageBox.Show("There was an unexpected error in the idling event for wire pull calculations.\n\n" + ex, ApplicationData.APPNAME);
                WorksApplication.SettingsViewModel.RevitDependentSettings.WirePullCalcsUpdateNeeded = false;
            }

            try
            {
                // This stage is driven by time, not by flags: the watcher runs whenever its static
                // ExecutionInterval has passed since LastExecuteTime, whether or not the document
                // changed.
                if (DateTime.Now > CommandElectricalSchematicWatcher.LastExecuteTime + CommandElectricalSchematicWatcher.ExecutionInterval)
                {
                    CommandElectricalSchematicWatcher commandElectricalSchematicWatcher = new CommandElectricalSchematicWatcher();
                    commandElectricalSchematicWatcher.Execute();
                    // LastExecuteTime is updated only after Execute returns, so if Execute throws,
                    // the watcher is attempted again on the next idle tick.
                    CommandElectricalSchematicWatcher.LastExecuteTime = DateTime.Now;
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "There was an unexpected error in the idling event for the feeder schedule update.");
                MessageBox.Show("There was an unexpected error in the idling event for the feeder schedule update.\n\n" + ex, ApplicationData.APPNAME);
            }

            // Reaching here clears the guard and empties all five id lists, so a batch of changes
            // is handed to the stages once; lists survive only when an earlier return skipped this
            // point.
            WorksApplication.SettingsViewModel.RevitDependentSettings.InApplicationIdlingUpdates = false;
            WorksApplication.SettingsViewModel.RevitDependentSettings.DeletedElementIds.Clear();
            WorksApplication.SettingsViewModel.RevitDependentSettings.AddedElementIdsConduit.Clear();
            WorksApplication.SettingsViewModel.RevitDependentSettings.AddedElementIdsEquipmentAndRooms.Clear();
            WorksApplication.SettingsViewModel.RevitDependentSettings.ModifiedElementIdsConduit.Clear();
            WorksApplication.SettingsViewModel.RevitDependentSettings.ModifiedElementIdsEquipmentAndRooms.Clear();
        }

        /// <summary>
        /// Event handler for Revit's ViewActivated event.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The event arguments.</param>
        private void Application_ViewActivated(object sender, ViewActivatedEventArgs e)
        {
            // Reset first so the flag is true only while a ViewSchedule is active;
            // DocumentModified copies it into LastModifiedInScheduleView for each recorded change.
            WorksApplication.SettingsViewModel.RevitDependentSettings.ActiveViewIsSchedule = false;

            if (e.CurrentActiveView != null && e.CurrentActiveView is ViewSchedule)
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.ActiveViewIsSchedule = true;
            }

            // The current document is switched only when current data already exists and its path
            // differs from the activated view's document; ActiveRevitDocument is not changed by
            // this handler.
            if (DocumentDataManager.Instance.CurrentDocumentData != null && DocumentDataManager.Instance.CurrentDocumentData.Document.PathName != e.Document.PathName)
            {
                DocumentDataManager.Instance.SetCurrentDocument(e.Document, false);
            }
        }

        /// <summary>
        /// Registers an external command binding that will have events added before the command is executed.
        /// </summary>
        /// <param name="application">The Revit UI Controlled Application that is invoking the command.</param>
        /// <param name="commandName">The command identifier to register.</param>
        /// <param name="beforeExecutedAction">The action to take place before the command is executed.</param>
        private void RegisterBeforeCommandExecutedEventHandler(UIControlledApplication application, string commandName, Action<object, BeforeExecutedEventArgs> beforeExecutedAction)
        {
            // LookupCommandId resolves a built-in command name to its RevitCommandId, and
            // CreateAddInCommandBinding gives the add-in a binding on which BeforeExecuted can be
            // attached.
            var commandId = RevitCommandId.LookupCommandId(commandName);
            var commandBinding = application.CreateAddInCommandBinding(commandId);
            // The Action is wrapped in an EventHandler of BeforeExecutedEventArgs because that is
            // the delegate type the event expects.
            commandBinding.BeforeExecuted += new EventHandler<BeforeExecutedEventArgs>(beforeExecutedAction);
        }

        /// <summary>
        /// Performs actions before the executed command to change or reapply type.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The event arguments.</param>
        private void BeforeChangeOrReapplyTypeCommandExecuted(object sender, BeforeExecutedEventArgs e)
        {
            // With no active document or no selection it returns without clearing SavedElements,
            // so the snapshot from an earlier command stays in place.
            UIApplication uiApplication = sender as UIApplication;
            if (uiApplication?.ActiveUIDocument?.Document == null || uiApplication.ActiveUIDocument.Selection == null)
            {
                return;
            }

            try
            {
                // SavedElements is cleared before refilling, so it reflects only the latest change
                // or reapply type command. If an exception happens midway, the list holds the
                // elements captured so far, and the error is logged with no message box.
                WorksApplication.SettingsViewModel.RevitDependentSettings.SavedElements.Clear();

                foreach (ElementId elementId in uiApplication.ActiveUIDocument.Selection.GetElementIds())
                {
                    Element element = uiApplication.ActiveUIDocument.Document.GetElement(elementId);
                    // Ids whose elements are missing or no longer valid are skipped rather than
                    // stored.
                    if (element != null && element.IsValidObject)
                    {
                        WorksApplication.SettingsViewModel.RevitDependentSettings.SavedElements.Add(new ConduitData(element));
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "There was an unexpected error in the selection changed event.");
            }
        }

        /// <summary>
        /// This method is used when a project is opened.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The controlled application-level document opened event args.</param>
        private void ControlledApplication_DocumentOpened(object sender, DocumentOpenedEventArgs e)
        {
            // The sender must be the Revit Application and the event args must carry a document;
            // otherwise the previous active document and current document data stay as they were.
            if (sender is Autodesk.Revit.ApplicationServices.Application && e != null && e.Document != null)
            {
                WorksApplication.ActiveRevitDocument = e.Document;
                DocumentDataManager.Instance.SetCurrentDocument(e.Document, false);
            }
        }

        /// <summary>
        /// For Conduit Run Cleanup
        /// This method is used when any change action happens in the Revit document.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The controlled application-level document changed event args.</param>
        private void ControlledApplication_DocumentModified(object sender, DocumentChangedEventArgs e)
        {
            // Returns early while any of the add-in's own commands or the idling pass is changing
            // the model, so their transactions are not recorded as new changes and processed
            // again.
            if (WorksApplication.SettingsViewModel.RevitDependentSettings.InConduitRunCleanupCommand
                || WorksApplication.SettingsViewModel.RevitDependentSettings.InWirePullCalculatorCommand
                || WorksApplication.SettingsViewModel.RevitDependentSettings.InSchematicUpdateCommand
                || WorksApplication.SettingsViewModel.RevitDependentSettings.InApplicationIdlingUpdates)
            {
                return;
            }

            // Nothing is recorded in an unlicensed session, so no idle work is queued.
            if (!WorksApplication.LicenseManager.ApplicationIsLicensed)
            {
                return;
            }

            // The first DocumentChanged after a synchronize with central is consumed and ignored
            // while the flag is reset; later changes are recorded normally.
            if (WorksApplication.SettingsViewModel.RevitDependentSettings.ApplicationSynchronized)
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.ApplicationSynchronized = false;
                return;
            }

            //Must forcedly exit out of the part editor in order to work.
            if (WorksApplication.SettingsViewModel.RevitDependentSettings.InPlacePart && e != null && e.GetTransactionNames().Count > 0 && e.GetTransactionNames().Contains("Component"))
            {
                Common.KeyPress.Keys("\u001B\u001B");
            }

            // Changes made by the DWF export are ignored
            if (e != null && e.GetTransactionNames().Count > 0 && e.GetTransactionNames()[0].Equals("ExportDWF"))
            {
                return;
            }

            // With all five automatic settings off and no in-place part command pending, nothing
            // is recorded, so turning a setting on later does not replay earlier edits.
            if (!WorksApplication.SettingsViewModel.LocalSettings.AutomaticConduitRunCleanup
                && !WorksApplication.SettingsViewModel.LocalSettings.FixRunAfterChangeType
                && !WorksApplication.SettingsViewModel.LocalSettings.AutomaticChangeConduitDisplayToFittings
                && !WorksApplication.SettingsViewModel.LocalSettings.AutomaticElectricalSchematicUpdates
                && !WorksApplication.SettingsViewModel.LocalSettings.AutomaticWirePullCalculations
                && !WorksApplication.SettingsViewModel.RevitDependentSettings.InPlacePartCommand)
            {
                return;
            }

            try
            {
                if (e != null)
                {
                    // ProcessElementIdsAndAddToList resolves ids against ActiveRevitDocument, so
                    // it must be set to the changed document before the three calls below.
                    WorksApplication.ActiveRevitDocument = e.GetDocument();

                    // Available parameters are reloaded from the document on each recorded change.
                    WorksApplication.SettingsViewModel.RevitDependentSettings.LoadAvailableParametersFromRevitDocument(e.GetDocument());
                    WorksApplication.SettingsViewModel.RevitDependentSettings.LastModifiedInScheduleView = WorksApplication.SettingsViewModel.RevitDependentSettings.ActiveViewIsSchedule;

                    // Deleted ids are handled first, then added, then modified; each call acts
                    // only on committed or redone operations, so an undone transaction leaves the
                    // lists and flags unchanged.
                    ProcessElementIdsAndAddToList(e.Operation, e.GetDeletedElementIds(), UndoOperationElementIdType.Deleted);
                    ProcessElementIdsAndAddToList(e.Operation, e.GetAddedElementIds(), UndoOperationElementIdType.Added);
                    ProcessElementIdsAndAddToList(e.Operation, e.GetModifiedElementIds(), UndoOperationElementIdType.Modidied);
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "There was an unexpected error in the document modified event.");
                MessageBox.Show("There was an unexpected error in the document modified event.\n\n" + ex, "Stratus Works");
            }
        }

        /// <summary>
        /// This method is used given the list of element ids for different action undo operations. 
        /// After filtering the elements appropriately, the actions will be applied when the application is idling.
        /// </summary>
        /// <param name="Operation">The undo operation (transaction committed, transaction redone, transaction undone)</param>
        /// <param name="ElementIds">The list of Element Ids to be affected.</param>
        /// <param name="ElementIdType">The operation that has been determined to be occuring given the element ids.</param>
        private void ProcessElementIdsAndAddToList(UndoOperation Operation, ICollection<ElementId> ElementIds, UndoOperationElementIdType ElementIdType)
        {
            // Operation is overwritten on each call, so after several transactions it reflects
            // only the most recent committed or redone one.
            if (Operation == UndoOperation.TransactionCommitted || Operation == UndoOperation.TransactionRedone)
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.Operation = Operation;

                // The filter is built once per call and reused for every id; its flex pipe
                // category comes from GlobalSettings.
                var filter = new ConduitFilter(true, true, WorksApplication.SettingsViewModel.GlobalSettings.CategoryFlexPipe);

                foreach (var id in ElementIds)
                {
                    // Deleted ids can no longer be resolved to elements, so they are recorded
                    // unfiltered, but only on commit; a redone deletion sets no flags and adds
                    // nothing.
                    if (ElementIdType == UndoOperationElementIdType.Deleted)
                    {
                        if (Operation == UndoOperation.TransactionCommitted)
                        {
                            WorksApplication.SettingsViewModel.RevitDependentSettings.WirePullCalcsUpdateNeeded = true;
                            WorksApplication.SettingsViewModel.RevitDependentSettings.SchematicUpdateNeeded = true;
                            WorksApplication.SettingsViewModel.RevitDependentSettings.DeletedElementIds.Add(id);
                        }
                    }
                    else
                    {
                        // Added and modified ids are looked up in ActiveRevitDocument, and an id
                        // that no longer resolves to a valid element is ignored.
                        var element = WorksApplication.ActiveRevitDocument.GetElement(id);

                        if (element != null && element.IsValidObject)
                        {
                            // Elements that pass the conduit filter or are ConduitRun objects
                            // count as conduit: they set the wire pull and schematic flags and go
                            // to the conduit lists. Run cleanup is flagged only on commit, so a
                            // redo refreshes calculations without cleaning runs again.
                            if (filter.AllowElement(element) || element is ConduitRun)
                            {
                                if (Operation == UndoOperation.TransactionCommitted)
                                {
                                    WorksApplication.SettingsViewModel.RevitDependentSettings.ConduitRunCleanupNeeded = true;
                                }

                                WorksApplication.SettingsViewModel.RevitDependentSettings.WirePullCalcsUpdateNeeded = true;
                                WorksApplication.SettingsViewModel.RevitDependentSettings.SchematicUpdateNeeded = true;
                                if (ElementIdType == UndoOperationElementIdType.Added)
                                {
                                    WorksApplication.SettingsViewModel.RevitDependentSettings.AddedElementIdsConduit.Add(id);
                                }
                                else if (ElementIdType == UndoOperationElementIdType.Modidied)
                                {
                                    WorksApplication.SettingsViewModel.RevitDependentSettings.ModifiedElementIdsConduit.Add(id);
                                }
                            }
                            else
                            {
                                // Other elements count only if their category is an active
                                // equipment category or one of two fixed category ids; they set
                                // only the schematic flag and go to the equipment and rooms lists,
                                // which the pull calculator never receives. Elements without a
                                // category are ignored.
                                if (element.Category != null)
                                {
                                    if (WorksApplication.SettingsViewModel.RevitDependentSettings.IsActiveEquipmentCategory(element.Category.Id.IntegerValue) ||
                                        element.Category.Id.IntegerValue == -2001060 ||
                                        element.Category.Id.IntegerValue == -2000160)
                                    {
                                        WorksApplication.SettingsViewModel.RevitDependentSettings.SchematicUpdateNeeded = true;
                                        if (ElementIdType == UndoOperationElementIdType.Added)
                                        {
                                            WorksApplication.SettingsViewModel.RevitDependentSettings.AddedElementIdsEquipmentAndRooms.Add(id);
                                        }
                                        else if (ElementIdType == UndoOperationElementIdType.Modidied)
                                        {
                                            WorksApplication.SettingsViewModel.RevitDependentSettings.ModifiedElementIdsEquipmentAndRooms.Add(id);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method is used to execute commands before a document is saved as.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The controlled application-level document save as event args.</param>
        private void ControlledApplication_DocumentSavingAs(object sender, DocumentSavingAsEventArgs e)
        {
            // The map is keyed by the target path before the save happens, and the value is the
            // document's current key; SavedAs later looks it up by the document's new PathName.
            WorksApplication.SettingsViewModel.RevitDependentSettings.DocumentSaveAsMap[e.PathName] = DocumentDataManager.GetDocumentKey(e.Document);
        }

        /// <summary>
        /// This method is used to track the saved file for the document conversion.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The controlled application-level document saved as args.</param>
        private void ControlledApplication_DocumentSavedAs(object sender, DocumentSavedAsEventArgs e)
        {
            // Only a save-as recorded by SavingAs is re-keyed, and the entry is removed
            // afterwards. If the saved path differs from the path given in SavingAs, no entry
            // matches and the key is left unchanged.
            if (WorksApplication.SettingsViewModel.RevitDependentSettings.DocumentSaveAsMap.ContainsKey(e.Document.PathName))
            {
                DocumentDataManager.Instance.ChangeDocumentKey(WorksApplication.SettingsViewModel.RevitDependentSettings.DocumentSaveAsMap[e.Document.PathName], e.Document.PathName);
                WorksApplication.SettingsViewModel.RevitDependentSettings.DocumentSaveAsMap.Remove(e.Document.PathName);
            }
        }

        /// <summary>
        /// This method is used to record the close operation of a project document.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The controlled application-level document closing event args.</param>
        private void ControlledApplication_DocumentClosing(object sender, DocumentClosingEventArgs e)
        {
            // The key is captured while the document is still open, because DocumentClosed
            // supplies only a DocumentId; ClosingDocumentMap links the two handlers through that
            // id.
            WorksApplication.SettingsViewModel.RevitDependentSettings.ClosingDocumentMap[e.DocumentId] = DocumentDataManager.GetDocumentKey(e.Document);
        }

        /// <summary>
        /// This method is used to cleanup unused Documents after the Revit file is closed.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The controlled application-level document closed event args.</param>
        private void ControlledApplication_DocumentClosed(object sender, DocumentClosedEventArgs e)
        {
            // If Closing recorded no entry for this id, CloseDocument is not called; the entry is
            // removed afterwards so the map does not keep closed documents.
            if (WorksApplication.SettingsViewModel.RevitDependentSettings.ClosingDocumentMap.ContainsKey(e.DocumentId))
            {
                DocumentDataManager.Instance.CloseDocument(WorksApplication.SettingsViewModel.RevitDependentSettings.ClosingDocumentMap[e.DocumentId]);
                WorksApplication.SettingsViewModel.RevitDependentSettings.ClosingDocumentMap.Remove(e.DocumentId);
            }
        }

        /// <summary>
        /// This method is used to track synchronization with central but not the close it may perform.
        /// </summary>
        /// <param name="sender">The sender of the event</param>
        /// <param name="e">The controlled application-level document synchronizing with central event args.</param>
        private void ControlledApplication_DocumentSynchronizingWithCentral(object sender, DocumentSynchronizingWithCentralEventArgs e)
        {
            // Only a flag is set here; DocumentModified consumes it on the next change, and the
            // next Idling pass that gets past its early returns clears it, whichever comes first.
            WorksApplication.SettingsViewModel.RevitDependentSettings.ApplicationSynchronized = true;
        }
    }
}
