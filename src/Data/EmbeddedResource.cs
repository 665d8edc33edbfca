/*
 * Loads embedded resource bytes by name and keeps them in a per-process cache. GetResourceByName
 * picks a source by testing the calling assembly's name: for "Electrical" callers it decrypts an
 * ".encrypted" copy in this assembly when only that copy exists, and otherwise it reads from a
 * separate data assembly chosen by the same name test. GetReportBytes is separate and uncached: it
 * searches the assembly that defines WorksApplication by partial name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;

namespace Calrerel.Stratus.Works.Revit.Data
{
    public class EmbeddedResource
    {
        /// <summary>
        /// Static and keyed only by resource name, so the first successful load of a name decides
        /// which bytes every later caller receives, whatever that caller's own assembly is.
        /// </summary>
        private static Dictionary<string, EmbeddedResource> CachedResources = new Dictionary<string, EmbeddedResource>();

        /// <summary>
        /// Returns null on a cache miss when the caller's assembly name contains neither
        /// "Electrical" nor "BRATERIO", or when any step throws; null results are not cached, so
        /// those names are looked up again on each call.
        /// </summary>
        public static EmbeddedResource GetResourceByName(string name)
        {
            EmbeddedResource returnResource = null;
            try
            {
                EmbeddedResource embeddedResource;
                if (CachedResources.TryGetValue(name, out embeddedResource))
                {
                    returnResource = embeddedResource;
                }
                else
                {
                    bool isEncrypted = false;
                    var callingAssembly = Assembly.GetCallingAssembly();
                    if (callingAssembly.ToString().Contains("Electrical"))
                    {
                        var currentAssembly = Assembly.GetExecutingAssembly();
                        var executingResourceNames = currentAssembly.GetManifestResourceNames();

                        // For name "X", decryption is chosen only if "X" is absent here and
                        // "X.encrypted" is present; if both exist, the data-assembly route below
                        // is used instead.
                        if (!executingResourceNames.Contains(name) && executingResourceNames.Contains($"{name}.encrypted"))
                        {
                            isEncrypted = true;
                        }
                    }

                    if (isEncrypted == true)
                    {
                        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream($"{name}.encrypted"))
                        {
                            returnResource = new EmbeddedResource(DecryptStream(stream), name);
                            CachedResources[name] = returnResource;
                        }
                    }
                    else
                    {
                        if (Assembly.GetCallingAssembly().ToString().Contains("Electrical"))
                        {
                            // If the resource is missing, GetManifestResourceStream yields null,
                            // the constructor throws, and the catch turns that into a null result.
                            using (Stream stream = Assembly.Load(new AssemblyName("Calrerel.Electrical.Data")).GetManifestResourceStream(name))
                            {
                                returnResource = new EmbeddedResource(name, stream);
                                CachedResources[name] = returnResource;
                            }
                        }
                        else if (Assembly.GetCallingAssembly().ToString().Contains("BRATERIO"))
                        {
                            using (Stream stream = Assembly.Load(new AssemblyName("Calrerel.BRATERIO.Data")).GetManifestResourceStream(name))
                            {
                                returnResource = new EmbeddedResource(name, stream);
                                CachedResources[name] = returnResource;
                            }
                        }
                    }
                }
            }
            catch (Exception)
            {
                returnResource = null;
            }

            return returnResource;
        }

        /// <summary>
        /// Reads the whole stream, then takes the key first and the IV second from the same
        /// PasswordDeriveBytes instance; swapping those two GetBytes calls would produce different
        /// values.
        /// </summary>
        private static byte[] DecryptStream(Stream stream)
        {
            byte[] byteArray = new byte[stream.Length];
            stream.Read(byteArray, 0, (int)stream.Length);

            // Requires 16+ characters (bytes)
            var password = GetEncryptionPassword();

            var bytePass = new PasswordDeriveBytes(password, new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 });
            using (MemoryStream memoryStream = new MemoryStream())
            {
                Aes aes = new AesManaged();
                // With AesManaged defaults, KeySize 256 gives a 32-byte key and BlockSize 128
                // gives a 16-byte IV.
                aes.Key = bytePass.GetBytes(aes.KeySize / 8);
                aes.IV = bytePass.GetBytes(aes.BlockSize / 8);

                var cryptoStream = new CryptoStream(memoryStream, aes.CreateDecryptor(), CryptoStreamMode.Write);
                cryptoStream.Write(byteArray, 0, byteArray.Length);
                // Closing the CryptoStream flushes the last block and removes the padding; calling
                // ToArray before this would miss the final bytes.
                cryptoStream.Close();
                return memoryStream.ToArray();
            }
        }

        private static string GetEncryptionPassword()
        {
            // Requires 16+ characters (bytes)
            return "YOUR_ENCRYPTION_PASSWORD";
        }

        /// <summary>
        /// Copies the whole stream with one Read call; Length must be available, so the stream has
        /// to be seekable.
        /// </summary>
        public EmbeddedResource(string name, Stream stream)
        {
            this.Name = name;
            ByteArray = new byte[stream.Length];
            stream.Read(ByteArray, 0, (int)stream.Length);
        }

        public EmbeddedResource(byte[] byteArray, string name)
        {
            ByteArray = byteArray;
            Name = name;
        }

        public byte[] ByteArray { get; private set; }
        public string Name { get; private set; }

        /// <summary>
        /// Takes the first manifest name that contains fileName as a substring, so "Report.xlsx"
        /// would also match "Old_Report.xlsx"; returns null when nothing matches.
        /// </summary>
        public static byte[] GetReportBytes(string fileName)
        {
            byte[] bytes;
            var assemblyReference = Assembly.GetAssembly(typeof(WorksApplication));
            var manifestResourceName = assemblyReference.GetManifestResourceNames().FirstOrDefault(x => x.Contains(fileName));
            if (string.IsNullOrEmpty(manifestResourceName))
                return null;
            using (var wbStream = assemblyReference.GetManifestResourceStream(manifestResourceName))
            {
                bytes = new byte[wbStream.Length];
                wbStream.Read(bytes, 0, (int)wbStream.Length);
            }

            return bytes;
        }
    }
}
