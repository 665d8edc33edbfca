/*
 * Declares one lookup for a fabrication part's pipe outside diameter.
 */
using Autodesk.Revit.DB;

namespace Calrerel.Stratus.Works.Revit.Interfaces
{
    public interface IFabricationPartHelper
    {
        double GetPipeOutsideDiameter(FabricationPart fabricationPart);
    }
}
