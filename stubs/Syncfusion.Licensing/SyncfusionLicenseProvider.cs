// Stand-in for the Syncfusion.Licensing assembly (not the real library): the add-in registers its key here.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>Accepts the key and does nothing else: the stand-in controls need no licence.</summary>
        public static void RegisterLicense(string licenseKey)
        {
        }
    }
}
