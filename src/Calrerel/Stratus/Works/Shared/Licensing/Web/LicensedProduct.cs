namespace Calrerel.Stratus.Works.Shared.Licensing.Web
{
    /// <summary>
    /// Container for information about a product to be licensed with the online licensing service.
    /// </summary>
    public class LicensedProduct
    {
        /// <summary>
        /// ProductID from the SoftwareKey licensing service.
        /// </summary>
        public int ProductId { get; set; }

        /// <summary>
        /// User-friendly product name.
        /// </summary>
        public string ProductName { get; set; } = string.Empty;
        
        /// <summary>
        /// Product revision code from the main calrerel.dll.
        /// </summary>
        public string ProductVersion { get; set; } = string.Empty;

        /// <summary>
        /// The current Windows username, or an equally appropriate identifier from another OS.
        /// </summary>
        public string RevitUserName { get; set; } = string.Empty;
    }
}
