/*
 * Finds the first selected element that the electrical schematic can show and asks the dockable
 * schematic to locate it. The Revit entry point and the internal Execute overload both call
 * DoExecute with a UIApplication. Conduit accepted by a ConduitFilter built with the global
 * CategoryFlexPipe setting qualifies, as do rooms and elements whose category is an active
 * equipment category. The scan stops at the first match; if none is found the user is asked to
 * select something.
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
    public class CommandFindInSchematic : IExternalCommand
    {
        /// <summary>
        /// Always reports Succeeded; problems are reported to the user from DoExecute instead.
        /// </summary>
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

            // Without a license the user gets an error dialog and the selection is never read.
            if (!WorksApplication.LicenseManager.ApplicationIsLicensed)
            {
                MessageBox.Show("License not found.  Contact Contoso Software for assistance activating your software.  www.contoso.example", ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                // With no active document or selection, control falls through to the select
                // prompt.
                if (app != null && app.ActiveUIDocument != null && app.ActiveUIDocument.Selection != null)
                {
                    ConduitFilter filterConduit = new ConduitFilter(true, true, WorksApplication.SettingsViewModel.GlobalSettings.CategoryFlexPipe);
                    foreach (var id in app.ActiveUIDocument.Selection.GetElementIds())
                    {
                        var element = app.ActiveUIDocument.Document.GetElement(id);
                        // Category is checked for null before its integer id is read; a room
                        // qualifies through OST_Rooms even when it is not an active equipment
                        // category.
                        if (filterConduit.AllowElement(element) ||
                            ((element.Category != null) && (WorksApplication.SettingsViewModel.RevitDependentSettings.IsActiveEquipmentCategory(element.Category.Id.IntegerValue) || element.Category.Id.IntegerValue == (int)BuiltInCategory.OST_Rooms)))
                        {
                            // Only the first qualifying element is located, and returning here
                            // also skips the prompt below.
                            WorksApplication.DockableElectricalSchematic.FindRevitElementInSchematic(element);
                            return;
                        }
                    }
                }
                // Reached when nothing is selected or no selected element qualifies.
                MessageBox.Show("Please select electrical equipment or conduit first.", ApplicationData.APPNAME);
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "There was a problem in the find in schematic command.");
                // The full exception text, stack trace included, is shown after logging.
                MessageBox.Show("There was a problem in the find in schematic command.\n\n" + ex.ToString(), ApplicationData.APPNAME);
            }
        }
    }
}
