/*
 * Ribbon command that asks the dockable electrical schematic pane to load its feeder schedule,
 * with InSchematicUpdateCommand raised in the Revit-dependent settings for the duration of that
 * request.
 */
namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    using System;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    /// <summary>
    /// Defines the <see cref="CommandSchematicLoadFeederSchedule" />
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandSchematicLoadFeederSchedule : IExternalCommand
    {
        /// <summary>
        /// The Execute
        /// </summary>
        /// <param name="revit">The revit<see cref="ExternalCommandData"/></param>
        /// <param name="message">The message<see cref="string"/></param>
        /// <param name="elements">The elements<see cref="ElementSet"/></param>
        /// <returns>The <see cref="Result"/></returns>
        public Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed())
            {
                // An unlicensed run stops here, before the flag is touched.
                return Result.Cancelled;
            }

            try
            {
                WorksApplication.SettingsViewModel.RevitDependentSettings.InSchematicUpdateCommand = true;
                // The null-conditional call skips the request when no schematic pane exists, and
                // the command still returns Succeeded.
                WorksApplication.DockableElectricalSchematic?.RequestLoadFeederSchedule();
            }
            catch (Exception exception)
            {
                Application.LogManager.Logger.Error(exception, "Error in CommandSchematicLoadFeederSchedule");
            }

            // The reset sits after the catch, so the flag is lowered whether the request finished
            // or threw and was logged.
            WorksApplication.SettingsViewModel.RevitDependentSettings.InSchematicUpdateCommand = false;

            return Result.Succeeded;
        }
    }
}
