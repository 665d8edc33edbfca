/*
 * Posts a Revit command chosen by a request id held in a shared request object, so that actions
 * asked for by a dockable pane run through Revit's own command mechanism. The pane side fills the
 * object exposed by Request, and Revit calls Execute through the IExternalEventHandler interface
 * in a valid API context. Execute switches on the value that Take returns and passes one fixed
 * command id string per case to PostCommand. PostCommand resolves the string and posts it.
 * OLDExecute covers the same ids but passes GUID-style strings, while Execute mostly passes
 * CustomCtrl_ path strings that end in a button name, with three cases reusing OLDExecute's GUID
 * strings. None and any id not listed in a switch return without posting.
 */
using Autodesk.Revit.UI;
using System;
using System.Linq;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Application;

namespace Calrerel.Stratus.Works.Revit.EventHandlers
{
    /// <summary>
    /// <para>This is a post command external event handler.</para>
    /// </summary>
    public class DockablePaneRequestHandler : IExternalEventHandler
    {
        /// <summary>
        /// It is created once per handler and never replaced, so every caller of Request and both
        /// Execute methods work on the same instance.
        /// </summary>
        private Helpers.DockablePaneRequest m_request = new Helpers.DockablePaneRequest();

        /// <summary>
        /// A public property to access the current request value.
        /// </summary>
        public Helpers.DockablePaneRequest Request

        {
            get
            {
                return m_request;
            }
        }

        /// <summary>
        /// An identifying string for debugging.
        /// </summary>
        /// <returns></returns>
        public String GetName()
        {
            // Revit calls GetName as part of the IExternalEventHandler contract. The result is
            // APPNAME with a fixed suffix, so it changes only if APPNAME does.
            return ApplicationData.APPNAME + " Dockable Pane Request Handler";
        }

        /// <summary>
        /// Do a switch on event arguments - which means do something on the main thread.
        /// </summary>
        /// <param name="uiapp">The UIApplication for the Revit session you are on.</param>
        public void OLDExecute(UIApplication uiapp)
        {
            // Only the value returned by Take decides which command is posted. Each case hands its
            // string to PostCommand and then breaks, so at most one command is posted per call.
            switch (Request.Take())
            {
                case Enums.DockablePaneRequestId.SchematicExportConduitLength:
                    PostCommand(uiapp, "FBC4F3B6-49B5-4D32-82AF-6B4CFBA780BD");  // btnCommandSchematicExportConduitLengths
                    break;
                case Enums.DockablePaneRequestId.SchematicLoadFeederSchedule:
                    PostCommand(uiapp, "46F561FE-97B7-437F-B28C-4A585C320E82");  // btnCommandSchematicLoadFeederSchedule
                    break;
                case Enums.DockablePaneRequestId.SchematicPlaceElement:
                    PostCommand(uiapp, "B786B529-B422-4AF0-BE6A-15180465ABD7");  // btnCommandSchematicPlaceElement
                    break;
                case Enums.DockablePaneRequestId.SchematicPropertyChanged:
                    PostCommand(uiapp, "DBBE025D-F200-45A9-805B-7288DE1E1C48");  // btnCommandSchematicPropertyChanged
                    break;
                case Enums.DockablePaneRequestId.SchematicSelectElement:
                    PostCommand(uiapp, "74680865-6337-40D8-BFAF-B74F14BBD2BE"); // btnCommandSchematicSelectElement
                    break;
                case Enums.DockablePaneRequestId.SchematicZoomElement:
                    PostCommand(uiapp,  "A68E918A-D4F4-48AF-AF7F-8EF7448277EB"); // btnCommandSchematicZoomElement
                    break;
                case Enums.DockablePaneRequestId.PullCalculatorExecute:
                    PostCommand(uiapp, "84927D61-FF3F-4D09-A5A9-006C0148CFD9"); // btnCommandPullCalculatorExecute
                    break;
                case Enums.DockablePaneRequestId.PullCalculatorSelectRun:
                    PostCommand(uiapp, "B39C41EA-7BCB-4708-BCF5-9C77448E2D5C"); // btnCommandPullCalculatorSelectRun
                    break;
                case Enums.DockablePaneRequestId.PullCalculatorZoomRun:
                    PostCommand(uiapp, "8CA0DEB4-5BA1-456C-8560-28E9BEEE36B5"); // btnCommandPullCalculatorZoomRun
                    break;
                case Enums.DockablePaneRequestId.MultiTrimConduitsToCorner:
                    // This case and the following ones up to DrawOffsets have no trailing button
                    // comment, and their strings have to be matched against other code by value.
                    PostCommand(uiapp, "441A42D4-CA2F-4997-8572-5E3389A92117");
                    break;
                case Enums.DockablePaneRequestId.SpaceParallelConduits:
                    PostCommand(uiapp, "6C718A0F-143B-43E2-829B-FE78A056D472");
                    break;
                case Enums.DockablePaneRequestId.ConnectOffset:
                    PostCommand(uiapp, "D17ED551-BEAA-4983-8545-3FEFF75EFB0A");
                    break;
                case Enums.DockablePaneRequestId.ConnectKick:
                    PostCommand(uiapp, "5F1161E1-DAA0-43AC-B27A-D63EEA6A42D4");
                    break;
                case Enums.DockablePaneRequestId.PlaceVerticalConduit:
                    PostCommand(uiapp, "9D016153-82CC-4FF2-A7B9-AC0922D23684");
                    break;
                case Enums.DockablePaneRequestId.DrawParallelConduits:
                    PostCommand(uiapp, "827BE5DF-6CF8-4229-A24F-07BC91E591FC");
                    break;
                case Enums.DockablePaneRequestId.DrawKicks:
                    PostCommand(uiapp, "00A22B37-E047-4031-AC6A-FC6FC555658A");
                    break;
                case Enums.DockablePaneRequestId.DrawOffsets:
                    PostCommand(uiapp, "5938DB91-C9CC-42A0-8CB1-DA2F4E591627");
                    break;

                case Enums.DockablePaneRequestId.ExportPanelSchedules:
                    PostCommand(uiapp, "2A4DF932-7B66-44C5-90D6-CFA39B08A928"); // btnCommandExportPanelSchedules
                    break;
                // None is grouped with default, so an id added to the enum without a case here is
                // ignored silently and not treated as an error.
                case Enums.DockablePaneRequestId.None:
                default:
                    {
                        return; // NOP
                    }
            }
        }

