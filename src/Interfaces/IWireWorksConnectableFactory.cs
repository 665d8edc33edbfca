/*
 * Declares the contract that turns a list of Revit elements into connectables, exposing a conduit
 * helper and a flag for including flex pipe.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Base;

namespace Calrerel.Stratus.Works.Revit.Interfaces
{
    /// <summary>
    /// Builds wire-pull connectables; WireWorksConduitConnectableFactory implements it.
    /// </summary>
    public interface IWireWorksConnectableFactory
    {
        bool IncludeFlexPipe { get; }

        IConduitHelper ConduitHelper { get; }

        List<ConnectableBase> CreateConnectables(List<Element> elements);
    }
}
