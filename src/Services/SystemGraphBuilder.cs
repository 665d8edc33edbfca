using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Geometry;
using Calrerel.Stratus.Works.Revit.Interfaces;
using Calrerel.Stratus.Works.Revit.Logging;
using Calrerel.Stratus.Works.Revit.Models;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Stratus.Works.Revit.Services
{
    /// <summary>
    /// Splits connectables into systems, orders each one from its start and builds a two-node graph
    /// per system: a root at the start and a termination child at the far end.
    /// </summary>
    public class SystemGraphBuilder
    {
        private ILogger logger;

        public SystemGraphBuilder(ILogger logger)
        {
            this.logger = logger;
        }

        /// <summary>
        /// This function takes a list of connectables. The connectables are
        /// parsed in graphs per system and returned in a list of SystemGraphs.
        /// </summary>
        /// <param name="connectables">the connectables to parse</param>
        /// <returns>a list of SystemGraphs</returns>
        public List<SystemGraph> BuildGraphsFromItems(List<IConnectable> connectables)
        {
            List<SystemGraph> systemGraphs = new List<SystemGraph>();

            //we need to detect all the graphs here
            List<List<IConnectable>> systems = new List<List<IConnectable>>();

            // An item already reached by an earlier traversal belongs to that system, so only
            // unvisited items start a new system; each item ends up in exactly one system.
            foreach (IConnectable conn in connectables)
            {
                bool found = false;
                foreach (List<IConnectable> system in systems)
                {
                    if (system.Contains(conn))
                    {
                        found = true;
                        break;
                    }
                }

                if (!found)
                {
                    //Create a system node
                    systems.Add(new List<IConnectable>());

                    //Traverse all the connections and look for other connected
                    //system items.
                    TraverseConnectionsAndAddToSystem(conn, systems[systems.Count - 1]);
                }
            }

            //By now we have the system items that belong to a system and we need to put
            //them in correct order
            foreach (List<IConnectable> system in systems)
            {
                List<IConnectable> orderedSystem = PutSystemListInOrder(system);

                // Systems that cannot be ordered come back empty and are skipped, as is a first
                // item without connection points, so no graph is produced for them.
                if (orderedSystem.Count != 0 && orderedSystem[0].GetConnectionPoints().Count != 0)
                {
                    SystemGraph systemGraph = new SystemGraph();
                    //Add the first node
                    SystemNode rootNode = new SystemNode();
                    systemGraph.SystemNode = rootNode;
                    rootNode.ParentNode = null;
                    rootNode.NodeType = NodeType.Normal;
                    rootNode.IsConnectableTypeChange = false;
                    // The root is anchored at the first connection point of the first ordered
                    // item; which end that is depends on the order GetConnectionPoints returns.
                    rootNode.AnchorPoint = orderedSystem[0].GetConnectionPoints()[0];
                    rootNode.AnchorConnectable = orderedSystem[0];

                    for (int x = 1; x < orderedSystem.Count; x++)
                    {
                        //here, because the system has been ordered, we know that each item item
                        //will have a connection to the previous item in the list and we can move forward
                        //from there, adding the connections to the parent node.
                        bool found = false;
                        // Only connections whose Connectable2 is the next item count; a connection
                        // stored with the items the other way round is not matched.
                        foreach (Connection conn in orderedSystem[x - 1].Connections)
                        {
                            if (conn.Connectable2 == orderedSystem[x])
                            {
                                rootNode.SingleConnections.Add(conn);
                                found = true;
                                break;
                            }
                        }

                        // Stop collecting at the first gap, so the root holds only the unbroken
                        // chain of connections from the start.
                        if (!found)
                        {
                            break;
                        }
                    }

                    //Add a child node which acts as the endpoint for the current system
                    SystemNode terminationNode = new SystemNode();
                    terminationNode.ParentNode = rootNode;
                    terminationNode.NodeType = NodeType.Termination;
                    terminationNode.IsConnectableTypeChange = false;

                    //find the furthest away connection point from the first connection of the last connectable in the ordered system list
                    double maxDistance = 0;
                    Point terminationPoint = new Point();
                    foreach (Point p in orderedSystem[orderedSystem.Count - 1].GetConnectionPoints())
                    {
                        if (orderedSystem[orderedSystem.Count - 1].Connections.Count > 0 && p.DistanceTo(orderedSystem[orderedSystem.Count - 1].Connections[0].Point) > maxDistance)
                        {
                            maxDistance = p.DistanceTo(orderedSystem[orderedSystem.Count - 1].Connections[0].Point);
                            terminationPoint = p;
                        }
                        else if (orderedSystem[orderedSystem.Count - 1].Connections.Count == 0)
                        {
                            terminationPoint = p;
                        }
                    }

                    terminationNode.AnchorPoint = terminationPoint;
                    terminationNode.AnchorConnectable = orderedSystem[orderedSystem.Count - 1];

                    rootNode.ChildNodes.Add(terminationNode);

                    systemGraphs.Add(systemGraph);
                }
            }

            return systemGraphs;
        }

        // After detecting a list of connectables that belongs to the same system, we need to order them. We look for their 
        // connections. The criteria is:
        // - A single connectable without unspecified connections is the only item of the system
        // - Otherwise, of the two connectables with exactly one unspecified connection, take the conduit marked as start,
        //   or else the one with the lowest unique id, as the first item in the system
        // - Then look for the next connectable that is connected to the last item of the list and add it to the system list
        // - loop the previous step until all items are added
        //  
        // The result is an ordered list
        private List<IConnectable> PutSystemListInOrder(List<IConnectable> list)
        {
            List<IConnectable> orderedList = new List<IConnectable>();

            List<IConnectable> connWithoutSpecificType = new List<IConnectable>();
            List<IConnectable> connWith1Connection = new List<IConnectable>();

            foreach (IConnectable conn in list)
            {
                IEnumerable<Connection> unspecifiedConnections = conn.Connections.Where(x => x.ConnectionType == ConnectionType.Unspecified);

                // Items with no unspecified connection only matter for a one-item system; in
                // larger systems they are never chosen as the start.
                if (unspecifiedConnections == null || !unspecifiedConnections.Any())
                {
                    connWithoutSpecificType.Add(conn);
                }
                else if (unspecifiedConnections.Count() == 1)
                {
                    connWith1Connection.Add(conn);
                }
            }

            // A single item is taken only if it has no unspecified connection; a lone item with
            // one would need a second end and yields an empty list.
            if (connWithoutSpecificType.Count > 0 && list.Count == 1)
            {
                orderedList.Add(connWithoutSpecificType[0]);
            }
            else if (connWith1Connection.Count == 2)
            {
                if (connWith1Connection[0] is IConduit && connWith1Connection[1] is IConduit)
                {
                    // The IsStart flag decides only when exactly one of the two ends has it; if
                    // both or neither have it, the unique id decides.
                    if ((connWith1Connection[0] as IConduit).IsStart && !(connWith1Connection[1] as IConduit).IsStart)
                    {
                        orderedList.Add(connWith1Connection[0]);
                    }
                    else if ((connWith1Connection[1] as IConduit).IsStart && !(connWith1Connection[0] as IConduit).IsStart)
                    {
                        orderedList.Add(connWith1Connection[1]);
                    }
                }

                if (orderedList.Count == 0)
                {
                    //choose the one with the lowest unique id.
                    if (connWith1Connection[0].UniqueId.CompareTo(connWith1Connection[1].UniqueId) < 0)
                    {
                        orderedList.Add(connWith1Connection[0]);
                    }
                    else
                    {
                        orderedList.Add(connWith1Connection[1]);
                    }
                }

                //Now the list is sorted for the parent
                //Loop through connections of the next item in the list, if it has one we can add it to the list
                while (orderedList.Count < list.Count)
                {
                    int orderedCount = orderedList.Count;

                    AddNextConnection(ref list, ref orderedList);

                    // No progress in one pass means the remaining items are not reachable as a
                    // chain, so looping further would never end.
                    if (orderedList.Count == orderedCount)
                    {
                        //It can happen, that we can't form an ordered list from the items.
                        //This is because we are missing deisgn supplemental points.
                        //Return an empty list in that case.
                        orderedList.Clear();
                        break;
                    }
                }
            }

            return orderedList;
        }

        // Find the next connectable that is reached by an unspecified connection of the last item in the ordered list
        private void AddNextConnection(ref List<IConnectable> completeList, ref List<IConnectable> orderedList)
        {
            foreach (IConnectable ic in completeList)
            {
                if (!orderedList.Contains(ic))
                {
                    try
                    {
                        // The start item has exactly one unspecified connection, so only its first
                        // one is checked.
                        if (orderedList.Count == 1)
                        {
                            //There is only 1 parent in the list
                            IEnumerable<Models.Connection> conn = orderedList[0].Connections.Where(x => x.ConnectionType == Models.ConnectionType.Unspecified);
                            if (conn != null && conn.Any() && conn.ElementAt(0).Connectable2 == ic)
                            {
                                orderedList.Add(ic);
                                return;
                            }
                        }
                        else
                        {
                            //this uses the last item of the ordered list to be expanded
                            IEnumerable<Models.Connection> conn = orderedList[orderedList.Count - 1].Connections.Where(x => x.ConnectionType == Models.ConnectionType.Unspecified);
                            // A middle item is expected to have two unspecified connections, one
                            // back to the previous item and one forward; ends with only one are
                            // not expanded.
                            if (conn != null && conn.Count() > 1)
                            {
                                if (conn.ElementAt(0).Connectable2 == ic || conn.ElementAt(1).Connectable2 == ic)
                                {
                                    orderedList.Add(ic);
                                    return;
                                }
                            }
                        }
                    }
                    catch (System.Exception e)
                    {
                        this.logger.Error(e, "Exception in SystemGraphBuilder.AddNextConnection()");
                    }
                }
            }
        }

        /// <summary>
        /// Depth-first flood fill: the Contains check before recursing stops cycles from looping
        /// forever; tap connections are not followed, so tapped branches form their own systems.
        /// </summary>
        private void TraverseConnectionsAndAddToSystem(IConnectable connectable, List<IConnectable> system)
        {
            if (!system.Contains(connectable))
            {
                system.Add(connectable);

                foreach (Connection conn in connectable.Connections)
                {
                    if (conn.ConnectionType != ConnectionType.Tap)
                    {
                        TraverseConnectionsAndAddToSystem(conn.Connectable1, system);
                        TraverseConnectionsAndAddToSystem(conn.Connectable2, system);
                    }
                }
            }
        }
    }
}
