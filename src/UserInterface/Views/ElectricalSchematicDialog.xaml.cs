/*
 * Hosts the schematic diagram of whichever Revit document is current and keeps the pane in step
 * with it. On each document switch it detaches from the previous schematic, attaches to the new
 * one, publishes it to WorksApplication and redraws. Picks in the diagram, the search dialog or
 * FindRevitElementInSchematic set the node or connector that later requests act on. Button clicks
 * only record a request id on the shared handler and raise the shared external event. The Request*
 * methods do the Revit-side work and read that same pick, so it must still be set when they run.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.DocumentManager;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.EventArguments;
using Calrerel.Stratus.Works.Revit.EventHandlers;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.Results;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using SchematicModel = Calrerel.Stratus.Works.Revit.Models.SchematicControl;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
    //===============================================================================
    //
    /// <summary>
    /// The schematic's dockable pane. It shows the current document's schematic in an
    /// ElectricalSchematicControl; work on the model goes through DockablePaneRequestId.Schematic*,
    /// whose commands call back the Request* methods inside Revit's API context.
    /// </summary>
    public partial class ElectricalSchematicDialog : UserControl, IDockablePaneProvider
    {
        public static readonly Guid DockableElectricalSchematicDialogGuid = new Guid("32b2d662-c5cc-4223-a76d-d7fbbed7245f");

        /// <summary>
        /// Current document's schematic, or null when no document data is available; every method
        /// that uses it checks for null first.
        /// </summary>
        SchematicModel _Schematic;

        /// <summary>
        /// Both objects are shared application-wide and are not owned by this pane; MakeRequest
        /// fills the handler's request before raising the event.
        /// </summary>
        ExternalEvent _ExEvent;
        DockablePaneRequestHandler _Handler;

        // The last node or connector picked in the diagram; the select, zoom and place requests
        // act on it.
        EquipmentNode _SelectedNode;
        /// <summary>
        /// At most one of the two fields is set at a time: every assignment of one clears the
        /// other, and GetSelectedUniqueIds checks the connector first anyway.
        /// </summary>
        EquipmentConnector _SelectedConnector;


        #region INITIALIZATION

        //-------------------------------------------------------------------------------
        //
        public ElectricalSchematicDialog()
        {
            // The pane subscribes to the singleton so it follows the active document; until the
            // first switch _Schematic is null and the request methods do nothing.
            DocumentDataManager.Instance.DocumentSwitched += this.DocumentDataManager_DocumentSwitched;
            InitializeComponent();

            _ExEvent = WorksApplication.ExternalEvent;
            _Handler = WorksApplication.DockablePaneRequestHandler;

            // Diagram picks update the selection fields, so Select, Zoom, Place and Reconcile act
            // on what the user last clicked.
            SchematicDiagram.EquipmentNodeSelected += SchematicDiagram_EquipmentNodeSelected;
            SchematicDiagram.EquipmentConnectorSelected += SchematicDiagram_EquipmentConnectorSelected;
        }


        /// <summary>
        /// The diagram control this pane hosts.
        /// </summary>
        public ElectricalSchematicControl SchematicControl
        {
            get { return SchematicDiagram; }
        }


        //-------------------------------------------------------------------------------
        //
        private void DocumentDataManager_DocumentSwitched(object sender, DocumentDataManager.DocumentSwitchedEventArgs e)
        {
            // The previous document's schematic no longer drives this pane.
            if (_Schematic != null)
            {
                // Clearing the back-reference and unsubscribing stops the old schematic from
                // driving this pane or its progress value after the switch.
                _Schematic.Dialog = null;
                _Schematic.PropertyChanged -= Schematic_PropertyChanged;
            }

            // With no current document data this leaves _Schematic null, and the rebuild below
            // then shows an empty diagram.
            _Schematic = e.CurrentDocumentData?.ElectricalSchematic;
            // Picks from the previous document are dropped so a queued request cannot act on
            // another document's node or connector.
            _SelectedNode = null;
            _SelectedConnector = null;

            // The current schematic is published here, so the setup dialog and the automatic
            // update reach the same instance this pane shows.
            WorksApplication.SchematicControl = _Schematic;
            // Attaching mirrors the detach above, so the pane stays subscribed to exactly one
            // schematic at a time.
            if (_Schematic != null)
            {
                _Schematic.Dialog = this;
                _Schematic.PropertyChanged += Schematic_PropertyChanged;
            }

            // False resets zoom and position, since the diagram now belongs to another document;
            // the configuration check then refreshes the load button.
            RebuildCurrentDiagram(false);
            CheckConfigurationState();
        }


        //-------------------------------------------------------------------------------
        //
        private void Schematic_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only the completion value is mirrored here; other property changes do not redraw the
            // diagram.
            if (e.PropertyName == "PercentComplete" && _Schematic != null)
            {
                SchematicDiagram.ProjectPercentComplete = _Schematic.PercentComplete;
            }
        }


        //-------------------------------------------------------------------------------
        //
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;
            // The pane starts docked on the right of the Revit window.
            data.InitialState = new DockablePaneState() { DockPosition = DockPosition.Right };
        }

        #endregion


        #region Diagram

        //-------------------------------------------------------------------------------
        //
        /// <summary>
        /// Redraws the diagram from the schematic's root equipment. A new list is always handed to
        /// the control, because it rebuilds only when the list instance changes.
        /// </summary>
        public void RebuildCurrentDiagram(bool preserveZoomAndLocation)
        {
            // Both flags are set before RootEquipmentNodes is assigned, because that assignment is
            // what starts the rebuild that reads them.
            SchematicDiagram.PreserveZoomAndLocation = preserveZoomAndLocation;
            SchematicDiagram.UseLegacySchematicAppearance = WorksApplication.SettingsViewModel.GlobalSettings.UseLegacySchematicAppearance;

            if (_Schematic == null || _Schematic.Project == null)
            {
                // An empty list rather than null clears the diagram while still being a new
                // instance for the control to react to.
                SchematicDiagram.RootEquipmentNodes = new List<EquipmentNode>();
                SchematicDiagram.ProjectPercentComplete = 0;
                return;
            }

            SchematicDiagram.ProjectPercentComplete = _Schematic.PercentComplete;
            // ToList makes a fresh list on each call, so even an unchanged project is redrawn.
            SchematicDiagram.RootEquipmentNodes = _Schematic.Project.RootEquipmentNodes().Values.ToList();
        }


        //-------------------------------------------------------------------------------
        //
        public void DeleteEquipmentNode(EquipmentNode node)
        {
            // The pick is dropped first so later select, zoom or place requests cannot target a
            // node that has been removed.
            if (_SelectedNode == node) _SelectedNode = null;
            SchematicDiagram.DeleteEquipmentNode(node);
        }


        //-------------------------------------------------------------------------------
        //
        public void DeleteEquipmentConnector(EquipmentConnector connector)
        {
            if (_SelectedConnector == connector) _SelectedConnector = null;
            SchematicDiagram.DeleteEquipmentConnector(connector);
        }


        //-------------------------------------------------------------------------------
        //
        /// <summary>
        /// Selects and centres the node or connector that references the element.
        /// </summary>
        public void FindRevitElementInSchematic(Element element)
        {
            // Returns silently here; the not-found message is only shown once a schematic has
            // actually been searched.
            if (element == null || _Schematic == null || _Schematic.Project == null) return;

            // Nodes are searched first, so an element referenced by both a node and a connector
            // resolves to the node.
            EquipmentNode node = _Schematic.Project.FindEquipmentNodeReferencingUniqueId(element.UniqueId);
            if (node != null)
            {
                _SelectedNode = node;
                _SelectedConnector = null;
                SchematicDiagram.FindEquipmentNodeInSchematic(node);
                return;
            }

            EquipmentConnector connector = _Schematic.Project.FindEquipmentConnectorReferencingUniqueId(element.UniqueId);
            if (connector != null)
            {
                _SelectedNode = null;
                _SelectedConnector = connector;
                SchematicDiagram.FindConnectorInSchematic(connector);
                return;
            }

            MessageBox.Show("The selected element was not found in the schematic.", ApplicationData.APPNAME);
        }


        //-------------------------------------------------------------------------------
        //
        /// <summary>
        /// Shows whether a feeder configuration is ready to load a feeder schedule with.
        /// </summary>
        public void CheckConfigurationState()
        {
            var configuration = WorksApplication.SettingsViewModel.GlobalSettings.SelectedFeederConfiguration;
            string problem = null;

            if (configuration == null)
            {
                problem = "No feeder configuration is set up. Create one in the settings before loading a feeder schedule.";
            }
            else
            {
                // A false Value means mappings are missing; each warning's Content is listed on
                // its own line in the status text.
                MethodResult<bool> check = configuration.HasRequiredMappings();
                if (!check.Value)
                {
                    problem = "The feeder configuration \"" + configuration.Name + "\" is missing required mappings:\n" + string.Join("\n", check.Warnings.Select(x => x.Content));
                }
            }

            // One string drives all three controls: with no configuration the button is disabled
            // and the message shown, and with no problem the status line collapses.
            LoadFeederScheduleButton.IsEnabled = problem == null;
            StatusText.Text = problem ?? string.Empty;
            StatusText.Visibility = problem == null ? Visibility.Collapsed : Visibility.Visible;
        }


        //-------------------------------------------------------------------------------
        //
        /// <summary>
        /// Without a licence the pane stays visible but its tools and diagram are disabled.
        /// </summary>
        public void UpdateLicense(bool isLicensed)
        {
            // Only the toolbar and the diagram are disabled, so the pane itself can still be
            // docked or shown.
            ToolbarPanel.IsEnabled = isLicensed;
            SchematicDiagram.IsEnabled = isLicensed;
        }


        //-------------------------------------------------------------------------------
        //
        private void SchematicDiagram_EquipmentNodeSelected(object sender, EquipmentNodeEventArgs e)
        {
            _SelectedNode = e.EquipmentNode;
            _SelectedConnector = null;
        }


        //-------------------------------------------------------------------------------
        //
        private void SchematicDiagram_EquipmentConnectorSelected(object sender, EquipmentConnectorEventArgs e)
        {
            _SelectedNode = null;
            _SelectedConnector = e.EquipmentConnector;
        }


        //-------------------------------------------------------------------------------
        //
        /// <summary>
        /// Unique ids of the picked node or connector in this document; linked models are left
        /// out, since only the host document can be selected.
        /// </summary>
        private List<string> GetSelectedUniqueIds(Document document)
        {
            // A connector's handles are returned unfiltered, while a node's handles are grouped by
            // document path and filtered below.
            if (_SelectedConnector != null)
            {
                return _SelectedConnector.AllRevitUniqueHandles();
            }

            if (_SelectedNode != null && document != null)
            {
                // Keys are compared with the document path ignoring case; for example, a node with
                // handles in the host and in a linked model keeps only the host's ids.
                return _SelectedNode.AllRevitUniqueHandles()
                    .Where(kp => string.Equals(kp.Key, document.PathName, StringComparison.OrdinalIgnoreCase))
                    .SelectMany(kp => kp.Value)
                    .ToList();
            }

            // An empty list when nothing is picked or there is no active document.
            return new List<string>();
        }

        #endregion


        #region Buttons

        //-------------------------------------------------------------------------------
        //
        private void MakeRequest(DockablePaneRequestId requestId)
        {
            // The id is recorded before raising so the handler finds it when Revit runs the event
            // later, outside this click handler.
            _Handler.Request.Make(requestId);
            _ExEvent.Raise();
        }

        private void ButtonClickLoadFeederSchedule(object sender, RoutedEventArgs e)
        {
            MakeRequest(DockablePaneRequestId.SchematicLoadFeederSchedule);
        }

        private void ButtonClickSelect(object sender, RoutedEventArgs e)
        {
            // Select and Zoom do nothing without a pick, unlike Place, which tells the user.
            if (_SelectedNode != null || _SelectedConnector != null) MakeRequest(DockablePaneRequestId.SchematicSelectElement);
        }

        private void ButtonClickZoom(object sender, RoutedEventArgs e)
        {
            if (_SelectedNode != null || _SelectedConnector != null) MakeRequest(DockablePaneRequestId.SchematicZoomElement);
        }

        private void ButtonClickPlace(object sender, RoutedEventArgs e)
        {
            // Place needs an equipment node; a picked connector is not enough.
            if (_SelectedNode == null)
            {
                MessageBox.Show("Select the equipment to place in the schematic first.", ApplicationData.APPNAME);
                return;
            }
            MakeRequest(DockablePaneRequestId.SchematicPlaceElement);
        }

        //-------------------------------------------------------------------------------
        //
        /// <summary>
        /// Toggles the picked node's manual reconciliation; the change is stored in the model by
        /// the property-changed request.
        /// </summary>
        private void ButtonClickReconcile(object sender, RoutedEventArgs e)
        {
            if (_SelectedNode == null) return;

            // The flag flips in memory at once, but it is only written to the model when the
            // queued request runs and stores the schematic.
            _SelectedNode.IsManuallyReconciled = !_SelectedNode.IsManuallyReconciled;
            MakeRequest(DockablePaneRequestId.SchematicPropertyChanged);
        }

        //-------------------------------------------------------------------------------
        //
        private void ButtonClickSearch(object sender, RoutedEventArgs e)
        {
            if (_Schematic == null || _Schematic.Project == null) return;

            // The modal search lists every equipment node of the project and is owned by the
            // window that holds this pane.
            var dialog = new EquipmentSearchDialog(_Schematic.Project.AllEquipmentNodes);
            dialog.Owner = Window.GetWindow(this);
            dialog.ShowDialog();

            // Closing the search without a choice leaves the current pick unchanged.
            if (dialog.SelectedEquipmentNode != null)
            {
                _SelectedNode = dialog.SelectedEquipmentNode;
                _SelectedConnector = null;
                SchematicDiagram.FindEquipmentNodeInSchematic(dialog.SelectedEquipmentNode);
            }
        }

        #endregion


        #region Request Execution

        //-------------------------------------------------------------------------------
        //
        /// <summary>
        /// Asks for a feeder schedule workbook and imports it with the selected feeder
        /// configuration into the current schematic.
        /// </summary>
        public void RequestLoadFeederSchedule()
        {
            try
            {
                var configuration = WorksApplication.SettingsViewModel.GlobalSettings.SelectedFeederConfiguration;
                // Without a schematic or configuration the status is refreshed, which disables the
                // load button, and no file dialog opens.
                if (_Schematic == null || configuration == null)
                {
                    CheckConfigurationState();
                    return;
                }

                // The dialog is pre-filled with the workbook name the project holds, if any.
                System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog
                {
                    Filter = "Excel Files (*.xlsx)|*.xlsx",
                    FilterIndex = 1,
                    Title = "Select the feeder schedule to load.",
                    FileName = _Schematic.Project?.ExcelFeederScheduleFilename() ?? string.Empty,
                };

                if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    // Only an OK result imports; the redraw then resets the view because the
                    // content is new.
                    _Schematic.ConstructFromExcelDocument(configuration, dlg.FileName);
                    RebuildCurrentDiagram(false);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the dialog or the import is logged and shown to the user.
                LogManager.Logger.Error(ex, "Error in RequestLoadFeederSchedule");
                MessageBox.Show($"There was a problem loading the feeder schedule.\n\n{ex.Message}", ApplicationData.APPNAME);
            }
        }

        //-------------------------------------------------------------------------------
        //
        /// <summary>
        /// Lets the user pick a family type and place it for the picked node. The placed element
        /// is named after the node when the schematic update sees it (InPlacePart / SPlacePartName).
        /// </summary>
        public void RequestPlaceElement(UIApplication uiapp)
        {
            try
            {
                // Needs both a picked node and an active document; otherwise it returns without a
                // message.
                if (_SelectedNode == null || uiapp?.ActiveUIDocument == null) return;

                Document document = uiapp.ActiveUIDocument.Document;
                var dialog = new PartFamilyDialog(document);
                if (dialog.ShowDialog() != true || dialog.PartFamilyDataToPlace == null) return;

                var data = dialog.PartFamilyDataToPlace;
                FamilySymbol symbol = null;
                // Families are matched by name and then their types by SymbolName; the first match
                // is used, and with none the request ends silently.
                foreach (Family family in new FilteredElementCollector(document).OfClass(typeof(Family)))
                {
                    if (family.Name != data.FamilyName) continue;
                    symbol = family.GetFamilySymbolIds().Select(id => document.GetElement(id) as FamilySymbol)
                        .FirstOrDefault(x => x != null && x.Name == data.SymbolName);
                    if (symbol != null) break;
                }
                if (symbol == null) return;

                // The flags are set before placement so the schematic update, on seeing the new
                // equipment, names it after the picked node.
                WorksApplication.SettingsViewModel.RevitDependentSettings.SPlacePartName = _SelectedNode.Name;
                WorksApplication.SettingsViewModel.RevitDependentSettings.InPlacePart = true;

                // All family instances are counted to tell whether anything was placed; for
                // example 120 before and 120 after clears the flags, while 121 leaves them for the
                // update to use.
                int instancesBefore = new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).Count();
                try
                {
                    // Esc throws OperationCanceledException, but the finally block runs first, so
                    // the flags are still cleared when nothing was placed.
                    uiapp.ActiveUIDocument.PromptForFamilyInstancePlacement(symbol);
                }
                finally
                {
                    // With nothing placed the request is cleared, so the next equipment the
                    // schematic update sees keeps its own name.
                    if (new FilteredElementCollector(document).OfClass(typeof(FamilyInstance)).Count() == instancesBefore)
                    {
                        WorksApplication.SettingsViewModel.RevitDependentSettings.InPlacePart = false;
                        WorksApplication.SettingsViewModel.RevitDependentSettings.SPlacePartName = "";
                    }
                }
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException)
            {
                // Esc ends the placement; whatever was placed stays.
            }
            catch (Exception ex)
            {
                // Other failures are only logged; the user sees no message.
                LogManager.Logger.Error(ex, "Error in RequestPlaceElement");
            }
        }

        //-------------------------------------------------------------------------------
        //
        /// <summary>
        /// Stores the schematic after a change made in the pane and redraws it.
        /// </summary>
        public void RequestPropertyChanged()
        {
            try
            {
                // Without a document there is nothing to store into, so the pane is not redrawn
                // either.
                if (_Schematic == null || _Schematic.Document == null) return;

                // Store runs inside one named transaction, so whatever it changes in the document
                // is committed together.
                using (Transaction transaction = new Transaction(_Schematic.Document, ApplicationData.APPNAME + " Schematic Property Changed"))
                {
                    transaction.Start();
                    _Schematic.Store();
                    transaction.Commit();
                }
                // True keeps zoom and position, because the same diagram is only being refreshed.
                RebuildCurrentDiagram(true);
            }
            catch (Exception ex)
            {
                // If Store throws, the transaction is disposed without Commit, so Revit rolls it
                // back, and the diagram is not redrawn.
                LogManager.Logger.Error(ex, "Error in RequestPropertyChanged");
            }
        }

        //-------------------------------------------------------------------------------
        //
        public void RequestSelectElement(UIApplication uiapp)
        {
            try
            {
                // Differs from RequestZoomElement only in the last argument; an empty id list is
                // passed on as is.
                ZoomHelper.SelectElements(uiapp, GetSelectedUniqueIds(uiapp?.ActiveUIDocument?.Document), true, false);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in RequestSelectElement");
            }
        }

        //-------------------------------------------------------------------------------
        //
        public void RequestZoomElement(UIApplication uiapp)
        {
            try
            {
                ZoomHelper.SelectElements(uiapp, GetSelectedUniqueIds(uiapp?.ActiveUIDocument?.Document), true, true);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in RequestZoomElement");
            }
        }

        #endregion
    }
}
