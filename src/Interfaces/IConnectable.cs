using System.Collections.Generic;
using Calrerel.Stratus.Works.Revit.Models;
using Point = Calrerel.Stratus.Works.Revit.Geometry.Point;

namespace Calrerel.Stratus.Works.Revit.Interfaces
{
    /// <summary>
    /// A routed element of a system graph; ConnectableBase implements it.
    /// </summary>
    public interface IConnectable
    {
        string UniqueId { get; }

        string Description { get; }

        List<Connection> Connections { get; }

        List<Point> GetConnectionPoints();

        double Height { get; }

        double WrapThickness { get; }
    }
}
