/*
 * Collects a bracket's box, mud ring and extension ring names, plus per-device position data keyed
 * by device id. The names are written through the Set methods and read through getter-only
 * properties. The device map changes through AddDevicePositionData and ClearDevicePositionData.
 */
using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class BracketPositionData
    {
        private string boxName { get; set; }
        private string boxParameter { get; set; }
        private string mudRingName { get; set; }
        private string mudRingParameter { get; set; }
        private string extensionRingName { get; set; }
        private string extensionRingParameter { get; set; }
        public string positionNumber { get; set; }

        public string MudRingName
        {
            get
            {
                return mudRingName;
            }
        }

        public string ExtensionRingName
        {
            get
            {
                return extensionRingName;
            }
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so changes made by callers alter this
        /// object's data.
        /// </summary>
        public Dictionary<string, DevicePositionData> DeviceData
        {
            get
            {
                return deviceData;
            }
        }

        public string BoxName
        {
            get
            {
                return boxName;
            }
        }

        private Dictionary<string, DevicePositionData> deviceData = new Dictionary<string, DevicePositionData>();

        /// <summary>
        /// Adds or replaces by DeviceId, so the last entry for an id wins; a null DeviceId makes
        /// the dictionary throw.
        /// </summary>
        public void AddDevicePositionData(DevicePositionData dpd)
        {
            if (deviceData.ContainsKey(dpd.DeviceId))
            {
                deviceData[dpd.DeviceId] = dpd;
            }
            else
            {
                deviceData.Add(dpd.DeviceId, dpd);
            }
        }

        public void SetBoxType(string BoxName)
        {
            boxName = BoxName;
        }

        public void SetMudRingtype(string MudRingName)
        {
            mudRingName = MudRingName;
        }

        public void SetExtensionRingType(string ExtensionRingType)
        {
            extensionRingName = ExtensionRingType;
        }

        public void ClearDevicePositionData()
        {
            deviceData.Clear();
        }
    }
}
