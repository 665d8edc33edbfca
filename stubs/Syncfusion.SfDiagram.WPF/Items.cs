// Stand-in for the Syncfusion.SfDiagram.WPF assembly (not the real library): nodes, connectors,
// segments, annotations, layout manager and printing, with only what the add-in calls.
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Syncfusion.UI.Xaml.Diagram.Controls;
using Syncfusion.UI.Xaml.Diagram.Layout;

namespace Syncfusion.UI.Xaml.Diagram
{
    internal interface IDiagramItem
    {
        SfDiagram Diagram { get; set; }
        bool IsSelected { get; set; }
    }

    /// <summary>A node: its content shown through ContentTemplate at OffsetX/OffsetY (top left), UnitWidth by UnitHeight.</summary>
    public class Node : ContentControl, IDiagramItem
    {
        private SfDiagram _diagram;
        private double _offsetX, _offsetY;
        private bool _isSelected;

        public object ID { get; set; }
        public NodeConstraints Constraints { get; set; }
        public double UnitWidth { get => Width; set => Width = value; }
        public double UnitHeight { get => Height; set => Height = value; }

        public double OffsetX
        {
            get => _offsetX;
            // OffsetX and OffsetY set the node's top-left corner in this stub. Syncfusion's Node
            // instead places its pivot at OffsetX/OffsetY, and that pivot is the node's centre by
            // default.
            set { _offsetX = value; Canvas.SetLeft(this, value); _diagram?.OnNodeMoved(this); }
        }

        public double OffsetY
        {
            get => _offsetY;
            set { _offsetY = value; Canvas.SetTop(this, value); _diagram?.OnNodeMoved(this); }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                _diagram?.OnItemSelectionChanged(this, value);
            }
        }

