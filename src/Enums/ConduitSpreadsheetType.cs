/*
 * Conduit types distinguished for spreadsheets, plus an Unknown member.
 */
namespace Calrerel.Stratus.Works.Revit.Enums
{
    public enum ConduitSpreadsheetType
    {
        ALRMC,
        SSRMC,
        PVCR40,
        PVCR80,
        EMT,
        IMC,
        RMC,
        Unknown
    }
}
