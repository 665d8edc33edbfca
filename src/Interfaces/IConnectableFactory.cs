/*
 * Declares the one operation that turns a list of model elements into connectables, and passes
 * each implementation the caches, system mapping, fabrication-part helper and project settings.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Base;

namespace Calrerel.Stratus.Works.Revit.Interfaces
{
    /// <summary>
    /// Builds connectables of one system kind from elements.
    /// </summary>
    public interface IConnectableFactory
    {
        List<ConnectableBase> CreateConnectables(List<Element> elements, IDictCollection dictCollection,
            ISystemMappingManager systemMappingManager, IFabricationPartHelper fabricationPartHelper,
            IProjectSettings projectSettings);
    }
}
