namespace Calrerel.Stratus.Works.Revit.Data
{
    /// <summary>
    /// Family and symbol name pair that identifies a part type.
    /// </summary>
    public class PartFamilyData
    {
        /// <summary>
        ///     Name of the Family
        /// </summary>
        public string FamilyName { get; set; }

        /// <summary>
        ///     Name of the Symbol
        /// </summary>
        public string SymbolName { get; set; }
    }
}
