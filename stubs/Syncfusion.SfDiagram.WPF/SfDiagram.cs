// Stand-in for the Syncfusion.SfDiagram.WPF assembly (not the real library): the diagram control,
// its graph info, commands, page, export and print settings, with only what the add-in calls.
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Imaging;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Diagram")]

namespace Syncfusion.UI.Xaml.Diagram
{
    /// <summary>
    /// A diagram: nodes and connectors on a canvas page, zoomed and panned by one transform.
    /// </summary>
    public class SfDiagram : Control
    {
        private readonly Canvas _page = new Canvas { Background = Brushes.Transparent };
        private Matrix _view = Matrix.Identity;
        private LayoutManager _layoutManager;

        public SfDiagram()
        {
            Nodes = new DiagramCollection(this);
            Connectors = new DiagramCollection(this);
            Info = new GraphInfo(this);
            PrintingService = new PrintingService(this);
            ClipToBounds = true;
            AddVisualChild(_page);
        }

        public object Nodes { get; }
        public object Connectors { get; }
        public object Info { get; }
        public object SelectedItems { get; } = new SelectorViewModel();
        public IInputElement Page => _page;
        /// <summary>
        /// Nothing in this stub reads Constraints, so setting these flags changes no behaviour. In
        /// Syncfusion's SfDiagram, GraphConstraints switch features such as panning and zooming on
        /// or off.
        /// </summary>
        public GraphConstraints Constraints { get; set; } = GraphConstraints.EnablePan | GraphConstraints.EnableZoom;
        public PageSettings PageSettings { get; } = new PageSettings();
        public ExportSettings ExportSettings { get; set; }
        public PrintingService PrintingService { get; }

        public LayoutManager LayoutManager
        {
            get => _layoutManager;
            set { _layoutManager = value; if (value?.Layout != null) value.Layout.Diagram = this; }
        }

        /// <summary>Writes the page, PageWidth by PageHeight, to ExportSettings.FileName with its encoder.</summary>
        public void Export()
        {
            var settings = ExportSettings;
            var bitmap = new RenderTargetBitmap((int)Math.Max(1, PageSettings.PageWidth), (int)Math.Max(1, PageSettings.PageHeight), 96, 96, PixelFormats.Pbgra32);
            bitmap.Render(RenderPage(bitmap.Width, bitmap.Height, settings.ImageStretch));
            settings.ExportBitmapEncoder.Frames.Add(BitmapFrame.Create(bitmap));
            using (var file = File.Create(settings.FileName))
            {
                settings.ExportBitmapEncoder.Save(file);
            }
        }

        internal DrawingVisual RenderPage(double width, double height, Stretch stretch)
        {
            var visual = new DrawingVisual();
            using (var dc = visual.RenderOpen())
            {
                dc.DrawRectangle(Brushes.White, null, new Rect(0, 0, width, height));
                dc.DrawRectangle(new VisualBrush(_page) { Stretch = stretch }, null, new Rect(0, 0, width, height));
            }

            return visual;
        }

        #region Items

        internal void OnItemAdded(UIElement item)
        {
            if (item is Connector) Panel.SetZIndex(item, -1);
            ((IDiagramItem)item).Diagram = this;
            _page.Children.Add(item);
            if (item is Connector connector && connector.TargetNode != null) OnConnectorTargetChanged(connector);
        }

        internal void OnItemRemoved(UIElement item)
        {
            ((IDiagramItem)item).Diagram = null;
            _page.Children.Remove(item);
        }

        internal void OnConnectorTargetChanged(Connector connector) => ((GraphInfo)Info).RaiseTargetChanged(connector);

        /// <summary>Connectors are redrawn, and those ending at the moved node report a changed target.</summary>
        internal void OnNodeMoved(Node node)
        {
            foreach (Connector connector in ((DiagramCollection)Connectors).ToList())
            {
                connector.InvalidateVisual();
                if (connector.SourceNode == node || connector.TargetNode == node) OnConnectorTargetChanged(connector);
            }
        }

