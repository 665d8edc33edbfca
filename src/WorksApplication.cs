/*
 * Startup and shutdown entry point for a Revit add-in. On startup it first validates the local
 * configuration files and gives up if they are missing. It then creates the external events and
 * their handlers, a selection watcher wired to the ribbon, the settings view model and the ribbon
 * itself. Finally it registers the Revit event handlers and runs a license check. The created
 * objects are kept in public static properties, so they form process-wide shared state.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.EventHandlers;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Logging;
using Calrerel.Stratus.Works.Revit.UserInterface;
using Calrerel.Stratus.Works.Revit.UserInterface.ViewModels;
using Calrerel.Stratus.Works.Revit.UserInterface.Views;
using Calrerel.Stratus.Works.Revit.UserInterface.Views.WirePull;
using Calrerel.Stratus.Works.Revit.Watchers;
using Syncfusion.Licensing;
using System;
using System.Reflection;
using System.Windows;

namespace Calrerel.Stratus.Works.Revit
{
    /// <summary>
    /// These attributes request manual transactions and manual regeneration, and ask that no
    /// command data be journaled.
    /// </summary>
    [TransactionAttribute(TransactionMode.Manual)]
    [RegenerationAttribute(RegenerationOption.Manual)]
    [JournalingAttribute(JournalingMode.NoCommandData)]
    public class WorksApplication : IExternalApplication
    {
        public static LicenseManager LicenseManager { get; set; }

        public static ConduitSplit ConduitSplitPage { get; set; }

        public static Models.SchematicControl SchematicControl { get; set; }

        public static ElectricalSchematicDialog DockableElectricalSchematic { get; set; }

        public static PullCalculatorDialog DockablePullCalculator { get; set; }


        /// <summary>
        /// OnStartup replaces this initial instance before calling Register, so only the later
        /// instance is registered here.
        /// </summary>
        public static RevitEventHandlers RevitEventHandlers { get; set; } = new RevitEventHandlers();

        public static string ImagesPath { get; set; }

        /// <summary>
        /// Gets or sets the settings view model.
        /// </summary>
        /// <value>
        /// The settings view model.
        /// </value>
        public static SettingsViewModel SettingsViewModel { get; set; }

        /// <summary>
        /// Null until OnStartup stores the application that Revit passes in.
        /// </summary>
        public static Autodesk.Revit.UI.UIControlledApplication UIControlledApplication { get; internal set; } = null;

        public static Autodesk.Revit.DB.Document ActiveRevitDocument { get; set; } = null;

        public static ParameterUpdater ParameterUpdater { get; set; }

        public static frmLFTDock DockableWindow { get; internal set; }
        public static bool SettingsNeedSaved { get; set; }
        public static ExternalEvent LFTExternalEvent { get; set; }
        public static RequestHandler LFTRequestHandler { get; set; }
        public static SelectionChangedWatcher SelectionChangedWatcher { get; set; }
        public static ExternalEvent ExternalEvent { get; set; }
        public static DockablePaneRequestHandler DockablePaneRequestHandler { get; set; }
        public static RevitToolsDialog DockableRevitTools { get; set; }

        /// <summary>
        /// Only writes a log entry and reports success.
        /// </summary>
        public Result OnShutdown(Autodesk.Revit.UI.UIControlledApplication application)
        {
            // Log Event
            LogManager.Logger.Info("Shutting down Stratus Works Application.");

            return Result.Succeeded;
        }

        public Result OnStartup(Autodesk.Revit.UI.UIControlledApplication application)
        {
            // Validation runs before anything else. If either check throws, the error is logged
            // and shown, and Failed is returned, so no events, watcher, ribbon or license manager
            // get created.
            try
            {
                LocalFileValidator.ValidateLocalSettingsFileLocation();
                LocalFileValidator.ValidateDefaultWireDatabase();
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, ex.Message);
                MessageBox.Show("Application cannot load due it is missing configuration files.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return Result.Failed;
            }
            LogManager.Logger.Info("Starting Stratus Works Application.");

            // Register syncfusion license.
            SyncfusionLicenseProvider.RegisterLicense("YOUR-SYNCFUSION-LICENSE-KEY");

            // Verify assembly has required evidence for IsolatedStorageFile
            IsolatedStorageHelper isolatedStorage = new IsolatedStorageHelper();
            isolatedStorage.VerifySecurityEvidenceForIsolatedStorage(this.GetType().Assembly);

            // Must be assigned before RevitEventHandlers.Register, which receives this static
            // property.
            UIControlledApplication = application;

            #region Docking window
            string path = Assembly.GetExecutingAssembly().Location;
            ImagesPath = $"pack://application:,,,/{GetType().Assembly.GetName().Name};component/Images/";

            // Set event for docking window
            LFTRequestHandler = new RequestHandler();
            // ExternalEvent.Create is called here in OnStartup, inside Revit's API context.
            // Raising the event later runs the handler in that context.
            LFTExternalEvent = ExternalEvent.Create(LFTRequestHandler);

            // Set event for Main Window
            DockablePaneRequestHandler = new DockablePaneRequestHandler();
            // The property shares its type's name. C# then binds ExternalEvent.Create to the
            // static method on the type.
            ExternalEvent = ExternalEvent.Create(DockablePaneRequestHandler);

            // creates the selection changed watcher
            SelectionChangedWatcher = new SelectionChangedWatcher(application);
            // The handler is a static method on the ribbon class, subscribed before the ribbon is
            // built.
            SelectionChangedWatcher.SelectionChanged += StratusWorksRibbon.SelectionChangedWatcher_SelectionChanged;

            SettingsViewModel = new SettingsViewModel();
            // Create the Ribbon
            StratusWorksRibbon ribbon = new StratusWorksRibbon(path, ImagesPath);
            ribbon.Build(application);
            #endregion

            RevitEventHandlers = new RevitEventHandlers();
            RevitEventHandlers.Register(UIControlledApplication);

            LicenseManager = new LicenseManager();
            // The license check runs last, after the ribbon and event handlers are in place.
            LicenseManager.CheckApplicationIsLicensed(false);

            // Reached only when configuration validation succeeded.
            return Result.Succeeded;
        }
    }
}
