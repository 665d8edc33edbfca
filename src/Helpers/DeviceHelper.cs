using DeviceId;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    public static class DeviceHelper
    {
        /// <summary>
        /// The id combines machine name, MAC address and user name, so it changes if any of them
        /// changes, such as a different user on the same machine.
        /// </summary>
        public static string GetDeviceId()
        {
            // Build device id using the builder
            var deviceIdBuilder = new DeviceIdBuilder()
                .AddMachineName()
                .AddMacAddress(false, false)
                .AddUserName();

            //Built the device id string
            string deviceIdString = deviceIdBuilder.ToString();

            return deviceIdString;
        }
    }
}
