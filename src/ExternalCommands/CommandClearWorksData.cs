/*
 * Purges all Works data from the active document through DocumentDataManager, but only after the
 * user confirms a warning dialog.
 */
using System.Windows;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.DocumentManager;

namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
    [Transaction(TransactionMode.Manual)]
    public class CommandClearWorksData : IExternalCommand
    {
        public Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            // Only Cancel stops the command; OK, or closing the box any other way, goes ahead with
            // the purge.
            if (MessageBox.Show(
                "Clicking this command will purge your Revit document of all Stratus Works data. Save your project and then close and reopen it after using this command.",
                "Warning", MessageBoxButton.OKCancel, MessageBoxImage.Warning) == MessageBoxResult.Cancel)
            {
                return Result.Cancelled;
            }

            DocumentDataManager.Instance.ClearDataFromDocument(commandData.Application.ActiveUIDocument.Document);

            return Result.Succeeded;
        }
    }
}
