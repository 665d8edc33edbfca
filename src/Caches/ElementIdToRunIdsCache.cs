/*
 * Maps Revit element ids to the conduit run ids they belong to, caching each answer in a static
 * dictionary so repeated lookups skip connector walks. GetConduitRunIds resolves runs for conduit
 * runs, conduits and conduit fittings and stores each result on first lookup.
 * CollectConduitAndFittingsByRunId uses it to gather the conduits and fittings of given runs.
 * Cached entries reflect the model as it was at first lookup and persist until Clear is called.
 */
using Autodesk.Revit.DB.Electrical;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Helpers;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;

namespace Calrerel.Stratus.Works.Revit.Caches
{
    /// <summary>
    /// Creates a map of elements and their conduit runs id's. Allows for quickly pulling conduit run info.
    /// </summary>
    public static class ElementIdToRunIdsCache
    {
        /// <summary>
        /// Keyed by element id; the lists GetConduitRunIds hands out are the stored instances, so
        /// changing a returned list changes the cache.
        /// </summary>
        private static readonly Dictionary<ElementId, List<ElementId>> elementIdToRunIdsMap = new Dictionary<ElementId, List<ElementId>>();

        /// <summary>
        /// Resets cache data (maps) when this function is called.
        /// </summary>
        public static void Clear()
        {
            ElementIdToRunIdsCache.elementIdToRunIdsMap.Clear();
        }

        /// <summary>
        /// Add conduit elements and conduit fittings from a 'conduitRunList' passed in, to two lists.
        /// </summary>
        public static void CollectConduitAndFittingsByRunId(Document doc, List<Element> conduitRunList, out List<Element> conduitList, out List<Element> conduitFittingList)
        {
            conduitList = new List<Element>();
            conduitFittingList = new List<Element>();
            // Both collectors are built once and enumerated again for every run in the loop below.
            FilteredElementCollector conduitCollector = new FilteredElementCollector(doc).OfClass(typeof(Conduit));
            FilteredElementCollector fittingCollector = new FilteredElementCollector(doc).OfClass(typeof(FamilyInstance)).OfCategory(BuiltInCategory.OST_ConduitFitting);

            foreach (Element conduitRun in conduitRunList)
            {
                // Null or deleted runs are skipped before their Id is read.
                if (conduitRun == null || !conduitRun.IsValidObject)
                    continue;

                conduitList.AddRange(conduitCollector.Where(x => ((Conduit)x).RunId == conduitRun.Id));

                // After the first run is processed, each fitting's run ids come from the cache, so
                // only the first pass walks connectors; a fitting touching two listed runs is
                // offered to the list once per run.
                foreach (Element fitting in fittingCollector.Where(x => GetConduitRunIds(x).Contains(conduitRun.Id)))
                {
                    ConduitHelper.AddElementToListWithoutDuplicates(conduitFittingList, fitting);
                }
            }
        }

        /// <summary>
        /// Gets a list of conduit run id's from an element passed in (only Conduit and ConduitFittings are guaranteed to work).
        /// </summary>
        public static List<ElementId> GetConduitRunIds(this Element element)
        {
            try
            {
                if (element == null)
                {
                    return new List<ElementId>();
                }

                // Any element already seen returns here without re-reading the model, including
                // one cached with an empty list.
                if (elementIdToRunIdsMap.ContainsKey(element.Id))
                {
                    return elementIdToRunIdsMap[element.Id];
                }

                if (element is ConduitRun conduitRun)
                {
                    var runId = conduitRun.Id;
                    var list = new List<ElementId>() { runId };
                    elementIdToRunIdsMap[element.Id] = list;
                    return list;
                }
                else if (element is Conduit conduit)
                {
                    var runId = conduit.RunId;
                    // An empty entry is stored first; if the conduit has no run, the cached list
                    // stays empty and execution falls through to return a separate new empty list.
                    elementIdToRunIdsMap[element.Id] = new List<ElementId>();
                    if (runId != ElementId.InvalidElementId)
                    {
                        var list = new List<ElementId>() { runId };
                        elementIdToRunIdsMap[element.Id] = list;
                        return list;
                    }
                }
                else if (element is FamilyInstance familyInstance)
                {
                    var listRunIds = new List<ElementId>();
                    // The list is cached before the category and connector checks, so a family
                    // instance that is not a fitting is remembered with no runs.
                    elementIdToRunIdsMap[familyInstance.Id] = listRunIds;

                    if (familyInstance.Category == null)
                        return listRunIds;

                    if (familyInstance.Category.Id.IntegerValue != (int)BuiltInCategory.OST_ConduitFitting)
                        return listRunIds;

                    if (familyInstance.MEPModel == null || familyInstance.MEPModel.ConnectorManager == null)
                        return listRunIds;

                    // Collects the distinct valid run ids of every conduit connected to any
                    // connector; a fitting joining conduits of runs A, A and B yields [A, B].
                    foreach (Connector connector in familyInstance.MEPModel.ConnectorManager.Connectors)
                    {
                        foreach (Connector connectedTo in connector.AllRefs)
                        {
                            Element element2 = connectedTo.Owner;
                            if (element2 is Conduit selectedConduit)
                            {
                                var runId = selectedConduit.RunId;
                                if (runId != ElementId.InvalidElementId)
                                {
                                    if (!listRunIds.Contains(runId))
                                    {
                                        listRunIds.Add(runId);
                                    }
                                }
                            }
                        }
                    }

                    return listRunIds;
                }
            }
            catch (System.Exception ex)
            {
                // Any exception is logged and the method falls through to an empty list; elements
                // of other types also end up there, uncached.
                LogManager.Logger.Error(ex, "Exception in CommandConduitRunCleanup.GetConduitRunIds()");
            }

            return new List<ElementId>();
        }
    }
}
