using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Calrerel.Stratus.Works.Revit.Help
{
    /// <summary>
    /// Copies the help pages embedded in this assembly to a shared local folder, re-extracting only
    /// when the recorded product version differs, then opens the entry page.
    /// </summary>
    public class Help
    {
        private static string _ApplicationName = "Revit Electrical";
        private static string _HelpResourceBaseName = "Calrerel.Electrical.Help.Content.";
        private static string _ValrelioFolder = @"C:\ProgramData\VALRELIO Software";
        private static string _ApplicationFolder = _ValrelioFolder + @"\" + _ApplicationName;
        private static string _HelpFolder = _ApplicationFolder + @"\Help";
        private static string _HelpExtractedFile = _HelpFolder + @"\HelpExtracted.json";
        private static string _HelpFile = _HelpFolder + @"\Help.html";

        /// <summary>
        /// Extraction runs before the existence check so a stale or missing copy is replaced first;
        /// every failure is swallowed, so the call can end without opening anything.
        /// </summary>
        public static void OpenHelpInBrowser()
        {
            if (!CurrentHelpFilesExist())
            {
                CreateLocalHelpFiles();
            }
            try
            {
                if (File.Exists(_HelpFile))
                {
                    System.Diagnostics.Process.Start(_HelpFile);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// True only when the marker file parses and its version equals the running assembly's
        /// product version; unreadable or empty markers count as absent.
        /// </summary>
        private static bool CurrentHelpFilesExist()
        {
            try
            {
                if (File.Exists(_HelpExtractedFile))
                {
                    string sJson = "";
                    using (StreamReader reader = new StreamReader(_HelpExtractedFile))
                    {
                        sJson = reader.ReadToEnd();
                        reader.Close();
                    }
                    if (!string.IsNullOrEmpty(sJson))
                    {
                        HelpExtracted helpExtracted = HelpExtracted.CreateFromJsonString(sJson);
                        if (helpExtracted != null && helpExtracted.Version == HelpExtracted.CurrentVersion())
                        {
                            // only return true if we made HelpExtracted.json AND its the same version as we're currently using
                            return true;
                        }
                    }
                }
            }
            catch (Exception) { }
            return false;
        }

        /// <summary>
        /// Rebuilds the whole help tree from scratch, so files dropped from the assembly do not
        /// linger from an older version.
        /// </summary>
        private static void CreateLocalHelpFiles()
        {
            try
            {
                // This is rather complex in order to convert 'embedded resource' folder paths back to local file folder
                // paths. Everything is converted to lower case since resource names and file folder names are not case sensitive.

                // Goal is to allow help file resources to be put ANYWHERE in the project in any folder and have the help
                // only need to update one place!

                // say the embedded resource will have a format of "Calrerel.Electrical.Help.Content.",
                // followed by the file's path ( with the '\' replaced with '.' ),
                // and the file's name and '.ext'.
                // Example: "Calrerel.Electrical.Help.Content.Common.Common.htm"
                // where htm is in a folder named Common inside a folder named Content

                // 1. delete help folder and first level of folders
                if (Directory.Exists(_HelpFolder))
                {
                    // Recursive delete also removes the marker, so a run that fails partway leaves
                    // no marker and the next call retries extraction.
                    Directory.Delete(_HelpFolder, true);
                }

                // 2. recreate the folder structure getting the embedded resource names
                if (!Directory.Exists(_ValrelioFolder))
                {
                    Directory.CreateDirectory(_ValrelioFolder);
                }
                if (!Directory.Exists(_ApplicationFolder))
                {
                    Directory.CreateDirectory(_ApplicationFolder);
                }
                if (!Directory.Exists(_HelpFolder))
                {
                    Directory.CreateDirectory(_HelpFolder);
                }

                Assembly thisAsm = Assembly.GetExecutingAssembly();
                // Only resources under the help prefix are copied; any other embedded resource in
                // the assembly is ignored.
                foreach (string resource in thisAsm.GetManifestResourceNames().Where(name => name.StartsWith(_HelpResourceBaseName)))
                {
                    // Replace removes every occurrence of the prefix, not just the leading one.
                    string inPath = resource.Replace(_HelpResourceBaseName, ""); // remove base resource name
                    // this should now give us the folders and file name separated by '.'
                    // Example: "Common.Common.htm"

                    string foldersPath = _HelpFolder;
                    // Every dot but the last is treated as a folder separator, so
                    // "Common.Common.htm" becomes folder Common and file Common.htm. A file name
                    // with a second dot would be split into folders.
                    while (inPath.IndexOf(".") != inPath.LastIndexOf("."))
                    {
                        // keep getting first folder name and use it to build up the help folder path
                        foldersPath += @"\" + inPath.Substring(0, inPath.IndexOf("."));
                        // spaces and underscores are not supported in folder names due to file vs. folder naming conflict!
                        if (foldersPath.IndexOf("_") != -1)
                        {
                            // Throwing here abandons the rest of the extraction and skips writing
                            // the marker, so extraction is retried on every call.
                            throw new Exception("underscores and spaces are not supported in folder names");
                        }
                        if (!Directory.Exists(foldersPath))
                        {
                            Directory.CreateDirectory(foldersPath);
                        }
                        inPath = inPath.Substring(inPath.IndexOf(".") + 1); // remove the folder name just found
                    }
                    // this should now give us the name of a single file left which is: "Common.htm"
                    string fullFilePath = foldersPath + @"\" + inPath;
                    // copy file to computer
                    using (Stream stream = thisAsm.GetManifestResourceStream(resource))
                    {
                        // Files are written before the marker so the marker only appears after
                        // every resource has been copied.
                        SaveResourceToFile(stream, fullFilePath);
                    }
                }
                // create a marker file that contains the version of help that we have
                using (StreamWriter writer = new StreamWriter(_HelpExtractedFile))
                {
                    // The constructor stamps the current version, which is what the next
                    // CurrentHelpFilesExist compares against.
                    HelpExtracted helpExtracted = new HelpExtracted();
                    writer.Write(helpExtracted.GetJson());
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Copies the whole resource in one buffer sized from the stream length; FileMode.Create
        /// overwrites any existing file.
        /// </summary>
        private static void SaveResourceToFile(Stream resourceStream, string filePath)
        {
            try
            {
                // use file stream to write out the content to file path
                using (BinaryReader binReader = new BinaryReader(resourceStream))
                {
                    using (FileStream fileStream = new FileStream(filePath, FileMode.Create))
                    {
                        using (BinaryWriter writer = new BinaryWriter(fileStream))
                        {
                            byte[] contents = new byte[resourceStream.Length];
                            // A single Read call is relied on to fill the buffer.
                            resourceStream.Read(contents, 0, contents.Length);
                            writer.Write(contents);
                        }
                    }
                }
            }
            catch (Exception) { }
        }
    }
}
