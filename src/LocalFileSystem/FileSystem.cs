/*
 * Returns the full text of the settings file at LocalFilePaths.STRATUSWORKSSETTINGS, or an empty
 * string when that file is absent.
 */
using Calrerel.Stratus.Works.Revit.Constants;

using System;
using System.IO;

namespace Calrerel.Stratus.Works.Revit.LocalFileSystem
{
    public static class FileSystem
    {
        public static string ReadSettingsFile()
        {
            // Set inside the using block, which disposes the reader before the text is returned.
            string sContent;

            // The file does not exist.
            if (!File.Exists(LocalFilePaths.STRATUSWORKSSETTINGS)) return String.Empty;

            // Read the file
            using (StreamReader reader = new StreamReader(LocalFilePaths.STRATUSWORKSSETTINGS))
                sContent = reader.ReadToEnd();
            
            return sContent;
        }
    }
}
