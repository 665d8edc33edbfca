/*
 * Wraps a tree of SystemNode objects rooted at SystemNode. Each node has an anchor connectable and
 * point, a list of connections pairing Connectable1 with Connectable2, and child nodes that point
 * back through ParentNode. Queries walk the tree recursively to collect segments between anchor
 * points, or to collect connectables in sorted or first-seen order, and lookups match connectables
 * by UniqueId. Prune cuts the tree down to the one path that reaches a given connectable and ends
 * it with a termination node. TotalLength, TotalBendAngle and LastConnectable look only at the
 * root node and its connections, not at child nodes.
 */
namespace Calrerel.Stratus.Works.Revit.Models
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;

    using Calrerel.Stratus.Works.Revit.Enums;
    using Calrerel.Stratus.Works.Revit.Geometry;
    using Calrerel.Stratus.Works.Revit.Interfaces;

    [Serializable]
    public class SystemGraph
    {
        public SystemNode SystemNode { get; set; }

        public List<LineSegment> GetAllSystemLines()
        {
            List<LineSegment> lines = new List<LineSegment>();
            // Each segment joins a parent's anchor point to a child's, depth first; connections
            // within a node add no segments, and a null root gives an empty list.
            GetNestedLines(this.SystemNode, lines);
            return lines;
        }

        private void GetNestedLines(SystemNode parentNode,
            List<LineSegment> lines)
        {
            if (parentNode != null)
            {
                foreach (var childNode in parentNode.ChildNodes)
                {
                    lines.Add(new LineSegment(parentNode.AnchorPoint,
                        childNode.AnchorPoint));
                    this.GetNestedLines(childNode, lines);
                }
            }
        }

        public string GetFirstConnectableUniqueId()
        {
            if (this.SystemNode != null && this.SystemNode.AnchorConnectable != null)
            {
                return this.SystemNode.AnchorConnectable.UniqueId;
            }
            return string.Empty;
        }

        public List<string> GetAllConnectableUniqueIds()
        {
            List<string> ids = new List<string>();
            // The SortedSet orders and de-duplicates by how IConnectable instances compare, not by
            // UniqueId as the in-order variant does.
            var connectables = new SortedSet<IConnectable>();
            GetNestedConnectables(this.SystemNode, connectables);
            foreach (var nestedConnectable in connectables)
            {
                ids.Add(nestedConnectable.UniqueId);
            }
            return ids;
        }

        public ICollection<IConnectable> GetAllConnectables()
        {
            var connectables = new SortedSet<IConnectable>();
            GetNestedConnectables(this.SystemNode, connectables);
            // The set itself is returned, so the result stays sorted and still rejects duplicates
            // on later Add.
            return connectables;
        }

        public List<IConnectable> GetAllConnectablesInOrder()
        {
            var connectables = new List<IConnectable>();
            // Preorder: a node's connections come before its children, and each child's anchor
            // comes just before that child's own contents.
            GetNestedConnectablesInOrder(this.SystemNode, connectables);
            return connectables;
        }

        private void GetNestedConnectables(SystemNode parentNode,
            SortedSet<IConnectable> connectables)
        {
            // The parent's own anchor is not added here, so the root's anchor appears only if it
            // is also in a connection; children's anchors come from the loop below.
            foreach (var tc in parentNode.SingleConnections)
            {
                connectables.Add(tc.Connectable1);
                if (tc.Connectable2 != null) { connectables.Add(tc.Connectable2); }
            }
            foreach (var nestedNode in parentNode.ChildNodes)
            {
                connectables.Add(nestedNode.AnchorConnectable);
                this.GetNestedConnectables(nestedNode, connectables);
            }
        }

        /// <summary>
        /// Keeps first-seen order and drops duplicates by UniqueId. Connectable2 is checked on its
        /// own, whether or not Connectable1 is new.
        /// </summary>
        private void GetNestedConnectablesInOrder(SystemNode parentNode, List<IConnectable> connectables)
        {
            foreach (var connection in parentNode.SingleConnections)
            {
                if (!connectables.Any(c => c.UniqueId == connection.Connectable1.UniqueId))
                {
                    connectables.Add(connection.Connectable1);
                }
                if (connection.Connectable2 != null &&
                    !connectables.Any(c => c.UniqueId == connection.Connectable2.UniqueId))
                {
                    connectables.Add(connection.Connectable2);
                }
            }
            foreach (var node in parentNode.ChildNodes)
            {
                // Checking against the whole list so far keeps a connectable that appears in
                // several nodes at its first position.
                if (!connectables.Any(c => c.UniqueId == node.AnchorConnectable.UniqueId))
                {
                    connectables.Add(node.AnchorConnectable);
                }
                this.GetNestedConnectablesInOrder(node, connectables);
            }
        }

        public bool Prune(IConnectable endConnectable)
        {
            // The first node found wins: the search checks a node's anchor, then its connections,
            // then its children depth first.
            var nodeToPrune = this.FindNodeWithAnchorConnectable(this.SystemNode, endConnectable);
            if (nodeToPrune != null)
            {
                // Siblings are removed up to the root before this node is rewritten, leaving only
                // the path from the root down to it.
                this.PruneSiblingsFromParentGraph(nodeToPrune);
                int index = -1;
                // Finds the first connection holding endConnectable on either side; if the node
                // was found through its anchor and no connection matches, index stays -1 and every
                // connection is kept.
                for (int i = 0; i < nodeToPrune.SingleConnections.Count; i++)
                {
                    if ((nodeToPrune.SingleConnections[i].Connectable1 != null &&
                        nodeToPrune.SingleConnections[i].Connectable1.UniqueId == endConnectable.UniqueId) ||
                        (nodeToPrune.SingleConnections[i].Connectable2 != null &&
                        nodeToPrune.SingleConnections[i].Connectable2.UniqueId == endConnectable.UniqueId))
                    {
                        index = i;
                        break;
                    }
                }
                // Connections after the match are dropped, including when the match is at
                // index 0.
                if (index >= 0)
                {
                    // Removing from the end keeps earlier indexes stable; e.g. 5 connections with
                    // the match at 2 remove 4 and 3 and keep 0 to 2.
                    for (int i = nodeToPrune.SingleConnections.Count - 1; i > index; i--)
                    {
                        nodeToPrune.SingleConnections.RemoveAt(i);
                    }
                }
                // Former children are replaced by one termination node anchored at endConnectable,
                // placed at its first connection point and linked back through ParentNode.
                nodeToPrune.ChildNodes.Clear();
                nodeToPrune.ChildNodes.Add(new SystemNode()
                {
                    AnchorConnectable = endConnectable,
                    AnchorPoint = endConnectable.GetConnectionPoints().First(),
                    NodeType = NodeType.Termination,
                    ParentNode = nodeToPrune
                });
                return true;
            }
            // False means no node holds endConnectable, and the graph is left unchanged.
            return false;
        }

        public SystemNode FindNodeWithAnchorConnectable(SystemNode parentNode,
            IConnectable connectable)
        {
            // The match is by UniqueId only, so a different object with the same id counts as
            // found.
            if (parentNode.AnchorConnectable != null &&
                parentNode.AnchorConnectable.UniqueId == connectable.UniqueId)
            {
                return parentNode;
            }
            else
            {
                foreach (var tc in parentNode.SingleConnections)
                {
                    if (tc.Connectable1 != null && tc.Connectable1.UniqueId == connectable.UniqueId)
                    {
                        return parentNode;
                    }
                    else if (tc.Connectable2 != null && tc.Connectable2.UniqueId == connectable.UniqueId)
                    {
                        return parentNode;
                    }
                }
                foreach (var node in parentNode.ChildNodes)
                {
                    var foundNode = this.FindNodeWithAnchorConnectable(node, connectable);
                    if (foundNode != null)
                    {
                        return foundNode;
                    }
                }
            }
            return null;
        }

        public IConnectable LastConnectable()
        {
            IConnectable last = null;
            if (this.SystemNode != null)
            {
                last = this.SystemNode.AnchorConnectable;
                if (this.SystemNode.SingleConnections != null &&
                    this.SystemNode.SingleConnections.Count > 0)
                {
                    // The last connection's Connectable2 may be null and is returned as is; child
                    // nodes are not consulted.
                    last = this.SystemNode.SingleConnections[this.SystemNode.SingleConnections.Count - 1].Connectable2;
                }
            }
            return last;
        }

        public double TotalLength
        {
            get
            {
                double total = 0.0; IConnectable connectable = null;
                if (this.SystemNode != null)
                {
                    // Sums conduit lengths along the root's chain: the anchor plus each
                    // connection's Connectable2, skipping non-conduits and never counting
                    // Connectable1. Example: an anchor conduit of 10 and connections whose
                    // Connectable2 are a fitting and a conduit of 5 give 15.
                    connectable = this.SystemNode.AnchorConnectable;
                    if (connectable is IConduit) { total += (connectable as IConduit).Length; }
                    if (this.SystemNode.SingleConnections != null)
                    {
                        foreach (var tc in this.SystemNode.SingleConnections)
                        {
                            connectable = tc.Connectable2;
                            if (connectable is IConduit) { total += (connectable as IConduit).Length; }
                        }
                    }
                }
                return total;
            }
        }

        public double TotalBendAngle
        {
            get
            {
                double total = 0.0; IConnectable connectable = null;
                if (this.SystemNode != null)
                {
                    // Same walk as TotalLength, summing BendAngle instead.
                    connectable = this.SystemNode.AnchorConnectable;
                    if (connectable is IConduit) { total += (connectable as IConduit).BendAngle; }
                    if (this.SystemNode.SingleConnections != null)
                    {
                        foreach (var tc in this.SystemNode.SingleConnections)
                        {
                            connectable = tc.Connectable2;
                            if (connectable is IConduit) { total += (connectable as IConduit).BendAngle; }
                        }
                    }
                }
                return total;
            }
        }

        private void PruneSiblingsFromParentGraph(SystemNode childNode)
        {
            if (childNode != null && childNode.ParentNode != null)
            {
                // Walks backwards so RemoveAt doesn't shift entries still to be visited; children
                // with a null anchor, or with childNode's UniqueId, stay.
                for (int i = childNode.ParentNode.ChildNodes.Count - 1; i >= 0; i--)
                {
                    if (childNode.ParentNode.ChildNodes[i].AnchorConnectable != null &&
                        childNode.ParentNode.ChildNodes[i].AnchorConnectable.UniqueId !=
                        childNode.AnchorConnectable.UniqueId)
                    {
                        childNode.ParentNode.ChildNodes.RemoveAt(i);
                    }
                }
                // Repeats one level up until the root, whose ParentNode is null, so siblings are
                // removed at every level of the path.
                this.PruneSiblingsFromParentGraph(childNode.ParentNode);
            }
        }

        public string OutputText()
        {
            if (this.SystemNode == null) { return ""; }
            var sb = new StringBuilder();
            this.RecursiveOutputText(sb, this.SystemNode, 0);
            return sb.ToString();
        }

        private void RecursiveOutputText(StringBuilder stringBuilder, SystemNode node, int indentLevel)
        {
            // Each node prints on its own line through its ToString, its connections one tab
            // deeper, and its children one level deeper again.
            stringBuilder.Append(new string('\t', indentLevel)).Append(node).AppendLine();
            foreach (var tc in node.SingleConnections)
            {
                stringBuilder.Append(new string('\t', indentLevel + 1)).Append(tc).AppendLine();
            }
            foreach (var child in node.ChildNodes)
            {
                this.RecursiveOutputText(stringBuilder, child, indentLevel + 1);
            }
        }

        public string OutputTextShort()
        {
            if (this.SystemNode == null || this.SystemNode.AnchorConnectable == null ||
                !(this.SystemNode.AnchorConnectable is IConduit)) { return ""; }
            // Coordinates use two decimals in the current culture; the text starts with a newline
            // and is empty unless the root anchor is a conduit.
            return "\nSYSTEM:  Location=" + this.SystemNode.AnchorPoint.X.ToString("F2") + ", "
                + this.SystemNode.AnchorPoint.Y.ToString("F2") + ", " + this.SystemNode.AnchorPoint.Z.ToString("F2") + "  Type="
                + this.SystemNode.AnchorConnectable.Description + "  "
                + (this.SystemNode.AnchorConnectable as IConduit).RunDescription;
        }
    }
}
