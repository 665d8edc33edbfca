using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Calrerel.Stratus.Works.Revit.Base;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Filters;
using Calrerel.Stratus.Works.Revit.Interfaces;
using Calrerel.Stratus.Works.Revit.Logging;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.Services;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    /// <summary>
    /// Provides methods to identify the systems coming from a model to extract the data
    /// </summary>
    public class SystemGraphHelper
    {
        static CableTrayFilter cableTrayFilter = new CableTrayFilter(true, true);

        static ConduitFilter conduitFilter = new ConduitFilter(true, true, false);

        static DuctFilter ductFilter = new DuctFilter(true, true);

        static PipeFilter pipeFilter = new PipeFilter(true, true);


        /// <summary>
        /// Gets a list of system graphs for the specified document.
        /// </summary>
        /// <param name="document">The document for which to get system graphs.</param>
        /// <param name="logger">The logger to use.</param>
        /// <param name="configuration">The configuration to use when identifying system graphs.</param>
        /// <param name="changedPartIds">A list of changed part IDs.</param>
        /// <param name="dictCollection">The dictionary collection to use.</param>
        /// <param name="systemMappingManager">The system mapping manager to use.</param>
        /// <param name="fabricationPartHelper">The fabrication part helper to use.</param>
        /// <param name="projectSettings">The project settings to use.</param>
        /// <returns>A list of system graphs.</returns>
        public static List<SystemGraph> GetSystemGraphs(Autodesk.Revit.DB.Document document, Calrerel.Stratus.Works.Revit.Logging.ILogger logger, SystemGraphConfiguration configuration, List<ElementId> changedPartIds = null, Calrerel.Stratus.Works.Revit.Interfaces.IDictCollection dictCollection = null, Calrerel.Stratus.Works.Revit.Interfaces.ISystemMappingManager systemMappingManager = null, Calrerel.Stratus.Works.Revit.Interfaces.IFabricationPartHelper fabricationPartHelper = null, Calrerel.Stratus.Works.Revit.Interfaces.IProjectSettings projectSettings = null)
        {
            List<SystemGraph> systemGraphs = new List<SystemGraph>();

            try
            {
                List<Element> cableTrayPartList = new List<Element>();
                List<Element> conduitPartList = new List<Element>();
                List<Element> ductPartList = new List<Element>();
                List<Element> pipePartList = new List<Element>();
                List<Element> wireWorksConduitPartList = new List<Element>();

                // A null list means a full rebuild; an empty list is a valid change set that
                // yields no parts and returns an empty result below.
                if (changedPartIds != null) //Changes have been detected, only need to check parts that own those IDs or are connected to the parts that own those IDs
                {
                    // With the wire-works factory, the changed ids are resolved by its own conduit
                    // helper and the other part lists stay empty, so no other system types are
                    // rebuilt for changes.
                    if (configuration.WireWorksConduitConnectableFactory != null)
                    {
                        List<Element> conduitList;
                        List<Element> fittingList;
                        List<Element> runList;
                        List<Element> flexPipeList;

                        // The run list is not used; only conduits, fittings and, when enabled,
                        // flexible pipes become parts.
                        configuration.WireWorksConduitConnectableFactory.ConduitHelper.GetAllConduitsFittingsAndRunsFor(document, changedPartIds, out conduitList, out fittingList, out runList, out flexPipeList);

                        wireWorksConduitPartList.AddRange(conduitList);
                        wireWorksConduitPartList.AddRange(fittingList);

                        if (configuration.WireWorksConduitConnectableFactory.IncludeFlexPipe)
                        {
                            wireWorksConduitPartList.AddRange(flexPipeList);
                        }
                    }
                    else
                    {
                        foreach (ElementId elementId in changedPartIds)
                        {
                            Element changedElement = document.GetElement(elementId);

                            if (changedElement != null && changedElement.IsValidObject)
                            {
                                // An assembly has no connectors of its own, so its members are
                                // treated as if each had changed; the assembly itself is not
                                // added.
                                if (changedElement is AssemblyInstance) //If the element is an AssemblyInstance we need to get all the members and add any found to their respective lists
                                {
                                    List<ElementId> assemblyMemberIds = (changedElement as AssemblyInstance).GetMemberIds().ToList();

                                    foreach (ElementId memberId in assemblyMemberIds)
                                    {
                                        Element memberElement = document.GetElement(memberId);

                                        if (memberElement != null && memberElement.IsValidObject)
                                        {
                                            AddToPartLists(memberElement, configuration, ref cableTrayPartList, ref conduitPartList, ref ductPartList, ref pipePartList);
                                        }
                                    }

                                    continue;
                                }

                                AddToPartLists(changedElement, configuration, ref cableTrayPartList, ref conduitPartList, ref ductPartList, ref pipePartList);
                            }
                        }
                    }
                }
                else //Get all possible parts from the project
                {
                    if (configuration.CableTrayConnectableFactory != null)
                    {
                        cableTrayPartList = document.GetElements(typeof(CableTray)).ToList();

                        cableTrayPartList.AddRange(document.GetElements(BuiltInCategory.OST_CableTrayFitting, typeof(FamilyInstance)).ToList());
                    }

                    if (configuration.ConduitConnectableFactory != null)
                    {
                        conduitPartList = document.GetElements(typeof(Conduit)).ToList();

                        conduitPartList.AddRange(document.GetElements(BuiltInCategory.OST_ConduitFitting, typeof(FamilyInstance)).ToList());
                    }

                    if (configuration.DuctConnectableFactory != null)
                    {
                        ductPartList = document.GetElements(typeof(Duct)).ToList();

                        ductPartList.AddRange(document.GetElements(BuiltInCategory.OST_DuctFitting, typeof(FamilyInstance)).ToList());
                        // Fabrication parts are split by connector domain so HVAC parts join ducts
                        // and piping parts join pipes; other domains are not collected.
                        ductPartList.AddRange(document.GetElements(typeof(FabricationPart)).Cast<FabricationPart>().Where(p => p.DomainType.Equals(ConnectorDomainType.Hvac)).ToList());
                    }

                    if (configuration.PipeConnectableFactory != null)
                    {
                        pipePartList = document.GetElements(typeof(Pipe)).ToList();

                        pipePartList.AddRange(document.GetElements(BuiltInCategory.OST_PipeFitting, typeof(FamilyInstance)).ToList());
                        pipePartList.AddRange(document.GetElements(typeof(FabricationPart)).Cast<FabricationPart>().Where(p => p.DomainType.Equals(ConnectorDomainType.Piping)).ToList());
                    }

                    if (configuration.WireWorksConduitConnectableFactory != null)
                    {
                        // This fills a separate list from the plain conduit list, so if both
                        // conduit factories are configured the same conduits are built twice and
                        // the later dictionary write wins.
                        wireWorksConduitPartList = document.GetElements(typeof(Conduit)).ToList();

                        wireWorksConduitPartList.AddRange(document.GetElements(BuiltInCategory.OST_ConduitFitting, typeof(FamilyInstance)).ToList());

                        if (configuration.WireWorksConduitConnectableFactory.IncludeFlexPipe)
                        {
                            wireWorksConduitPartList.AddRange(document.GetElements(BuiltInCategory.OST_FlexPipeCurves, typeof(FlexPipe)).ToList());
                        }
                    }
                }

                // Returning here skips graph building when every enabled type found nothing.
                if (cableTrayPartList.Count == 0 && conduitPartList.Count == 0 && ductPartList.Count == 0 && pipePartList.Count == 0 && wireWorksConduitPartList.Count == 0)
                {
                    return systemGraphs; //No parts found so return empty list
                }

                //Create connectable objects for each different part type and load them into a dictionary
                Dictionary<string, ConnectableBase> connectablePartDictionary = new Dictionary<string, ConnectableBase>();

                if (configuration.CableTrayConnectableFactory != null)
                {
                    List<ConnectableBase> cableTrayConnectables = configuration.CableTrayConnectableFactory.CreateConnectables(cableTrayPartList, dictCollection, systemMappingManager, fabricationPartHelper, projectSettings);

                    foreach (ConnectableBase cableTrayPart in cableTrayConnectables)
                    {
                        connectablePartDictionary[cableTrayPart.UniqueId] = cableTrayPart;
                    }
                }

                if (configuration.ConduitConnectableFactory != null)
                {
                    List<ConnectableBase> conduitConnectables = configuration.ConduitConnectableFactory.CreateConnectables(conduitPartList, dictCollection, systemMappingManager, fabricationPartHelper, projectSettings);

                    foreach (ConnectableBase conduit in conduitConnectables)
                    {
                        connectablePartDictionary[conduit.UniqueId] = conduit;
                    }
                }

                if (configuration.DuctConnectableFactory != null)
                {
                    List<ConnectableBase> ductConnectables = configuration.DuctConnectableFactory.CreateConnectables(ductPartList, dictCollection, systemMappingManager, fabricationPartHelper, projectSettings);

                    foreach (ConnectableBase duct in ductConnectables)
                    {
                        connectablePartDictionary[duct.UniqueId] = duct;
                    }
                }

                if (configuration.PipeConnectableFactory != null)
                {
                    List<ConnectableBase> pipeConnectables = configuration.PipeConnectableFactory.CreateConnectables(pipePartList, dictCollection, systemMappingManager, fabricationPartHelper, projectSettings);

                    foreach (ConnectableBase pipe in pipeConnectables)
                    {
                        connectablePartDictionary[pipe.UniqueId] = pipe;
                    }
                }

                if (configuration.WireWorksConduitConnectableFactory != null)
                {
                    List<ConnectableBase> wireWorksConduitConnectables = configuration.WireWorksConduitConnectableFactory.CreateConnectables(wireWorksConduitPartList);

                    foreach (ConnectableBase conduit in wireWorksConduitConnectables)
                    {
                        connectablePartDictionary[conduit.UniqueId] = conduit;
                    }
                }

                //Ensure all connections are populated for each connectable, passing in the list of all connectable objects
                List<IConnectable> parts = new List<IConnectable>();

                foreach (ConnectableBase partBase in connectablePartDictionary.Values)
                {
                    // Connections are cleared first because connectables may already hold links
                    // from an earlier pass; UpdateConnections links only to parts present in this
                    // dictionary, so parts outside the change set are not connected.
                    partBase.Connections.Clear(); //Clear pre-existing connections

                    partBase.UpdateConnections(connectablePartDictionary); //Populates the connections list

                    parts.Add(partBase);
                }

                //Organize each connectable into graphs using a recursive approach            
                SystemGraphBuilder graphsBuilder = new SystemGraphBuilder(logger);

                systemGraphs = graphsBuilder.BuildGraphsFromItems(parts);

                //Ensure all connectables for each system are sequenced in the correct order
                foreach (SystemGraph systemGraph in systemGraphs)
                {
                    // The ordered sequence is copied into a list because orientation needs index
                    // access to the previous and next part.
                    List<ConnectableBase> toUse = new List<ConnectableBase>();

                    foreach (ConnectableBase cb in systemGraph.GetAllConnectablesInOrder())
                    {
                        toUse.Add(cb);
                    }

                    //Loop thru the connectors, setting their start/end points to deal with disconnected pipes
                    for (int i = 0; i < toUse.Count; i++)
                    {
                        FindStartAndEndConnectionPoints(toUse, i);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure discards all partial graphs; callers get either a complete result or
                // an empty list, never a mix.
                logger.Error(ex, "There was a problem constructing systems from connectable parts.");

                systemGraphs = new List<SystemGraph>(); //return empty list
            }

            return systemGraphs;
        }

        /// <summary>
        /// Checks if a connector is connected to another connector.
        /// </summary>
        /// <param name="connector">The connector to check.</param>
        /// <returns>True if the connector is connected, false otherwise.</returns>
        public static bool IsConnectorConnected(Connector connector)
        {
            bool result = false;

            try
            {
                // Reading IsConnected can throw for some owners; treating that as not connected
                // makes traversal skip the connector rather than fail.
                result = connector.IsConnected; //this throws an exception if the connector owner's class has not been declared                        
            }
            catch
            {
                result = false; //assume not connected
            }

            return result;
        }

        /// <summary>
        /// Finds the start and end connection points for a connectable.
        /// </summary>
        /// <param name="connectableList">The list of connectables.</param>
        /// <param name="connectableIndex">The index of the connectable to find the start and end connection points for.</param>
        private static void FindStartAndEndConnectionPoints(List<ConnectableBase> connectableList, int connectableIndex)
        {
            // A part with a single connection point uses that point as both start and end; a part
            // with none makes these index reads throw, which the caller's catch turns into an empty
            // result for the whole model.
            List<XYZ> connectionPointList = connectableList[connectableIndex].GetConnectionPoints().ToPointList();

            if (connectionPointList.Count == 1)
            {
                connectionPointList.Add(connectionPointList[0]);
            }

            connectableList[connectableIndex].ConnectionStartPoint = connectionPointList[0];
            connectableList[connectableIndex].ConnectionEndPoint = connectionPointList[1];

            // Orientation is decided by neighbour in graph order: if the previous part touches
            // this part's second point, the pair is swapped so the run flows from the shared point
            // onward. Points closer than 0.001 model units count as the same point.
            if (connectableIndex > 0) //Check if the previous part element shares the same connection point as any connection point of the current connectable
            {
                // Only the second point is tested; if the previous part touches the first point,
                // the default order already starts at the shared point and nothing changes.
                if (connectableList[connectableIndex - 1].GetConnectionPoints().ToPointList().Where(p => p.DistanceTo(connectionPointList[1]) < 0.001).Any())
                {
                    connectableList[connectableIndex].ConnectionStartPoint = connectionPointList[1];
                    connectableList[connectableIndex].ConnectionEndPoint = connectionPointList[0];
                }
            }
            else //connectableIndex == 0
            {
                // The first part has no predecessor, so it is oriented by looking ahead: if the
                // next part touches its first point, that point becomes the end so the run leaves
                // toward the next part.
                if (connectableIndex < connectableList.Count - 1) //Not the only entry in the connectableList being checked
                {
                    if (connectableList[connectableIndex + 1].GetConnectionPoints().ToPointList().Where(p => p.DistanceTo(connectionPointList[0]) < 0.001).Any())
                    {
                        connectableList[connectableIndex].ConnectionStartPoint = connectionPointList[1];
                        connectableList[connectableIndex].ConnectionEndPoint = connectionPointList[0];
                    }
                }
            }
        }

        /// <summary>
        /// Adds an element to the appropriate part lists based on the configuration.
        /// </summary>
        /// <param name="element">The element to be added to the part lists.</param>
        /// <param name="configuration">The configuration of the system graph.</param>
        /// <param name="cableTrayPartList">The list of cable tray parts.</param>
        /// <param name="conduitPartList">The list of conduit parts.</param>
        /// <param name="ductPartList">The list of duct parts.</param>
        /// <param name="pipePartList">The list of pipe parts.</param>
        private static void AddToPartLists(Element element, SystemGraphConfiguration configuration, ref List<Element> cableTrayPartList, ref List<Element> conduitPartList, ref List<Element> ductPartList, ref List<Element> pipePartList)
        {
            // Filters are tried in a fixed order and the first accepting one claims the element,
            // so an element matching several filters lands in one list only.
            bool found = false;
            bool alreadyAdded = false;

            if (configuration.CableTrayConnectableFactory != null && cableTrayFilter.AllowElement(element))
            {
                found = true;

                // The lookup compares ids rather than references because the same element can be
                // fetched as separate objects.
                if (!cableTrayPartList.Any(e => e.Id == element.Id))
                {
                    cableTrayPartList.Add(element);
                }
                else
                {
                    // An element already listed has had its connectors traversed unless it was a
                    // branch junction where an earlier traversal stopped, so only junctions are
                    // traversed again below.
                    alreadyAdded = true; //already added to the list
                }
            }

            if (!found && configuration.ConduitConnectableFactory != null && conduitFilter.AllowElement(element))
            {
                found = true;

                if (!conduitPartList.Any(e => e.Id == element.Id))
                {
                    conduitPartList.Add(element);
                }
                else
                {
                    alreadyAdded = true; //already added to the list
                }
            }

            if (!found && configuration.DuctConnectableFactory != null && ductFilter.AllowElement(element))
            {
                found = true;

                if (!ductPartList.Any(e => e.Id == element.Id))
                {
                    ductPartList.Add(element);
                }
                else
                {
                    alreadyAdded = true; //already added to the list
                }
            }

            if (!found && configuration.PipeConnectableFactory != null && pipeFilter.AllowElement(element))
            {
                found = true;

                if (!pipePartList.Any(e => e.Id == element.Id))
                {
                    pipePartList.Add(element);
                }
                else
                {
                    alreadyAdded = true; //already added to the list
                }
            }

            if (!found)
            {
                return; //not found so return
            }

            // Curve types expose their connector manager directly; fittings expose it through
            // MEPModel, which may be null, in which case the element is kept but nothing is
            // traversed from it.
            ConnectorManager cm = null;

            if (element is CableTray)
            {
                cm = (element as CableTray).ConnectorManager;
            }
            else if (element is Conduit)
            {
                cm = (element as Conduit).ConnectorManager;
            }
            else if (element is Duct)
            {
                cm = (element as Duct).ConnectorManager;
            }
            else if (element is Pipe)
            {
                cm = (element as Pipe).ConnectorManager;
            }
            else if (element is FamilyInstance)
            {
                FamilyInstance fitting = element as FamilyInstance;

                if (fitting.MEPModel != null)
                {
                    cm = fitting.MEPModel.ConnectorManager;
                }
            }
            else if (element is FabricationPart)
            {
                FabricationPart fabPart = element as FabricationPart;

                cm = fabPart.ConnectorManager;
            }

            if (alreadyAdded && (cm == null || GetEndConnectors(cm.Connectors).Count() <= 2))
            {
                return; //already added and traversed
            }

            if (cm != null)
            {
                // One processed set is shared by all connectors of this element so a neighbour
                // reached from two connectors is walked once.
                List<string> connectorProcessed = new List<string>();

                foreach(Autodesk.Revit.DB.Connector connector in cm.Connectors)
                {
                    // Junctions are not traversed from here, so a changed part pulls in only
                    // connected parts up to the nearest branch.
                    TraverseConnectionAndAddToPartLists(element, connector, configuration, ref cableTrayPartList, ref conduitPartList, ref ductPartList, ref pipePartList, ref connectorProcessed, false);
                }
            }
        }

        /// <summary>
        /// Traverses the connection and adds elements to the appropriate part lists based on the provided configuration.
        /// </summary>
        /// <param name="master">The master element.</param>
        /// <param name="connector">The connector to traverse.</param>
        /// <param name="configuration">The system graph configuration.</param>
        /// <param name="cableTrayPartList">The list of cable tray parts.</param>
        /// <param name="conduitPartList">The list of conduit parts.</param>
        /// <param name="ductPartList">The list of duct parts.</param>
        /// <param name="pipePartList">The list of pipe parts.</param>
        /// <param name="connectorsProcessed">The list of connectors that have been processed.</param>
        /// <param name="traverseJunctions">A boolean indicating whether to traverse junctions.</param>
        private static void TraverseConnectionAndAddToPartLists(Element master, Connector connector, SystemGraphConfiguration configuration, ref List<Element> cableTrayPartList, ref List<Element> conduitPartList, ref List<Element> ductPartList, ref List<Element> pipePartList, ref List<string> connectorsProcessed, bool traverseJunctions)
        {
            // Only end and curve connectors are followed; other connector kinds are ignored
            // entirely, including their references.
            if (connector.ConnectorType.Equals(ConnectorType.End) || connector.ConnectorType.Equals(ConnectorType.Curve))
            {
                //Use the combination of owner element ID + connector id to build a string key for the connectorsProcessed list
                string key = connector.Owner.Id.ToString() + "_";
                key += connector.Id.ToString();

                if (IsConnectorConnected(connector) && !connectorsProcessed.Contains(key)) //Make sure we don't traverse the same part again
                {
                    connectorsProcessed.Add(key);

                    if (connector.Owner.Id != master.Id) //This is a part other than the one that was used to start the add to part list process
                    {
                        bool found = false;

                        if (configuration.CableTrayConnectableFactory != null && cableTrayFilter.AllowElement(connector.Owner))
                        {
                            found = true;

                            if (!cableTrayPartList.Any(e => e.Id == connector.Owner.Id))
                            {
                                cableTrayPartList.Add(connector.Owner);
                            }
                        }

                        if (!found && configuration.ConduitConnectableFactory != null && conduitFilter.AllowElement(connector.Owner))
                        {
                            found = true;

                            if (!conduitPartList.Any(e => e.Id == connector.Owner.Id))
                            {
                                conduitPartList.Add(connector.Owner);
                            }
                        }

                        if (!found && configuration.DuctConnectableFactory != null && ductFilter.AllowElement(connector.Owner))
                        {
                            found = true;

                            if (!ductPartList.Any(e => e.Id == connector.Owner.Id))
                            {
                                ductPartList.Add(connector.Owner);
                            }
                        }

                        if (!found && configuration.PipeConnectableFactory != null && pipeFilter.AllowElement(connector.Owner))
                        {
                            found = true;

                            if (!pipePartList.Any(e => e.Id == connector.Owner.Id))
                            {
                                pipePartList.Add(connector.Owner);
                            }
                        }

                        // An owner that no enabled filter accepts is not followed further, so
                        // traversal never passes through foreign parts such as equipment to reach
                        // runs beyond them.
                        if (!found)
                        {
                            return; //not found so return
                        }

                        //Get connector manager for connector.Owner 
                        ConnectorManager cm = null;

                        if (connector.Owner is CableTray)
                        {
                            cm = (connector.Owner as CableTray).ConnectorManager;
                        }
                        else if (connector.Owner is Conduit)
                        {
                            cm = (connector.Owner as Conduit).ConnectorManager;
                        }
                        else if (connector.Owner is Duct)
                        {
                            cm = (connector.Owner as Duct).ConnectorManager;
                        }
                        else if (connector.Owner is Pipe)
                        {
                            cm = (connector.Owner as Pipe).ConnectorManager;
                        }
                        else if (connector.Owner is FamilyInstance)
                        {
                            FamilyInstance fitting = connector.Owner as FamilyInstance;

                            if (fitting.MEPModel != null)
                            {
                                cm = fitting.MEPModel.ConnectorManager;
                            }
                        }
                        else if (connector.Owner is FabricationPart)
                        {
                            FabricationPart fabPart = connector.Owner as FabricationPart;

                            cm = fabPart.ConnectorManager;
                        }

                        if (cm != null) //Get connectors for connector.Owner and continue traversing 
                        {
                            IEnumerable<Connector> endConnectors = GetEndConnectors(cm.Connectors); //Get all end connectors on this part

                            // A part with more than two end connectors is a branch junction.
                            // Unless junctions are allowed, traversal stops here so a single
                            // changed part pulls in only its own run, not every branch of the
                            // system. The junction itself has already been added to a list above.
                            if (endConnectors.Count() > 2 && !traverseJunctions && cm.Owner.Id != master.Id) //Once we hit a branched junction we need to stop 
                            {
                                return;
                            }

                            foreach (Connector subConnector in endConnectors)
                            {
                                // The neighbour becomes its own master for its connectors, so its
                                // own connectors are not re-added and only their references lead
                                // onward.
                                TraverseConnectionAndAddToPartLists(subConnector.Owner, subConnector, configuration, ref cableTrayPartList, ref conduitPartList, ref ductPartList, ref pipePartList, ref connectorsProcessed, traverseJunctions);
                            }
                        }
                    }

                    // AllRefs walks across to the connectors this connector is joined to on other
                    // parts; those owners differ from master, which is what sends the recursion
                    // into neighbouring parts. The processed-key check above is what keeps this
                    // recursion from looping back and forth between two joined parts.
                    foreach (Connector subConnectorRef in connector.AllRefs)
                    {
                        TraverseConnectionAndAddToPartLists(master, subConnectorRef, configuration, ref cableTrayPartList, ref conduitPartList, ref ductPartList, ref pipePartList, ref connectorsProcessed, traverseJunctions);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a list of end connectors from the given connector set.
        /// </summary>
        /// <param name="connectorSet">The connector set to filter.</param>
        /// <returns>A list of end connectors.</returns>
        private static IEnumerable<Connector> GetEndConnectors(ConnectorSet connectorSet)
        {
            List<Connector> endConnectors = new List<Connector>();

            foreach (Connector connector in connectorSet)
            {
                // Curve connectors are excluded here, so branch counting and onward traversal use
                // only a part's end connectors.
                if (connector.ConnectorType.Equals(ConnectorType.End))
                {
                    endConnectors.Add(connector);
                }
            }

            return endConnectors;
        }


    }
}
