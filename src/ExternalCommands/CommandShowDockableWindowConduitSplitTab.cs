using System;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Application;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    /// <summary>
    /// Defines the <see cref="CommandShowDockableWindowConduitSplitTab" />
    /// </summary>
    [Transaction(TransactionMode.Manual)]
    public class CommandShowDockableWindowConduitSplitTab : IExternalCommand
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
                // Without a licence the split pane is not shown and the command returns Cancelled.
                return Result.Cancelled;
            }

            // This id differs from the main pane's only in its first character and must match the
            // split tab pane's registration.
            var dockPaneId = new DockablePaneId(new Guid("{AE523F31-0A43-4F33-8526-EE86DFAEE7B4}"));
            commandData.Application.GetDockablePane(dockPaneId).Show();
            return Result.Succeeded;
        }
    }
}
