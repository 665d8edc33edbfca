namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    using System;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    /// <summary>
    /// Defines the <see cref="CommandSchematicSelectElement" />
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandSchematicSelectElement : IExternalCommand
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
                // The pane itself carries out the selection; this command only forwards the Revit
                // application to it.
                WorksApplication.DockableElectricalSchematic.RequestSelectElement(revit.Application);
            }
            catch (Exception exception)
            {
                Application.LogManager.Logger.Error(exception, "Error in CommandSchematicSelectElement");
            }

            // Succeeded is returned whether or not the pane request threw; errors go only to the
            // log.
            return Result.Succeeded;
        }
    }
}
