using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Stratus.Works.Revit.Models
{
    /// <summary>
    /// The device and cover chosen for one slot of a bracket. DeviceId is the slot key
    /// "bracket-slot", for example "1-2". Only the names, the key and the description are kept.
    /// </summary>
    public class DevicePositionData
    {
        public string DeviceName { get; private set; }
        public string CoverName { get; private set; }
        public string DeviceId { get; private set; }
        public string DeviceDescription { get; private set; }

        /// <summary>
        /// A device picked in the selector. The description lists the device and cover, and the
        /// circuit data when the device is circuited.
        /// </summary>
        public DevicePositionData(string deviceName, string coverName, short bracketPosition, string deviceId, bool circuiting, int poleCount, string voltage, List<double> apparentLoads)
        {
            DeviceName = deviceName;
            CoverName = coverName;
            DeviceId = deviceId;
            DeviceDescription = deviceName + "\n" + coverName;
            if (circuiting)
            {
                DeviceDescription += "\n" + poleCount + " pole, " + voltage + ", " + string.Join(" / ", apparentLoads.Select(x => x + " VA"));
            }
        }

        /// <summary>
        /// A slot given directly, such as the blank "None" slot; fullPosition is the DeviceId.
        /// </summary>
        public DevicePositionData(string deviceName, string coverName, int devicePosition, string fullPosition, bool useExtensionRing, int mudRingLocation, string deviceDescription, List<string> wireConnections)
        {
            DeviceName = deviceName;
            CoverName = coverName;
            DeviceId = fullPosition;
            DeviceDescription = deviceDescription;
        }
    }
}
