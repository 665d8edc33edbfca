using System.Text;
using System.Net;
using System.Threading.Tasks;
using System.IO;
using Calrerel.Stratus.Works.Revit.Helpers;

namespace Calrerel.Stratus.Works.Revit.Controllers
{
    /// <summary>
    /// Sends optional feature-usage events to Google Analytics.
    /// </summary>
    public static class AnalyticsController
    {
        /// <summary>
        /// Runs the blocking request on a thread-pool thread so the caller is not blocked.
        /// </summary>
        public async static Task SubmitWebAnalytics(string software, string tool, string toolAction)
        {
            await Task.Run(() =>
            {
                WebAnalytics(software, tool, toolAction);
            });
        }

        /// <summary>
        /// Sends an Asynchronous POST request to Google Analytic to track feature usage
        /// </summary>
        /// <param name="category">Indicates what software is being used (e.g. "Revit")</param>
        /// <param name="action">Indicates what tool is being used (e.g. "ParameterData")</param>
        /// <param name="label">Indicates what tool action is being executed (e.g. "(Info)")</param>
        private static void WebAnalytics(string category, string action, string label)
        {
            // Vefify that the user has opted to send analytics
            if (!WorksApplication.SettingsViewModel.RevitDependentSettings.SubmitAnalytics)
            {
                // Nothing is sent unless the user has opted in.
                return;
            }
            // First, we encode the POST data and retrieve the number of encoded bytes
            var encoding = new ASCIIEncoding();
            string postData = string.Empty;
            // The body is empty, so ContentLength is 0; all values travel in the query string.
            byte[] data = encoding.GetBytes(postData);

            string deviceId = DeviceHelper.GetDeviceId();

            // Send data to Google Analytics's REST APII
            try
            {
                // Values are put into the URL without escaping, so text containing & or spaces
                // changes the query.
                var request = WebRequest.Create("http://www.google-analytics.com/collect?v=1" +
                                                "&tid=YOUR_TRACKING_ID" +
                                                $"&cid={deviceId}" +
                                                "&t=event" +
                                                $"&ec={category}" +
                                                $"&ea={action}" +
                                                $"&el={label}");

                request.Method = "POST";
                request.ContentType = "Application/x-www-form-urlencoded";
                request.ContentLength = data.Length;

                // The response is read to the end and thrown away; only errors matter here.
                using (Stream responseStream = request.GetResponse().GetResponseStream())
                {
                    // Only if Response was null, will StreamReader have an exception.
                    if (responseStream != null)
                        using (StreamReader stremReader = new StreamReader(responseStream))
                        {
                            stremReader.ReadToEnd();
                        }
                }                
            }
            catch (System.Exception err)
            {
                // Failures are only logged, so analytics never breaks a tool.
                Application.LogManager.Logger.Error(err, err.Message);
            }
        }
    }
}