        internal void OnItemClicked(IDiagramItem item, int clickCount)
        {
            if (clickCount > 1) { ((GraphInfo)Info).RaiseDoubleTapped(item); return; }
            foreach (IDiagramItem other in ((DiagramCollection)Nodes).Concat((DiagramCollection)Connectors))
                if (other != item) other.IsSelected = false;
            item.IsSelected = true;
        }

        internal void OnItemSelectionChanged(IDiagramItem item, bool selected) => ((GraphInfo)Info).RaiseSelection(item, selected);

        #endregion

        #region View

        internal Rect Viewport
        {
            get
            {
                if (ActualWidth == 0 || ActualHeight == 0 || !_view.HasInverse) return Rect.Empty;
                var inverse = _view;
                inverse.Invert();
                return Rect.Transform(new Rect(0, 0, ActualWidth, ActualHeight), inverse);
            }
        }

        internal void SetView(Matrix view)
        {
            _view = view;
            _page.RenderTransform = new MatrixTransform(_view);
        }

        internal void ZoomAt(double factor, Point pagePoint)
        {
            var view = _view;
            view.ScaleAtPrepend(factor, factor, pagePoint.X, pagePoint.Y);
            SetView(view);
        }

        internal void ShowRect(Rect rect, Thickness margin, bool fit)
        {
            if (rect.IsEmpty || ActualWidth == 0 || ActualHeight == 0) return;
            double scale = _view.M11;
            if (fit)
            {
                double width = Math.Max(1, ActualWidth - margin.Left - margin.Right), height = Math.Max(1, ActualHeight - margin.Top - margin.Bottom);
                scale = Math.Min(width / Math.Max(1, rect.Width), height / Math.Max(1, rect.Height));
            }

            var view = new Matrix(scale, 0, 0, scale, 0, 0);
            view.Translate(ActualWidth / 2 - (rect.X + rect.Width / 2) * scale, ActualHeight / 2 - (rect.Y + rect.Height / 2) * scale);
            SetView(view);
        }

        internal Rect NodeBounds()
        {
            var bounds = Rect.Empty;
            foreach (Node node in ((DiagramCollection)Nodes).OfType<Node>())
                bounds.Union(new Rect(node.OffsetX, node.OffsetY, node.UnitWidth, node.UnitHeight));
            return bounds;
        }

        protected override int VisualChildrenCount => 1;
        protected override Visual GetVisualChild(int index) => _page;

        protected override Size MeasureOverride(Size constraint)
        {
            _page.Measure(constraint);
            return new Size(0, 0);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            _page.Arrange(new Rect(arrangeBounds));
            return arrangeBounds;
        }

        #endregion

        /// <summary>The graph info handed out as <see cref="Info"/>.</summary>
        private sealed class GraphInfo : IGraphInfo
        {
            private readonly SfDiagram _diagram;

            public GraphInfo(SfDiagram diagram)
            {
                _diagram = diagram;
                Commands = new DiagramCommands(diagram);
            }

            public IDiagramCommands Commands { get; }
            public Rect Viewport => _diagram.Viewport;
            public event EventHandler<DiagramEventArgs> ItemSelectedEvent;
            public event EventHandler<DiagramEventArgs> ItemUnSelectedEvent;
            public event EventHandler<DiagramEventArgs> ItemDoubleTappedEvent;
            public event EventHandler<ChangeEventArgs<object, ConnectorChangedEventArgs>> ConnectorTargetChangedEvent;

            public void BringIntoCenter(Rect rect) => _diagram.ShowRect(rect, new Thickness(), false);

            internal void RaiseDoubleTapped(object item) => ItemDoubleTappedEvent?.Invoke(_diagram, new DiagramEventArgs { Item = item });

            internal void RaiseSelection(object item, bool selected) =>
                (selected ? ItemSelectedEvent : ItemUnSelectedEvent)?.Invoke(_diagram, new DiagramEventArgs { Item = item });

            internal void RaiseTargetChanged(Connector connector) =>
                ConnectorTargetChangedEvent?.Invoke(_diagram, new ChangeEventArgs<object, ConnectorChangedEventArgs> { Item = connector });
        }

