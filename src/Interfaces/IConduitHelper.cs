/*
 * Contract for gathering conduits, fittings, runs and flex pipes from a document, given changed
 * part ids, into four out lists.
 */
using Autodesk.Revit.DB;
using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.Interfaces
{
    public interface IConduitHelper
    {
        void GetAllConduitsFittingsAndRunsFor(Document document, List<ElementId> changedPartIds,out List<Element> conduitList, out List<Element> conduitFittingList, out List<Element> conduitRunList, out List<Element> flexPipeList);
    }
}
