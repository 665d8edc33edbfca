/*
 * Locates the first selected conduit in the dockable wire pull calculator's results. The Revit
 * entry point and the internal overload both call DoExecute, which checks the license, scans the
 * selection with a ConduitFilter built as (true, true, false) and stops at the first match.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Filters;
using System;
using System.Windows;
using ApplicationData = Calrerel.Stratus.Works.Revit.Constants.ApplicationData;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.UserInterface;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    [Transaction(TransactionMode.Manual)]
    public class CommandFindInWirePull : IExternalCommand
    {
        public Autodesk.Revit.UI.Result Execute(ExternalCommandData revit, ref string message, ElementSet elements)
        {
            DoExecute(revit.Application);
            return Autodesk.Revit.UI.Result.Succeeded;
        }

        internal void Execute(Autodesk.Revit.UI.UIApplication app)
        {
            DoExecute(app);
        }

        private void DoExecute(Autodesk.Revit.UI.UIApplication app)
        {
            //first, we must check the license
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed(true)) return;

            try
            {
                if (app != null && app.ActiveUIDocument != null && app.ActiveUIDocument.Selection != null)
                {
                    // Unlike the schematic search, equipment and rooms are not accepted; only
                    // elements this filter allows count.
                    ConduitFilter filterConduit = new ConduitFilter(true, true, false);
                    foreach (var id in app.ActiveUIDocument.Selection.GetElementIds())
                    {
                        var element = app.ActiveUIDocument.Document.GetElement(id);
                        if (filterConduit.AllowElement(element))
                        {
                            // The null-conditional call does nothing when the pull calculator pane
                            // is null, yet the command still returns without the prompt.
                            WorksApplication.DockablePullCalculator?.FindRevitElementInResults(element);
                            return;
                        }
                    }
                }
                // Shown when there is no selection or no selected element passes the conduit
                // filter.
                MessageBox.Show("Please select electrical conduit first.", ApplicationData.APPNAME);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "There was a problem in the find in wire pull command.");
                MessageBox.Show("There was a problem in the find in wire pull command.\n\n" + ex.ToString(), ApplicationData.APPNAME);
            }
        }
    }
}
