using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Logging;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    /// <summary>
    /// Queues registered commands for Revit to run after the current API context ends.
    /// </summary>
    public static class PostExternalCommands
    {
        /// <summary>
        /// Post one of the registered external command to run
        /// </summary>
        /// <param name="commandId"></param>
        public static void Post(string commandId)
        {
            // check the license state
            // if it's not licensed - do not allow access
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed(true))
            {
                // Unlicensed calls return silently; no command is queued.
                return;
            }

            // LookupCommandId returns null for an unknown id string, so that case is caught here.
            var cmdId = RevitCommandId.LookupCommandId(commandId);
            if (cmdId == null)
            {
                LogManager.Logger.Warn("Revit command id was not found.");
                // An unknown id is logged and ignored rather than thrown.
                return;
            }

            // PostCommand only queues the command; it runs after control returns to Revit, not
            // inside this call.
            WorksApplication.SettingsViewModel.RevitDependentSettings.RevitUIApplication.PostCommand(cmdId);
        }
    }
}
