/*
 * Builds the add-in's file and folder paths from Windows common folders, nesting per-release data
 * under a year folder taken from Version.YEAR.
 */
namespace Calrerel.Stratus.Works.Revit.Constants
{
    public static class LocalFilePaths
    {
        public static readonly string CommonDocumentsFolder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments);

        /// <summary>
        /// These settings sit under common documents and are not split by release year.
        /// </summary>
        public static readonly string WorksLocalSettingsFile = $"{CommonDocumentsFolder}\\Stratus Works\\LocalSettings.Json";

        /// <summary>
        /// Static initializers run in declaration order, so each path must be declared after the
        /// fields it is built from or it will read null.
        /// </summary>
        public static readonly string GTPSOFTWAREDIRECTORY = $"{System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)}\\Northwind Labs";

        public static readonly string STRATUSWORKSDIRECTORY = GTPSOFTWAREDIRECTORY + "\\Stratus Works";

        /// <summary>
        /// With YEAR set to 2022, this is the Stratus Works folder followed by a 2022 subfolder,
        /// and every path built on it is per release.
        /// </summary>
        public static readonly string VERSIONDIRECTORY = $"{STRATUSWORKSDIRECTORY}\\{Version.YEAR}";

        public static readonly string STRATUSWORKSLOGPATH = $"{VERSIONDIRECTORY}\\Logs\\log.txt";

        public static readonly string STRATUSWORKSDATABASE = $"{VERSIONDIRECTORY}\\Database\\stratusworks_data.db";

        public static readonly string STRATUSWORKSSETTINGS = $"{VERSIONDIRECTORY}\\Settings.txt";

        public static readonly string STRATUSWORKSlOCALfILE = $"{VERSIONDIRECTORY}\\StratusWorks.local";

        public static readonly string STRATUSWORKSPROFILESDIRECTORY = $"{VERSIONDIRECTORY}\\Profiles";

        public static readonly string STRATUSWORKSPROFILES = $"{STRATUSWORKSPROFILESDIRECTORY}\\StratusWorksProfiles.json";

        public static readonly string STRATUSWORKSAUTH = "https://auth.example/php/manage_users.php";

        public static readonly string STRATUS_WIREDATABASE_DIRECTORY = $"{STRATUSWORKSDIRECTORY}\\WireDatabases";

        /// <summary>
        /// The default wire database sits outside the per-year folder, so all releases share it.
        /// </summary>
        public static readonly string STRATUS_WIREDATABASE_Default = STRATUS_WIREDATABASE_DIRECTORY + "\\Works.xlsx";

        /// <summary>
        /// Contains the installed Works wire database file path.
        /// </summary>
        public static readonly string STRATUSWIREDATABASEINSTALLLOCATION = $"{System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData)}" +
            $"\\AutoDesk\\ApplicationPlugins\\Calrerel.Stratus.Works{Version.YEAR}.bundle\\Contents\\Works.xlsx";

        public static readonly string STRATUSWORKSSETUPFILE = $"{VERSIONDIRECTORY}\\StratusWorks.setup";

        /// <summary>
        /// A bare file name with no folder part.
        /// </summary>
        public static readonly string DEFAULTSETUP = "Default.setup";

        public static readonly string StratusWorksDocumentManagerSetupFile = $"{VERSIONDIRECTORY}\\SetupDocumentManager.json";
    }
}
