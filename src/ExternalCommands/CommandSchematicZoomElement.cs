namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    using System;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    /// <summary>
    /// Defines the <see cref="CommandSchematicZoomElement" />
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandSchematicZoomElement : IExternalCommand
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
                // The pane does the zooming with the Revit application it is given; this command
                // holds no view state.
                WorksApplication.DockableElectricalSchematic.RequestZoomElement(revit.Application);
            }
            catch (Exception exception)
            {
                Application.LogManager.Logger.Error(exception, "Error in CommandSchematicZoomElement");
            }

            // Exceptions from the zoom request are logged and swallowed, so the result is always
            // Succeeded.
            return Result.Succeeded;
        }
    }
}
