/*
 * Groups a Revit connector with a point and an owning element.
 */
using Autodesk.Revit.DB;

namespace Calrerel.Stratus.Works.Revit.Models
{
  public class ConnectorInfo
  {
    public Connector con { get; set; }

    public XYZ conXyz { get; set; }

    public Element conOwner { get; set; }
  }
}
