/*
 * Conduit data read by a pull calculation: size, length, slope, bend geometry, friction and wires,
 * with SetPullCalculationResult receiving the result.
 */
using System.Collections.Generic;
using Calrerel.Stratus.Works.Revit.Models;

namespace Calrerel.Stratus.Works.Revit.Interfaces
{
    public interface IConduit
    {
        void SetPullCalculationResult(double tensionStart, ConduitPullResults conduitPullResults, bool initialize);

        string RunDescription { get; }

        string From { get; }

        string To { get; }

        bool IsStart { get; }

        List<IWire> Wires { get; }

        double NominalDiameter { get; }

        double DiameterOutside { get; }

        double DiameterInside { get; }

        double Length { get; }

        double SlopeAngle { get; }

        double BendAngle { get; }

        double BendRadius { get; }

        double CoefficientOfFriction { get; }

        /// <summary>
        /// Set on conduits that node detection should skip.
        /// </summary>
        bool ExcludeFromNodeDetection { get; }
    }
}
