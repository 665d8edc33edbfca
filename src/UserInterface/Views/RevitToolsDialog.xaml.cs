/*
 * Dockable Revit panel of conduit tool buttons. Each click records a DockablePaneRequestId on the
 * shared DockablePaneRequestHandler, then raises the ExternalEvent. Revit runs that event later in
 * its own API context rather than inside the WPF click. Recording the id before Raise means it is
 * already set when the event is queued. SetupDockablePane gives this control to Revit as the pane
 * content, docked left at first.
 */
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.EventHandlers;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.Watchers;
using System;
using System.Windows;
using System.Windows.Controls;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
  public partial class RevitToolsDialog : UserControl, IDockablePaneProvider
  {
    /// <summary>
    /// Fixed identifier for this dockable pane. Changing it would make Revit treat the panel as a
    /// different pane.
    /// </summary>
    public static readonly Guid DockableRevitToolsDialogGuid = new Guid("17C74273-9738-4C15-8501-F1C1A878DF07");

    private DockablePaneRequestHandler _DockablePaneRequestHandler;
    private ExternalEvent _ExternalEvent;
    private SelectionChangedWatcher _SelectionChangedWatcher;

    /// <summary>
    /// Static, so one matrix and one angle are shared by every instance of the panel. The matrix
    /// stays null until LoadConduitSpacingMatrix runs.
    /// </summary>
    public static ConduitSpacingMatrix _ConduitSpacingMatrix;
    public static double OffsetAngle;

    /// <summary>
    /// The three dependencies are stored before InitializeComponent, so they are already set before
    /// any button can be clicked.
    /// </summary>
    public RevitToolsDialog(ExternalEvent _ExternalEvent, DockablePaneRequestHandler _DockablePaneRequestHandler, SelectionChangedWatcher _SelectionChangedWatcher)
    {
      this._ExternalEvent = _ExternalEvent;
      this._DockablePaneRequestHandler = _DockablePaneRequestHandler;
      this._SelectionChangedWatcher = _SelectionChangedWatcher;

      InitializeComponent();
    }

    void LoadConduitSpacingMatrix()
    {
      _ConduitSpacingMatrix = new ConduitSpacingMatrix();
    }

    /// <summary>
    /// Revit calls this through IDockablePaneProvider. Only the initial state is fixed, so the user
    /// can still move or re-dock the pane.
    /// </summary>
    public void SetupDockablePane(DockablePaneProviderData data)
    {
      data.FrameworkElement = this;
      data.InitialState = new DockablePaneState()
      {
        // Dock the panel to the left by default.
        DockPosition = DockPosition.Left
      };
    }

    private void multiTrimToCorner_Click(object sender, RoutedEventArgs e)
    {
      // Make stores the id first. Raise only queues the event, so the conduit tool runs once Revit
      // handles it, not during this click.
      _DockablePaneRequestHandler.Request.Make(Enums.DockablePaneRequestId.MultiTrimConduitsToCorner);
      _ExternalEvent.Raise();
    }

    private void spaceParalleConduitsButton_Click(object sender, RoutedEventArgs e)
    {
      // Same request-then-raise order as the trim handler, with the parallel-spacing id.
      _DockablePaneRequestHandler.Request.Make(Enums.DockablePaneRequestId.SpaceParallelConduits);
      _ExternalEvent.Raise();
    }

    private void drawParallelConduitsButton_Click(object sender, RoutedEventArgs e)
    {
      _DockablePaneRequestHandler.Request.Make(Enums.DockablePaneRequestId.DrawParallelConduits);
      _ExternalEvent.Raise();
    }

    private void placeVerticalConduitButton_Click(object sender, RoutedEventArgs e)
    {
      _DockablePaneRequestHandler.Request.Make(Enums.DockablePaneRequestId.PlaceVerticalConduit);
      _ExternalEvent.Raise();
    }

    private void connectKickButton_Click(object sender, RoutedEventArgs e)
    {
      _DockablePaneRequestHandler.Request.Make(Enums.DockablePaneRequestId.ConnectKick);
      _ExternalEvent.Raise();
    }
    private void connectOffsetButton_Click(object sender, RoutedEventArgs e)
    {
      _DockablePaneRequestHandler.Request.Make(Enums.DockablePaneRequestId.ConnectOffset);
      _ExternalEvent.Raise();
    }

    private void drawKicksButton_Click(object sender, RoutedEventArgs e)
    {
      // Same pattern again. Every tool button on the panel shares the one handler and event.
      _DockablePaneRequestHandler.Request.Make(Enums.DockablePaneRequestId.DrawKicks);
      _ExternalEvent.Raise();
    }

    private void drawOffsetsButton_Click(object sender, RoutedEventArgs e)
    {
      _DockablePaneRequestHandler.Request.Make(Enums.DockablePaneRequestId.DrawOffsets);
      _ExternalEvent.Raise();
    }
  }
}