        /// <summary>
        /// Revit runs this method when the external event is raised. It makes no model change
        /// itself: PostCommand only queues the command, and Revit starts that command after control
        /// returns to it. The cases match OLDExecute's, but most of the strings have a different
        /// form.
        /// </summary>
        public void Execute(UIApplication uiapp)
        {
            switch (Request.Take())
            {
                case Enums.DockablePaneRequestId.SchematicExportConduitLength:
                    // This string is a CustomCtrl_ path with % separators that ends in the button
                    // name repeated in the trailing comment. It must match the text passed to
                    // LookupCommandId character for character, or nothing is posted.
                    PostCommand(uiapp, "CustomCtrl_%CustomCtrl_%CustomCtrl_%Stratus Works%General%btnShortcuts%btnCommandSchematicExportConduitLengths");  // btnCommandSchematicExportConduitLengths
                    break;
                case Enums.DockablePaneRequestId.SchematicLoadFeederSchedule:
                    PostCommand(uiapp, "CustomCtrl_%CustomCtrl_%CustomCtrl_%Stratus Works%General%btnShortcuts%btnCommandSchematicLoadFeederSchedule");  // btnCommandSchematicLoadFeederSchedule
                    break;
                case Enums.DockablePaneRequestId.SchematicPlaceElement:
                    PostCommand(uiapp, "CustomCtrl_%CustomCtrl_%CustomCtrl_%Stratus Works%General%btnShortcuts%btnCommandSchematicPlaceElement");  // btnCommandSchematicPlaceElement
                    break;
                case Enums.DockablePaneRequestId.SchematicPropertyChanged:
                    PostCommand(uiapp, "CustomCtrl_%CustomCtrl_%CustomCtrl_%Stratus Works%General%btnShortcuts%btnCommandSchematicPropertyChanged");  // btnCommandSchematicPropertyChanged
                    break;
                case Enums.DockablePaneRequestId.SchematicSelectElement:
                    PostCommand(uiapp, "CustomCtrl_%CustomCtrl_%CustomCtrl_%Stratus Works%General%btnShortcuts%btnCommandSchematicSelectElement"); // btnCommandSchematicSelectElement
                    break;
                case Enums.DockablePaneRequestId.SchematicZoomElement:
                    PostCommand(uiapp, "CustomCtrl_%CustomCtrl_%CustomCtrl_%Stratus Works%General%btnShortcuts%btnCommandSchematicZoomElement"); // btnCommandSchematicZoomElement
                    break;
                case Enums.DockablePaneRequestId.PullCalculatorExecute:
                    PostCommand(uiapp, "CustomCtrl_%CustomCtrl_%CustomCtrl_%Stratus Works%General%btnShortcuts%btnCommandPullCalculatorExecute"); // btnCommandPullCalculatorExecute
                    break;
                case Enums.DockablePaneRequestId.PullCalculatorSelectRun:
                    PostCommand(uiapp, "CustomCtrl_%CustomCtrl_%CustomCtrl_%Stratus Works%General%btnShortcuts%btnCommandPullCalculatorSelectRun"); // btnCommandPullCalculatorSelectRun
                    break;
                case Enums.DockablePaneRequestId.PullCalculatorZoomRun:
                    PostCommand(uiapp, "CustomCtrl_%CustomCtrl_%CustomCtrl_%Stratus Works%General%btnShortcuts%btnCommandPullCalculatorZoomRun"); // btnCommandPullCalculatorZoomRun
                    break;
                case Enums.DockablePaneRequestId.MultiTrimConduitsToCorner:
                    // This case and the ConnectKick and DrawParallelConduits cases pass the same
                    // GUID-style strings that OLDExecute uses. Changing those strings affects both
                    // methods.
                    PostCommand(uiapp, "441A42D4-CA2F-4997-8572-5E3389A92117");
                    break;
                case Enums.DockablePaneRequestId.SpaceParallelConduits:
                    PostCommand(uiapp, "CustomCtrl_%CustomCtrl_%CustomCtrl_%Stratus Works%General%btnShortcuts%btnCommandSpaceParallelConduits"); // btnCommandSpaceParallelConduits
                    break;
                case Enums.DockablePaneRequestId.ConnectOffset:
                    PostCommand(uiapp, "CustomCtrl_%CustomCtrl_%CustomCtrl_%Stratus Works%General%btnShortcuts%btnCommandConnectOffset"); // btnCommandConnectOffset
                    break;
                case Enums.DockablePaneRequestId.ConnectKick:
                    PostCommand(uiapp, "5F1161E1-DAA0-43AC-B27A-D63EEA6A42D4");
                    break;
                case Enums.DockablePaneRequestId.PlaceVerticalConduit:
                    PostCommand(uiapp, "CustomCtrl_%CustomCtrl_%CustomCtrl_%Stratus Works%General%btnShortcuts%btnCommandPlaceVerticalConduit"); // btnCommandPlaceVerticalConduit
                    break;
                case Enums.DockablePaneRequestId.DrawParallelConduits:
                    PostCommand(uiapp, "827BE5DF-6CF8-4229-A24F-07BC91E591FC");
                    break;
                case Enums.DockablePaneRequestId.DrawKicks:
                    PostCommand(uiapp, "CustomCtrl_%CustomCtrl_%CustomCtrl_%Stratus Works%General%btnShortcuts%btnCommandDrawKicks"); // btnCommandDrawKicks
                    break;
                case Enums.DockablePaneRequestId.DrawOffsets:
                    PostCommand(uiapp, "CustomCtrl_%CustomCtrl_%CustomCtrl_%Stratus Works%General%btnShortcuts%btnCommandDrawOffsets"); // btnCommandDrawOffsets
                    break;

                case Enums.DockablePaneRequestId.ExportPanelSchedules:
                    PostCommand(uiapp, "CustomCtrl_%CustomCtrl_%CustomCtrl_%Stratus Works%General%btnShortcuts%btnCommandExportPanelSchedules"); // btnCommandExportPanelSchedules
                    break;
                case Enums.DockablePaneRequestId.None:
                default:
                    {
                        // Returning here skips PostCommand entirely, so no command lookup runs and
                        // nothing is logged.
                        return; // NOP
                    }
            }
        }

        /// <summary>
        /// The two guard lines return quietly on a null application or when no UI document is
        /// active, with no log entry. A request made with no document open is therefore dropped.
        /// </summary>
        private void PostCommand(UIApplication uiapp, String sCommandId)
        {
            if(uiapp == null) { return; }
            if(uiapp.ActiveUIDocument == null) { return; }

            // A string that resolves to no command gives null and is dropped without logging,
            // which is the only hint that an id string no longer matches.
            RevitCommandId commandId = RevitCommandId.LookupCommandId(sCommandId);
            if(commandId == null) { return; }

            try 
            { 
                // Any exception from posting is logged through LogManager and swallowed, so
                // Execute always returns normally to Revit.
                uiapp.PostCommand(commandId); 
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error posting command");
            }
        }
    } // end of class
}
