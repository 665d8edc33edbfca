/*
 * Describes a connection point of a given type between one connectable and an optional second one.
 */
using System;
using Calrerel.Stratus.Works.Revit.Geometry;
using Calrerel.Stratus.Works.Revit.Interfaces;

namespace Calrerel.Stratus.Works.Revit.Models
{
  [Serializable]
  public class Connection
  {
    public ConnectionType ConnectionType { get; set; }

    public Point Point { get; set; }

    public IConnectable Connectable1 { get; set; }

    public IConnectable Connectable2 { get; set; }

    public override string ToString()
    {
      // A missing second connectable prints as Null, so a point P on connectable A alone gives
      // "Conn. Point P 1:A 2:Null".
      return string.Format("Conn. Point {0} 1:{1} 2:{2}", this.Point, this.Connectable1.Description, this.Connectable2 == null ? "Null" : this.Connectable2.Description);
    }
  }
}
