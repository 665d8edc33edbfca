/*
 * Builds the add-in's Revit user interface at startup: a custom ribbon tab with a General panel
 * and a main command panel, two hidden context panels added to Revit's built-in Modify tab, and
 * four dockable panes. Build does all of this in one pass. It creates the bitmaps first, then the
 * push, pulldown and split buttons that name external command classes by type, then the Modify-tab
 * panels, and finally the dockable panes through the four Register methods. The Modify-tab panels
 * are kept in static fields so the static selection handler can later show the conduit panel or
 * the equipment panel, depending on what is selected. Clicks on those panels do not run commands;
 * OnUiElementActivated turns them into flags on the shared RevitDependentSettings object.
 */
using Autodesk.Revit.UI;
using Autodesk.Windows;
using Calrerel.Stratus.Works.Revit;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.UserInterface.Views;
using Calrerel.Stratus.Works.Revit.UserInterface.Views.WirePull;
using Calrerel.Stratus.Works.Revit.Watchers;
using System;
using System.Windows.Controls;
using System.Windows.Media;
using Button = Autodesk.Windows.RibbonButton;
using Environment = System.Environment;
using RibbonPanel = Autodesk.Revit.UI.RibbonPanel;

namespace Calrerel.Stratus.Works.Revit.UserInterface
{
    /// <summary>
    /// Holds the two paths needed to build the ribbon and one shared ContextualHelp object. Each
    /// call to Build creates a tab, panels, dockable panes and an event subscription.
    /// </summary>
    public class StratusWorksRibbon
    {
        /// <summary>
        /// Panel added to the Modify tab that holds the Find in Schematic, Find in Wire Pull, Wire
        /// Selection, Clear Values and Select Connected buttons. It is static because the static
        /// SelectionChangedWatcher_SelectionChanged toggles its visibility. It is assigned only
        /// when Build finds a tab with Id "Modify", so that handler must not run before Build has
        /// done so.
        /// </summary>
        private static Autodesk.Windows.RibbonPanel _conduitPanel;
        /// <summary>
        /// Second Modify-tab panel, shown when electrical equipment is selected; it carries only
        /// the shared Find in Schematic button. It follows the same static lifetime and assignment
        /// rule as _conduitPanel.
        /// </summary>
        private static Autodesk.Windows.RibbonPanel _electricalEquipmentPanel;

        #region Properties
        /// <summary>
        /// Path of the assembly that holds the external command classes. It is passed unchanged to
        /// every PushButtonData so Revit can load the class named by each button's type name.
        /// </summary>
        public string AssemblyPath { get; set; }
        /// <summary>
        /// Prefix joined directly to image file names, with no separator added, and passed to new
        /// Uri without a UriKind. It must therefore end in a path separator and form an absolute
        /// path. For example, "C:\Addin\Images\" plus "Settings.png" gives a valid file URI. A
        /// relative prefix makes the Uri constructor throw, and Build stops before the tab is
        /// created.
        /// </summary>
        public string ImagesPath { get; set; }
        #endregion

        /// <summary>
        /// One Url-type ContextualHelp pointing at ApplicationData.CONTEXTUAL_HELP_URL, attached to
        /// every button made through either AddRibbonButton overload, so F1 on any of them opens
        /// the same address. Pulldown entries added directly in Build do not receive it.
        /// </summary>
        private readonly ContextualHelp help = new ContextualHelp(ContextualHelpType.Url, ApplicationData.CONTEXTUAL_HELP_URL);