        SfDiagram IDiagramItem.Diagram { get => _diagram; set => _diagram = value; }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            _diagram?.OnItemClicked(this, e.ClickCount);
            e.Handled = true;
        }

        /// <summary>The content's text, so a node reads as the item it shows.</summary>
        public override string ToString() => Content?.ToString() ?? base.ToString();
    }

    [Flags]
    public enum NodeConstraints
    {
        Selectable = 1 << 0, InheritSnapping = 1 << 1, InheritSnapToObject = 1 << 2, InheritPortVisibility = 1 << 3,
        InheritAllowPan = 1 << 4, RoutingObstacle = 1 << 5, PivotDraggable = 1 << 6, Delete = 1 << 7, InheritHitPadding = 1 << 8,
        ThemeStyle = 1 << 9, InheritDraggable = 1 << 10, InheritRotatable = 1 << 11, InheritResizable = 1 << 12,
        InheritAutomaticPortCreation = 1 << 13, InheritRestrictNegativeAxisDragDrop = 1 << 14
    }

    public interface IConnector
    {
        object SourceNode { get; set; }
        object TargetNode { get; set; }
        object Segments { get; set; }
        object Annotations { get; set; }
        Point SourcePoint { get; set; }
        Point TargetPoint { get; set; }
    }

    /// <summary>
    /// A connector from the bottom middle of its source node to the top middle of its target node,
    /// drawn as its first segment says, with the first annotation's content written along it.
    /// </summary>
    public class Connector : FrameworkElement, IConnector, IDiagramItem
    {
        private SfDiagram _diagram;
        private object _sourceNode, _targetNode;
        private Point _sourcePoint, _targetPoint;
        private bool _isSelected;

        public object Content { get; set; }
        public object Segments { get; set; }
        public object Annotations { get; set; }
        public Style TargetDecoratorStyle { get; set; }
        public ConnectorConstraints Constraints { get; set; }

        public object SourceNode
        {
            get => _sourceNode;
            set { _sourceNode = value; InvalidateVisual(); }
        }

        public object TargetNode
        {
            get => _targetNode;
            set
            {
                _targetNode = value;
                InvalidateVisual();
                _diagram?.OnConnectorTargetChanged(this);
            }
        }

        public Point SourcePoint
        {
            get => _sourceNode is Node node ? new Point(node.OffsetX + node.UnitWidth / 2, node.OffsetY + node.UnitHeight) : _sourcePoint;
            set { _sourcePoint = value; InvalidateVisual(); }
        }

        public Point TargetPoint
        {
            get => _targetNode is Node node ? new Point(node.OffsetX + node.UnitWidth / 2, node.OffsetY) : _targetPoint;
            set { _targetPoint = value; InvalidateVisual(); }
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                if (_isSelected == value) return;
                _isSelected = value;
                InvalidateVisual();
                _diagram?.OnItemSelectionChanged(this, value);
            }
        }

        SfDiagram IDiagramItem.Diagram { get => _diagram; set => _diagram = value; }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            _diagram?.OnItemClicked(this, e.ClickCount);
            e.Handled = true;
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            Point source = SourcePoint, target = TargetPoint;
            double middleY = (source.Y + target.Y) / 2;
            var geometry = new StreamGeometry();
            using (var context = geometry.Open())
            {
                context.BeginFigure(source, false, false);
                switch ((Segments as IEnumerable)?.OfType<IConnectorSegment>().FirstOrDefault())
                {
                    case CubicCurveSegment _:
                        context.BezierTo(new Point(source.X, middleY), new Point(target.X, middleY), target, true, false);
                        break;
                    case OrthogonalSegment _:
                        context.PolyLineTo(new[] { new Point(source.X, middleY), new Point(target.X, middleY), target }, true, false);
                        break;
                    default:
                        context.LineTo(target, true, false);
                        break;
                }
            }

            drawingContext.DrawGeometry(null, new Pen(IsSelected ? Brushes.DodgerBlue : Brushes.Black, 1), geometry);

            if ((Annotations as IEnumerable)?.OfType<IAnnotation>().FirstOrDefault() is AnnotationEditorViewModel annotation && annotation.Content != null)
            {
                var text = new FormattedText(annotation.Content.ToString(), CultureInfo.CurrentUICulture, FlowDirection.LeftToRight,
                    new Typeface("Segoe UI"), 11, Brushes.Black, VisualTreeHelper.GetDpi(this).PixelsPerDip);
                drawingContext.DrawText(text, source + (target - source) * annotation.Offset.X);
            }
        }

        /// <summary>The content's text, so two connectors for the same item read alike.</summary>
        public override string ToString() => Content?.ToString() ?? base.ToString();
    }

    [Flags]
    public enum ConnectorConstraints
    {
        Selectable = 1 << 0, EndThumbs = 1 << 1, SegmentThumbs = 1 << 2, InheritBridging = 1 << 3, InheritRouting = 1 << 4,
        InheritSnapping = 1 << 5, InheritSnapToObject = 1 << 6, InheritSmoothness = 1 << 7, InheritMenu = 1 << 8,
        InheritPortVisibility = 1 << 9, InConnect = 1 << 10, OutConnect = 1 << 11, InheritAllowPan = 1 << 12, Delete = 1 << 13,
        BridgeObstacle = 1 << 14, InheritHitPadding = 1 << 15, ThemeStyle = 1 << 16, InheritAutomaticPortCreation = 1 << 17,
        InheritRestrictNegativeAxisDragDrop = 1 << 18
    }

    public interface IConnectorSegment
    {
    }

    public class CubicCurveSegment : IConnectorSegment
    {
    }

    public class OrthogonalSegment : IConnectorSegment
    {
    }

    public interface IAnnotation
    {
        /// <summary>Where the annotation sits along its connector: X is the fraction from source to target.</summary>
        Point Offset { get; set; }
    }

    public enum RotationReference { Page }

    /// <summary>Holds the layout that <see cref="DirectedTreeLayout.UpdateLayout"/> applies to the diagram it is given to.</summary>
    public class LayoutManager
    {
        public DirectedTreeLayout Layout { get; set; }
    }

    /// <summary>Prints the diagram page through the WPF print dialog.</summary>
    public class PrintingService
    {
        private readonly SfDiagram _diagram;

        internal PrintingService(SfDiagram diagram) => _diagram = diagram;

        public Stretch PrintPreviewStretch { get; set; } = Stretch.Uniform;
        public bool ShowDialog { get; set; }

        public void Print()
        {
            var dialog = new PrintDialog();
            if (ShowDialog && dialog.ShowDialog() != true) return;
            dialog.PrintVisual(_diagram.RenderPage(dialog.PrintableAreaWidth, dialog.PrintableAreaHeight, PrintPreviewStretch), "Diagram");
        }
    }
}

namespace Syncfusion.UI.Xaml.Diagram.Controls
{
    /// <summary>A connector label: its content is written along the connector at <see cref="Offset"/>.</summary>
    public class AnnotationEditorViewModel : IAnnotation
    {
        public Point Offset { get; set; } = new Point(0.5, 0.5);
        public double Length { get; set; }
        public double Displacement { get; set; }
        public object Content { get; set; }
        public ContentEditorMode Mode { get; set; }
        public DataTemplate EditTemplate { get; set; }
        public DataTemplate ViewTemplate { get; set; }
        public RotationReference RotationReference { get; set; }
    }

    public enum ContentEditorMode { View }
}
