namespace Calrerel.Stratus.Works.Revit.Constants
{
    public static class ApplicationData
    {
        public static readonly string COMPANYNAME = "Northwind Labs";
        public static readonly string APPNAME = "Stratus Works";
        /// <summary>
        /// Same file name as STRATUSWORKSlOCALfILE in LocalFilePaths, which places it in the
        /// versioned folder.
        /// </summary>
        public static readonly string LOCALFILENAME = "StratusWorks.local";
        public static readonly string DEFAULT_WIRE_DATABASE = "Works";

        /// <summary>
        /// Sets the help URL to be shown when F1 (Contextual Key Press) is pressed
        /// </summary>
        public static readonly string CONTEXTUAL_HELP_URL = "https://docs.example/wiki/spaces/WIR/overview";
    }
}