        #region Constructor
        /// <summary>
        /// Stores both paths only; nothing is loaded or checked until Build runs.
        /// </summary>
        public StratusWorksRibbon(string assemblyPath, string imagesPath)
        {
            AssemblyPath = assemblyPath;
            ImagesPath = imagesPath;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Expects the UIControlledApplication handed over during startup. Besides its argument, it
        /// reads WorksApplication.SettingsViewModel, ExternalEvent, DockablePaneRequestHandler,
        /// LFTExternalEvent, LFTRequestHandler and SelectionChangedWatcher while it runs, so those
        /// need values before it is called. The order is images, tab, General panel, main panel,
        /// Modify-tab panels, then dockable panes.
        /// </summary>
        public void Build(UIControlledApplication application)
        {
            // All bitmaps are built up front so one ImageSource can be shared by several buttons.
            // For example, imgSchematic serves both the Schematic panel button and the Find in
            // Schematic button. File names must match files under ImagesPath exactly, including
            // the spaces in names such as "AutoNumber 3.png".
            var imgAlignCouplings32 = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagesPath + "align_couplings32.png"));
            var imgAutoNumber = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagesPath + "AutoNumber 3.png"));
            var imgAutoNumberSettings = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagesPath + "AutoNumberSettings 3.png"));
            var imgClearValues = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagesPath + "ClearValues.png"));
            var imgConduitSplit = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagesPath + "ConduitSplitting 3.png"));
            var imgDataManagement = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagesPath + "DataManagement.png"));
            var imgDecoupleRun32 = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagesPath + "decouple_run32.png"));
            var imgPullCalculator = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagesPath + "PullCalculator.png"));
            var imgRecycle = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagesPath + "Recycle.png"));
            var imgSchematic = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagesPath + "Schematic.png"));
            var imgSelectAll = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagesPath + "SelectAll.png"));
            var imgSettings = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagesPath + "Settings.png"));
            var imgShortcuts = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagesPath + "Shortcuts.png"));
            var imgSplitElement32 = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagesPath + "split_element32.png"));
            var imgSplitMultipleToFit32 = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagesPath + "split_multiple32.png"));
            var imgSplitMultiple32 = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagesPath + "split_multiple32.png"));
            var imgSplitMultipleToFitting32 = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagesPath + "split_multiple_to_fitting32.png"));
            var imgSplitRun32 = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagesPath + "split_run32.png"));
            var imgSplitRunMultipleAligned32 = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagesPath + "split_run_multiple_aligned32.png"));
            var imgSplitRunMultiple32 = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagesPath + "split_run_multiple32.png"));
            var imgSplitToFitting32 = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagesPath + "split_to_fitting32.png"));
            var imgWireSelection = new System.Windows.Media.Imaging.BitmapImage(new Uri(ImagesPath + "WireSelection.png"));

            string appName = ApplicationData.APPNAME;
            // The tab must exist before the two CreateRibbonPanel calls, which look it up by the
            // same appName string.
            application.CreateRibbonTab(appName);

            // Panels appear on the tab in creation order, so General sits to the left of the main
            // panel.
            RibbonPanel panelGeneral = application.CreateRibbonPanel(appName, "General");
            // The main panel is titled with the application name, the same text as the tab itself.
            RibbonPanel panelWireWorks = application.CreateRibbonPanel(appName, ApplicationData.APPNAME);

            // General Panel
            PulldownButtonData pulldownButtonData = new PulldownButtonData("btnShortcuts", "Shortcuts");
            // The pulldown is the only item in the General panel and carries the only image there.
            // The entries added below show as text-only items whose captions start with the
            // application name. AddItem returns the base RibbonItem type, hence the cast.
            PulldownButton pullDownButton = panelGeneral.AddItem(pulldownButtonData) as PulldownButton;

            pullDownButton.LargeImage = imgShortcuts;

            // Each PushButtonData takes an internal name, a caption, the assembly path and the
            // full type name of an IExternalCommand class. Revit creates that class from
            // AssemblyPath when the entry is clicked. Internal names need to stay unique within
            // the panel.
            PushButtonData pbdClearWorksData = new PushButtonData("btnCommandClearWorksData",
                                                                  ApplicationData.APPNAME + " Clear Works Data",
                                                                  AssemblyPath,
                                                                  typeof(ExternalCommands.CommandClearWorksData).FullName);
            // Entries are listed in the pulldown in the order they are added, so the sequence of
            // these calls fixes the menu order.
            pullDownButton.AddPushButton(pbdClearWorksData);

            PushButtonData pbdSchematicLoadFeederSchedule = new PushButtonData("btnCommandSchematicLoadFeederSchedule",
                                                                               ApplicationData.APPNAME + " Schematic Load Feeder Schedule",
                                                                               AssemblyPath,
                                                                               typeof(ExternalCommands.CommandSchematicLoadFeederSchedule).FullName);
            pullDownButton.AddPushButton(pbdSchematicLoadFeederSchedule);

            PushButtonData pbdSchematicPlaceElement = new PushButtonData("btnCommandSchematicPlaceElement",
                                                                         ApplicationData.APPNAME + " Schematic Place Element",
                                                                         AssemblyPath,
                                                                         typeof(ExternalCommands.CommandSchematicPlaceElement).FullName);
            pullDownButton.AddPushButton(pbdSchematicPlaceElement);

            PushButtonData pbdSchematicPropertyChanged = new PushButtonData("btnCommandSchematicPropertyChanged",
                                                                            ApplicationData.APPNAME + " Schematic Property Changed",
                                                                            AssemblyPath,
                                                                            typeof(ExternalCommands.CommandSchematicPropertyChanged).FullName);
            pullDownButton.AddPushButton(pbdSchematicPropertyChanged);

            PushButtonData pbdSchematicSelectElement = new PushButtonData("btnCommandSchematicSelectElement",
                                                                          ApplicationData.APPNAME + " Schematic Select Element",
                                                                          AssemblyPath,
                                                                          typeof(ExternalCommands.CommandSchematicSelectElement).FullName);
            pullDownButton.AddPushButton(pbdSchematicSelectElement);

            PushButtonData pbdSchematicZoomElement = new PushButtonData("btnCommandSchematicZoomElement",
                                                                        ApplicationData.APPNAME + " Schematic Zoom Element",
                                                                        AssemblyPath,
                                                                        typeof(ExternalCommands.CommandSchematicZoomElement).FullName);
            pullDownButton.AddPushButton(pbdSchematicZoomElement);

            PushButtonData pbdPullCalculatorExecute = new PushButtonData("btnCommandPullCalculatorExecute",
                                                                         ApplicationData.APPNAME + " Pull Calculator Execute",
                                                                         AssemblyPath,
                                                                         typeof(ExternalCommands.CommandPullCalculatorExecute).FullName);
            pullDownButton.AddPushButton(pbdPullCalculatorExecute);

            PushButtonData pbdPullCalculatorSelectRun = new PushButtonData("btnCommandPullCalculatorSelectRun",
                                                                           ApplicationData.APPNAME + " Pull Calculator Select Run",
                                                                           AssemblyPath,
                                                                           typeof(ExternalCommands.CommandPullCalculatorSelectRun).FullName);
            pullDownButton.AddPushButton(pbdPullCalculatorSelectRun);

            PushButtonData pbdCommandZoomRun = new PushButtonData("btnCommandPullCalculatorZoomRun",
                                                                  ApplicationData.APPNAME + " Pull Calculator Zoom Run",
                                                                  AssemblyPath,
                                                                  typeof(ExternalCommands.CommandPullCalculatorZoomRun).FullName);
            pullDownButton.AddPushButton(pbdCommandZoomRun);

            PushButtonData pbdCommandExportConduitLengths = new PushButtonData("btnCommandSchematicExportConduitLengths",
                                                                               ApplicationData.APPNAME + " Schematic Export Conduit Run Lengths",
                                                                               AssemblyPath,
                                                                               typeof(ExternalCommands.CommandSchematicExportConduitLengths).FullName);
            pullDownButton.AddPushButton(pbdCommandExportConduitLengths);

            PushButtonData pbdCommandExportPanelSchedules = new PushButtonData("btnCommandExportPanelSchedules",
                                                                               ApplicationData.APPNAME + " Export Panel Schedules",
                                                                               AssemblyPath,
                                                                               typeof(ExternalCommands.CommandExportPanelSchedules).FullName);
            pullDownButton.AddPushButton(pbdCommandExportPanelSchedules);

            PushButtonData pbdCommandClearParameterValues = new PushButtonData("btnCommandClearParameterValues",
                                                                               ApplicationData.APPNAME + " Clear Parameter Values",
                                                                               AssemblyPath,
                                                                               typeof(ExternalCommands.CommandClearParameterValues).FullName);
            pullDownButton.AddPushButton(pbdCommandClearParameterValues);

            PushButtonData pbdCommandSelectConnected = new PushButtonData("btnCommandSelectConnected",
                                                                           ApplicationData.APPNAME + " Select Connected",
                                                                           AssemblyPath,
                                                                           typeof(ExternalCommands.CommandSelectConnected).FullName);
            pullDownButton.AddPushButton(pbdCommandSelectConnected);

            PushButtonData pbdCommandPlaceVerticalConduit = new PushButtonData("btnCommandPlaceVerticalConduit",
                                                                               ApplicationData.APPNAME + " Draw Vertical Conduit",
                                                                               AssemblyPath,
                                                                               typeof(ExternalCommands.CommandPlaceVerticalConduit).FullName);
            pullDownButton.AddPushButton(pbdCommandPlaceVerticalConduit);

            PushButtonData pbdCommandDrawKicks = new PushButtonData("btnCommandDrawKicks",
                                                                    ApplicationData.APPNAME + " Draw Kicks",
                                                                    AssemblyPath,
                                                                    typeof(ExternalCommands.CommandDrawKicks).FullName);
            pullDownButton.AddPushButton(pbdCommandDrawKicks);

            PushButtonData pbdCommandDrawOffsets = new PushButtonData("btnCommandDrawOffsets",
                                                                      ApplicationData.APPNAME + " Draw Offsets",
                                                                      AssemblyPath,
                                                                      typeof(ExternalCommands.CommandDrawOffsets).FullName);
            pullDownButton.AddPushButton(pbdCommandDrawOffsets);

            PushButtonData pbdCommandConnectOffset = new PushButtonData("btnCommandConnectOffset",
                                                                        ApplicationData.APPNAME + " Connect Offset",
                                                                        AssemblyPath,
                                                                        typeof(ExternalCommands.CommandConnectOffset).FullName);
            pullDownButton.AddPushButton(pbdCommandConnectOffset);

            PushButtonData pbdCommandIdentifyOffsets = new PushButtonData("btnCommandIdentifyOffsets",
                                                                          ApplicationData.APPNAME + " Identify Offsets",
                                                                          AssemblyPath,
                                                                          typeof(ExternalCommands.CommandIdentifyOffsets).FullName);
            pullDownButton.AddPushButton(pbdCommandIdentifyOffsets);

            PushButtonData pbdCommandSpaceParallelConduits = new PushButtonData("btnCommandSpaceParallelConduits",
                                                                          ApplicationData.APPNAME + " Space parallel conduits",
                                                                          AssemblyPath,
                                                                          typeof(ExternalCommands.CommandSpaceParallelConduits).FullName);
            pullDownButton.AddPushButton(pbdCommandSpaceParallelConduits);

            PushButtonData pbdCommandClearProfileData = new PushButtonData("CommandClearProfileData",
                                                                  ApplicationData.APPNAME + " Delete Profile Data",
                                                                  AssemblyPath,
                                                                  typeof(ExternalCommands.CommandClearProfileData).FullName);
            pullDownButton.AddPushButton(pbdCommandClearProfileData);

            // Panel Buttons
            AddRibbonButton("CommandSetup",
                            "Settings",
                            AssemblyPath,
                            typeof(ExternalCommands.CommandSetup).FullName,
                            "Launches the " + ApplicationData.APPNAME + " Setup Command",
                            imgSettings,
                            ref panelWireWorks);

            // Passing panelWireWorks by ref selects the overload that adds a top-level push button
            // to the panel. The order of calls fixes the left-to-right order on the panel.
            // Captions use "\n" or Environment.NewLine to break the large-button label onto two
            // lines.
            AddRibbonButton("CommandConduitRunCleanup",
                            "Conduit Run\nCleanup",
                            AssemblyPath,
                            typeof(ExternalCommands.CommandConduitRunCleanup).FullName,
                            "Launches the " + ApplicationData.APPNAME + " Conduit Run Cleanup Command",
                            imgRecycle,
                            ref panelWireWorks);

            AddRibbonButton("CommandElectricalSchematic",
                            "Schematic",
                            AssemblyPath,
                            typeof(ExternalCommands.CommandElectricalSchematic).FullName,
                            "Launches the " + ApplicationData.APPNAME + " Schematic Command",
                            imgSchematic,
                            ref panelWireWorks);

            AddRibbonButton("CommandPullCalculator",
                            "Wire Pull\nCalculator",
                            AssemblyPath,
                            typeof(ExternalCommands.CommandPullCalculator).FullName,
                            "Launches the " + ApplicationData.APPNAME + " Wire Pull Calculator Command",
                            imgPullCalculator,
                            ref panelWireWorks);

            // These two buttons share the same tooltip text but run different command classes with
            // different images.
            AddRibbonButton("CommandShowDockableWindow",
                            "Data\nManager",
                            AssemblyPath,
                            typeof(ExternalCommands.CommandShowDockableWindow).FullName,
                            "Show the Conduit Studio Window.",
                            imgDataManagement,
                            ref panelWireWorks);

            AddRibbonButton("CommandShowDockableWindowConduitSplitTab",
                            "Conduit\nSplit",
                            AssemblyPath,
                            typeof(ExternalCommands.CommandShowDockableWindowConduitSplitTab).FullName,
                            "Show the Conduit Studio Window.",
                            imgConduitSplit,
                            ref panelWireWorks);

            // The separator splits the panel into groups: setup and window buttons, then coupling
            // and split tools, then numbering.
            panelWireWorks.AddSeparator();

            AddRibbonButton("CommandAlignCouplings",
                            "Align" + Environment.NewLine + "Couplings",
                            AssemblyPath,
                            typeof(ExternalCommands.CommandAlignCouplings).FullName,
                            "Align parallel coupling",
                            imgAlignCouplings32,
                            ref panelWireWorks);

            AddRibbonButton("CommandDecoupleRun",
                            "Decouple" + Environment.NewLine + "Run",
                            AssemblyPath,
                            typeof(ExternalCommands.CommandDecoupleRun).FullName,
                            "Remove couplings retaining conduit connectivity",
                            imgDecoupleRun32,
                            ref panelWireWorks);

            // A split button groups several commands behind one control. AddItem returns
            // RibbonItem, so it is cast to SplitButton and then filled through the SplitButton
            // overload of AddRibbonButton. Items are listed in the order added, so Single Split
            // comes first.
            SplitButtonData splitBtnSingleSplit = new SplitButtonData("Single Split Controls", "Single Split");
            SplitButton sBtnSingleSplit = panelWireWorks.AddItem(splitBtnSingleSplit) as SplitButton;

            AddRibbonButton("CommandSingleSplit",
                            "Single Split",
                            AssemblyPath,
                            typeof(ExternalCommands.CommandSingleSplit).FullName,
                            "Split conduit systems.",
                            imgSplitElement32,
                            ref sBtnSingleSplit);

            AddRibbonButton("CommandSplitRun",
                            "Split Run",
                            AssemblyPath,
                            typeof(ExternalCommands.CommandSplitRun).FullName,
                            "Split entire conduit systems.",
                            imgSplitRun32,
                            ref sBtnSingleSplit);

            AddRibbonButton("CommandSplitToFitting",
                            "Split To" + Environment.NewLine + "Fitting",
                            AssemblyPath,
                            typeof(ExternalCommands.CommandSplitToFitting).FullName,
                            "Split conduit straights.",
                            imgSplitToFitting32,
                            ref sBtnSingleSplit);

            // Second split button, holding the six multi-conduit split commands, built the same
            // way as the single-split one.
            SplitButtonData splitBtnMultiSplit = new SplitButtonData("Multi Split Controls", "Multi Split");
            SplitButton sBtnMultiSplit = panelWireWorks.AddItem(splitBtnMultiSplit) as SplitButton;

            AddRibbonButton("CommandSplitMultiple",
                            "Multi Split",
                            AssemblyPath,
                            typeof(ExternalCommands.CommandSplitMultiple).FullName,
                            "Split Multiple Conduits in a single command",
                            imgSplitMultiple32,
                            ref sBtnMultiSplit);

            AddRibbonButton("CommandSplitMultipleAligned",
                            "Multi Split" + Environment.NewLine + "Aligned",
                            AssemblyPath,
                            typeof(ExternalCommands.CommandSplitMultipleAligned).FullName,
                            "Split Multiple Conduits and align couplings",
                            imgSplitMultipleToFit32,
                            ref sBtnMultiSplit);

            AddRibbonButton("CommandSplitMultipleToFitting",
                            "Multi Split" + Environment.NewLine + "To Fitting",
                            AssemblyPath,
                            typeof(ExternalCommands.CommandSplitMultipleToFitting).FullName,
                            "Split Multiple Conduit Systems up to the first fitting",
                            imgSplitMultipleToFitting32,
                            ref sBtnMultiSplit);

            AddRibbonButton("CommandSplitMultipleToFittingAligned",
                            "Multi Split" + Environment.NewLine + "To Fitting Aligned",
                            AssemblyPath,
                            typeof(ExternalCommands.CommandSplitMultipleToFittingAligned).FullName,
                            "Split Multiple Conduit Systems up to the first fitting with aligned couplings",
                            imgSplitRunMultipleAligned32,
                            ref sBtnMultiSplit);

            AddRibbonButton("CommandSplitRunMultiple",
                            "Multi Split" + Environment.NewLine + "Run",
                            AssemblyPath,
                            typeof(ExternalCommands.CommandSplitRunMultiple).FullName,
                            "Split Multiple Conduit Systems in one command",
                            imgSplitRunMultiple32,
                            ref sBtnMultiSplit);

            AddRibbonButton("CommandSplitRunMultipleAligned",
                            "Multi Split" + Environment.NewLine + "Run Aligned",
                            AssemblyPath,
                            typeof(ExternalCommands.CommandSplitRunMultipleAligned).FullName,
                            "Split Multiple Conduit Systems and align couplings",
                            imgSplitMultipleToFit32,
                            ref sBtnMultiSplit);

            // The second separator sets the two auto-numbering buttons apart from the split tools.
            panelWireWorks.AddSeparator();

            AddRibbonButton("CommandAutoNumber",
                            "Auto" + Environment.NewLine + "Number",
                            AssemblyPath,
                            typeof(ExternalCommands.CommandAutoNumber).FullName,
                            "Apply intelligent parameter values to conduit segments.",
                            imgAutoNumber,
                            ref panelWireWorks);

            // Both Auto Number buttons carry the same tooltip text; only the command class and the
            // image differ.
            AddRibbonButton("CommandAutoNumberSettingsDialog",
                            "Auto #" + Environment.NewLine + "Settings",
                            AssemblyPath,
                            typeof(ExternalCommands.CommandAutoNumberSettingsDialog).FullName,
                            "Apply intelligent parameter values to conduit segments.",
                            imgAutoNumberSettings,
                            ref panelWireWorks);

            // Selection Tab Creation
            foreach (RibbonTab tab in ComponentManager.Ribbon.Tabs)
            {
                // Tabs are matched by Id, so only Revit's built-in Modify tab is used. If no tab
                // matches, this whole block is skipped: the static panels stay null and no
                // UIElementActivated handler is attached.
                if (tab.Id != "Modify") continue;

                // Both panels start hidden. Only SelectionChangedWatcher_SelectionChanged makes
                // them visible, based on the current selection.
                _conduitPanel= new Autodesk.Windows.RibbonPanel { IsVisible = false };
                _electricalEquipmentPanel = new Autodesk.Windows.RibbonPanel { IsVisible = false };
                // Each AdWindows panel needs a RibbonPanelSource that holds its title and items.
                // Both sources use the application name as Name, Id and Title, so the two panels
                // look alike and differ only in the buttons they hold.
                var conduitPanelSource = new RibbonPanelSource {
                                                                   Name = ApplicationData.APPNAME,
                                                                   Id = ApplicationData.APPNAME,
                                                                   Title = ApplicationData.APPNAME
                                                               };
                _conduitPanel.Source = conduitPanelSource;
                var electricalEquipmentPanelSource = new RibbonPanelSource {
                                                                               Name = ApplicationData.APPNAME,
                                                                               Id = ApplicationData.APPNAME,
                                                                               Title = ApplicationData.APPNAME
                                                                           };
                _electricalEquipmentPanel.Source = electricalEquipmentPanelSource;

                #region Schematic Selection
                // These AdWindows buttons are not bound to an external command here. Their Id is
                // what OnUiElementActivated matches when the button is clicked, so the Id string
                // must stay identical in both places. Large size with vertical orientation places
                // the image above the two-line Text.
                Button btnSchematicSelection = new Button
                {
                    Name = "ID_GTP_SCHEMATICSELECTION",
                    Id = "ID_GTP_SCHEMATICSELECTION",
                    AllowInStatusBar = true,
                    AllowInToolBar = true,
                    GroupLocation = Autodesk.Private.Windows.RibbonItemGroupLocation.None,
                    IsEnabled = true,
                    IsToolTipEnabled = true,
                    IsVisible = true,
                    LargeImage = imgSchematic,
                    Image = imgSchematic,
                    ShowImage = true,
                    ShowText = true,
                    ShowToolTipOnDisabled = true,
                    Text = "Find in\nSchematic",
                    ToolTip = "Launches the " + ApplicationData.APPNAME + " Find in Schematic Command",
                    MinHeight = 0,
                    MinWidth = 0,
                    Size = RibbonItemSize.Large,
                    ResizeStyle = RibbonItemResizeStyles.ResizeWidth,
                    IsCheckable = true,
                    Orientation = Orientation.Vertical,
                    KeyTip = "Launches the " + ApplicationData.APPNAME + " Find in Schematic Command",
                };
                // The same button object goes into both panel sources, so Find in Schematic
                // appears whether conduit or electrical equipment is selected. It is the only item
                // in the equipment panel.
                _conduitPanel.Source.Items.Add(btnSchematicSelection);
                _electricalEquipmentPanel.Source.Items.Add(btnSchematicSelection);
                #endregion

                #region Wire Pull Selection
                // Same pattern as the schematic button. The Id "ID_GTP_WIREPULLSELECTION" links it
                // to ModifyPanelWirePullSelectionClicked, and only the conduit panel holds it.
                Button btnWirePullSelection = new Button
                {
                    Name = "ID_GTP_WIREPULLSELECTION",
                    Id = "ID_GTP_WIREPULLSELECTION",
                    AllowInStatusBar = true,
                    AllowInToolBar = true,
                    GroupLocation = Autodesk.Private.Windows.RibbonItemGroupLocation.None,
                    IsEnabled = true,
                    IsToolTipEnabled = true,
                    IsVisible = true,
                    LargeImage = imgPullCalculator,
                    Image = imgPullCalculator,
                    ShowImage = true,
                    ShowText = true,
                    ShowToolTipOnDisabled = true,
                    Text = "Find in\nWire Pull",
                    ToolTip = "Launches the " + ApplicationData.APPNAME + " Find in Wire Pull Command",
                    MinHeight = 0,
                    MinWidth = 0,
                    Size = RibbonItemSize.Large,
                    ResizeStyle = RibbonItemResizeStyles.ResizeWidth,
                    IsCheckable = true,
                    Orientation = Orientation.Vertical,
                    KeyTip = "Launches the " + ApplicationData.APPNAME + " Find in Wire Pull Command",
                };
                _conduitPanel.Source.Items.Add(btnWirePullSelection);
                #endregion

                #region Wire Selection
                // The Id "ID_GTP_WIRESELECTION" links this button to
                // ModifyPanelWireSelectionClicked; it is placed in the conduit panel only.
                Button btnWireSelection = new Button
                {
                    Name = "ID_GTP_WIRESELECTION",
                    Id = "ID_GTP_WIRESELECTION",
                    AllowInStatusBar = true,
                    AllowInToolBar = true,
                    GroupLocation = Autodesk.Private.Windows.RibbonItemGroupLocation.None,
                    IsEnabled = true,
                    IsToolTipEnabled = true,
                    IsVisible = true,
                    LargeImage = imgWireSelection,
                    Image = imgWireSelection,
                    ShowImage = true,
                    ShowText = true,
                    ShowToolTipOnDisabled = true,
                    Text = "Wire\nSelection",
                    ToolTip = "Launches the " + ApplicationData.APPNAME + " Conduit Wire Selection Command",
                    MinHeight = 0,
                    MinWidth = 0,
                    Size = RibbonItemSize.Large,
                    ResizeStyle = RibbonItemResizeStyles.ResizeWidth,
                    IsCheckable = true,
                    Orientation = Orientation.Vertical,
                    KeyTip = "Launches the " + ApplicationData.APPNAME + " Conduit Wire Selection Command",
                };
                _conduitPanel.Source.Items.Add(btnWireSelection);
                #endregion

                #region Clear Values
                // The Id "ID_GTP_CLEARVALUES" links this button to ModifyPanelClearValuesClicked;
                // it is placed in the conduit panel only.
                Button btnClearValues = new Button
                {
                    Name = "ID_GTP_CLEARVALUES",
                    Id = "ID_GTP_CLEARVALUES",
                    AllowInStatusBar = true,
                    AllowInToolBar = true,
                    GroupLocation = Autodesk.Private.Windows.RibbonItemGroupLocation.None,
                    IsEnabled = true,
                    IsToolTipEnabled = true,
                    IsVisible = true,
                    LargeImage = imgClearValues,
                    Image = imgClearValues,
                    ShowImage = true,
                    ShowText = true,
                    ShowToolTipOnDisabled = true,
                    Text = "Clear\nValues",
                    ToolTip = "Launches the " + ApplicationData.APPNAME + " Clear Parameter Values Command",
                    MinHeight = 0,
                    MinWidth = 0,
                    Size = RibbonItemSize.Large,
                    ResizeStyle = RibbonItemResizeStyles.ResizeWidth,
                    IsCheckable = true,
                    Orientation = Orientation.Vertical,
                    KeyTip = "Launches the " + ApplicationData.APPNAME + " Clear Parameter Values Command",
                };
                _conduitPanel.Source.Items.Add(btnClearValues);
                #endregion

                #region Select Connected
                // The Id "ID_GTP_SELECTCONNECTED" links this button to
                // ModifyPanelSelectConnectedClicked; it is placed in the conduit panel only.
                Button btnSelectConnected = new Button
                {
                    Name = "ID_GTP_SELECTCONNECTED",
                    Id = "ID_GTP_SELECTCONNECTED",
                    AllowInStatusBar = true,
                    AllowInToolBar = true,
                    GroupLocation = Autodesk.Private.Windows.RibbonItemGroupLocation.None,
                    IsEnabled = true,
                    IsToolTipEnabled = true,
                    IsVisible = true,
                    LargeImage = imgSelectAll,
                    Image = imgSelectAll,
                    ShowImage = true,
                    ShowText = true,
                    ShowToolTipOnDisabled = true,
                    Text = "Select\nConnected",
                    ToolTip = "Launches the " + ApplicationData.APPNAME + " Select Connected System Command",
                    MinHeight = 0,
                    MinWidth = 0,
                    Size = RibbonItemSize.Large,
                    ResizeStyle = RibbonItemResizeStyles.ResizeWidth,
                    IsCheckable = true,
                    Orientation = Orientation.Vertical,
                    KeyTip = "Launches the " + ApplicationData.APPNAME + " Select Connected System Command",
                };
                _conduitPanel.Source.Items.Add(btnSelectConnected);
                #endregion

                // Both panels are added inside the single matching iteration, so they end up on
                // exactly one tab, after the panels already present there.
                tab.Panels.Add(_conduitPanel);
                tab.Panels.Add(_electricalEquipmentPanel);

                // ComponentManager.UIElementActivated is a static event, so the handler receives
                // activations of every AdWindows ribbon item, not just these buttons, and filters
                // them by Id. The flag records that this subscription has been made.
                ComponentManager.UIElementActivated += OnUiElementActivated;
                WorksApplication.SettingsViewModel.RevitDependentSettings.UIElementActivatedAdded = true;

                // The loop stops after the first tab with Id "Modify", so the panels and the
                // handler are added only once.
                break;
            }

            // The four panes are registered in this order whether or not the Modify tab was found.
            // The Data Manager pane and the ConduitSplit pane come last.
            RegisterDockableElectricalSchematicPanel(application);
            RegisterDockablePullCalculatorPanel(application);
            RegisterDockableRevitToolsPanel(application);
            RegisterConduitStudioWindow(application);
        }

        /// <summary>
        /// Panel overload: builds the PushButtonData and adds it to the given Revit RibbonPanel. If
        /// the result is a PushButton, it then sets the tooltip, the large image and the shared
        /// contextual help.
        /// </summary>
        private void AddRibbonButton(string name,
                                     string text,
                                     string assemblyName,
                                     string className,
                                     string toolTip,
                                     ImageSource largeImage,
                                     ref RibbonPanel wireWorksPanel)
        {
            PushButtonData pbdData = new PushButtonData(name, text, assemblyName, className);

            PushButton button = wireWorksPanel.AddItem(pbdData) as PushButton;

            // If AddItem returns something other than a PushButton, the cast gives null. The
            // button then stays on the panel without a tooltip, image or help, and no exception is
            // thrown.
            if (button == null) return;

            button.ToolTip = toolTip;
            // Only LargeImage is set here; the small Image stays unset for panel buttons.
            button.LargeImage = largeImage;

            button.SetContextualHelp(help);
        }

        /// <summary>
        /// Split-button overload: same steps, but the push button is added inside the given split
        /// button. Both Image and LargeImage get the same source, for example imgSplitRun32 for
        /// Split Run.
        /// </summary>
        private void AddRibbonButton(string name,
                                     string text,
                                     string assemblyName,
                                     string className,
                                     string toolTip,
                                     ImageSource largeImage,
                                     ref SplitButton splitButton)
        {
            PushButtonData pbdData = new PushButtonData(name, text, assemblyName, className);
            PushButton button = splitButton.AddPushButton(pbdData);

            // Same guard as the panel overload: a null result leaves the entry without a tooltip,
            // image or help.
            if (button == null) return;

            button.ToolTip = toolTip;
            button.LargeImage = button.Image = largeImage;

            button.SetContextualHelp(help);
        }

        /// <summary>
        /// Creates the Data Manager dock window with the LFTExternalEvent and LFTRequestHandler
        /// pair and registers it under a fixed Guid with the title "&lt;APPNAME&gt; | Data
        /// Manager". It then stores the UIControlledApplication if none is stored yet. Finally, it
        /// has a ConduitSplit view, built on the same event and handler, register itself as a
        /// dockable pane.
        /// </summary>
        private void RegisterConduitStudioWindow(UIControlledApplication application)
        {
            WorksApplication.DockableWindow = new frmLFTDock(WorksApplication.LFTExternalEvent,
                                                             WorksApplication.LFTRequestHandler);

            // The Guid is fixed in code so the pane keeps the same identity every time the add-in
            // loads. Any code that looks this pane up must use the same value.
            var paneId = new DockablePaneId(new Guid("{CE523F31-0A43-4F33-8526-EE86DFAEE7B4}"));

            application.RegisterDockablePane(paneId,
                                             ApplicationData.APPNAME + " | Data Manager",
                                             WorksApplication.DockableWindow);

            // WorksApplication.UIControlledApplication is filled only when it is still null; an
            // application object stored earlier is kept.
            if (WorksApplication.UIControlledApplication == null)
            {
                WorksApplication.UIControlledApplication = application;
            }

            ConduitSplit conduitSplit = new ConduitSplit(WorksApplication.LFTExternalEvent,
                                                         WorksApplication.LFTRequestHandler);

            // The ConduitSplit instance is not stored here; its registration is handled by its own
            // RegisterAsDockablePane method.
            conduitSplit.RegisterAsDockablePane();
        }

        /// <summary>
        /// Creates the wire pull calculator dialog with the shared ExternalEvent and
        /// DockablePaneRequestHandler and stores it on WorksApplication. It then registers the
        /// dialog under the Guid that its class exposes.
        /// </summary>
        private void RegisterDockablePullCalculatorPanel(UIControlledApplication application)
        {
            WorksApplication.DockablePullCalculator = new PullCalculatorDialog(WorksApplication.ExternalEvent,
                                                                               WorksApplication.DockablePaneRequestHandler);

            // Taking the Guid from the dialog class keeps this registration and any later lookup
            // of the pane in agreement.
            var paneId = new DockablePaneId(PullCalculatorDialog.DockablePullCalculatorDialogGuid);

            application.RegisterDockablePane(paneId,
                                             ApplicationData.APPNAME + " Wire Pull Calculator",
                                             WorksApplication.DockablePullCalculator);
        }

        /// <summary>
        /// Creates the schematic dialog, which takes no event or handler, and stores it on
        /// WorksApplication.DockableElectricalSchematic. It then registers the dialog under
        /// ElectricalSchematicDialog.DockableElectricalSchematicDialogGuid.
        /// </summary>
        private void RegisterDockableElectricalSchematicPanel(UIControlledApplication application)
        {
            WorksApplication.DockableElectricalSchematic = new ElectricalSchematicDialog();

            var paneId = new DockablePaneId(ElectricalSchematicDialog.DockableElectricalSchematicDialogGuid);

            // Register the panel
            application.RegisterDockablePane(paneId,
                                             ApplicationData.APPNAME + " Schematic",
                                             WorksApplication.DockableElectricalSchematic);
        }

        /// <summary>
        /// Public and static, unlike the other three register methods, so it can be called without
        /// an instance; it uses no instance state. It passes the shared ExternalEvent,
        /// DockablePaneRequestHandler and SelectionChangedWatcher to the Revit Tools dialog, so
        /// those must already be set on WorksApplication.
        /// </summary>
        public static void RegisterDockableRevitToolsPanel(UIControlledApplication application)
        {
            WorksApplication.DockableRevitTools = new RevitToolsDialog(WorksApplication.ExternalEvent,
                                                                       WorksApplication.DockablePaneRequestHandler,
                                                                       WorksApplication.SelectionChangedWatcher);

            var paneId = new DockablePaneId(RevitToolsDialog.DockableRevitToolsDialogGuid);

            application.RegisterDockablePane(paneId,
                                             ApplicationData.APPNAME + " Revit Tools",
                                             WorksApplication.DockableRevitTools);
        }

        /// <summary>
        /// Receives activations of any AdWindows ribbon item. A null Item is ignored, and unknown
        /// Ids fall through every branch with no effect. A matching Id only sets its Clicked flag
        /// to true; this method never resets a flag and runs no command itself.
        /// </summary>
        private void OnUiElementActivated(object sender, UIElementActivatedEventArgs e)
        {
            if (e.Item == null) return;

            if (e.Item.Id == "ID_GTP_SCHEMATICSELECTION")
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.ModifyPanelSchematicSelectionClicked = true;
            }
            else if (e.Item.Id == "ID_GTP_WIREPULLSELECTION")
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.ModifyPanelWirePullSelectionClicked = true;
            }
            else if (e.Item.Id == "ID_GTP_WIRESELECTION")
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.ModifyPanelWireSelectionClicked = true;
            }
            else if (e.Item.Id == "ID_GTP_CLEARVALUES")
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.ModifyPanelClearValuesClicked = true;
            }
            else if (e.Item.Id == "ID_GTP_SELECTCONNECTED")
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.ModifyPanelSelectConnectedClicked = true;
            } else if (e.Item.Id == "ID_GTP_PANELSCHEDULESELECTION")
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.ModifyPanelScheduleSelectionClicked = true;
            }
        }

        /// <summary>
        /// Static handler with the EventHandler signature, meant for a SelectionChangedWatcher:
        /// sender is cast to that type and its Selection is scanned. At most one of the two flags
        /// can become true, because each match ends the loop, so at most one Modify-tab panel is
        /// shown.
        /// </summary>
        public static void SelectionChangedWatcher_SelectionChanged(object sender, EventArgs e)
        {
            SelectionChangedWatcher watcher = sender as SelectionChangedWatcher;
            var isConduit = false;
            var isEquipment = false;

            // Elements are checked in selection order, and the first conduit-type or equipment
            // element decides. A selection of [electrical equipment, conduit] sets isEquipment and
            // stops, so only the equipment panel shows, while [conduit, electrical equipment]
            // shows only the conduit panel. An empty selection, or one with only other categories,
            // hides both.
            foreach (Autodesk.Revit.DB.Element el in watcher.Selection)
            {
                // Elements without a category are skipped before any test, including the Conduit
                // type check.
                if (el.Category == null)
                {
                    continue;
                }

                // Conduit or Conduit Fitting
                if (el is Autodesk.Revit.DB.Electrical.Conduit ||
                    el.Category.Id.IntegerValue == (int)Autodesk.Revit.DB.BuiltInCategory.OST_ConduitFitting)
                {
                    // Conduit straights are recognised by type and fittings by their category Id,
                    // because fittings are family instances rather than a separate class.
                    isConduit = true;

                    break;
                }
                // Electrical Equipment
                if (el.Category.Id.IntegerValue == (int)Autodesk.Revit.DB.BuiltInCategory.OST_ElectricalEquipment)
                {
                    isEquipment = true;

                    break;
                }
            }

            // Both visibilities are assigned on every call, so the previous state is always
            // replaced. Both fields must already have been set by Build finding the Modify tab.
            _conduitPanel.IsVisible = isConduit;
            _electricalEquipmentPanel.IsVisible = isEquipment;
        }
        #endregion
    }
}
