/*
 * Plain record pairing a conduit type and size label with a nominal diameter.
 */
namespace Calrerel.Stratus.Works.Revit.Models
{
  public class ConduitSize
  {
    public string ConduitType { get; set; }

    public double NominalDiameter { get; set; }

    public string Size { get; set; }
  }
}
