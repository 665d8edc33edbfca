// Stand-in for the Syncfusion.SfDiagram.WPF assembly (not the real library): the tree layout the add-in uses.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Syncfusion.UI.Xaml.Diagram.Layout
{
    /// <summary>
    /// Places the diagram's nodes as trees from top to bottom: each node centred over its children,
    /// rows VerticalSpacing apart, siblings HorizontalSpacing apart and trees SpaceBetweenSubTrees apart.
    /// </summary>
    public class DirectedTreeLayout
    {
        internal SfDiagram Diagram { get; set; }

        public HorizontalAlignment HorizontalAlignment { get; set; }
        public VerticalAlignment VerticalAlignment { get; set; }
        public double HorizontalSpacing { get; set; }
        public double VerticalSpacing { get; set; }
        public double SpaceBetweenSubTrees { get; set; }
        public Thickness Margin { get; set; }
        public TreeOrientation Orientation { get; set; }

        public void UpdateLayout()
        {
            if (Diagram == null) return;
            var nodes = ((DiagramCollection)Diagram.Nodes).OfType<Node>().ToList();
            var connectors = ((DiagramCollection)Diagram.Connectors).OfType<Connector>().ToList();
            var placed = new HashSet<Node>();
            double left = Margin.Left;
            foreach (var root in nodes.Where(n => !connectors.Any(c => c.TargetNode == n)).Concat(nodes))
            {
                if (!placed.Contains(root)) left = Place(root, 0, left, connectors, placed) + SpaceBetweenSubTrees;
            }
        }

        /// <summary>Places a node and its not yet placed children from <paramref name="left"/>; returns the right edge used.</summary>
        private double Place(Node node, int depth, double left, List<Connector> connectors, HashSet<Node> placed)
        {
            placed.Add(node);
            double right = left + node.UnitWidth, childLeft = left;
            bool hasChildren = false;
            foreach (var child in connectors.Where(c => c.SourceNode == node).Select(c => c.TargetNode).OfType<Node>().Distinct())
            {
                if (placed.Contains(child)) continue;
                childLeft = Place(child, depth + 1, childLeft, connectors, placed) + HorizontalSpacing;
                hasChildren = true;
            }

            if (hasChildren) right = Math.Max(right, childLeft - HorizontalSpacing);
            node.OffsetX = hasChildren ? (left + right - node.UnitWidth) / 2 : left;
            node.OffsetY = Margin.Top + depth * (node.UnitHeight + VerticalSpacing);
            return right;
        }
    }

    public enum TreeOrientation { TopToBottom }
}
