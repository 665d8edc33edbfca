namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    using System;
    using Autodesk.Revit.Attributes;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.UI;

    /// <summary>
    /// Defines the <see cref="CommandSchematicPlaceElement" />
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandSchematicPlaceElement : IExternalCommand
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
            // The licence check comes first; without a licence the command returns Cancelled and
            // the pane is never asked to act.
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed())
            {
                return Result.Cancelled;
            }

            try
            {
                // Unlike the feeder schedule command, the pane is used without a null check, so a
                // missing pane surfaces as a logged exception.
                WorksApplication.DockableElectricalSchematic.RequestPlaceElement(revit.Application);
            }
            catch (Exception exception)
            {
                Application.LogManager.Logger.Error(exception, "Error in CommandSchematicPlaceElement");
            }

            // Failures are logged but never reported to Revit, so the command always ends as
            // Succeeded once licensed.
            return Result.Succeeded;
        }
    }
}
