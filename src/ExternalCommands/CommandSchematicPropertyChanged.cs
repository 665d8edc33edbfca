namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    using System;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    /// <summary>
    /// Defines the <see cref="CommandSchematicPropertyChanged" />
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandSchematicPropertyChanged : IExternalCommand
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
            // Without a licence the command stops here and returns Cancelled.
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed())
            {
                return Result.Cancelled;
            }

            try
            {
                // No Revit application is passed here, unlike the place, select and zoom requests.
                WorksApplication.DockableElectricalSchematic.RequestPropertyChanged();
            }
            catch (Exception exception)
            {
                Application.LogManager.Logger.Error(exception, "Error in CommandSchematicPropertyChanged");
            }

            // Any exception from the pane is logged above and still returns Succeeded, so Revit
            // shows no error dialog.
            return Result.Succeeded;
        }
    }
}
