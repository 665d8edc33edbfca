/*
 * Builds Revit command identifiers by appending a command class name to the ribbon parent prefix.
 */
namespace Calrerel.Stratus.Works.Revit.Constants
{
    public class RevitCommandIds
    {
        public static readonly string StratusWorksParentId = "CustomCtrl_%CustomCtrl_%Stratus Works%Stratus Works%";
        public static readonly string CommandSetupId = StratusWorksParentId + typeof(ExternalCommands.CommandSetup).Name;
    }
}
