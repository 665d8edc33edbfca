// Stand-in for the com.softwarekey.Client assembly (not the real SoftwareKey client). It stands in for a
// licence server that always refuses: no licence file loads, activation, deactivation and refresh are
// refused, and every validation fails. No key, setting or date makes a licence valid.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text;
using com.softwarekey.Client.Utils;
using com.softwarekey.Client.WebService.XmlActivationService;
using com.softwarekey.Client.WebService.XmlLicenseFileService;

namespace com.softwarekey.Client.Licensing
{
    /// <summary>A licence of one product on this installation. None is ever loaded or granted.</summary>
    public class License
    {
        private readonly List<SystemIdentifierAlgorithm> _identifierAlgorithms;

        public License(AuthorEncryptionKey key, bool useEncryption, bool useSignature, int productId, string version, List<SystemIdentifierAlgorithm> identifierAlgorithms)
        {
            _identifierAlgorithms = identifierAlgorithms ?? new List<SystemIdentifierAlgorithm>();
        }

        public string InstallationName { get; set; }

        /// <summary>Why the last call failed.</summary>
        public string LastError { get; private set; } = string.Empty;

        public LicenseProductOption ProductOption { get; } = new LicenseProductOption();
        public DateTime EffectiveEndDate { get; }
        public DateTime SignatureDate { get; }
        public int LicenseID { get; }
        public int TriggerCode { get; }
        public List<SystemIdentifier> AuthorizedIdentifiers { get; } = new List<SystemIdentifier>();
        public List<SystemIdentifier> CurrentIdentifiers => _identifierAlgorithms.SelectMany(a => a.GetIdentifiers()).ToList();

        public bool LoadFile(string path)
        {
            LastError = File.Exists(path)
                ? "The license file '" + path + "' was refused: this licensing client accepts no license file."
                : "The license file '" + path + "' was not found.";
            return false;
        }

        public bool ActivateInstallationLicenseFile(int licenseId, string password, XmlActivationService service, ref string licenseContents)
        {
            LastError = "The license server refused to activate license " + licenseId + ".";
            return false;
        }

        public bool DeactivateInstallation(XmlActivationService service)
        {
            LastError = "The license server refused to deactivate this installation.";
            return false;
        }

        public bool RefreshLicense(XmlLicenseFileService service, ref string licenseContents)
        {
            LastError = "The license server refused to refresh the license.";
            return false;
        }
    }

    public class LicenseProductOption
    {
        public enum ProductOptionType { ActivationCodeWithDaysLeft = 1, VolumeLicense = 2 }

        /// <summary>No option: nothing has been loaded.</summary>
        public ProductOptionType OptionType { get; }
    }

    /// <summary>One identifier of this system, such as a network card address; equal when type and value match.</summary>
    public class SystemIdentifier
    {
        internal SystemIdentifier(string type, string value)
        {
            Type = type;
            Value = value;
        }

        public string Type { get; }
        internal string Value { get; }

        public override bool Equals(object obj) => obj is SystemIdentifier other && other.Type == Type && other.Value == Value;
        public override int GetHashCode() => (Type + "|" + Value).GetHashCode();
        public static bool operator ==(SystemIdentifier a, SystemIdentifier b) => a is null ? b is null : a.Equals(b);
        public static bool operator !=(SystemIdentifier a, SystemIdentifier b) => !(a == b);
    }

    public abstract class SystemIdentifierAlgorithm
    {
        internal abstract IEnumerable<SystemIdentifier> GetIdentifiers();
    }

    /// <summary>The physical addresses of the network cards.</summary>
    public class NicIdentifierAlgorithm : SystemIdentifierAlgorithm
    {
        internal override IEnumerable<SystemIdentifier> GetIdentifiers() =>
            NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .Select(n => n.GetPhysicalAddress().ToString())
                .Where(a => a.Length > 0)
                .Select(a => new SystemIdentifier("NicIdentifier", a));
    }

    public class ComputerNameIdentifierAlgorithm : SystemIdentifierAlgorithm
    {
        internal override IEnumerable<SystemIdentifier> GetIdentifiers() =>
            new[] { new SystemIdentifier("ComputerNameIdentifier", Environment.MachineName) };
    }

    public enum HardDiskVolumeSerialFilterType { OperatingSystemRootVolume }

    /// <summary>The serial number of the operating system's root volume (Windows only).</summary>
    public class HardDiskVolumeSerialIdentifierAlgorithm : SystemIdentifierAlgorithm
    {
        public HardDiskVolumeSerialIdentifierAlgorithm(HardDiskVolumeSerialFilterType filterType)
        {
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Unicode)]
        private static extern bool GetVolumeInformation(string root, StringBuilder name, int nameSize, out uint serial, out uint maxLength, out uint flags, StringBuilder fileSystem, int fileSystemSize);

        internal override IEnumerable<SystemIdentifier> GetIdentifiers()
        {
            if (Environment.OSVersion.Platform != PlatformID.Win32NT) yield break;
            if (GetVolumeInformation(Path.GetPathRoot(Environment.SystemDirectory), null, 0, out uint serial, out _, out _, null, 0))
                yield return new SystemIdentifier("HardDiskVolumeSerialIdentifier", serial.ToString("X8"));
        }
    }

    /// <summary>The identifier a volume licence is bound to: its licence id.</summary>
    public class LicenseIDIdentifierAlgorithm : SystemIdentifierAlgorithm
    {
        public List<SystemIdentifier> GetIdentifier(int licenseId) =>
            new List<SystemIdentifier> { new SystemIdentifier("LicenseIDIdentifier", licenseId.ToString()) };

        internal override IEnumerable<SystemIdentifier> GetIdentifiers() => Enumerable.Empty<SystemIdentifier>();
    }

    /// <summary>A check of a licence. Every check of this client fails: it grants no licence.</summary>
    public abstract class SystemValidation
    {
        public bool Validate() => false;
    }

    public class SystemClockValidation : SystemValidation
    {
    }

    public class LicenseProductValidation : SystemValidation
    {
        public LicenseProductValidation(License license, int productId)
        {
        }
    }

    public class LicenseEffectiveDateValidation : SystemValidation
    {
        public LicenseEffectiveDateValidation(License license)
        {
        }
    }

    public class SystemIdentifierValidation : SystemValidation
    {
        public SystemIdentifierValidation(List<SystemIdentifier> authorizedIdentifiers, List<SystemIdentifier> currentIdentifiers, int minimumMatches)
        {
            AuthorizedIdentifiers = authorizedIdentifiers;
            CurrentIdentifiers = currentIdentifiers;
        }

        public List<SystemIdentifier> AuthorizedIdentifiers { get; }
        public List<SystemIdentifier> CurrentIdentifiers { get; }
    }
}

namespace com.softwarekey.Client.Utils
{
    /// <summary>The author's key id and key. The stand-in checks nothing with them.</summary>
    public class AuthorEncryptionKey
    {
        public AuthorEncryptionKey(string keyId, string key)
        {
        }
    }
}

namespace com.softwarekey.Client.WebService.XmlActivationService
{
    /// <summary>The activation web service; the stand-in never sends anything, and its server refuses every request.</summary>
    public class XmlActivationService
    {
        public System.Net.IWebProxy Proxy { get; set; }
    }
}

namespace com.softwarekey.Client.WebService.XmlLicenseFileService
{
    /// <summary>The licence file web service; the stand-in never sends anything, and its server refuses every request.</summary>
    public class XmlLicenseFileService
    {
        public System.Net.IWebProxy Proxy { get; set; }
    }
}
