/*
 * Duct shapes distinguished for spreadsheets, plus an Unknown member.
 */
namespace Calrerel.Stratus.Works.Revit.Enums
{
    public enum DuctSpreadsheetType
    {
        Rectangular,
        Round,
        Oval,
        Unknown
    }
}
