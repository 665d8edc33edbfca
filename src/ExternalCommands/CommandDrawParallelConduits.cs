/*
 * After the license check, asks the user to pick elements that pass ConduitSelectionFilter,
 * returning Cancelled if the pick is aborted and Succeeded once it completes.
 */
namespace Calrerel.Stratus.Works.Revit.ExternalCommands
{
	using Autodesk.Revit.Attributes;
	using Autodesk.Revit.DB;
	using Autodesk.Revit.Exceptions;
	using Autodesk.Revit.UI;
	using Autodesk.Revit.UI.Selection;
	using Calrerel.Stratus.Works.Revit.Application;
	using Calrerel.Stratus.Works.Revit.Filters;
	using System;

	[Transaction(TransactionMode.Manual)]
    [Regeneration(RegenerationOption.Manual)]
    public class CommandDrawParallelConduits : IExternalCommand
    {
        Result IExternalCommand.Execute(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            //Setup License
            if (!WorksApplication.LicenseManager.CheckApplicationIsLicensed(true))
                return Result.Cancelled;

            Selection selection = commandData.Application.ActiveUIDocument.Selection;

            try
            {
                selection.PickObjects
                    (ObjectType.Element,
                    new ConduitSelectionFilter()
                    , "Select the first set of conduits to connect");
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException e)
            {
                // Esc makes PickObjects throw OperationCanceledException; it is logged at error
                // level and the command reports Cancelled.
                LogManager.Logger.Error(e, e.Message);
                return Result.Cancelled;
            }

            return Result.Succeeded;
        }

    }
}
