/*
 * Draws a list of equipment nodes and their connectors as a top-to-bottom schematic in a
 * Syncfusion diagram. The diagram is rebuilt whenever RootEquipmentNodes receives a different
 * non-null list. BuildDiagram clears the diagram and walks each root's OutConnectors recursively
 * to create diagram Node and Connector objects. It then either lets a DirectedTreeLayout place
 * them or, when the non-legacy appearance is on and some equipment has more than one incoming
 * connector, rebuilds with shared nodes and places them through a grid of SchematicNodeTree
 * objects. Diagram selection and double-tap events are turned into the control's equipment events,
 * and a flag silences them while the Find methods select items in code. Image export, printing and
 * wheel zoom all act on the same DiagramControl.
 */
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.EventArguments;
using Calrerel.Stratus.Works.Revit.Models;
using Syncfusion.UI.Xaml.Diagram;
using Syncfusion.UI.Xaml.Diagram.Controls;
using Syncfusion.UI.Xaml.Diagram.Layout;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for ElectricalSchematicControl.xaml
    /// </summary>
    public partial class ElectricalSchematicControl : UserControl
    {
        /// <summary>
        /// Registered under the name "RootEquipmentNode", while the CLR wrapper is
        /// RootEquipmentNodes. The change callback passes old and new values to
        /// OnRootEquipmentNodePropertyChanged, and any value that is not a
        /// List&lt;EquipmentNode&gt; arrives there as null.
        /// </summary>
        public static readonly DependencyProperty RootEquipmentNodeProperty =
            DependencyProperty.Register("RootEquipmentNode", typeof(List<EquipmentNode>), typeof(ElectricalSchematicControl),
            new PropertyMetadata(null)
            {
                PropertyChangedCallback = (d, e) => ((ElectricalSchematicControl)d).OnRootEquipmentNodePropertyChanged(e.OldValue as List<EquipmentNode>, e.NewValue as List<EquipmentNode>)
            });

        /// <summary>
        /// When true, a rebuilt diagram keeps the current zoom and scroll position, and neither
        /// FitToPage nor Reset is run after the rebuild.
        /// </summary>
        public static readonly DependencyProperty PreserveZoomAndLocationProperty =
            DependencyProperty.Register(nameof(PreserveZoomAndLocation), typeof(Boolean), typeof(ElectricalSchematicControl),
            new PropertyMetadata(false));

        /// <summary>
        /// True selects orthogonal connector segments, one diagram node per path that reaches an
        /// equipment (with NodeDisplayCount filled in) and the library tree layout. False selects
        /// cubic curves and, for systems with shared equipment, the custom grid layout.
        /// </summary>
        public static readonly DependencyProperty UseLegacySchematicAppearanceProperty =
            DependencyProperty.Register(nameof(UseLegacySchematicAppearance), typeof(Boolean), typeof(ElectricalSchematicControl),
            new PropertyMetadata(false));

        public static readonly DependencyProperty ProjectPercentCompleteProperty =
            DependencyProperty.Register(nameof(ProjectPercentComplete), typeof(double), typeof(ElectricalSchematicControl),
            new PropertyMetadata((double)0));

        /// <summary>
        /// Read only when PreserveZoomAndLocation is false. True fits the whole diagram to the page
        /// with a 10-unit margin after each rebuild; false resets zoom and pan instead.
        /// </summary>
        public static readonly DependencyProperty FitDiagramOnEquipmentNodeChangeProperty =
            DependencyProperty.Register(nameof(FitDiagramOnEquipmentNodeChange), typeof(Boolean), typeof(ElectricalSchematicControl),
            new PropertyMetadata(false));

        /// <summary>
        /// Set to true only around the IsSelected = true assignments in the Find methods, so
        /// OnDiagramItemSelected and OnDiagramItemUnselected return early and raise no events for
        /// selections made in code.
        /// </summary>
        private bool _bInFindRevitElementInSchematic = false;

        /// <summary>
        /// Grid cell sizes in diagram units for LayoutSchematicForRedundantPower. Row and column
        /// indexes within a tree are multiplied by rowOffSetDefault and columnOffsetDefault,
        /// columnOffsetDefault also separates neighbouring trees, and treeRowOffsetDefault is the
        /// base gap between rows of trees used by GetTreeRowSpacing.
        /// </summary>
        double rowOffSetDefault = 400;
        double treeRowOffsetDefault = 400;
        double columnOffsetDefault = 400;

        /// <summary>
        /// Assigning a new list instance triggers a full rebuild. Adding to or removing from the
        /// current list does not, because the property value itself does not change.
        /// </summary>
        public List<EquipmentNode> RootEquipmentNodes
        {
            get { return (List<EquipmentNode>)GetValue(RootEquipmentNodeProperty); }
            set { SetValue(RootEquipmentNodeProperty, value); }
        }


        /// <summary>
        /// Rebuilds only for a non-null list that is a different reference from the old one;
        /// setting null leaves the current drawing in place. After the rebuild, the view is fit,
        /// reset or left alone according to the two view flags.
        /// </summary>
        private void OnRootEquipmentNodePropertyChanged(List<EquipmentNode> oldValue, List<EquipmentNode> newValue)
        {
            if (newValue != null && newValue != oldValue)
            {
                BuildDiagram(newValue);

                if (PreserveZoomAndLocation == false)
                {
                    var info = (IGraphInfo)DiagramControl.Info;

                    if (FitDiagramOnEquipmentNodeChange)
                    {
                        info.Commands.FitToPage.Execute(new FitToPageParameter { Margin = new Thickness(10), FitToPage = Syncfusion.UI.Xaml.Diagram.FitToPage.FitToPage });
                    }
                    else if (!info.Viewport.IsEmpty)
                    {
                        // Reset is skipped while the viewport is still empty, which is the case
                        // before the diagram has been laid out on screen.
                        info.Commands.Reset.Execute(new ResetParameter { Reset = Syncfusion.UI.Xaml.Diagram.Reset.ZoomPan });
                    }

                    // Forces measure and arrange so the new node positions and zoom take effect
                    // before the method returns.
                    DiagramControl.UpdateLayout();
                }
            }
        }

        public bool PreserveZoomAndLocation
        {
            get { return (bool)GetValue(PreserveZoomAndLocationProperty); }
            set { SetValue(PreserveZoomAndLocationProperty, value); }
        }

        public bool UseLegacySchematicAppearance
        {
            get { return (bool)GetValue(UseLegacySchematicAppearanceProperty); }
            set { SetValue(UseLegacySchematicAppearanceProperty, value); }
        }

        public double ProjectPercentComplete
        {
            get { return (double)GetValue(ProjectPercentCompleteProperty); }
            set { SetValue(ProjectPercentCompleteProperty, value); }
        }

        public bool FitDiagramOnEquipmentNodeChange
        {
            get { return (bool)GetValue(FitDiagramOnEquipmentNodeChangeProperty); }
            set { SetValue(FitDiagramOnEquipmentNodeChangeProperty, value); }
        }

        public ElectricalSchematicControl()
        {
            // InitializeComponent must run first because DiagramControl and the resource templates
            // used by CreateNode and CreateConnector come from the XAML.
            InitializeComponent();

            InitializeDiagramControl();
        }

        private void InitializeDiagramControl()
        {
            // Installs the tree layout that the legacy path and simple diagrams use. BuildDiagram
            // replaces it with a fresh one before each library layout pass and sets it to null for
            // diagrams of one node or none.
            DiagramControl.LayoutManager = BuildLayoutManagerForDiagram();
            // Removes the built-in pan and zoom gestures. Zooming happens only through
            // DiagramControl_MouseWheel, which issues zoom commands itself.
            DiagramControl.Constraints = DiagramControl.Constraints & ~GraphConstraints.EnablePan & ~GraphConstraints.EnableZoom;

            // The four handlers are attached once for the lifetime of the control, and every later
            // rebuild reuses the same Info object.
            var info = (IGraphInfo)DiagramControl.Info;
            info.ItemUnSelectedEvent += OnDiagramItemUnselected;
            info.ItemSelectedEvent += OnDiagramItemSelected;
            info.ItemDoubleTappedEvent += OnDiagramItemDoubleTappedEvent;
            info.ConnectorTargetChangedEvent += OnConnectorTargetChangedEvent;
        }

        /// <summary>
        /// Returns a new top-to-bottom tree layout centred in the page, with 180 units between
        /// levels, 4 between siblings and 5 between subtrees.
        /// </summary>
        private LayoutManager BuildLayoutManagerForDiagram()
        {
            return new LayoutManager()
            {
                Layout = new DirectedTreeLayout()
                {
                    HorizontalAlignment = HorizontalAlignment.Center,
                    VerticalAlignment = VerticalAlignment.Center,
                    HorizontalSpacing = 4,
                    VerticalSpacing = 180,
                    SpaceBetweenSubTrees = 5,
                    Margin = new Thickness(5, 5, 5, 5),
                    Orientation = Syncfusion.UI.Xaml.Diagram.Layout.TreeOrientation.TopToBottom
                }
            };
        }

        /// <summary>
        /// Removes the first diagram node whose Content is this same EquipmentNode instance.
        /// Content is typed as object, so the match is by reference. Connectors attached to the
        /// node are left in place, and nothing happens if there is no match or Nodes is not an
        /// IList&lt;object&gt;.
        /// </summary>
        public void DeleteEquipmentNode(EquipmentNode node)
        {
            IList<object> nodeCollection = this.DiagramControl.Nodes as IList<object>;
            if (nodeCollection != null)
            {
                for (int i = 0; i < nodeCollection.Count; i++)
                {
                    Node nodeElement = nodeCollection[i] as Node;
                    if (nodeElement != null && nodeElement.Content == node)
                    {
                        nodeCollection.RemoveAt(i);
                        // Stopping after RemoveAt means only the first match is removed, and the
                        // loop never reads an index shifted by the removal.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Same reference match and first-only removal as DeleteEquipmentNode, applied to
        /// Connector.Content.
        /// </summary>
        public void DeleteEquipmentConnector(EquipmentConnector connector)
        {
            IList<object> connectorCollection = this.DiagramControl.Connectors as IList<object>;
            if (connectorCollection != null)
            {
                for (int i = 0; i < connectorCollection.Count; i++)
                {
                    Connector connectorElement = connectorCollection[i] as Connector;
                    if (connectorElement != null && connectorElement.Content == connector)
                    {
                        connectorCollection.RemoveAt(i);
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Asks for a file name, fits the diagram, enlarges the page so it covers every node,
        /// exports with an encoder chosen from the file extension, and then restores the page size.
        /// Cancelling the dialog changes nothing.
        /// </summary>
        public void ExportImage()
        {
            System.Windows.Forms.SaveFileDialog diag = new System.Windows.Forms.SaveFileDialog();
            diag.Filter = "BMP Files (*.bmp)|*.bmp|GIF Files (*.gif)|*.gif|JPG Files (*.jpg)|*.jpg|PNG Files (*.png)|*.png";
            // FilterIndex is 1-based, so 4 preselects the PNG entry, matching the default name
            // "Image.png".
            diag.FilterIndex = 4;
            diag.FileName = "Image.png";
            if (diag.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var graphInfo = (IGraphInfo)DiagramControl.Info;
                ///*Fit the diagram content into the diagram page.*/
                graphInfo.Commands.FitToPage.Execute(new FitToPageParameter { Margin = new Thickness(10), FitToPage = Syncfusion.UI.Xaml.Diagram.FitToPage.FitToPage });
                // Applies the fit before node extents are measured and the page size is changed.
                DiagramControl.UpdateLayout();
                var rect = GetPageClip((IList<object>)DiagramControl.Nodes);
                var oldPageWidth = DiagramControl.PageSettings.PageWidth;
                var oldPageHeight = DiagramControl.PageSettings.PageHeight;
                // Each page side is the larger of the control's rendered size and the node extent.
                // For example, ActualWidth 900 with a node extent of 1650 gives a page width of
                // 1650, so the PageSettings export mode includes every node.
                DiagramControl.PageSettings.PageWidth = DiagramControl.ActualWidth > rect.Width ? DiagramControl.ActualWidth : rect.Width;
                DiagramControl.PageSettings.PageHeight = DiagramControl.ActualHeight > rect.Height ? DiagramControl.ActualHeight : rect.Height;
                BitmapEncoder encoder;
                // Uses the last three characters, lowercased. "Feed.PNG" gives "png", while
                // "plan.jpeg" gives "peg" and falls to the default branch.
                var dot = diag.FileName.Substring(diag.FileName.Length - 3).ToLower();
                switch (dot)
                {
                    case "bmp":
                        encoder = new BmpBitmapEncoder();
                        break;
                    case "gif":
                        encoder = new GifBitmapEncoder();
                        break;
                    case "jpg":
                        encoder = new JpegBitmapEncoder();
                        break;
                    case "png":
                        encoder = new PngBitmapEncoder();
                        break;
                    // An unknown extension restores the original page size and returns without
                    // exporting.
                    default:
                        DiagramControl.PageSettings.PageWidth = oldPageWidth;
                        DiagramControl.PageSettings.PageHeight = oldPageHeight;
                        return;
                }

                DiagramControl.ExportSettings = new Syncfusion.UI.Xaml.Diagram.ExportSettings()
                {                    
                    FileName = diag.FileName,
                    ExportMode = Syncfusion.UI.Xaml.Diagram.ExportMode.PageSettings,
                    ImageStretch = Stretch.Fill,
                    ExportBitmapEncoder = encoder
                };                
                
                DiagramControl.Export();

                // Restores the page size saved before the export so the on-screen page does not
                // keep the enlarged size.
                DiagramControl.PageSettings.PageWidth = oldPageWidth;
                DiagramControl.PageSettings.PageHeight = oldPageHeight;
            }
        }

        /// <summary>
        /// Computes the node extent from the minimum and maximum OffsetX and OffsetY over all
        /// nodes, then adds the first node's size. Every node from CreateNode is 250 by 45, so
        /// nodes at X 100 and 900 give a width of 900 - 100 + 250 = 1050. An empty collection
        /// returns a 1 by 1 rectangle at the origin.
        /// </summary>
        private Rect GetPageClip(IList<object> nodes)
        {
            if (nodes.Any())
            {
                double x = double.MaxValue, y = double.MaxValue, maxX = double.MinValue, maxY = double.MinValue;
                foreach (Node node in nodes)
                {
                    if (node.OffsetX > maxX)
                    {
                        maxX = node.OffsetX;
                    }
                    if (node.OffsetX < x)
                    {
                        x = node.OffsetX;
                    }
                    if (node.OffsetY > maxY)
                    {
                        maxY = node.OffsetY;
                    }
                    if (node.OffsetY < y)
                    {
                        y = node.OffsetY;
                    }
                }
                double nodeWidth = ((Node)nodes.First()).UnitWidth;
                double nodeHeight = ((Node)nodes.First()).UnitHeight;
                double width = (maxX - x + nodeWidth);
                double height = (maxY - y + nodeHeight);
                // Rounds half values away from zero, so a width of 1050.5 becomes 1051.
                double offsetx = System.Math.Round(width, 0, MidpointRounding.AwayFromZero);
                double offsety = System.Math.Round(height, 0, MidpointRounding.AwayFromZero);
                return new Rect(x, y, offsetx, offsety);
            }
            else
            {
                return new Rect(0, 0, 1, 1);
            }
        }

        /// <summary>
        /// Stretches the preview to fill the page, shows the printer dialog, and then starts
        /// printing.
        /// </summary>
        public void PrintDiagram()
        {
            /*Specify the stretch behavior.*/
            DiagramControl.PrintingService.PrintPreviewStretch = Stretch.Fill;
            /*Shows a dialog box that contains printing options*/
            DiagramControl.PrintingService.ShowDialog = true;
            /*Begins printing process.*/
            DiagramControl.PrintingService.Print();
        }

        /// <summary>
        /// These events are raised with the sender the diagram passed to the handler, not with this
        /// control. EquipmentConnector values come from the connector's first annotation.
        /// </summary>
        public event EventHandler<EquipmentConnectorEventArgs> EquipmentConnectorDoubleTapped;
        public event EventHandler<EquipmentConnectorEventArgs> EquipmentConnectorSelected;
        public event EventHandler<EquipmentNodeEventArgs> EquipmentNodeDoubleTapped;
        public event EventHandler<EquipmentNodeEventArgs> EquipmentNodeSelected;

        /// <summary>
        /// After a connector's target changes, sets the Offset of its first annotation by direction
        /// and curve type. If either end is not attached to a node, nothing changes. The target's
        /// EquipmentNode decides whether it has several feeders.
        /// </summary>
        private void OnConnectorTargetChangedEvent(object sender, ChangeEventArgs<object, ConnectorChangedEventArgs> args)
        {
            var connector = args.Item as Syncfusion.UI.Xaml.Diagram.IConnector;
            if (connector.TargetNode is null || connector.SourceNode is null) { return; }
            var node = (connector.TargetNode as Node).Content as EquipmentNode;

            var segments = connector.Segments as ObservableCollection<IConnectorSegment>;

            // Both comparisons are strict. For example, source (100, 50) and target (400, 300)
            // take this branch, while a vertically aligned pair with equal X values takes the else
            // branch.
            if (connector.SourcePoint.X < connector.TargetPoint.X && connector.SourcePoint.Y < connector.TargetPoint.Y)
            {
                // A target fed by more than one connector with a cubic first segment gets (0.33,
                // 0.33). Every other case in this branch gets (1, 0.9).
                if (node.InConnectors.Count > 1)
                {
                    if (segments.Count > 0 && segments[0].GetType() == typeof(CubicCurveSegment))
                    {
                        (connector.Annotations as ObservableCollection<IAnnotation>)[0].Offset = new Point(0.33, 0.33);
                    }
                    else
                    {
                        (connector.Annotations as ObservableCollection<IAnnotation>)[0].Offset = new Point(1, 0.9); // Left0/Right1
                    }
                }
                else
                {
                    (connector.Annotations as ObservableCollection<IAnnotation>)[0].Offset = new Point(1, 0.9); // Left0/Right1
                }
            }
            else
            {
                // Mirror of the branch above: (0.67, 0.33) for a cubic connector into a shared
                // target, otherwise (0, 0.9).
                if (node.InConnectors.Count > 1)
                {
                    if (segments.Count > 0 && segments[0].GetType() == typeof(CubicCurveSegment))
                    {
                        (connector.Annotations as ObservableCollection<IAnnotation>)[0].Offset = new Point(0.67, 0.33);
                    }
                    else
                    {
                        (connector.Annotations as ObservableCollection<IAnnotation>)[0].Offset = new Point(0, 0.9); // Left0/Right1
                    }
                }
                else
                {
                    (connector.Annotations as ObservableCollection<IAnnotation>)[0].Offset = new Point(0, 0.9); // Left0/Right1
                }
            }
        }

        /// <summary>
        /// For a node, raises EquipmentNodeDoubleTapped with its EquipmentNode. For a connector,
        /// takes the EquipmentConnector from the first annotation's Content, set in
        /// CreateAnnotations, rather than from Connector.Content. Nothing is raised when there are
        /// no subscribers or the content types do not match.
        /// </summary>
        private void OnDiagramItemDoubleTappedEvent(object sender, DiagramEventArgs args)
        {
            if (args.Item is Node node && node.Content is EquipmentNode)
            {
                var equipmentNode = (node.Content as EquipmentNode);
                if (equipmentNode != null && EquipmentNodeDoubleTapped != null)
                {
                    EquipmentNodeDoubleTapped.Invoke(sender, new EquipmentNodeEventArgs { EquipmentNode = equipmentNode });
                }
            }
            else if (args.Item is Connector connector)
            {
                if(connector.Annotations != null)
                {
                    var annotationList = connector.Annotations as ObservableCollection<IAnnotation>;

                    if (annotationList.Count > 0 && annotationList[0] is AnnotationEditorViewModel)
                    {
                        AnnotationEditorViewModel aa = (annotationList)[0] as AnnotationEditorViewModel;
                        if (aa.Content != null)
                        {
                            var aac = aa.Content as EquipmentConnector;
                            if (aac != null)
                            {
                                if (EquipmentConnectorDoubleTapped != null)
                                {
                                    EquipmentConnectorDoubleTapped.Invoke(sender, new EquipmentConnectorEventArgs { EquipmentConnector = aac });
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Skipped entirely during selection made by the Find methods. Otherwise it clears the
        /// selector's InteractiveZoomPan flag on every selection and raises the node or connector
        /// event.
        /// </summary>
        private void OnDiagramItemSelected(object sender, DiagramEventArgs args)
        {
            if (_bInFindRevitElementInSchematic) { return; }

            var selItems = this.DiagramControl.SelectedItems as Syncfusion.UI.Xaml.Diagram.SelectorViewModel;
            selItems.SelectorConstraints &= ~SelectorConstraints.InteractiveZoomPan;

            if (args.Item is Node node && node.Content is EquipmentNode)
            {
                var equipmentNode = (node.Content as EquipmentNode);
                if (equipmentNode != null && EquipmentNodeSelected != null)
                {
                    EquipmentNodeSelected.Invoke(sender, new EquipmentNodeEventArgs { EquipmentNode = equipmentNode });
                }
            }
            else if (args.Item is Connector connector)
            {
                if (connector.Annotations != null)
                {
                    var annotationList = connector.Annotations as ObservableCollection<IAnnotation>;

                    if (annotationList.Count > 0 && annotationList[0] is AnnotationEditorViewModel)
                    {
                        AnnotationEditorViewModel aa = (annotationList)[0] as AnnotationEditorViewModel;
                        if (aa.Content != null)
                        {
                            var aac = aa.Content as EquipmentConnector;
                            // Marks the model connector as selected and calls
                            // NotifyPropertiesChanged so anything bound to it, such as the
                            // annotation template, can refresh.
                            aac.Selected = true;
                            aac.NotifyPropertiesChanged();
                            if (aac != null)
                            {
                                if (EquipmentConnectorSelected != null)
                                {
                                    EquipmentConnectorSelected.Invoke(sender, new EquipmentConnectorEventArgs { EquipmentConnector = aac });
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reverses the connector's Selected flag when it loses selection; nodes are ignored and no
        /// event is raised. Deselection done by the Find methods is not guarded, so it still
        /// reaches this handler.
        /// </summary>
        private void OnDiagramItemUnselected(object sender, DiagramEventArgs args)
        {
            if (_bInFindRevitElementInSchematic) { return; }

            if (args.Item is Connector connector)
            {
                if (connector.Annotations != null)
                {
                    var annotationList = connector.Annotations as ObservableCollection<IAnnotation>;

                    if (annotationList.Count > 0 && annotationList[0] is AnnotationEditorViewModel)
                    {
                        AnnotationEditorViewModel aa = (annotationList)[0] as AnnotationEditorViewModel;
                        if (aa.Content != null)
                        {
                            var aac = aa.Content as EquipmentConnector;
                            aac.Selected = false;
                            aac.NotifyPropertiesChanged();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Performs a full rebuild. The first pass creates a fresh diagram node each time an
        /// equipment is reached from a root. A second pass with shared nodes runs only in the
        /// non-legacy appearance with redundant feeds. Positions then come from either the custom
        /// grid or the library layout.
        /// </summary>
        private void BuildDiagram(List<EquipmentNode> equipmentNodes)
        {
            // Counts how many diagram nodes were created per EquipmentNode.Key through
            // CountNodeInstances. A panel reached through two breakers counts 2 after the first
            // pass.
            var nodesAdded = new Dictionary<string, int>();
            
            // Both collections are cleared before building, so every rebuild starts from an empty
            // diagram.
            var nodes = this.DiagramControl.Nodes as ICollection<object>;
            var connectors = DiagramControl.Connectors as ICollection<object>;

            /* Clear out the current diagram to prepare for a new rendering. */
            nodes.Clear();
            connectors.Clear();

            if (equipmentNodes != null)
			{
                // Each entry in the list is treated as a root and expanded through
                // AddChildNodeVMs.
                foreach (var equipmentNode in equipmentNodes)
                {
                    var nodeElement = CreateNode(equipmentNode, nodes, nodesAdded);
                    AddChildNodeVMs(nodesAdded, equipmentNode, nodeElement, nodes, connectors, true);

                    if (UseLegacySchematicAppearance)
                    {
                        // In the legacy appearance, copies the instance counts into
                        // NodeDisplayCount on every node built so far.
                        ProcessNodesAddedMultipleTimes(nodes, nodesAdded);
                    }
                }

                // Checks the equipment data rather than the diagram: one EquipmentNode with two or
                // more InConnectors is enough to make this true.
                var hasRedundantPowerSystem = nodes.Where(x => (x as Node).Content is EquipmentNode eqpNode && eqpNode.InConnectors.Count > 1).Count() > 0;
                // The second pass rebuilds with AddChildNodeVMsWithRedundancy. It reuses a diagram
                // node when addedNodes already holds the destination's Name, so a fed equipment
                // can receive one connector from each parent instead of being drawn again.
                if(UseLegacySchematicAppearance == false && hasRedundantPowerSystem == true)
                {
                    // Rebuild diagram, this time - adding redundant nodes.
                    nodesAdded.Clear();
                    nodes.Clear();
                    connectors.Clear();
                    foreach (var equipmentNode in equipmentNodes)
                    {
                        var nodeElement = CreateNode(equipmentNode, nodes, nodesAdded);
                        AddChildNodeVMsWithRedundancy(nodesAdded, equipmentNode, nodeElement, nodes, connectors, UseLegacySchematicAppearance);
                    }
                }

                // With zero or one node nothing is positioned, and the layout manager is removed
                // so the library does not arrange it.
                if (nodes.Count > 1)
                {
                    try
                    {
                        if (UseLegacySchematicAppearance == false && hasRedundantPowerSystem == true)
                        {
                            /* Get the steps to layout the schematic. */
                            var nodeTreeList = BuildSchematicTreesFromNodes(nodes, connectors);
                            nodeTreeList = LayoutSchematicNodeTreesIntoGrid(nodeTreeList);
                            LayoutSchematicForRedundantPower(nodeTreeList, nodes);
                        }
                        else
                        {
                            /* Use SF's native layout manager. */
                            DiagramControl.LayoutManager = BuildLayoutManagerForDiagram();

                            if (DiagramControl?.LayoutManager?.Layout != null)
                            {
                                try
                                {
                                    DiagramControl.LayoutManager.Layout.UpdateLayout();
                                }
                                catch (Exception e)
                                {
                                    LogManager.Logger.Error(e, "Error in LayoutManager.Layout.UpdateLayout()");
                                }
                            }
                        }
                        
                        /* Shift nodes not found in the feeder schedule grid. */
                        ShiftNodesNotFoundInTheFeederSchedule(equipmentNodes);

                        /* Get connection direction to handle opening down/up symbols. */
                        var downSideConnectors = this.GetUpsideDownConnectors(connectors, nodes);
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // Clearing the layout manager keeps a single node where it was created instead
                    // of having the tree layout move it.
                    this.DiagramControl.LayoutManager = null;
                }
            }
        }

        /// <summary>
        /// Collects connectors whose target node is not below the source node. Y grows downward, so
        /// a target at OffsetY 400 with its source also at 400 is included. Source and target nodes
        /// are found by the first EquipmentNode whose DisplayName matches the connector's Origin or
        /// Destination.
        /// </summary>
        private List<Connector> GetUpsideDownConnectors(ICollection<object> connectors, ICollection<object> nodes)
        {
            var downSideConnectors = new List<Connector>();
            foreach (Connector connector in connectors)
            {
                var sourceNode = nodes.FirstOrDefault(x => (x as Node).Content is EquipmentNode bulb && bulb.DisplayName == (connector.Content as EquipmentConnector).Origin.DisplayName);
                var targetNode = nodes.FirstOrDefault(x => (x as Node).Content is EquipmentNode bulb && bulb.DisplayName == (connector.Content as EquipmentConnector).Destination.DisplayName);

                if ((targetNode as Node).OffsetY <= (sourceNode as Node).OffsetY)
                {
                    downSideConnectors.Add(connector);
                }
            }

            return downSideConnectors;
        }

        /// <summary>
        /// Sets each diagram node's NodeDisplayCount to the number of diagram nodes built for the
        /// same Key. A panel drawn twice shows 2 on both copies. Every node's Content must be an
        /// EquipmentNode for the cast.
        /// </summary>
        private void ProcessNodesAddedMultipleTimes(ICollection<object> nodes, Dictionary<string, int> nodesAdded)
        {
            foreach (Node sfNode in nodes)
            {
                var equipmentNode = (EquipmentNode)sfNode.Content;
                equipmentNode.NodeDisplayCount = nodesAdded[equipmentNode.Key];
            }
        }
       
        /// <summary>
        /// Places the tree root at grid cell (0, 0), assigns rows with AddRowDataRecursive, then
        /// columns with AddColumnData. Height is the largest row, plus 1 when the tree has no
        /// redundant terminations. Width is the largest column plus 1: leaves at row 2 give Height
        /// 3, and columns 0 to 3 give Width 4.
        /// </summary>
        private void SetSchematicNodeTreeLayoutData(ICollection<object> nodes, SchematicNodeTree schematicNodeTree)
        {
            // The root diagram node is found by DisplayName, taking the first node whose equipment
            // matches.
            var rootNode = nodes.FirstOrDefault(n => (n as Node).Content is EquipmentNode eqpNode && eqpNode.DisplayName == schematicNodeTree.RootNode.DisplayName) as Node;
            schematicNodeTree.LayoutDataDictionary.Add(rootNode, new Point(0, 0));

            AddRowDataRecursive(rootNode, nodes, schematicNodeTree);
            AddColumnData(nodes, schematicNodeTree);

            schematicNodeTree.Height = schematicNodeTree.LayoutDataDictionary.OrderByDescending(x => x.Value.Y).First().Value.Y;
            if(schematicNodeTree.HasRedundantTerminations == false) { schematicNodeTree.Height += 1; }

            schematicNodeTree.Width = 1 + schematicNodeTree.LayoutDataDictionary.OrderByDescending(x => x.Value.X).First().Value.X;
        }

        /// <summary>
        /// Runs two passes over the tree's grid entries. The first, from the deepest row upward,
        /// computes BranchWidth so a child's width is known before its parent sums it. The second,
        /// from the top row down, turns those widths into column positions.
        /// </summary>
        private void AddColumnData(ICollection<object> nodes, SchematicNodeTree schematicNodeTree)
        {
            foreach (var dg in schematicNodeTree.LayoutDataDictionary.GroupBy(x => x.Value.Y).OrderByDescending(x => x.Key))
            {                
                foreach (var node in dg)
                {
                    var equipmentNode = node.Key.Content as EquipmentNode;
                    double branchWidth = 0;
                    // A node counts as one column wide when it has no outgoing connectors, or when
                    // it is fed by several connectors and is not this tree's root. Otherwise its
                    // width is the sum of its destinations' BranchWidth: two leaves plus a child
                    // with three leaves give 1 + 1 + 3 = 5.
                    if (equipmentNode.OutConnectors.Count == 0 || (equipmentNode.InConnectors.Count > 1 && equipmentNode != schematicNodeTree.RootNode))
                    {
                        branchWidth = 1;
                    }
                    else
                    {
                        foreach (var conn in equipmentNode.OutConnectors)
                        {
                            if (conn.Destination != null)
                            {
                                branchWidth += conn.Destination.BranchWidth;
                            }
                        }
                    }

                    equipmentNode.BranchWidth = branchWidth;
                }
            }

            foreach (var dg in schematicNodeTree.LayoutDataDictionary.GroupBy(x => x.Value.Y).OrderBy(x => x.Key))
            {
                // Each row starts at column 0, and the running offset advances by each node's
                // BranchWidth so siblings sit side by side.
                var tempOffsetX = 0;
                for (int i = 0; i < dg.Count(); i++)
                {
                    var node = dg.ElementAt(i);
                    var equipmentNode = node.Key.Content as EquipmentNode;

                    var branchWidth = equipmentNode.BranchWidth;
                    // Only a node with exactly one feeder is aligned to its parent. Nodes with
                    // zero or several feeders just take the running offset.
                    if (equipmentNode.InConnectors.Count == 1)
                    {                        
                        var parentEquipmentNode = (node.Key.Content as EquipmentNode).InConnectors.First().Origin;

                        var parentNode = nodes.FirstOrDefault(x => (x as Node).Content is EquipmentNode chNode && chNode.Key == parentEquipmentNode.Key) as Node;

                        // A parent with a single outgoing connector puts the child directly in the
                        // parent's column, even if that moves the running offset back to the left.
                        if (parentEquipmentNode.OutConnectors.Count == 1)
                        {
                            tempOffsetX = Convert.ToInt32(schematicNodeTree.LayoutDataDictionary[parentNode].X);
                        }
                        else
                        {
                            var connectorIndex = parentEquipmentNode.OutConnectors.IndexOf(parentEquipmentNode.OutConnectors.FirstOrDefault(x => x.Destination == equipmentNode));
                            // Centres the children under the parent. For parent X 4, BranchWidth 3
                            // and connector index 1, the value is Convert.ToInt32(4 + 1 - 1.5) =
                            // Convert.ToInt32(3.5) = 4, because Convert rounds halves to even. The
                            // offset only moves right to reach this value, never left.
                            var rebaseX = Convert.ToInt32((schematicNodeTree.LayoutDataDictionary[parentNode].X + connectorIndex) - (parentEquipmentNode.BranchWidth / 2));

                            if (tempOffsetX < rebaseX)
                            {
                                tempOffsetX = rebaseX;
                            }
                        }
                    }
                    node = new KeyValuePair<Node, Point>(node.Key, new Point(tempOffsetX, node.Value.Y));
                    // Writes the new column back with the row unchanged, so later rows read
                    // updated parent columns.
                    schematicNodeTree.LayoutDataDictionary[node.Key] = node.Value;
                    tempOffsetX += Convert.ToInt32(branchWidth);
                }
            }
        }

        /// <summary>
        /// Turns the grid into diagram offsets. Rows of trees are laid out top to bottom and the
        /// trees of each row left to right by Column. A node's position is the tree's left edge
        /// plus column × 400, and the row top plus row × 400. The next tree starts 400 units right
        /// of the previous tree's rightmost node, and the next row starts below the deepest node
        /// plus GetTreeRowSpacing.
        /// </summary>
        private void LayoutSchematicForRedundantPower(List<SchematicNodeTree> schematicNodeTreeList, ICollection<object> nodes)
        {
            double yOffSet = 0;
            foreach (var rowTree in schematicNodeTreeList.GroupBy(x => x.Row).OrderBy(x => x.Key))
            {
                double treeXOffset = 0;
                double treeRowBottomYOffSet = 0;
                foreach (var schematicNodeTree in rowTree.OrderBy(x => x.Column))
                {
                    double rowXOffSet = 0;
                    double rowYOffSet = 0;
                    // The second OrderBy is stable, so entries end up ordered by X with Y breaking
                    // ties. GroupBy then yields row groups in the order each row first appears.
                    foreach (var nodePadding in schematicNodeTree.LayoutDataDictionary.OrderBy(x => x.Value.Y).OrderBy(x => x.Value.X).GroupBy(x => x.Value.Y))
                    {
                        for (int i = 0; i < nodePadding.Count(); i++)
                        {
                            var node = nodePadding.ElementAt(i);

                            // Finds the diagram node in the live collection by ID so the offsets
                            // are written to the node that is drawn.
                            var eqpNode = nodes.FirstOrDefault(x => (x as Node).ID == node.Key.ID) as Node;

                            // A tree skips its RedundantNodes. A shared node is positioned by the
                            // tree built with it as root, where it sits at cell (0, 0).
                            if (!schematicNodeTree.RedundantNodes.Contains(eqpNode.Content as EquipmentNode))
                            {
                                var offsetX = treeXOffset + (node.Value.X * columnOffsetDefault);
                                var offsetY = yOffSet + (node.Value.Y * rowOffSetDefault);

                                // A node still at exactly (0, 0) counts as unplaced and takes the
                                // computed position.
                                if (eqpNode.OffsetY is 0 && eqpNode.OffsetX is 0)
                                {
                                    eqpNode.OffsetX = offsetX;
                                    eqpNode.OffsetY = offsetY;

                                    if (eqpNode.OffsetY > treeRowBottomYOffSet)
                                    {
                                        rowYOffSet = eqpNode.OffsetY;                                        
                                    }
                                    if (eqpNode.OffsetX > rowXOffSet)
                                    {
                                        rowXOffSet = eqpNode.OffsetX;
                                    }
                                }
                                else if (eqpNode.OffsetX <= offsetX && eqpNode.OffsetY <= offsetY)
                                {
                                    eqpNode.OffsetX = offsetX;
                                    eqpNode.OffsetY = offsetY;

                                    if (eqpNode.OffsetY > treeRowBottomYOffSet)
                                    {
                                        rowYOffSet = eqpNode.OffsetY;
                                    }
                                    if (eqpNode.OffsetX > rowXOffSet)
                                    {
                                        rowXOffSet = eqpNode.OffsetX;
                                    }
                                }
                            }

                            if (rowYOffSet > treeRowBottomYOffSet)
                            {
                                treeRowBottomYOffSet = rowYOffSet;
                            }
                        }
                    }
                    // Example: a tree whose rightmost node lands at X 800 makes the next tree in
                    // the row start at 1200.
                    treeXOffset = rowXOffSet + columnOffsetDefault;
                }
                yOffSet = treeRowBottomYOffSet + GetTreeRowSpacing(rowTree);
            }
        }

        /// <summary>
        /// Returns 400 plus 400 for every four entries in the RedundantNodes lists of the row's
        /// trees, using double division. Six entries give 400 + 400 × 1.5 = 1000. The lists can
        /// repeat a node, and each repeat is counted.
        /// </summary>
        private double GetTreeRowSpacing(IGrouping<int, SchematicNodeTree> rowTree)
        {
            double outConnectorCount = 0;
            double redundantCount = 0;
            foreach(var schematicNodeTree in rowTree)
            {                
                redundantCount += schematicNodeTree.RedundantNodes.Count;
                foreach(var nd in schematicNodeTree.RedundantNodes)
                {
                    outConnectorCount += nd.OutConnectors.Count;
                }
            }

            return treeRowOffsetDefault + (treeRowOffsetDefault * (redundantCount / 4));
        }

        /// <summary>
        /// Moves the listed root equipment that has no outgoing connectors. Each one is raised by
        /// 55 units and spread right in steps of 260: the first is not moved sideways, the second
        /// by 260, the third by 520.
        /// </summary>
        private void ShiftNodesNotFoundInTheFeederSchedule(List<EquipmentNode> equipmentNodes)
        {
            var ctr = 0;
            foreach (var eqp in equipmentNodes)
            {
                if (eqp.OutConnectors.Count == 0)
                {
                    double xShift = 260 * ctr;
                    double yShift = -55;
                    this.ShiftSfNode(eqp, xShift, yShift);
                    ctr++;
                }
            }
        }

        /// <summary>
        /// Matches a diagram node by the text of node.ToString() between the first '=' and the next
        /// space, compared with the equipment Name. Only the first match is shifted.
        /// </summary>
        private void ShiftSfNode(EquipmentNode eqpNode, double xShift, double yShift)
        {
            foreach (Node node in (DiagramCollection)this.DiagramControl.Nodes)
            {
                if (node.ToString().Split('=')[1].Split(' ')[0] == eqpNode.Name)
                {
                    node.OffsetX += xShift;
                    node.OffsetY += yShift;
                    break;
                }
            }
        }

        /// <summary>
        /// Builds one tree per equipment with no feeders and one per equipment fed by more than one
        /// connector. Each tree gathers the nodes reachable from its root, stops at shared
        /// equipment, and gets grid layout data. The list is returned ordered by node count,
        /// largest first.
        /// </summary>
        private List<SchematicNodeTree> BuildSchematicTreesFromNodes(ICollection<object> nodes, ICollection<object> connectors)
        {
            List<SchematicNodeTree> schematicNodeTreeList = new List<SchematicNodeTree>();

            var rootNodes = nodes.Where(x => (x as Node).Content is EquipmentNode eqpNode && eqpNode.InConnectors.Count == 0).ToList();
            var redundantRootNodes = nodes.Where(x => (x as Node).Content is EquipmentNode eqpNode && eqpNode.InConnectors.Count > 1).ToList();

            foreach (var rootNode in rootNodes)
            {
                var equipmentNode = (rootNode as Node).Content as EquipmentNode;
                var schematicNodeTree = new SchematicNodeTree()
                {
                    HasRedundantTerminations = false,
                    HasRedundantRootNodes = false,
                };
                schematicNodeTree.Nodes.Add(equipmentNode);
                schematicNodeTree.RootNode = equipmentNode;

                AssignNodesToTreeRecursive(equipmentNode, schematicNodeTree, schematicNodeTreeList, nodes, connectors);
                schematicNodeTreeList.Add(schematicNodeTree);
            }

            foreach (var redundantRoot in redundantRootNodes)
            {
                var equipmentNode = (redundantRoot as Node).Content as EquipmentNode;
                var schematicNodeTree = new SchematicNodeTree()
                {
                    HasRedundantTerminations = false,
                    HasRedundantRootNodes = true,
                };
                schematicNodeTree.Nodes.Add(equipmentNode);
                schematicNodeTree.RootNode = equipmentNode;

                AssignNodesToTreeRecursive(equipmentNode, schematicNodeTree, schematicNodeTreeList, nodes, connectors);
                schematicNodeTreeList.Add(schematicNodeTree);
            }

            // Build schemaitic node tree maps of x,y layout data.
            foreach (var schematicTree in schematicNodeTreeList)
            {
                SetSchematicNodeTreeLayoutData(nodes, schematicTree);
            }

            schematicNodeTreeList = schematicNodeTreeList.OrderByDescending(x => x.Nodes.Count).ToList();

            return schematicNodeTreeList;
        }

        /// <summary>
        /// Follows diagram connectors whose EquipmentConnector.OriginName equals this equipment's
        /// Name. A shared destination (two or more InConnectors) is recorded in Nodes and
        /// RedundantNodes and is not descended into, because its subtree belongs to its own tree. A
        /// destination with no outgoing connectors becomes a termination, and any other destination
        /// is descended into.
        /// </summary>
        private void AssignNodesToTreeRecursive(EquipmentNode equipmentNode, SchematicNodeTree schematicNodeTree, List<SchematicNodeTree> schematicNodeTreeList, ICollection<object> nodes, ICollection<object> connectors)
        {
            var outConnectors = connectors.Where(x => (x as Connector).Content is EquipmentConnector conn && (conn.OriginName == equipmentNode.Name)).ToList();
            if (outConnectors.Count > 0)
            {
                foreach (var con in outConnectors)
                {
                    var dest = ((con as Connector).Content as EquipmentConnector).Destination;
                    if (dest.InConnectors.Count > 1)
                    {
                        if(schematicNodeTree.Nodes.Contains(dest) == false)
                        {
                            schematicNodeTree.Nodes.Add(dest);
                        }

                        // Added without a duplicate check, so breakers A and B in one tree that
                        // both feed panel P put P in RedundantNodes twice.
                        schematicNodeTree.RedundantNodes.Add(dest);
                        schematicNodeTree.HasRedundantTerminations = true;
                    }
                    else if (dest.OutConnectors.Count == 0)
                    {
                        if (schematicNodeTree.Nodes.Contains(dest) == false)
                        {
                            schematicNodeTree.Nodes.Add(dest);
                        }

                        schematicNodeTree.TerminationNodes.Add(dest);
                    }
                    else
                    {
                        if (schematicNodeTree.Nodes.Contains(dest) == false)
                        {
                            schematicNodeTree.Nodes.Add(dest);
                        }

                        AssignNodesToTreeRecursive(dest, schematicNodeTree, schematicNodeTreeList, nodes, connectors);
                    }
                }
            }
        }
        
        /// <summary>
        /// Assigns grid rows depth-first. Each destination in this tree gets the parent's row + 1,
        /// and a destination reached again at a deeper level is moved down, so its final row is the
        /// longest path from the root. The X written here is only a first guess that AddColumnData
        /// overwrites.
        /// </summary>
        private void AddRowDataRecursive(Node node, ICollection<object> nodes, SchematicNodeTree schematicNodeTree)
        {
            var equipmentNode = (node.Content as EquipmentNode);            
            if (equipmentNode.OutConnectors.Count > 0)
            {
                double y = 0;
                double x = 0;
                if (schematicNodeTree.LayoutDataDictionary.ContainsKey(node))
                {
                    x = schematicNodeTree.LayoutDataDictionary[node].X;
                    y = schematicNodeTree.LayoutDataDictionary[node].Y;
                }

                foreach (var connector in equipmentNode.OutConnectors)
                {
                    var destinationEquipmentNode = connector.Destination;
                    // A connector back to the same Name is ignored, which keeps the recursion from
                    // calling itself on the same node.
                    if (destinationEquipmentNode != null && destinationEquipmentNode.Name.Equals(equipmentNode.Name) == false)
                    {
                        var destinationNode = nodes.FirstOrDefault(x => (x as Node).Content is EquipmentNode eqpNode && eqpNode.Key == destinationEquipmentNode.Key) as Node;
                        if (destinationNode != null && schematicNodeTree.Nodes.Contains(destinationEquipmentNode))
                        {
                            if (!schematicNodeTree.LayoutDataDictionary.ContainsKey(destinationNode))
                            {
                                // Column guess: the parent's X plus the position of this connector
                                // among the parent's connectors. For a parent at X 2, the third
                                // destination starts at X 4.
                                schematicNodeTree.LayoutDataDictionary.Add(destinationNode, new Point(x, y + 1));
                            }
                            else  if(schematicNodeTree.LayoutDataDictionary[destinationNode].Y < y + 1)
                            {
                                schematicNodeTree.LayoutDataDictionary[destinationNode] = new Point(x, y + 1);
                            }

                            AddRowDataRecursive(destinationNode, nodes, schematicNodeTree);
                        }

                        // we need to add it regardless if it has been added to the schematicNodeTree.Nodes list.
                        x++;
                    }
                }
            }
        }

        /// <summary>
        /// Assigns each tree a grid Row and Column. Trees without shared children start at Row 0,
        /// with Column equal to their position in the list, and the trees that feed them are pushed
        /// to higher Row numbers. Rows are then tightened and flipped so feeding trees end up at
        /// the top, and columns are renumbered by SetSchematicColumns.
        /// </summary>
        private List<SchematicNodeTree> LayoutSchematicNodeTreesIntoGrid(List<SchematicNodeTree> schematicNodeTreeList)
        {
            var schematicNodeTreePowerStartNode = schematicNodeTreeList.Where(x => x.HasRedundantRootNodes == false && x.HasRedundantTerminations == true).ToList(); //these should posess the first redundant feeders.
            var schematicNodeTreeRedundantPowerStartNode = schematicNodeTreeList.Where(x => x.HasRedundantRootNodes == true && x.HasRedundantTerminations == true).ToList(); ; //these will have the parent feeders, round 2.
            
            //seccount for schematicTrees with no end nodes here and add to bottom of tree.
            var schematicNodeTreeList_NoTerminations = schematicNodeTreeList.Where(x => x.HasRedundantTerminations == false).ToList();

            //Give each tree without redundant terminations a column value.
            for (int i = 0; i < schematicNodeTreeList_NoTerminations.Count; i++)
            {
                // Each tree without shared children starts the climb from row 0, and feeders found
                // above it receive rows 1, 2 and so on.
                var rowIndex = 0;
                var currentTree = schematicNodeTreeList_NoTerminations[i];
                currentTree.Row = rowIndex;
                currentTree.Column = i;
                SetSchematicNodeRowsRecursive(rowIndex, currentTree, schematicNodeTreeRedundantPowerStartNode, schematicNodeTreePowerStartNode);
            }

            // Highest row reached, taken before tightening and used to flip rows below.
            var rowCount = schematicNodeTreeList.OrderByDescending(x => x.Row).First().Row;
            foreach (var schematicTree in schematicNodeTreeList)
            {
                var minRowForRoot = 0;
                foreach (var nd in schematicTree.RedundantNodes)
                {
                    foreach (var tr in schematicNodeTreeList.Where(x => x.RootNode == nd))
                    {
                        if (tr.Row > minRowForRoot)
                        {
                            minRowForRoot = tr.Row;
                        }
                    }
                }

                // A tree's Row is limited to one above the highest Row among the trees rooted at
                // its shared children. A tree at row 3 whose shared child's tree is at row 1 moves
                // to row 2.
                if (schematicTree.Row - minRowForRoot > 1)
                {
                    schematicTree.Row = minRowForRoot + 1;
                }
            }

            //reset row 
            schematicNodeTreeList = schematicNodeTreeList.OrderBy(x => x.Row).ToList();
            foreach (var schematicTree in schematicNodeTreeList)
            {
                // Flips the numbering so the largest Row becomes 0. With rowCount 2, a tree at row
                // 2 moves to 0 and one at row 0 moves to 2.
                schematicTree.Row = rowCount - schematicTree.Row;
            }

            //reset row order
            schematicNodeTreeList = schematicNodeTreeList.OrderBy(x => x.Row).OrderBy(x => x.Column).ToList();
            // The list is ordered by Column with Row breaking ties before columns are renumbered.
            SetSchematicColumns(schematicNodeTreeList);

            return schematicNodeTreeList;
        }

        /// <summary>
        /// Works through rows from the highest Row number, which after the flip is the bottom of
        /// the drawing. For each tree in a row, the trees that list its root in RedundantNodes get
        /// consecutive column numbers, fewer feeders first. Columns can be negative, and
        /// LayoutSchematicForRedundantPower uses them only for ordering.
        /// </summary>
        private void SetSchematicColumns(List<SchematicNodeTree> schematicNodeTreeList)
        {   
            var rowGroupings = schematicNodeTreeList.GroupBy(x => x.Row).OrderByDescending(x => x.Key).ToList();

            for (int i = 0; i < rowGroupings.Count; i++)
            {
                var tempSetColumns = new List<SchematicNodeTree>();
                var groupTree = rowGroupings[i];

                var columnIndex = 0;
                // Starting column: four trees in a row start at -2, three trees start at -3.
                if (groupTree.Count() % 2 == 0)
                {
                    columnIndex = 0 - groupTree.Count() / 2;
                }
                else
                {
                    columnIndex = 0 - groupTree.Count();
                }

                foreach (var groupNodeTree in groupTree)
                {
                    foreach (var nodeTree in schematicNodeTreeList.Where(x => x.RedundantNodes.Contains(groupNodeTree.RootNode)).ToList().OrderBy(x => x.RootNode.InConnectors.Count))
                    {
                        // Within one row a feeder tree is numbered only once. A later row in this
                        // loop can still number it again, and trees never named as feeders keep
                        // their earlier Column.
                        if (!tempSetColumns.Contains(nodeTree))
                        {
                            nodeTree.Column = columnIndex;
                            tempSetColumns.Add(nodeTree);
                            columnIndex++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Climbs one level from the active tree. Shared-root trees that feed its root go one row
        /// up, with consecutive columns, and the climb repeats from each of them. Then real-root
        /// trees that feed it go one row higher again, without repeating. A Row of 0 counts as not
        /// yet assigned, and a tree already higher is left alone.
        /// </summary>
        private void SetSchematicNodeRowsRecursive(int rowIndex, SchematicNodeTree activeTree, List<SchematicNodeTree> redundantTreeNodes, List<SchematicNodeTree> rootTreeNodes)
        {
            var columnIndex = 0;
            var parentTreeList = GetParentNodeTreeList(activeTree, redundantTreeNodes);
            if (parentTreeList.Count > 0)
            {
                rowIndex++;
                foreach (var parentSchematicNodeTree in parentTreeList)
                {
                    if (parentSchematicNodeTree.Row == 0 || parentSchematicNodeTree.Row < rowIndex)
                    {
                        parentSchematicNodeTree.Row = rowIndex;
                        parentSchematicNodeTree.Column = columnIndex;
                        SetSchematicNodeRowsRecursive(rowIndex, parentSchematicNodeTree, redundantTreeNodes, rootTreeNodes);
                    }

                    // The column counter keeps counting across both loops, so the root trees
                    // continue numbering after the shared-root trees.
                    columnIndex++;
                }
            }

            parentTreeList = GetParentNodeTreeList(activeTree, rootTreeNodes);
            if (parentTreeList.Count > 0)
            {
                // Example: from row 0, shared-root feeders land on row 1 and root feeders on row
                // 2. If there are no shared-root feeders, root feeders land on row 1.
                rowIndex++;
                foreach (var parentSchematicNodeTree in parentTreeList)
                {
                    if (parentSchematicNodeTree.Row == 0 || parentSchematicNodeTree.Row < rowIndex)
                    {
                        parentSchematicNodeTree.Row = rowIndex;
                        parentSchematicNodeTree.Column = columnIndex;
                    }

                    columnIndex++;
                }
            }
        }

        /// <summary>
        /// Returns each tree in sourceList whose RedundantNodes contain an entry with the same Key
        /// as the active tree's root. The break lists a tree only once even if the Key appears
        /// several times.
        /// </summary>
        private List<SchematicNodeTree> GetParentNodeTreeList(SchematicNodeTree activeSchematicNodeTree, List<SchematicNodeTree> sourceList)
        {
            var result = new List<SchematicNodeTree>();
            foreach(var potentialParent in sourceList)
            {
                foreach(var cn in potentialParent.RedundantNodes)
                {
                    if(cn.Key == activeSchematicNodeTree.RootNode.Key)
                    {
                        result.Add(potentialParent);
                        break;
                    }
                }
            }           
                      
            return result;
        }

        /// <summary>
        /// Creates a 250 by 45 diagram node with a new Guid ID and the equipment as Content. It
        /// adds the node to the collection and increments the count for equipment.Key in
        /// nodesAdded. GetPageClip relies on all nodes sharing this size, and
        /// LayoutSchematicForRedundantPower finds nodes again through the ID.
        /// </summary>
        private Node CreateNode(EquipmentNode equipmentNode, ICollection<object> nodes, Dictionary<string, int> nodesAdded)
        {
            var node = new Syncfusion.UI.Xaml.Diagram.Node()
            {
                ID = Guid.NewGuid(),
                UnitWidth = 250,
                UnitHeight = 45,
                Content = equipmentNode,
                Constraints = NodeConstraints.Selectable |
                NodeConstraints.InheritSnapping |
                NodeConstraints.InheritSnapToObject |
                NodeConstraints.InheritPortVisibility |
                NodeConstraints.InheritAllowPan |
                NodeConstraints.RoutingObstacle |
                NodeConstraints.PivotDraggable |
                NodeConstraints.Delete |
                NodeConstraints.InheritHitPadding |
                NodeConstraints.ThemeStyle |
                NodeConstraints.InheritDraggable |
                NodeConstraints.InheritRotatable |
                NodeConstraints.InheritResizable |
                NodeConstraints.InheritAutomaticPortCreation |
                NodeConstraints.InheritRestrictNegativeAxisDragDrop,
                ContentTemplate = Resources["NodeContentTemplate"] as DataTemplate
            };

            nodes.Add(node);

            CountNodeInstances(nodesAdded, equipmentNode.Key);

            return node;
        }

        /// <summary>
        /// Expands the children of a parent, reusing a diagram node when addedNodes already holds
        /// the destination's Name. A connector is added unless one with the same text exists, which
        /// matters because a shared child is reached from each of its parents. Children fed several
        /// times also pull in their other feeders through AddParentNodesToChild. Destinations with
        /// outgoing connectors are expanded recursively.
        /// </summary>
        private void AddChildNodeVMsWithRedundancy(
            Dictionary<string, int> addedNodes,
            EquipmentNode parentEquipmentNode,
            Node parentNodeSf,
            ICollection<object> nodes,
            ICollection<object> connectors,
            bool useLegacySchematicAppearance)
        {
            // Connectors without a destination, and those that lead back up to one of the origin's
            // first-feeder ancestors, are not drawn. That second check keeps the recursion from
            // cycling.
            var outConnectors = parentEquipmentNode.OutConnectors.Where(x => x.Destination != null && HasCircularParentConnection(x) == false);
            foreach (var outConnector in outConnectors)
            {
                /* Check to see if the node has already been added to the diagram. */
                Node nodeSf;
                if (addedNodes.ContainsKey(outConnector.Destination.Name))
                {
                    nodeSf = GetNodeFromNodesCollection(nodes, outConnector.Destination.Name);
                    var connector1 = CreateConnector(parentNodeSf, nodeSf, outConnector, useLegacySchematicAppearance);
                    if (!DoesConnectorAlreadyExist(connectors, connector1))
                    {
                        connectors.Add(connector1);
                    }
                }
                else
                {
                    nodeSf = CreateNode(outConnector.Destination, nodes, addedNodes);
                    var connector1 = CreateConnector(parentNodeSf, nodeSf, outConnector, useLegacySchematicAppearance);
                    if (!DoesConnectorAlreadyExist(connectors, connector1))
                    {
                        connectors.Add(connector1);
                    }
                }

                if (outConnector.Destination.InConnectors.Count > 1)
                {
                    // Draws the other feeders of a shared child and their ancestors, so all of its
                    // parents appear even when they are not reachable from the current root.
                    AddParentNodesToChild(outConnector, addedNodes, nodes, connectors, useLegacySchematicAppearance);
                }

                var destinationEquipmentNode = outConnector.Destination;
                if (destinationEquipmentNode != null && destinationEquipmentNode.OutConnectors.Count > 0)
                {
                    AddChildNodeVMsWithRedundancy(addedNodes, destinationEquipmentNode, nodeSf, nodes, connectors, useLegacySchematicAppearance);
                }
            }

            if (useLegacySchematicAppearance)
            {
                /*Added for missing parent connectors in the redundancy scenario; where a connector links 
                 * down stream to an electrical element, but that electrical element does not serve a 
                 * connection upstream.  
                 * 
                 * Example:  Distribution Panel-Circuit Breaker2 should have a connector back to its parent circuit
                 * breaker, but the node will be blank.                 */

                this.AddMissingChildElementsToRedundantSystem(addedNodes, nodes, connectors, useLegacySchematicAppearance);
            }
        }

        /// <summary>
        /// The first-pass expansion has no reuse: every visit creates a new diagram node. An
        /// equipment reachable along k paths is drawn k times and counted k times in addedNodes. A
        /// panel fed by two breakers of one root therefore appears twice, each copy with its own
        /// connector.
        /// </summary>
        private void AddChildNodeVMs(
            Dictionary<string, int> addedNodes,
            EquipmentNode parentEquipmentNode,
            Node parentNodeSf,
            ICollection<object> nodes,
            ICollection<object> connectors,
            bool useLegacySchematicAppearance)
        {
            var outConnectors = parentEquipmentNode.OutConnectors.Where(x => x.Destination != null && HasCircularParentConnection(x) == false);
            foreach (var outConnector in outConnectors)
            {
                var nodeSf = CreateNode(outConnector.Destination, nodes, addedNodes);
                var connector1 = CreateConnector(parentNodeSf, nodeSf, outConnector, useLegacySchematicAppearance);
                connectors.Add(connector1);

                var destinationEquipmentNode = outConnector.Destination;
                if (destinationEquipmentNode != null && destinationEquipmentNode.OutConnectors.Count > 0)
                {
                    AddChildNodeVMs(addedNodes, destinationEquipmentNode, nodeSf, nodes, connectors, useLegacySchematicAppearance);
                }
            }
        }

        /// <summary>
        /// Iterates a snapshot of the nodes because nodes are added inside the loop. For each
        /// outgoing connector whose DestinationKey has no diagram node yet, it creates the
        /// destination node, connects it to the current node, and expands its descendants. Nodes
        /// added during the loop are not themselves visited by it.
        /// </summary>
        private void AddMissingChildElementsToRedundantSystem(
            Dictionary<string, int> addedNodes,
            ICollection<object> nodes,
            ICollection<object> connectors,
            bool useLegacySchematicAppearance)
        {
            var aa = nodes.ToList();

            foreach (Node item in aa)
            {
                foreach (EquipmentConnector connector in (item.Content as EquipmentNode).OutConnectors)
                {
                    if ((nodes.FirstOrDefault(x => (x as Node).Content is EquipmentNode eqpNode && eqpNode.Key == connector.DestinationKey)) is not Node && connector.Destination != null)
                    {
                        var newNode = CreateNode(connector.Destination, nodes, addedNodes);
                        var newConnector = CreateConnector(item, newNode, connector, useLegacySchematicAppearance);
                        connectors.Add(newConnector);
                        AddChildNodeVMs(addedNodes, connector.Destination, newNode, nodes, connectors, useLegacySchematicAppearance);
                    }
                }
            }
        }

        /// <summary>
        /// For every feeder of the child, except one with the child's own Name, finds or creates
        /// the parent and child diagram nodes by Name and adds the connector unless its text
        /// already exists. It then repeats for each of the parent's own feeders, so the whole
        /// ancestry of a shared equipment is drawn. The climb stops at equipment with no
        /// InConnectors.
        /// </summary>
        private void AddParentNodesToChild(
            EquipmentConnector childEquipmentConnector,
            Dictionary<string, int> addedNodes,
            ICollection<object> nodes,
            ICollection<object> connectors,
            bool UseLegacySchematicAppearance)
        {
            for (int i = 0; i < childEquipmentConnector.Destination.InConnectors.Count; i++)
            {
                var parent = childEquipmentConnector.Destination.InConnectors[i];
                var parentEquipmentNode = parent.Origin;
                var childEquipmentNode = childEquipmentConnector.Destination;

                if (parentEquipmentNode.Name.Equals(childEquipmentNode.Name) is false)
                {
                    /* Check to see if the node has already been added to the diagram. */
                    Node parentCreatedNode;
                    if (addedNodes.ContainsKey(parentEquipmentNode.Name))
                    {
                        parentCreatedNode = GetNodeFromNodesCollection(nodes, parentEquipmentNode.Name);
                    }
                    else
                    {
                        parentCreatedNode = CreateNode(parentEquipmentNode, nodes, addedNodes);
                    }

                    Node childCreatedNode;
                    if (addedNodes.ContainsKey(childEquipmentNode.Name))
                    {
                        childCreatedNode = GetNodeFromNodesCollection(nodes, childEquipmentNode.Name);
                    }
                    else
                    {
                        childCreatedNode = CreateNode(childEquipmentNode, nodes, addedNodes);
                    }

                    var connector = CreateConnector(parentCreatedNode, childCreatedNode, parent, UseLegacySchematicAppearance);
                    if (!DoesConnectorAlreadyExist(connectors, connector))
                    {
                        connectors.Add(connector);
                    }

                    if (parentEquipmentNode.InConnectors.Count > 0)
                    {
                        for (int j = 0; j < parentEquipmentNode.InConnectors.Count; j++)
                        {
                            var parent2 = parentEquipmentNode.InConnectors[j];
                            AddParentNodesToChild(parent2, addedNodes, nodes, connectors, UseLegacySchematicAppearance);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Scans an array copy of the collection from the start on each call, so its cost grows
        /// with the number of nodes.
        /// </summary>
        private Node GetNodeFromNodesCollection(ICollection<object> nodes, string nodeName)
        {
            foreach (Node item in nodes.ToArray())
            {
                // Returns the first node, in collection order, whose equipment name equals the
                // name. Returns null if none does.
                if (item.Content is EquipmentNode eqpNode && eqpNode.Name == nodeName)
                {
                    return item as Node;
                }
            }

            return null;
        }

        /// <summary>
        /// Two connectors count as duplicates when their ToString texts are equal. No reference or
        /// endpoint comparison is made.
        /// </summary>
        private bool DoesConnectorAlreadyExist(ICollection<object> connectors, Connector connector)
        {
            foreach (Connector item in connectors)
            {
                if (connector.ToString().Equals(item.ToString()))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Walks upward from the connector's origin, following only the first InConnector at each
        /// step. It returns true when it reaches the destination's Key, including when origin and
        /// destination share a Key. For A→B→C and a connector C→A, the walk goes C, B, A and stops
        /// at A. Missing ends return false.
        /// </summary>
        private bool HasCircularParentConnection(EquipmentConnector x)
        {
            if (x == null || x.Origin == null || x.Destination == null)
            {
                return false;
            }

            var finalTargetKey = x.Destination.Key;

            EquipmentNode current = x.Origin;
            while (current != null)
            {
                if (current.Key == finalTargetKey)
                {
                    return true;
                }

                if (current.InConnectors != null && current.InConnectors.Count > 0)
                {
                    current = current.InConnectors[0].Origin;
                }
                else
                {
                    current = null;
                }
            }

            return false;
        }

        /// <summary>
        /// The first occurrence of a key stores 1, and each later one adds 1.
        /// </summary>
        private static void CountNodeInstances(Dictionary<string, int> nodesAdded, string key)
        {
            if (!nodesAdded.ContainsKey(key))
            {
                nodesAdded[key] = 0;
            }

            nodesAdded[key]++;
        }

        /// <summary>
        /// Connects two diagram nodes with the model connector as Content. It uses a cubic curve
        /// for the new appearance and an orthogonal segment for the legacy one, and applies the
        /// resource decorator style and the label annotation. OnConnectorTargetChangedEvent checks
        /// for that cubic segment type when placing labels.
        /// </summary>
        private Syncfusion.UI.Xaml.Diagram.Connector CreateConnector(object source, object target, EquipmentConnector equipmentConnector, bool useLegacySchematicAppearance)
        {
            var connector = new Connector()
            {
                SourceNode = source,
                TargetNode = target,
                Content = equipmentConnector,
                Segments = useLegacySchematicAppearance == false ? new ObservableCollection<IConnectorSegment>() { new CubicCurveSegment() } : new ObservableCollection<IConnectorSegment> { new OrthogonalSegment() }
            };

            connector.TargetDecoratorStyle = Resources["TargetDecoratorStyle"] as Style;

            connector.Constraints = ConnectorConstraints.Selectable |
            ConnectorConstraints.EndThumbs |
            ConnectorConstraints.SegmentThumbs |
            ConnectorConstraints.InheritBridging |
            ConnectorConstraints.InheritRouting |
            ConnectorConstraints.InheritSnapping |
            ConnectorConstraints.InheritSnapToObject |
            ConnectorConstraints.InheritSmoothness |
            ConnectorConstraints.InheritMenu |
            ConnectorConstraints.InheritPortVisibility |
            ConnectorConstraints.InConnect |
            ConnectorConstraints.OutConnect |
            ConnectorConstraints.InheritAllowPan |
            ConnectorConstraints.Delete |
            ConnectorConstraints.BridgeObstacle |
            ConnectorConstraints.InheritHitPadding |
            ConnectorConstraints.ThemeStyle |
            ConnectorConstraints.InheritAutomaticPortCreation |
            ConnectorConstraints.InheritRestrictNegativeAxisDragDrop;

            connector.Annotations = CreateAnnotations(equipmentConnector);

            // Binds the diagram connector's Visibility to the model's Visibility property, so
            // hiding the model connector hides its line.
            var binding = new System.Windows.Data.Binding("Visibility") { Source = (connector as Connector).Content };
            (connector as Connector).SetBinding(System.Windows.FrameworkElement.VisibilityProperty, binding);

            return connector;
        }

        /// <summary>
        /// Returns exactly one annotation whose Content is the model connector. The selection and
        /// double-tap handlers read index 0 to recover it, and OnConnectorTargetChangedEvent sets
        /// the Offset of index 0. The same template serves for viewing and editing, in view mode,
        /// with rotation taken from the page.
        /// </summary>
        private ObservableCollection<IAnnotation> CreateAnnotations(EquipmentConnector equipmentConnector)
        {
            return new ObservableCollection<IAnnotation>
            {
                new AnnotationEditorViewModel()
                {
                    Length = 1,
                    Displacement = -45,
                    Content = equipmentConnector,
                    Mode = ContentEditorMode.View,
                    EditTemplate = Resources["AnnotationContentTemplate"] as DataTemplate,
                    ViewTemplate = Resources["AnnotationContentTemplate"] as DataTemplate,
                    RotationReference = RotationReference.Page
                }
            };
        }

        private void BringRectangleIntoView(Rect rect)
        {
            // An empty rectangle means no match was found, so a message box is shown instead of
            // scrolling.
            if (rect != Rect.Empty)
            {
                (this.DiagramControl.Info as IGraphInfo)?.BringIntoCenter(rect);
            }
            else
            {
                MessageBox.Show("The selected element was not found in the schematic.", "Power Schematic");
            }
        }

        /// <summary>
        /// Clears the selection of every node, selects the first node whose Content is this
        /// instance, and centres the view on it. The rectangle uses the node's offsets and its 250
        /// by 45 size. A null argument does nothing, and connector selection is left unchanged.
        /// </summary>
        public void FindEquipmentNodeInSchematic(EquipmentNode equipmentNode)
        {
            if (equipmentNode != null)
            {
                Rect rect = Rect.Empty;
                foreach (var item in (ICollection<object>)this.DiagramControl.Nodes)
                {
                    (item as Node).IsSelected = false;
                    if (rect == Rect.Empty && (item as Node).Content == equipmentNode)
                    {
                        // The flag keeps OnDiagramItemSelected from raising EquipmentNodeSelected
                        // for this selection made in code.
                        _bInFindRevitElementInSchematic = true;
                        (item as Node).IsSelected = true;
                        _bInFindRevitElementInSchematic = false;
                        rect = new Rect((item as Node).OffsetX, (item as Node).OffsetY, (item as Node).UnitWidth, (item as Node).UnitHeight);
                    }
                }

                BringRectangleIntoView(rect);
            }
        }

        /// <summary>
        /// Clears the selection of every connector and selects the first whose Content is this
        /// instance. Deselection is not guarded, so previously selected connectors go through
        /// OnDiagramItemUnselected and get Selected set to false.
        /// </summary>
        public void FindConnectorInSchematic(EquipmentConnector findConnector)
        {
            if (findConnector != null)
            {
                var rect = Rect.Empty;

                foreach (var item in (ICollection<object>)this.DiagramControl.Connectors)
                {
                    (item as Connector).IsSelected = false;
                    if (rect == Rect.Empty && (item as Connector).Content == findConnector)
                    {
                        _bInFindRevitElementInSchematic = true;
                        (item as Connector).IsSelected = true;
                        _bInFindRevitElementInSchematic = false;
                        var start = (item as Connector).SourcePoint;
                        var end = (item as Connector).TargetPoint;
                        var x = start.X < end.X ? start.X : end.X;
                        var y = start.Y < end.Y ? start.Y : end.Y;
                        // Bounds the straight line between the endpoints. Source (500, 100) and
                        // target (200, 400) give the rectangle (200, 100, 300, 300).
                        rect = new Rect(x, y, Math.Abs(end.X - start.X), Math.Abs(end.Y - start.Y));
                    }
                }

                BringRectangleIntoView(rect);
            }
        }

        private void DiagramControl_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (this.DiagramControl.Info is IGraphInfo info)
            {
                ZoomCommand zoomCommnad = ZoomCommand.ZoomIn;
                // A positive delta zooms in, and a zero or negative delta zooms out, around the
                // mouse position relative to the diagram page.
                if (e.Delta > 0)
                {
                    zoomCommnad = ZoomCommand.ZoomIn;
                }
                else
                {
                    zoomCommnad = ZoomCommand.ZoomOut;
                }

                info.Commands.Zoom.Execute(new ZoomPositionParameter
                {
                    ZoomCommand = zoomCommnad,
                    FocusPoint = (System.Windows.Input.Mouse.GetPosition(DiagramControl.Page))
                });

                // Marking the event handled keeps the wheel from also scrolling any enclosing
                // scroll viewer.
                e.Handled = true;
            }
        }

        /// <summary>
        /// One tree of the custom layout, rooted either at an equipment with no feeders or at a
        /// shared equipment. Row and Column place the whole tree in the grid of trees.
        /// LayoutDataDictionary holds each diagram node's column and row inside the tree, in grid
        /// units that LayoutSchematicForRedundantPower multiplies by 400.
        /// </summary>
        private class SchematicNodeTree
        {
            public EquipmentNode RootNode { get; set; }
            /// <summary>
            /// True for trees built from a shared equipment, false for trees built from an
            /// equipment with no feeders.
            /// </summary>
            public bool HasRedundantRootNodes { get; set; }
            /// <summary>
            /// Set once any connector from the tree leads to shared equipment, and used to classify
            /// trees in LayoutSchematicNodeTreesIntoGrid.
            /// </summary>
            public bool HasRedundantTerminations { get; set; }

            public double Height { get; set; }
            public double Width { get; set; }

            public int Row { get; set; }
            public int Column { get; set; }

            /*Maps <node, X.Y> values in the schematic. 
             *Order by Y, then X, then X.X within the layout manager.*/
            public Dictionary<Node, Point> LayoutDataDictionary = new Dictionary<Node, Point>();
            /// <summary>
            /// Nodes holds no duplicates. RedundantNodes gets one entry per connector into shared
            /// equipment and can repeat. TerminationNodes lists reached equipment with no outgoing
            /// connectors.
            /// </summary>
            public List<EquipmentNode> Nodes = new List<EquipmentNode>();
            public List<EquipmentNode> RedundantNodes = new List<EquipmentNode>();
            public List<EquipmentNode> TerminationNodes = new List<EquipmentNode>();
        }
    }
}
