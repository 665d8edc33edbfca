namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
    /// <summary>
    /// The routing command RoutingOptionsWindow is opened for.
    /// </summary>
    public enum RoutingCommand
    {
        ConnectOffset,
        ConnectKick,
        DrawOffset,
        DrawKick,
        PlaceVerticalStub
    }
}