        private sealed class DiagramCommands : IDiagramCommands
        {
            public DiagramCommands(SfDiagram diagram)
            {
                FitToPage = new Command(p => diagram.ShowRect(diagram.NodeBounds(), ((FitToPageParameter)p).Margin, true));
                Reset = new Command(p => diagram.SetView(Matrix.Identity));
                Zoom = new Command(p =>
                {
                    var zoom = (ZoomPositionParameter)p;
                    diagram.ZoomAt(zoom.ZoomCommand == ZoomCommand.ZoomIn ? 1.2 : 1 / 1.2, zoom.FocusPoint);
                });
            }

            public ICommand FitToPage { get; }
            public ICommand Reset { get; }
            public ICommand Zoom { get; }
        }

        private sealed class Command : ICommand
        {
            private readonly Action<object> _execute;
            public Command(Action<object> execute) => _execute = execute;
            public event EventHandler CanExecuteChanged;
            public bool CanExecute(object parameter) => true;
            public void Execute(object parameter) => _execute(parameter);
        }
    }

    /// <summary>The nodes or connectors of a diagram; adding or removing one puts it on or takes it off the page.</summary>
    public class DiagramCollection : ObservableCollection<object>
    {
        private readonly SfDiagram _diagram;

        internal DiagramCollection(SfDiagram diagram) => _diagram = diagram;

        protected override void InsertItem(int index, object item)
        {
            base.InsertItem(index, item);
            _diagram.OnItemAdded((UIElement)item);
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            base.RemoveItem(index);
            _diagram.OnItemRemoved((UIElement)item);
        }

        protected override void ClearItems()
        {
            foreach (var item in this.ToList()) _diagram.OnItemRemoved((UIElement)item);
            base.ClearItems();
        }
    }

    public interface IGraphInfo
    {
        IDiagramCommands Commands { get; }
        Rect Viewport { get; }
        event EventHandler<DiagramEventArgs> ItemSelectedEvent;
        event EventHandler<DiagramEventArgs> ItemUnSelectedEvent;
        event EventHandler<DiagramEventArgs> ItemDoubleTappedEvent;
        event EventHandler<ChangeEventArgs<object, ConnectorChangedEventArgs>> ConnectorTargetChangedEvent;
        void BringIntoCenter(Rect rect);
    }

    public interface IDiagramCommands
    {
        ICommand FitToPage { get; }
        ICommand Reset { get; }
        ICommand Zoom { get; }
    }

    public class FitToPageParameter
    {
        public Thickness Margin { get; set; }
        public FitToPage FitToPage { get; set; }
    }

    public enum FitToPage { FitToPage }

    public class ResetParameter
    {
        public Reset Reset { get; set; }
    }

    public enum Reset { ZoomPan }

    public class ZoomPositionParameter
    {
        public ZoomCommand ZoomCommand { get; set; }
        public Point FocusPoint { get; set; }
    }

    public enum ZoomCommand { ZoomIn, ZoomOut }

    [Flags]
    public enum GraphConstraints { EnablePan = 1, EnableZoom = 2 }

    public class DiagramEventArgs : EventArgs
    {
        public object Item { get; set; }
    }

    public class ChangeEventArgs<TItem, TArgs> : EventArgs
    {
        public TItem Item { get; set; }
    }

    public class ConnectorChangedEventArgs : EventArgs
    {
    }

    public class SelectorViewModel
    {
        public SelectorConstraints SelectorConstraints { get; set; } = SelectorConstraints.InteractiveZoomPan;
    }

    [Flags]
    public enum SelectorConstraints { InteractiveZoomPan = 1 }

    public class PageSettings
    {
        public double PageWidth { get; set; }
        public double PageHeight { get; set; }
    }

    public class ExportSettings
    {
        public string FileName { get; set; }
        public ExportMode ExportMode { get; set; }
        public Stretch ImageStretch { get; set; }
        public BitmapEncoder ExportBitmapEncoder { get; set; }
    }

    public enum ExportMode { PageSettings }
}
