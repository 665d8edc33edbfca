/*
 * Declares one contract that turns a double into display text.
 */
namespace Calrerel.Stratus.Works.Revit.Interfaces
{
    public interface IDoubleFormatter
    {
        string Format(double value);
    }
}
