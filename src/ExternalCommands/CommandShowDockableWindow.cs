using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Application;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    /// <summary>
    /// Defines the <see cref="CommandShowDockableWindow" />
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandShowDockableWindow : IExternalCommand
    {
        /// <summary>
        /// The Execute
        /// </summary>
        /// <param name="commandData">The commandData<see cref="ExternalCommandData"/></param>
        /// <param name="message">The message<see cref="string"/></param>
        /// <param name="elements">The elements<see cref="ElementSet"/></param>
        /// <returns>The <see cref="Result"/></returns>
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed())
            {
                // Without a licence the pane stays hidden and the command returns Cancelled.
                return Result.Cancelled;
            }

            // This id must match the one the pane was registered with, or GetDockablePane cannot
            // find it.
            var dpID = new DockablePaneId(new Guid("{CE523F31-0A43-4F33-8526-EE86DFAEE7B4}"));
            commandData.Application.GetDockablePane(dpID).Show();
            return Result.Succeeded;
        }
    }
}
