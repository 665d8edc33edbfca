using System.Collections.Generic;
using Calrerel.Stratus.Works.Revit.Models;
using Point = Calrerel.Stratus.Works.Revit.Geometry.Point;

namespace Calrerel.Stratus.Works.Revit.Interfaces
{
    /// <summary>
    /// A routed element of a system graph; ConnectableBase implements it. Comparable, so a
    /// SystemGraph can keep its parts in a SortedSet.
    /// </summary>
    public interface IConnectable : System.IComparable<IConnectable>
    {
        string UniqueId { get; }

        string Description { get; }

        List<Connection> Connections { get; }

        List<Point> GetConnectionPoints();

        double Height { get; }

        double WrapThickness { get; }
    }
}
