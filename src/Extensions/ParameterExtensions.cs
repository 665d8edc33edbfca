/*
 * Converts Revit parameter doubles to and from the units the calculations use by scaling with a
 * fixed constant. Each As method scales the stored value and its Set counterpart applies the
 * inverse scale, so a set followed by a get returns the input. The weight and bending-moment
 * setters also store 0 for results above 1e+100 in magnitude, and they write through
 * ParameterHelper instead of Parameter.Set.
 */
using Autodesk.Revit.DB;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Calrerel.Stratus.Works.Revit.Helpers;

namespace Calrerel.Stratus.Works.Revit.Extensions
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]
    public static class ParameterExtensions
    {
        private const double _LargestDouble = 1e+100;
        private const double gravAccel = 32.174;
        private const double lbsPerKg = 2.2046226;
        private const double bendingConversionFactor = 1.2161567547509795;
        private const double squareMetersPerSquareFoot = 0.092903;

        #region MyRegion

        /// <summary>
        /// Multiplies the stored double by 0.092903; for example, 100.0 stored reads back as
        /// 9.2903. Unlike the weight and bending setters, the electrical setters call Parameter.Set
        /// directly and return its result, with no magnitude limit.
        /// </summary>
        public static double AsElectricalPotentialInVolts(this Parameter parameter)
        {

            double souceVal = parameter.AsDouble();
            double voltsPerAreaType = souceVal * squareMetersPerSquareFoot;
            return voltsPerAreaType;
        }
        public static bool SetElectricalPotential(this Parameter parameter, double electricalPotentialInVolts)
        {
            return parameter.Set(electricalPotentialInVolts/squareMetersPerSquareFoot);
        }

        public static double AsElectricalApparentPowerInWatts(this Parameter parameter)
        {

            double souceVal = parameter.AsDouble();
            double voltsPerAreaType = souceVal * squareMetersPerSquareFoot;
            return voltsPerAreaType;
        }
        public static bool SetElectricalApparentPower(this Parameter parameter, double electricalPowerInWatts)
        {
            return parameter.Set(electricalPowerInWatts / squareMetersPerSquareFoot);
        }

        #endregion


        #region WeightExtensions

        public static double AsWeightInKg(this Parameter parameter)
        {
            return (parameter.AsDouble() / gravAccel);
        }
        /// <summary>
        /// For example, an input of 10 gives 321.74 to store, which AsWeightInKg divides back to
        /// 10. The 1e+100 check runs on the scaled value, not on the input.
        /// </summary>
        public static void SetWeight(this Parameter parameter, double weightInKg)
        {
            var weight = weightInKg * gravAccel;

            if (Math.Abs(weight) > _LargestDouble)
            {
                weight = 0.0;
            }

            ParameterHelper.SetParameterValueWithRetry(parameter, weight, 4);
        }

        #endregion

        #region BendingMomentExtensions

        public static double AsBendingMoment(this Parameter parameter)
        {
            return (parameter.AsDouble() / bendingConversionFactor);
        }
        /// <summary>
        /// Uses the same scale-then-limit order as SetWeight, with the factor 1.2161567547509795:
        /// an input of 1 stores about 1.216.
        /// </summary>
        public static void SetBendingMoment(this Parameter parameter, double bendingMoment)
        {
            var storedValue = bendingMoment * bendingConversionFactor;

            if (Math.Abs(storedValue) > _LargestDouble)
            {
                storedValue = 0.0;
            }

            ParameterHelper.SetParameterValueWithRetry(parameter, storedValue, 4);
        }
        #endregion

    }
}
