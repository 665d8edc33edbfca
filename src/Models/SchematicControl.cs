/*
 * Keeps an electrical feeder schematic project tied to a Revit document, as one part of a partial
 * class. Construction reads the project JSON from an extensible-storage entity on the document's
 * project information, unless a reset is asked for. It then indexes the document's element ids
 * against unique ids and subscribes to project events, which mark Revit elements as modified and
 * mirror the completion percentage for data binding. The geometry helpers take the two end points
 * of a pair of connectables, build tolerance boxes around them, and search panels, junctions and
 * rooms in the host and linked documents for what each end touches. An Excel feeder-schedule
 * import replaces the project and then rebuilds it from the model, carrying the manually
 * reconciled node keys across.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Plumbing;
using Autodesk.Revit.DB.ExtensibleStorage;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Geometry;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Interfaces;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.ParameterDefinitions;
using Calrerel.Stratus.Works.Revit.Results;
using Calrerel.Stratus.Works.Revit.Schedules.Feeder;
using Calrerel.Stratus.Works.Revit.UserInterface.Views;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public partial class SchematicControl : System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Host document; every unique-id lookup and storage read or write in this part goes
        /// through it.
        /// </summary>
        private Document _document;
        /// <summary>
        /// Current schematic project. It stays null after a reset construction, and it is replaced
        /// wholesale by an Excel import.
        /// </summary>
        private Project _project;
        /// <summary>
        /// View passed to get_BoundingBox when ranking node-detected equipment by the centre of its
        /// box.
        /// </summary>
        private View3D _rayTracingView;
        /// <summary>
        /// Maps an element's integer id to its UniqueId for the conduit, fitting, equipment,
        /// fixture and room elements gathered by ConstructElementIdToUniqueIdMapFromDocument.
        /// </summary>
        private Dictionary<Int32, String> _elementIdToUniqueIdMap;
        /// <summary>
        /// Backing field for PercentComplete; write it through the property so bound listeners are
        /// notified.
        /// </summary>
        private Int32 _PercentComplete;

        /// <summary>
        /// With resetProject true, Retrieve is skipped, so _project stays null, no handlers are
        /// attached and PercentComplete remains 0. The id map is built in either case.
        /// </summary>
        public SchematicControl(Document document, Boolean resetProject)
        {
            _document = document;
            _project = null;
            _elementIdToUniqueIdMap = new Dictionary<Int32, String>();

            if (resetProject == false)
            {
                Retrieve();
            }

            // Built after Retrieve but independent of it, so it reflects the document as it is at
            // construction time.
            ConstructElementIdToUniqueIdMapFromDocument();
            if (_project != null)
            {
                // Removing a handler before adding it keeps the subscription count at one, even if
                // the same project instance is wired again.
                _project.NodeIsManuallyReconciledChanged -= NodeIsManuallyReconciledChanged;
                _project.NodeIsManuallyReconciledChanged += NodeIsManuallyReconciledChanged;

                _project.ProjectPercentChanged -= ProjectPercentChanged;
                _project.ProjectPercentChanged += ProjectPercentChanged;

                // The project's percentage is cast to an integer, so a fractional value is
                // truncated, for example 42.9 becomes 42.
                PercentComplete = (Int32)_project.PercentComplete;
            }

        }


        /// <summary>
        /// Reacts when a node's manual reconciliation changes. It raises the schematic-update flag
        /// and queues the Revit ids behind the node and its connectors, so that later processing
        /// can revisit those elements. Handles that do not resolve in the host document are
        /// skipped.
        /// </summary>
        private void NodeIsManuallyReconciledChanged(object sender, EventArgs e)
        {
            EquipmentNode en = sender as EquipmentNode;
            if (en != null)
            {

                if (_document != null)
                {
                    // The flag is raised for any EquipmentNode sender, even when none of its
                    // handles resolve to an element.
                    WorksApplication.SettingsViewModel.RevitDependentSettings.SchematicUpdateNeeded = true;
                    foreach (KeyValuePair<String, List<String>> kp in en.AllRevitUniqueHandles())
                    {
                        // Only handles recorded against this document's path are used, and the
                        // paths are compared case-insensitively. Connector handles further down
                        // are looked up without any path check.
                        if (kp.Key.ToLower() == _document.PathName.ToLower())
                        {
                            foreach (String se in kp.Value)
                            {
                                Element dbElement = _document.GetElement(se);
                                if (dbElement != null)
                                {
                                    WorksApplication.SettingsViewModel.RevitDependentSettings.ModifiedElementIdsEquipmentAndRooms.Add(dbElement.Id);
                                }
                            }
                        }
                    }
                    // Only the first incoming connector contributes conduit ids, while every
                    // outgoing connector does.
                    if (en.InConnectors.Count > 0)
                    {
                        foreach (String se in en.InConnectors[0].AllRevitUniqueHandles())
                        {
                            Element dbElement = _document.GetElement(se);
                            if (dbElement != null)
                            {
                                WorksApplication.SettingsViewModel.RevitDependentSettings.ModifiedElementIdsConduit.Add(dbElement.Id);
                            } 
                        }
                    }
                    foreach (EquipmentConnector ec in en.OutConnectors)
                    {
                        foreach (String se in ec.AllRevitUniqueHandles())
                        {
                            Element dbElement = _document.GetElement(se);
                            if (dbElement != null)
                            {
                                WorksApplication.SettingsViewModel.RevitDependentSettings.ModifiedElementIdsConduit.Add(dbElement.Id);
                            } 
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Relays project progress into the notifying property; it relies on _project being the
        /// project that raised the event.
        /// </summary>
        private void ProjectPercentChanged(object sender, EventArgs e)
        {
            PercentComplete = (Int32)_project.PercentComplete;
        }

        /// <summary>
        /// Rebuilds the id map from scratch. Each collector runs against the host document only, so
        /// elements in linked models are not indexed.
        /// </summary>
        void ConstructElementIdToUniqueIdMapFromDocument()
        {
            _elementIdToUniqueIdMap.Clear();
            var conduitRunElements = new FilteredElementCollector(_document).OfClass(typeof(ConduitRun));
            var conduitElements = new FilteredElementCollector(_document).OfClass(typeof(Conduit));
            var conduitFittingElements = new FilteredElementCollector(_document).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_ConduitFitting);
            IEnumerable<Element> flexPipeElements = new List<Element>();
            // Flex pipes are collected only when that category is enabled in the global settings;
            // otherwise the empty list adds nothing.
            if (WorksApplication.SettingsViewModel.GlobalSettings.CategoryFlexPipe)
            {
                flexPipeElements = new FilteredElementCollector(_document).OfClass(typeof(FlexPipe)).OfCategory(BuiltInCategory.OST_FlexPipeCurves);
            }
            Boolean allCategories = false;
            // GetActiveEquipmentCategories also reports through allCategories whether the active
            // set counts as all categories, and that value decides whether fixtures are collected
            // separately below.
            ElementMulticategoryFilter multiCatFilter = new ElementMulticategoryFilter(WorksApplication.SettingsViewModel.RevitDependentSettings.GetActiveEquipmentCategories(out allCategories));
            var ddeviceInstanceElements = new FilteredElementCollector(_document).WherePasses(multiCatFilter);
            IEnumerable<Element> fixtureInstanceElements = null;
            // Electrical fixtures are collected separately only when the active equipment set is
            // not reported as all categories.
            if (!allCategories)
            {
                fixtureInstanceElements = new FilteredElementCollector(_document).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_ElectricalFixtures);
            }
            else
            {
                fixtureInstanceElements = new List<Element>();
            }
            var spatialElements = new FilteredElementCollector(_document).OfClass(typeof(SpatialElement)).OfCategory(BuiltInCategory.OST_Rooms);
            AddElementsToMap(conduitRunElements);
            AddElementsToMap(conduitElements);
            AddElementsToMap(conduitFittingElements);
            AddElementsToMap(flexPipeElements);
            AddElementsToMap(ddeviceInstanceElements);
            AddElementsToMap(fixtureInstanceElements);
            AddElementsToMap(spatialElements);

        }

        /// <summary>
        /// Writing through the indexer instead of Add means an element returned by more than one
        /// collector simply overwrites its own entry instead of throwing.
        /// </summary>
        void AddElementsToMap(IEnumerable<Element> elements)
        {
            foreach (Element element in elements)
            {
                _elementIdToUniqueIdMap[element.Id.IntegerValue] = element.UniqueId;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name and does nothing when no one has subscribed.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public Document Document
        {
            get
            {
                return _document;
            }
        }
        public Project Project
        {
            get
            {
                return _project;
            }
        }

        public ElectricalSchematicDialog Dialog { get; set; }
        /// <summary>
        /// The setter notifies on every assignment, even when the value does not change.
        /// </summary>
        public Int32 PercentComplete
        {
            get
            {
                return _PercentComplete;
            }
            set
            {
                _PercentComplete = value;
                NotifyPropertyChanged("PercentComplete");
            }
        }

        /// <summary>
        /// Finds the document whose PathName equals pathName: the host itself, or a loaded link.
        /// The comparison is exact and case-sensitive.
        /// </summary>
        private Document GetDocumentForProjectSourceDocument(String pathName)
        {
            try
            {
                if (Document.PathName == pathName)
                {
                    return Document;
                }

                // A link whose model is not loaded returns null from GetLinkDocument and is passed
                // over.
                foreach (Element element in new FilteredElementCollector(Document).OfCategory(BuiltInCategory.OST_RvtLinks))
                {
                    if (element is RevitLinkInstance)
                    {
                        Document doc = ((element as RevitLinkInstance).GetLinkDocument());
                        if (doc != null && doc.PathName == pathName)
                        {
                            return doc;
                        }
                    }
                }

                // When nothing matches, the host document is returned, not null; null comes back
                // only after an InvalidObjectException has been logged.
                return Document;

            }
            catch(Autodesk.Revit.Exceptions.InvalidObjectException e)
            {
                LogManager.Logger.Error(e,e.Message);
            }

            return null;

        }

        /// <summary>
        /// Gives a display name for a panel or junction element. A pull point, whose integer
        /// parameter equals 1, becomes "[J-Box] " followed by its UniqueId. Any other element takes
        /// the first non-empty value among the selected panel parameters, in settings order. A null
        /// element, or one with no such value, gives an empty string.
        /// </summary>
        private static String GetPanelOrJunctionBoxName(Element element)
        {
            Boolean bElementHasNameAssigned = false;
            if (element != null && element.Document != null)
            {
                int iValue;
                if (ParameterHelper.LookupParameterValueAsInteger(element, WirePullDefinition.IsPullPointParameterName, out iValue))
                {
                    if (iValue == 1)
                    {
                        return "[J-Box] " + element.UniqueId;
                    }
                }

                // The parameters are tried in order, so for a panel whose first selected parameter
                // is empty and whose second holds "LP-1", the name is "LP-1".
                foreach (SetupParameter param in WorksApplication.SettingsViewModel.GlobalSettings.SelectedParametersPanel)
                {
                    String sValue = String.Empty;
                    if (ParameterHelper.LookupParameterValue(element, param.Name, out sValue))
                    {
                        if (!bElementHasNameAssigned && !String.IsNullOrEmpty(sValue))
                        {
                            return sValue;
                        }
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Returns the id of the first ViewFamilyType of the requested family. When none matches,
        /// FirstOrDefault yields null, the .Id access throws, and the catch turns that into
        /// InvalidElementId.
        /// </summary>
        public static ElementId FindViewTypeId(Document doc, ViewFamily vf)
        {
            try
            {
                return (from e in new FilteredElementCollector(doc)
                        .WherePasses(new ElementClassFilter(typeof(ViewFamilyType)))
                        .Cast<ViewFamilyType>()
                        where e.ViewFamily == vf
                        select e)
                           .FirstOrDefault()
                           .Id;
            }
            catch (Exception)
            {
            }
            return ElementId.InvalidElementId;
        }

        /// <summary>
        /// Picks one end point of each connectable, with an outward direction at that point. Each
        /// connectable must report exactly two connection points; otherwise it returns false with
        /// the points at the origin and both vectors along X. When a connectable's first recorded
        /// connection lies at the chosen point, the other end is used instead.
        /// </summary>
        private Boolean CalculateSystemGraphStartAndEndPointsAndVectors(IConnectable connectable1, IConnectable connectable2, out XYZ c1point1, out XYZ c1vec1, out XYZ c2point2, out XYZ c2vec2)
        {

            c1point1 = XYZ.Zero;
            c2point2 = XYZ.Zero;
            c1vec1 = XYZ.BasisX;
            c2vec2 = XYZ.BasisX;
            try
            {

                System.Collections.Generic.List<Calrerel.Stratus.Works.Revit.Geometry.Point> points1 = connectable1.GetConnectionPoints();
                System.Collections.Generic.List<Calrerel.Stratus.Works.Revit.Geometry.Point> points2 = connectable2.GetConnectionPoints();
                // Any count other than two on either side skips all the computation and returns
                // false with the defaults.
                if (points1.Count == 2 && points2.Count == 2)
                {
                    c1point1 = new XYZ(points1[0].X, points1[0].Y, points1[0].Z);

                    XYZ p1e = new XYZ(points1[1].X, points1[1].Y, points1[1].Z);
                    // Points from the second point toward the first. For the points (0,0,0) and
                    // (10,0,0) this gives c1point1 (0,0,0) with the direction (-1,0,0).
                    c1vec1 = (c1point1 - p1e).Normalize();
                    if (connectable1.Connections.Count > 0)
                    {
                        // Within 0.001 of the first connection means that end is already joined.
                        // Using the example above, the result becomes (10,0,0) with the direction
                        // (1,0,0).
                        if (new XYZ(connectable1.Connections[0].Point.X, connectable1.Connections[0].Point.Y, connectable1.Connections[0].Point.Z).DistanceTo(c1point1) < 0.001)
                        {
                            c1point1 = p1e;
                            c1vec1 = -c1vec1;
                        }
                    }
                    XYZ p2s = new XYZ(points2[0].X, points2[0].Y, points2[0].Z);
                    // For the second connectable the preferred end is its second point, with the
                    // direction running from the first point toward it; this mirrors the handling
                    // of the first connectable.
                    c2point2 = new XYZ(points2[1].X, points2[1].Y, points2[1].Z);
                    c2vec2 = (c2point2 - p2s).Normalize();

                    if (connectable2.Connections.Count > 0)
                    {
                        if (new XYZ(connectable2.Connections[0].Point.X, connectable2.Connections[0].Point.Y, connectable2.Connections[0].Point.Z).DistanceTo(c2point2) < 0.001)
                        {
                            c2point2 = p2s;
                            c2vec2 = -c2vec2;
                        }
                    }

                    // True means both the points and the vectors were computed from real
                    // connection points.
                    return true;
                }
            }
            catch (Exception e)
            {
                c1point1 = XYZ.Zero;
                c2point2 = XYZ.Zero;
                c1vec1 = XYZ.BasisX;
                c2vec2 = XYZ.BasisX;
                LogManager.Logger.Error(e, "Exception in SchematicControl.CalculateSystemGraphStartAndEndPointsAndVectors()");
            }
            return false;
        }

        /// <summary>
        /// Builds four axis-aligned cubes, one for panels and junctions and one for rooms at each
        /// end point. Each cube's half-width is the larger of the extend tolerance and the
        /// conduit-radius tolerance for that kind of target.
        /// </summary>
        private void GetBoundingBoxFilters(XYZ c1point1origin, XYZ c2point2origin, out BoundingBoxIntersectsFilter boundingBoxFilterPanelsAndJunctionsAtPoint1, out BoundingBoxIntersectsFilter boundingBoxFilterRoomsAtPoint1, out BoundingBoxIntersectsFilter boundingBoxFilterPanelsAndJunctionsAtPoint2, out BoundingBoxIntersectsFilter boundingBoxFilterRoomsAtPoint2)
        {
            //Convert inches to feet
            var panelConnectionDelta = WorksApplication.SettingsViewModel.GlobalSettings.ConduitExtendToPanelToleranceValue / 12.0;
            var conduitRadiusDeltaPanel = WorksApplication.SettingsViewModel.GlobalSettings.ConduitRadiusToPanelToleranceValue / 12.0;

            // Taking the larger tolerance means, for example, that an extend tolerance of 6 inches
            // and a radius tolerance of 3 inches give 0.5 feet, so the cube is 1 foot across,
            // centred on the point.
            var panelToleranceToUse = panelConnectionDelta > conduitRadiusDeltaPanel ? panelConnectionDelta : conduitRadiusDeltaPanel;

            var roomConnectionDelta = WorksApplication.SettingsViewModel.GlobalSettings.ConduitExtendToRoomToleranceValue / 12.0;
            var conduitRadiusDeltaRoom = WorksApplication.SettingsViewModel.GlobalSettings.ConduitRadiusToRoomToleranceValue / 12.0;
            var roomToleranceToUse = roomConnectionDelta > conduitRadiusDeltaRoom ? roomConnectionDelta : conduitRadiusDeltaRoom;

            //Use modified values from the Schematic Generation Setup window, Bounding Box Filter Tab  Values are in inches.
            Outline panelOutline1 = new Outline(c1point1origin - new XYZ(panelToleranceToUse, panelToleranceToUse, panelToleranceToUse), c1point1origin + new XYZ(panelToleranceToUse, panelToleranceToUse, panelToleranceToUse));
            // The boxes are built in host coordinates; PerformBoundingBoxCheck maps them into a
            // link's coordinates when it searches a linked document.
            boundingBoxFilterPanelsAndJunctionsAtPoint1 = new BoundingBoxIntersectsFilter(panelOutline1);
            Outline roomOutline1 = new Outline(c1point1origin - new XYZ(roomToleranceToUse, roomToleranceToUse, roomToleranceToUse), c1point1origin + new XYZ(roomToleranceToUse, roomToleranceToUse, roomToleranceToUse));
            boundingBoxFilterRoomsAtPoint1 = new BoundingBoxIntersectsFilter(roomOutline1);


            Outline panelOutline2 = new Outline(c2point2origin - new XYZ(panelToleranceToUse, panelToleranceToUse, panelToleranceToUse), c2point2origin + new XYZ(panelToleranceToUse, panelToleranceToUse, panelToleranceToUse));
            boundingBoxFilterPanelsAndJunctionsAtPoint2 = new BoundingBoxIntersectsFilter(panelOutline2);
            Outline roomOutline2 = new Outline(c2point2origin - new XYZ(roomToleranceToUse, roomToleranceToUse, roomToleranceToUse), c2point2origin + new XYZ(roomToleranceToUse, roomToleranceToUse, roomToleranceToUse));
            boundingBoxFilterRoomsAtPoint2 = new BoundingBoxIntersectsFilter(roomOutline2);
        }

        /// <summary>
        /// Finds the element at each end of a connectable pair. For each end it tries panels and
        /// junctions, then rooms by bounding box, and finally any room that contains the point. The
        /// ref dictionaries are never reassigned, so the callers' maps keep their identity. Each
        /// end that stays unmatched leaves its element null, and any exception sets both to null.
        /// </summary>
        private void CalculatePanelsAndJunctions(IConnectable connectable1, IConnectable connectable2, ref Dictionary<Document, List<ElementId>> validPanelElementIds, ref Dictionary<Document, List<ElementId>> validRoomElementIds, ref Dictionary<Document, List<ElementId>> validJunctionElementIds, out Element element1, out Element element2, Boolean bNodeDetectionEnabled, out Boolean bWasNodeDetected)
        {

            element1 = null;
            element2 = null;
            bWasNodeDetected = false;
            try
            {
                XYZ c1point1, c1vec1, c2point2, c2vec2;
                // When the end points cannot be computed, both elements stay null and no search
                // runs.
                if (CalculateSystemGraphStartAndEndPointsAndVectors(connectable1, connectable2, out c1point1, out c1vec1, out c2point2, out c2vec2))
                {
                    BoundingBoxIntersectsFilter boundingBoxFilterPanelsAndJunctionsAtPoint1, boundingBoxFilterRoomsAtPoint1, boundingBoxFilterPanelsAndJunctionsAtPoint2, boundingBoxFilterRoomsAtPoint2;
                    GetBoundingBoxFilters(c1point1, c2point2, out boundingBoxFilterPanelsAndJunctionsAtPoint1, out boundingBoxFilterRoomsAtPoint1, out boundingBoxFilterPanelsAndJunctionsAtPoint2, out boundingBoxFilterRoomsAtPoint2);
                    //Search for Panels.
                    var validElementIds = validPanelElementIds.ToDictionary(p => p.Key, p => new List<ElementId>(p.Value));
                    // Panel and junction ids are merged per document into one map, so the first
                    // search ranks both kinds together by distance. Panel lists were copied by
                    // ToDictionary above, so the AddRange calls leave the caller's panel lists
                    // unchanged.
                    foreach (KeyValuePair<Document, List<ElementId>> kp in validJunctionElementIds)
                    {
                        if (validElementIds.ContainsKey(kp.Key))
                        {
                            validElementIds[kp.Key].AddRange(kp.Value);
                        }
                        else
                        {
                            validElementIds[kp.Key] = kp.Value;
                        }
                    }
                    // Each PerformBoundingBoxCheck call resets bWasNodeDetected, so its final
                    // value comes from the last search that actually ran.
                    element1 = PerformBoundingBoxCheck(Document, c1point1, validElementIds, boundingBoxFilterPanelsAndJunctionsAtPoint1, bNodeDetectionEnabled, out bWasNodeDetected);

                    //Also search for Rooms.
                    if (element1 == null)
                    {
                        // Room searches pass false for node detection, so they consider only the
                        // listed room ids.
                        element1 = PerformBoundingBoxCheck(Document, c1point1, validRoomElementIds, boundingBoxFilterRoomsAtPoint1, false, out bWasNodeDetected);
                    }

                    //Search for Panels.
                    element2 = PerformBoundingBoxCheck(Document, c2point2, validElementIds, boundingBoxFilterPanelsAndJunctionsAtPoint2, bNodeDetectionEnabled, out bWasNodeDetected);

                    //Also search for Rooms.
                    if (element2 == null)
                    {
                        element2 = PerformBoundingBoxCheck(Document, c2point2, validRoomElementIds, boundingBoxFilterRoomsAtPoint2, false, out bWasNodeDetected);
                    }

                    //last ditch effort search for Rooms containing the start and end 3D points.
                    if (element1 == null || element2 == null)
                    {
                        // Containment is tested against every listed room, in every document,
                        // using the host-coordinate points. The loops stop as soon as both ends
                        // have an element.
                        foreach (KeyValuePair<Document, List<ElementId>> kp in validRoomElementIds)
                        {
                            foreach (ElementId eid in kp.Value)
                            {
                                Element element = kp.Key.GetElement(eid);
                                Room room = element as Room;
                                if (room != null)
                                {
                                    if (element1 == null && room.IsPointInRoom(c1point1))
                                    {
                                        element1 = element;
                                    }
                                    if (element2 == null && room.IsPointInRoom(c2point2))
                                    {
                                        element2 = element;
                                    }
                                }
                                if (element1 != null && element2 != null)
                                {
                                    break;
                                }
                            }
                            if (element1 != null && element2 != null)
                            {
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                element1 = null;
                element2 = null;
                LogManager.Logger.Error(e, "Exception in SchematicControl.CalculatePanelsAndJunctions()");

            }
        }

        /// <summary>
        /// Intersect with a Bounding Box to find the element nearest to the given point.
        /// </summary>
        Element PerformBoundingBoxCheck(Document workingDocument, XYZ point, Dictionary<Document, List<ElementId>> documentToElementsMap, BoundingBoxIntersectsFilter filter, Boolean bNodeDetectionEnabled, out Boolean bWasNodeDetected)
        {
            // Across all documents, the listed element whose LocationPoint is closest to the point
            // wins. With node detection on, unlisted equipment elements are ranked by the centre
            // of their bounding box instead.
            Element result = null;
            // A negative distance marks that no candidate has been ranked yet.
            bWasNodeDetected = false;
            Double distance = -1.0;

            //If there are no document/element mappings and you are in node detection mode, create an empty document/elementId mapping to yourself.
            if (documentToElementsMap.Count == 0 & bNodeDetectionEnabled)
            {
                // With node detection on and an empty map, the working document gets an empty id
                // list, so its equipment is still searched through the generic collector below.
                // This entry is added to the dictionary that was passed in.
                documentToElementsMap[workingDocument] = new List<ElementId>();
            }

            foreach (KeyValuePair<Document, List<ElementId>> kp in documentToElementsMap)
            {
                if (kp.Value.Count != 0 || bNodeDetectionEnabled == true)
                {
                    XYZ adjustedPoint = point;
                    BoundingBoxIntersectsFilter adjustedFilter = filter;
                    // For a linked document, both the point and the search box must be expressed
                    // in the link's own coordinates before its elements can be tested.
                    if (kp.Key.IsLinked)
                    {
                        //Find the Revit Link to get its transform.

                        foreach (Element element in new FilteredElementCollector(workingDocument).OfCategory((BuiltInCategory.OST_RvtLinks)))
                        {
                            RevitLinkInstance linkInstance = element as RevitLinkInstance;
                            if (linkInstance != null && linkInstance.GetLinkDocument() != null)
                            {
                                if (linkInstance.GetLinkDocument().PathName == kp.Key.PathName)
                                {
                                    // The inverse of the link instance's total transform maps host
                                    // coordinates into link coordinates.
                                    Transform transformToUse = linkInstance.GetTotalTransform().Inverse;

                                    Outline transformedOutline = filter.GetBoundingBox();
                                    XYZ outlineMin = transformedOutline.MinimumPoint;
                                    XYZ outlineMax = transformedOutline.MaximumPoint;
                                    // The outline starts at the transformed minimum corner and
                                    // then grows to take in all eight transformed corners. This
                                    // keeps the box covering the whole region even when the link
                                    // is rotated.
                                    Outline linkOutline = new Outline(transformToUse.OfPoint(outlineMin), transformToUse.OfPoint(outlineMin));
                                    foreach (Double x in new[] { outlineMin.X, outlineMax.X })
                                    {
                                        foreach (Double y in new[] { outlineMin.Y, outlineMax.Y })
                                        {
                                            foreach (Double z in new[] { outlineMin.Z, outlineMax.Z })
                                            {
                                                linkOutline.AddPoint(transformToUse.OfPoint(new XYZ(x, y, z)));
                                            }
                                        }
                                    }
                                    adjustedFilter = new BoundingBoxIntersectsFilter(linkOutline);
                                    // The search stops at the first link instance whose document
                                    // path matches. Without a match, the untransformed point and
                                    // filter are used.
                                    adjustedPoint = transformToUse.OfPoint(point);
                                    break;
                                }
                            }
                        }

                    }


                    FilteredElementCollector collector = null;
                    // Listed ids restrict the collector to those elements before the box filter is
                    // applied; each such element is ranked by its LocationPoint.
                    if (kp.Value.Count > 0)
                    {
                        collector = new FilteredElementCollector(kp.Key, kp.Value).WherePasses(adjustedFilter);
                    }
                    FilteredElementCollector genericCollector = null;
                    // Node detection without listed ids searches every element of the active
                    // equipment categories inside the box.
                    if (kp.Value.Count == 0 && bNodeDetectionEnabled == true)
                    {
                        ElementMulticategoryFilter multiCatFilter;

                        Boolean allCategories = false;
                        multiCatFilter = new ElementMulticategoryFilter(WorksApplication.SettingsViewModel.RevitDependentSettings.GetActiveEquipmentCategories(out allCategories)); 

                        genericCollector = new FilteredElementCollector(kp.Key).WherePasses(adjustedFilter).WherePasses(multiCatFilter);
                    }
                    if (collector != null)
                    {
                        foreach (Element element in collector)
                        {
                            if (result == null)
                            {
                                result = element;
                                // No result yet means no distance yet, so this records the first
                                // hit's distance as the baseline for the comparisons that follow.
                                if (distance < 0)
                                {
                                    distance = ((result.Location as LocationPoint).Point - adjustedPoint).GetLength();
                                }
                            }
                            else
                            {
                                Double tempDistance = ((element.Location as LocationPoint).Point - adjustedPoint).GetLength();
                                if (tempDistance < distance)
                                {
                                    result = element;
                                    distance = tempDistance;
                                }
                            }
                        }
                    }
                    if (genericCollector != null)
                    {
                        foreach (Element element in genericCollector)
                        {
                            if (result == null)
                            {
                                result = element;
                                bWasNodeDetected = true;
                                // The first hit's bounding box centre is the baseline for the
                                // comparisons that follow. The box is taken in _rayTracingView,
                                // and its centre is used because generic equipment is compared by
                                // extent rather than by insertion point.
                                BoundingBoxXYZ boundingBox = result.get_BoundingBox(_rayTracingView);
                                distance = (new XYZ((boundingBox.Min.X + boundingBox.Max.X) / 2, (boundingBox.Min.Y + boundingBox.Max.Y) / 2, (boundingBox.Min.Z + boundingBox.Max.Z) / 2) - adjustedPoint).GetLength();
                            }
                            else
                            {
                                // For generic equipment, each candidate is ranked by the centre of
                                // its bounding box; for a box from (0,0,0) to (2,2,2) the centre
                                // is (1,1,1).
                                BoundingBoxXYZ elementBoundingBox = element.get_BoundingBox(_rayTracingView);
                                Double tempDistance = (new XYZ((elementBoundingBox.Min.X + elementBoundingBox.Max.X) / 2, (elementBoundingBox.Min.Y + elementBoundingBox.Max.Y) / 2, (elementBoundingBox.Min.Z + elementBoundingBox.Max.Z) / 2) - adjustedPoint).GetLength();
                                if (tempDistance < distance)
                                {
                                    result = element;
                                    distance = tempDistance;
                                    bWasNodeDetected = true;
                                }
                            }
                        }
                    }
                }
            }
            // A single winner is chosen across all documents, each measured against its own
            // adjusted point. The result is null when no box intersects anything.
            return result;
        }

        /// <summary>
        /// The ids are tried in list order, and the first one that resolves to a valid element in
        /// the host document wins. An empty list, or no match, gives InvalidElementId.
        /// </summary>
        public ElementId GetFirstValidElementIdFromUniqueIds(List<String> uniqueIds)
        {
            foreach (String uniqueId in uniqueIds)
            {
                Element element = _document.GetElement(uniqueId);
                if (element != null && element.IsValidObject)
                {
                    return element.Id;
                }
            }
            return ElementId.InvalidElementId;
        }


        /// <summary>
        /// Keeps the list order, skips ids that do not resolve in the host document, and keeps
        /// duplicates. It returns an empty list when nothing resolves.
        /// </summary>
        public List<ElementId> GetElementIdsFromUniqueIds(List<String> uniqueIds)
        {
            List<ElementId> elementIds = new List<ElementId>();
            foreach (String uniqueId in uniqueIds)
            {
                Element element = _document.GetElement(uniqueId);
                if (element != null && element.IsValidObject)
                {
                    elementIds.Add(element.Id);
                }
            }
            return elementIds;
        }

        /// <summary>
        /// Writes the project as JSON into an entity of the shared schema on the project
        /// information. A null project is stored as an empty string. Setting an entity modifies the
        /// document, so Revit requires an open transaction; any exception is logged and nothing is
        /// stored.
        /// </summary>
        internal void Store()
        {
            try
            {
                if (_document.ProjectInformation != null)
                {
                    String sJsonProject = "";
                    if (_project != null)
                    {
                        sJsonProject = _project.GetJSON(false);
                    }

                    // The entity overwrites whatever entity of this schema was already on the
                    // project information.
                    Entity entity = new Entity(ElectricalSystemProjectSchema);

                    Field field = ElectricalSystemProjectSchema.GetField(_ElectricalSystemProjectSchemaJSONField);
                    entity.Set<String>(field, sJsonProject);

                    _document.ProjectInformation.SetEntity(entity);
                }
            }
            catch (Exception e)
            {
                LogManager.Logger.Error(e, "Unable to store electrical feeder schematic project in document's project information.");
            }
        }

        /// <summary>
        /// Loads the project from the project-information entity. The JSON is read only when the
        /// entity's schema GUID matches this class's GUID; otherwise an empty string is parsed.
        /// Afterwards _project is never null, because a failed or empty read falls back to a new
        /// Project.
        /// </summary>
        internal void Retrieve()
        {
            try
            {
                if (_document.ProjectInformation != null)
                {
                    String sJsonProject = "";

                    Entity entity = _document.ProjectInformation.GetEntity(ElectricalSystemProjectSchema);
                    if (entity != null)
                    {
                        if (entity.SchemaGUID == SchematicControl._ElectricalSystemProjectSchemaGuid)
                        {
                            Field field = ElectricalSystemProjectSchema.GetField(_ElectricalSystemProjectSchemaJSONField);

                            sJsonProject = entity.Get<String>(field);
                        }
                    }

                    // This replaces _project even when no stored JSON was found, so any earlier
                    // project is discarded.
                    _project = Calrerel.Stratus.Works.Revit.Models.Project.CreateFromJsonString(sJsonProject);
                }

            }
            catch (Exception e)
            {
                LogManager.Logger.Error(e, "Unable to retrieve electrical feeder schematic project from document's project information.");
            }
            // This fallback also covers the case where the document has no project information.
            if (_project == null)
            {
                _project = new Project();
            }
        }

        /// <summary>
        /// Shared by all instances and documents. A schema already registered in the session is
        /// found by GUID; otherwise it is built once with a single string field and cached in the
        /// static field.
        /// </summary>
        private static Schema ElectricalSystemProjectSchema
        {
            get
            {
                if (_ElectricalSystemProjectSchema == null)
                {
                    _ElectricalSystemProjectSchema = Schema.Lookup(SchematicControl._ElectricalSystemProjectSchemaGuid);
                }
                if (_ElectricalSystemProjectSchema == null)
                {
                    SchemaBuilder builder = new SchemaBuilder(SchematicControl._ElectricalSystemProjectSchemaGuid);
                    // Vendor access restricts reads and writes of this data to add-ins registered
                    // with the matching vendor id.
                    builder.SetReadAccessLevel(AccessLevel.Vendor);
                    builder.SetWriteAccessLevel(AccessLevel.Vendor);
                    builder.SetVendorId("CALREREL");
                    builder.SetSchemaName("ElectricalSystemProject");
                    builder.AddSimpleField(SchematicControl._ElectricalSystemProjectSchemaJSONField, typeof(string)).SetDocumentation("JSON electrical system project data");
                    SchematicControl._ElectricalSystemProjectSchema = builder.Finish();
                }
                return _ElectricalSystemProjectSchema;
            }
        }


        /// <summary>
        /// Replaces the project with one imported from a feeder-schedule workbook, then rebuilds it
        /// from the Revit model. An invalid configuration stops the method before any dialog opens
        /// or the project changes.
        /// </summary>
        public void ConstructFromExcelDocument(ExcelImportConfiguration configuration, String sFileName)
        {
            if (configuration == null)
            {
                MessageBox.Show("The feeder schedule configuration is not valid.  Configuration object could not be found.", ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            // Every warning from the mapping check is joined into a single message, each one
            // ending with a period and a line break.
            MethodResult<bool> mrcheck = configuration.HasRequiredMappings();
            if (!mrcheck.Value)
            {
                String sError = String.Empty;
                foreach (Message m in mrcheck.Warnings)
                {
                    sError = sError + m.Content + ".\n";
                }
                MessageBox.Show("The feeder configuration is invalid because:\n " + sError, ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Error);
                //We cannot continue without having the required mappings
                return;
            }

            Calrerel.Common.UI.ProgressDialog progressDialog;
            // The dialog is created with four steps, which match the four Increment calls below.
            progressDialog = new Calrerel.Common.UI.ProgressDialog(ApplicationData.APPNAME + " - Feeder Schedule Import", 4);
            progressDialog.Show();

            ExcelImporter importer = new ExcelImporter(LogManager.Logger);
            progressDialog.Increment();

            //Save off a list of manually reconciled nodes
            List<String> reconciledNode = new List<String>();
            // Node keys are captured before the import replaces _project, so that
            // InitializeProjectFromRevitModel can reapply manual reconciliation to the new
            // project.
            if (_project != null)
            {
                foreach (var kp in _project.AllEquipmentNodes)
                {
                    if (kp.Value != null && kp.Value.IsManuallyReconciled == true)
                    {
                        reconciledNode.Add(kp.Key);
                    }
                }
            }
            String sError2;
            // An error text from the import is shown later, but processing continues with the
            // returned project.
            _project = importer.ImportFeederSchedule(configuration, sFileName, WorksApplication.SettingsViewModel.GlobalSettings.UseLegacySchematicAppearance, out sError2);
            // ImportFeederSchedule returns a new project or throws, so a failed read leaves the
            // previous project in place.
            if (_project == null)
            {
                progressDialog.Close();
                return;
            }
            // The new project needs its own subscriptions, because the constructor only wired the
            // project that existed at that time.
            _project.NodeIsManuallyReconciledChanged -= NodeIsManuallyReconciledChanged;
            _project.NodeIsManuallyReconciledChanged += NodeIsManuallyReconciledChanged;

            _project.ProjectPercentChanged -= ProjectPercentChanged;
            _project.ProjectPercentChanged += ProjectPercentChanged;
            PercentComplete = (Int32)_project.PercentComplete;
            if (!String.IsNullOrEmpty(sError2))
            {
                MessageBox.Show(sError2, ApplicationData.APPNAME, MessageBoxButton.OK, MessageBoxImage.Error);
            }

            progressDialog.Increment();

            // Runs after the import so that the model data is merged into the freshly imported
            // project together with the saved reconciled keys.
            InitializeProjectFromRevitModel(configuration, progressDialog, reconciledNode);

            progressDialog.Increment();
            progressDialog.Increment();
            // Pauses one second so the completed progress dialog stays visible before it closes.
            System.Threading.Thread.Sleep(1000);
            progressDialog.Close();
        }
    }
}
