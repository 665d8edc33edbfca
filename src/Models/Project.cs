/*
 * Holds a project's equipment graph: nodes and connectors keyed by name, the source documents they
 * came from, and the Excel import configuration. Saving writes indented JSON through an MD5
 * pass-through into GZip. Loading reverses that chain and uses a type-restricting binder, then
 * upgrades configurations, restamps the schema version and sets this project as Owner on every
 * node and connector. Deleting a Revit element strips its source information from the referencing
 * node or connector. Objects left with none are dropped and reported through ref lists.
 * Completion, root and wire-length queries scan the two dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.Attributes;
using Newtonsoft.Json;
using System.IO.Compression;
using System.Security.Cryptography;
using Calrerel.Stratus.Works.Revit.Schedules.Feeder;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Base;

namespace Calrerel.Stratus.Works.Revit.Models {
    /// <summary>
    /// Structure to contain information about a Stratus Works project.
    /// </summary>
    public class Project {
        /// <summary>
        /// Written into every project built by the constructor and into every project loaded
        /// through CreateFromJsonString, whatever version the JSON carried.
        /// </summary>
        public const string JsonSchemaVersion21 = "2.1";

        /// <summary>
        /// Starts with empty collections and a fresh configuration, so a new project can be scanned
        /// and extended without null checks on these members.
        /// </summary>
        public Project() {
            JsonSchemaVersionNumber = JsonSchemaVersion21;
            SourceDocuments = new List<SourceDocument>();
            AllEquipmentNodes = new Dictionary<string, EquipmentNode>();
            AllEquipmentConnectors = new Dictionary<string, EquipmentConnector>();
            ActiveConfiguration = new ExcelImportConfiguration();
        }

        /// <summary>
        /// Gets the project's JSON schema version number.
        /// </summary>
        public string JsonSchemaVersionNumber { get; private set; }

        /// <summary>
        /// Gets the list of source documents that represent information normalized to Equipment Nodes and Equipment Connectors.
        /// </summary>
        public List<SourceDocument> SourceDocuments { get; private set; }

        /// <summary>
        /// Gets the configuration to use when reading the Excel document.
        /// </summary>
        public ExcelImportConfiguration ActiveConfiguration { get; private set; }

        /// <summary>
        /// Gets the all equipment nodes.
        /// </summary>
        /// <value>The keys are equipment names.</value>
        public Dictionary<string,EquipmentNode> AllEquipmentNodes { get; private set; }

        /// <summary>
        /// Gets the all equipment connectors.
        /// </summary>
        /// <value>The keys are equipment names (inside the object).</value>
        public Dictionary<string, EquipmentConnector> AllEquipmentConnectors { get; private set; }

        #region Equipment Nodes and Connectors

        /// <summary>
        /// Builds a new dictionary on each call. A node qualifies when it has a name, is not a
        /// J-Box and has no incoming connectors. Entries are keyed by Name rather than Key, so two
        /// nodes with the same name keep only the later one seen.
        /// </summary>
        public Dictionary<string,EquipmentNode> RootEquipmentNodes()
        {
            Dictionary<string, EquipmentNode> rootNodes = new Dictionary<string, EquipmentNode>();

            foreach (EquipmentNode equipmentNode in AllEquipmentNodes.Values)
            {
                if (!string.IsNullOrEmpty(equipmentNode.Name) &&
                    !IsJBoxName(equipmentNode.Name) &&
                    equipmentNode.InConnectors.Count == 0)
                {
                    rootNodes[equipmentNode.Name] = equipmentNode;
                }
            }

            return rootNodes;
        }
        #endregion

        #region Import and Export

        /// <summary>
        /// Mirrors SaveToFile in reverse: file, then GZip decompression, then the MD5 CryptoStream,
        /// then text. The hashing transform passes bytes through unchanged, so the reader sees the
        /// original JSON. Returns null when the JSON deserializes to null.
        /// </summary>
        public static Project CreateFromFile(string filePath)
        {
            Project project = null;

            using (FileStream fileStream = File.OpenRead(filePath))
            {
                using (GZipStream decompressionStream = new GZipStream(fileStream, CompressionMode.Decompress))
                {
                    ICryptoTransform transform = new MD5CryptoServiceProvider();

                    using (CryptoStream checksumStream = new CryptoStream(decompressionStream, transform, CryptoStreamMode.Read))
                    {
                        using (StreamReader reader = new StreamReader(checksumStream))
                        {
                            string sJSON = reader.ReadToEnd();

                            project = CreateFromJsonString(sJSON);
                        }
                    }
                }
            }

            return project;
        }

        /// <summary>
        /// TypeNameHandling.Auto honours $type entries written by GetJSON, and the binder limits
        /// them to permitted types. After deserializing, old configurations that still carry a
        /// WorksheetMap are replaced with upgraded ones. The schema version is then forced to the
        /// current value, and Owner is set on each node and connector so they can reach this
        /// project.
        /// </summary>
        public static Project CreateFromJsonString(string sJSON)
        {
            Project project = null;

            JsonSerializerSettings jsonSettings = new JsonSerializerSettings
            {
                TypeNameHandling = TypeNameHandling.Auto,
                Binder = new CalrerelJsonSerializationBinder()
            };

            project = JsonConvert.DeserializeObject<Project>(sJSON, jsonSettings);

            if (project != null) {
                foreach (SourceDocument sourceDocument in project.SourceDocuments) {
                    if (sourceDocument.Configuration != null && sourceDocument.Configuration.WorksheetMap != null) {
                        // Upgrade Configuration objects marked WorksheetMap to ColumnMapConfiguration objects
                        sourceDocument.Configuration = ExcelImportConfiguration.UpgradeConfiguration(sourceDocument.Configuration);
                    }
                }

                project.JsonSchemaVersionNumber = JsonSchemaVersion21;

                foreach (var node in project.AllEquipmentNodes.Values) {
                    node.Owner = project;
                }

                foreach (var connector in project.AllEquipmentConnectors.Values) {
                    connector.Owner = project;
                }
            }

            return project;
        }

        /// <summary>
        /// TypeNameHandling.Auto writes $type only where the runtime type differs from the declared
        /// one, which is what CreateFromJsonString reads back. ReferenceLoopHandling.Ignore skips a
        /// property that points back to an object already being written, instead of throwing.
        /// </summary>
        public string GetJSON(bool useIndentFormatting = false) {
            JsonSerializerSettings jsonSettings = new JsonSerializerSettings();
            jsonSettings.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;
            jsonSettings.TypeNameHandling = TypeNameHandling.Auto;
            Formatting formatting = useIndentFormatting ? Formatting.Indented : Formatting.None;
            string sJSON = JsonConvert.SerializeObject(this, formatting, jsonSettings);

            return sJSON;
        }

        /// <summary>
        /// The using blocks close from the inside out. Each disposal flushes the writer, the crypto
        /// stream's final block and then the GZip footer before the file closes, so the order of
        /// the nested streams must stay as shown.
        /// </summary>
        public void SaveToFile(string filePath) {
            // Serialize into json for the project.
            string sJSON = GetJSON(true);

            using (FileStream outStream = File.Create(filePath)) {
                using (GZipStream compressionStream = new GZipStream(outStream, CompressionLevel.Optimal)) {
                    ICryptoTransform transform = new MD5CryptoServiceProvider();

                    using (CryptoStream checksumStream = new CryptoStream(compressionStream, transform, CryptoStreamMode.Write)) {
                        using (StreamWriter writer = new StreamWriter(checksumStream)) {
                            // Json -> crypto -> compress -> file
                            writer.Write(sJSON);
                        }
                    }
                }
            }
        }
        #endregion

        #region Configuration and Settings

        /// <summary>
        /// Passing null clears the active configuration. Otherwise the given object itself is
        /// flagged IsDefault, so a configuration shared with the global settings is changed there
        /// too.
        /// </summary>
        public void SetConfiguration(ExcelImportConfiguration configuration) {
            if (configuration == null) {
                ActiveConfiguration = null;
            }
            else {
                configuration.IsDefault = true;

                // set as the most recent configuration
                ActiveConfiguration = configuration;
            }
        }

        /// <summary>
        /// Re-links the active configuration to the matching entry in the global feeder
        /// configurations. A non-empty Identity is matched only by Identity. If no entry has that
        /// Identity, nothing changes and the name is not tried. The Name is used only when Identity
        /// is Guid.Empty.
        /// </summary>
        public void UpdateActiveConfiguration() {
            if (ActiveConfiguration != null) {
                ExcelImportConfiguration config = null;

                if (ActiveConfiguration.Identity != Guid.Empty) {
                    // attempt to match from Identity
                    config = WorksApplication.SettingsViewModel.GlobalSettings.FeederConfigurations.FirstOrDefault(x=> x.Identity == ActiveConfiguration.Identity);
                    if (config != null) {
                        SetConfiguration(config);
                        return;
                    }
                }
                else if (ActiveConfiguration.Name != null) {
                    // attempt to match from Name
                    config = WorksApplication.SettingsViewModel.GlobalSettings.FeederConfigurations.FirstOrDefault(x=> x.Name == ActiveConfiguration.Name);
                    if (config != null) {
                        SetConfiguration(config);
                    }
                }
            }
        }

        /// <summary>
        /// The active configuration is used only when it has a name. Otherwise the first global
        /// feeder configuration flagged IsDefault is returned. The result is null when the global
        /// settings or their list are missing, or when no entry is flagged.
        /// </summary>
        public ExcelImportConfiguration GetConfiguration() {
            // does document have a config?
            if (ActiveConfiguration != null && ActiveConfiguration.Name != null) {
                // yes, so use it
                return ActiveConfiguration;
            }
            else {
                // no, so use configuration in GlobalSettings marked IsDefault
                if (WorksApplication.SettingsViewModel.GlobalSettings != null && WorksApplication.SettingsViewModel.GlobalSettings.FeederConfigurations != null) {
                    return WorksApplication.SettingsViewModel.GlobalSettings.FeederConfigurations.FirstOrDefault(x=> x.IsDefault);
                }
            }
                
            return null;
        }
        #endregion

        #region Revit elements of interest in Stratus Works

        /// <summary>
        /// A unique id is looked up among nodes first. The connectors are searched only when no
        /// node references it. Both ref lists must be non-null, because removed objects are
        /// appended to them.
        /// </summary>
        public void DeleteRevitReference(string sUniqueId, ref List<EquipmentNode> deletedNodes, ref List<EquipmentConnector> deletedConnectors) {
            if (!DeleteRevitReferenceToEquipmentNode(sUniqueId, ref deletedNodes,ref deletedConnectors)) {
                DeleteRevitReferenceToEquipmentConnector(sUniqueId, ref deletedConnectors);
            }
        }


        /// <summary>
        /// Returns true whenever some node referenced the id, even if the node survives because
        /// other source information remains. Its connectors are processed in either case. A J-Box
        /// node is matched against connector source information by name. Any other node has its key
        /// cleared from its in- and out-connectors, and connectors left with no source information
        /// are detached, removed and reported.
        /// </summary>
        public bool DeleteRevitReferenceToEquipmentNode(string sUniqueId, ref List<EquipmentNode> deletedNodes, ref List<EquipmentConnector> deletedConnectors) {
            bool bDeleted = false;

            EquipmentNode foundNode = FindEquipmentNodeReferencingUniqueId(sUniqueId);
            if (foundNode != null) {
                bDeleted = true;

                foundNode.RemoveRevitSourceInformation(sUniqueId);

                if (foundNode.SourceInformation.Count == 0) {
                    // Stratus Works no longer is referencing revit items from node
                    // remove it from Stratus Works
                    AllEquipmentNodes.Remove(foundNode.Key);

                    // signal to UI for deletion
                    deletedNodes.Add(foundNode);
                }

                // Remove Revit source information from any J-Box origin or destination connectors
                if (IsJBoxName(foundNode.Name)) {
                    RemoveRevitReferenceToEquipmentConnectingToJunctionBox(foundNode);
                }
                else {
                    if (foundNode.InConnectors.Count > 0) {
                        // A copy is iterated because removing a connector from its Destination's
                        // InConnectors can change this same list while it is being walked.
                        foreach (EquipmentConnector connector in foundNode.InConnectors.ToList()) {
                            RemoveRevitReferenceToEquipmentNodeInsideConnector(foundNode, connector);

                            if (connector.SourceInformation.Count == 0) {
                                // Stratus Works no longer has the connector ID in any node or element
                                if (connector.Destination != null)
                                    connector.Destination.InConnectors.Remove(connector);

                                // remove it from Stratus Works
                                AllEquipmentConnectors.Remove(connector.Name);

                                // signal to UI for deletion
                                deletedConnectors.Add(connector);
                            }

                            // Raised for every connector visited, whether or not it was removed.
                            connector.NotifyPropertiesChanged();
                        }
                    }

                    foreach (EquipmentConnector connector in foundNode.OutConnectors) {
                        RemoveRevitReferenceToEquipmentNodeInsideConnector(foundNode, connector);

                        if (connector.SourceInformation.Count == 0) {
                            // Stratus Works no longer has the connector ID in any node or element
                            if (connector.Destination != null)
                                connector.Destination.InConnectors.Remove(connector);

                            // remove it from Stratus Works
                            AllEquipmentConnectors.Remove(connector.Name);

                            // signal to UI for deletion
                            deletedConnectors.Add(connector);
                        }

                        connector.NotifyPropertiesChanged();
                    }
                }
            }

            return bDeleted;
        }

        /// <summary>
        /// Only Revit entries of connector type are touched. FromName is tested before ToName, so
        /// an entry naming the node at both ends has only FromName cleared. On a manually
        /// reconciled node nothing is cleared.
        /// </summary>
        private void RemoveRevitReferenceToEquipmentNodeInsideConnector(EquipmentNode node, EquipmentConnector connector) {
            if (node == null || connector == null)
                return;

            for (int i = 0; i < connector.SourceInformation.Count; i++) {
                SourceInformationConnector sourceInfoConnector = connector.SourceInformation[i] as SourceInformationConnector;

                if (sourceInfoConnector != null && sourceInfoConnector.SourceType == SourceType.Revit) {
                    if (sourceInfoConnector.FromName == node.Key) {
                        // Node to be removed from this connector, but missing information is retained and not converted to missing Excel entry.
                        if (!node.IsManuallyReconciled)
                            sourceInfoConnector.FromName = "";
                    }
                    else if (sourceInfoConnector.ToName == node.Key) {
                        // Node to be removed from this connector, but missing information is retained and not converted to missing Excel entry.
                        if (!node.IsManuallyReconciled)
                            sourceInfoConnector.ToName = "";
                    }
                }
            }
        }

        /// <summary>
        /// Matches connector source information by the node's Name, not its Key. Entries are
        /// gathered in one pass and removed in a second, after enumeration ends, so the collection
        /// is not changed while it is being read.
        /// </summary>
        private void RemoveRevitReferenceToEquipmentConnectingToJunctionBox(EquipmentNode node) {
            if (IsJBoxName(node.Name)) {
                foreach (EquipmentConnector connector in AllEquipmentConnectors.Values) {

                    List<SourceInformationBase> sourceInformationToRemove = new List<SourceInformationBase>();

                    foreach (SourceInformationBase sourceInformation in connector.RevitSourceInformation) {
                        SourceInformationConnector sourceInfoConnector = sourceInformation as SourceInformationConnector;

                        if (sourceInfoConnector != null) {
                            if (sourceInfoConnector.FromName == node.Name || sourceInfoConnector.ToName == node.Name) {
                                // registered to J-Box, so remove it
                                sourceInformationToRemove.Add(sourceInfoConnector);
                            }
                        }
                    }

                    foreach (SourceInformationBase sourceInformation in sourceInformationToRemove) {
                        connector.SourceInformation.Remove(sourceInformation);
                    }
                }
            }
        }

        /// <summary>
        /// Returns true if any connector referenced the id. The connector is removed by Name and
        /// reported only once its last source information is gone. Otherwise it stays in the
        /// project.
        /// </summary>
        public bool DeleteRevitReferenceToEquipmentConnector(string sUniqueId, ref List<EquipmentConnector> deletedConnectors) {
            bool bDeleted = false;

            EquipmentConnector foundConnector = FindEquipmentConnectorReferencingUniqueId(sUniqueId);
            if (foundConnector != null) {
                bDeleted = true;

                foundConnector.RemoveRevitSourceInformation(sUniqueId);

                if (foundConnector.SourceInformation.Count == 0) {
                    // Stratus Works no longer has the connector ID in any node or element
                    // remove it from Stratus Works
                    AllEquipmentConnectors.Remove(foundConnector.Name);

                    // signal to UI for deletion
                    deletedConnectors.Add(foundConnector);
                }
            }

            return bDeleted;
        }

        /// <summary>
        /// A connector is added when its origin name or destination key equals the given key. For a
        /// J-Box key, it is also added when one of its Revit entries names the J-Box, or has an
        /// empty end. The break keeps each connector in the result at most once. Each Revit entry
        /// is cast to SourceInformationConnector by the loop. A null or empty key returns an empty
        /// list.
        /// </summary>
        public List<EquipmentConnector> FindConnectorsThatConnectToNode(string sNodeKey) {
            List<EquipmentConnector> foundConnectors = new List<EquipmentConnector>();

            if (!string.IsNullOrEmpty(sNodeKey)) {
                bool isJunctionBoxNode = IsJBoxName(sNodeKey);

                foreach (EquipmentConnector connector in AllEquipmentConnectors.Values) {
                    if (connector.OriginName == sNodeKey || connector.DestinationKey == sNodeKey) {
                        foundConnectors.Add(connector);
                    }
                    else if (isJunctionBoxNode) {
                        foreach (SourceInformationConnector sourceInformation in connector.RevitSourceInformation) {
                            if (sourceInformation.FromName == sNodeKey || sourceInformation.ToName == sNodeKey) {
                                // J-Box Source Information is associated with the connector
                                foundConnectors.Add(connector);
                                break;
                            }
                            else if (string.IsNullOrEmpty(sourceInformation.FromName) || string.IsNullOrEmpty(sourceInformation.ToName)) {
                                // J-Box Source Information is partially unassociated
                                foundConnectors.Add(connector);
                                break;
                            }
                        }
                    }
                }
            }

            return foundConnectors;
        }

        /// <summary>
        /// Walks upstream by taking the Origin of the first incoming connector each time, and
        /// returns the key of the last node reached. For A→B→C, starting at C visits C, B, A and
        /// returns A's key. The limit of 100 steps ends the walk on a cycle. A null node yields an
        /// empty string.
        /// </summary>
        public string FindRootNodeNameForEquipmentNode(EquipmentNode node) {
            string rootNodeName = string.Empty;

            EquipmentNode currentNode = node;
            for (int i = 0; currentNode != null && i < 100; i++) {
                rootNodeName = currentNode.Key;
                
                if (currentNode.InConnectors != null && currentNode.InConnectors.Count > 0) {
                    currentNode = currentNode.InConnectors[0].Origin;
                }
                else {
                    currentNode = null;
                }
            }

            return rootNodeName;
        }

        /// <summary>
        /// Empty when the connector or its origin is null. Otherwise the walk starts from the
        /// connector's origin node.
        /// </summary>
        public string FindRootNodeNameForEquipmentConnector(EquipmentConnector connector) {
            if (connector != null && connector.Origin != null) {
                return FindRootNodeNameForEquipmentNode(connector.Origin);
            }

            return string.Empty;
        }

        /// <summary>
        /// Linear scan that returns the first node, in dictionary enumeration order, holding Revit
        /// source information for the id. Returns null when none does.
        /// </summary>
        public EquipmentNode FindEquipmentNodeReferencingUniqueId(string sUniqueId) {
            foreach (EquipmentNode node in AllEquipmentNodes.Values) {
                if (node.ContainsRevitSourceInfoFor(sUniqueId)) {
                    return node;
                }
            }

            return null;
        }

        /// <summary>
        /// Same linear first-match scan as the node version, over the connectors.
        /// </summary>
        public EquipmentConnector FindEquipmentConnectorReferencingUniqueId(string sUniqueId) {
            foreach (EquipmentConnector connector in AllEquipmentConnectors.Values) {
                if (connector.ContainsRevitSourceInfoFor(sUniqueId)) {
                    return connector;
                }
            }

            return null;
        }

        /// <summary>
        /// Case-sensitive exact match on Name; the first matching index wins, and -1 means no
        /// match.
        /// </summary>
        public int SourceDocumentIndexOf(string sName) {
            for (int i = 0; i < SourceDocuments.Count; i++) {
                if (SourceDocuments[i].Name == sName)
                    return i;
            }

            return -1;
        }

        /// <summary>
        /// The extension test upper-cases the name, so ".xlsx" and ".XLSX" both match. The first
        /// such document wins. An empty string means none was found.
        /// </summary>
        public string ExcelFeederScheduleFilename() {
            foreach (SourceDocument document in SourceDocuments) {
                if (document != null && document.Name.ToUpper().EndsWith(".XLSX")) {
                    return document.Name;
                }
            }

            return string.Empty;
        }

        #endregion

        #region Equipment Node Events
        /// <summary>
        /// Occurs when any equipment node is reconciled with an Excel node.
        /// </summary>
        public event EventHandler NodeIsManuallyReconciledChanged;

        /// <summary>
        /// Raises the <see cref="E:NodeIsManuallyReconciledChanged"/> event.
        /// </summary>
        /// <param name="node">The equipment node that raises the event.</param>
        internal void OnNodeIsManuallyReconciledChanged(EquipmentNode node) {
            // Does nothing for a null node or when no handler is attached. The node, not the
            // project, is passed as sender.
            if (node != null) {
                if (NodeIsManuallyReconciledChanged != null)
                    NodeIsManuallyReconciledChanged(node, new EventArgs());
            }
        }

        #endregion

        #region Percent Complete
        /// <summary>
        /// Occurs when any part of the project changes that affect the project's percent complete.
        /// </summary>
        public event EventHandler ProjectPercentChanged;

        /// <summary>
        /// Raises the <see cref="E:ProjectPercentChanged"/> event.
        /// </summary>
        private void OnProjectPercentChanged() {
            if (ProjectPercentChanged != null)
                ProjectPercentChanged(this, new EventArgs());
        }

        /// <summary>
        /// Holds the last value computed by CalculatePercentComplete. It is not recomputed when the
        /// graph changes.
        /// </summary>
        public double PercentComplete { get; set; }

        /// <summary>
        /// Each non-J-Box node with Excel source counts as one item, matched if it has Revit source
        /// information or was manually reconciled. Each connector with Excel source adds FeederSets
        /// items. Its matched count is ParallelRunCount capped at FeederSets, counted only when it
        /// has Revit source information and valid connections.
        /// </summary>
        public double CalculatePercentComplete() {
            int countInfrastructure = 0;
            int countMatched = 0;

            foreach (EquipmentNode node in AllEquipmentNodes.Values) {
                if (node.SourceInfoContainsExcel && !IsJBoxName(node.Name)) {
                    // Infrastructure
                    countInfrastructure++;

                    if (node.SourceInfoContainsRevit || node.IsManuallyReconciled) {
                        // Infrastructure with matched Revit element
                        countMatched++;
                    }
                }
            }

            foreach (EquipmentConnector connector in AllEquipmentConnectors.Values) {
                if (connector.SourceInfoContainsExcel) {
                    // 2 sets of feeders or 3 sets of feeders
                    countInfrastructure += connector.FeederSets;

                    if (connector.SourceInfoContainsRevit && connector.AreConnectionsValid()) {
                        // Feeders with at least one instance of match per set of feeders plus ensuring the Sub-panel to feeder is good
                        int feederMatchSets = connector.ParallelRunCount;

                        if (feederMatchSets > connector.FeederSets)
                            feederMatchSets = connector.FeederSets;

                        countMatched += feederMatchSets;
                    }
                }
            }

            // With nothing to count the project is reported as 100 percent complete.
            double dPercent = 100.0;
            if (countInfrastructure > 0) {
                // the percentage computation
                double numerator = System.Convert.ToDouble(countMatched);
                double denominator = System.Convert.ToDouble(countInfrastructure);
                // Example: 3 nodes with 2 matched, plus one connector with FeederSets 3 and
                // ParallelRunCount 4, gives 5/6. That is 83.33, which Convert.ToInt32 rounds to
                // 83. Halfway values round to the even integer.
                dPercent = System.Convert.ToInt32(((numerator / denominator) * 100.0));
            }

            // The result is stored before the event fires, so handlers that read PercentComplete
            // see the new value.
            PercentComplete = dPercent;
            OnProjectPercentChanged();
            return dPercent;
        }
        #endregion

        #region Supporting maximum ampacity

        /// <summary>
        /// Gets the total wire makeup dimension that spans the two given nodes.
        /// </summary>
        /// <param name="fromNodeName">Name of the from node.</param>
        /// <param name="toNodeName">Name of the to node.</param>
        /// <returns>the total wire dimension.</returns>
        public double GetTotalWireMakeupLength(string fromNodeName, string toNodeName) {
            // Sums the TotalWireMakeupLength of both end nodes. A J-Box end contributes only half.
            // Example: a panel at 10 and a J-Box at 6 give 10 + 3 = 13. A name that resolves to no
            // source information adds nothing.
            double wireMakeupLength = 0.0;

            SourceInformationNode fromNode = FindSourceInformationNode(fromNodeName);
            SourceInformationNode toNode = FindSourceInformationNode(toNodeName);

            if (fromNode != null) {
                if (IsJBoxName(fromNodeName))
                    wireMakeupLength += (fromNode.TotalWireMakeupLength / 2.0);
                else
                    wireMakeupLength += (fromNode.TotalWireMakeupLength);
            }

            if (toNode != null) {
                if (IsJBoxName(toNodeName))
                    wireMakeupLength += (toNode.TotalWireMakeupLength / 2.0);
                else
                    wireMakeupLength += (toNode.TotalWireMakeupLength);
            }

            return wireMakeupLength;
        }

        /// <summary>
        /// Uses the node's first Revit source information when it is a SourceInformationNode. If
        /// not, a manually reconciled node gets a new SourceInformationNode built from the node on
        /// every call. Returns null for an empty or unknown key, or a null entry.
        /// </summary>
        private SourceInformationNode FindSourceInformationNode(string key) {
            if (!string.IsNullOrEmpty(key) && this.AllEquipmentNodes.ContainsKey(key)) {
                EquipmentNode node = this.AllEquipmentNodes[key];
                if (node != null) {
                    // Get Revit Source Information
                    SourceInformationNode sourceInformation = node.RevitSourceInformation.FirstOrDefault() as SourceInformationNode;

                    // If there is no Revit Source Info and this was manually reconciled (then return one created from the Excel SourceInformation)
                    if (sourceInformation == null && node.IsManuallyReconciled)
                        return new SourceInformationNode(node);

                    // Return the Revit Source Info
                    return sourceInformation;
                }
            }
            return null;
        }
        #endregion

        /// <summary>
        /// The prefix includes a trailing space and is compared with case sensitivity, so
        /// "[J-Box]Panel" and "[j-box] Panel" are not J-Box names.
        /// </summary>
        public static bool IsJBoxName(string name) {
            return (!string.IsNullOrEmpty(name) && name.StartsWith("[J-Box] "));
        }

        /// <summary>
        /// Returns the constant 2 without looking at the project's connectors.
        /// </summary>
        public int GetTotalConnectors() {
            return 2;
        }

    }
}
