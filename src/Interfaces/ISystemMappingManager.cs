/*
 * Declares two lookups keyed on a Revit element: its system mapping, and the material
 * specification names for a system type and family.
 */
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Models;

namespace Calrerel.Stratus.Works.Revit.Interfaces
{
    public interface ISystemMappingManager
    {
        SystemMapping GetSystemMappingForElement(Element element);

        List<string> GetMaterialSpecificationNamesForType(SystemType systemType, string family, Element element);
    }
}
