using System.Net;

using com.softwarekey.Client.WebService.XmlActivationService;
using com.softwarekey.Client.WebService.XmlLicenseFileService;

namespace Calrerel.Stratus.Works.Shared.Licensing.Web.SoftwareKey
{
    /// <summary>
    /// Creates the SoftwareKey web service objects, each set to go through the system proxy.
    /// </summary>
    public class WebServiceHelper
    {
        #region Public Methods

        public XmlActivationService CreateXmlActivationServiceObject()
        {
            return new XmlActivationService() { Proxy = this.GetProxy() };
        }

        public XmlLicenseFileService CreateXmlLicenseFileServiceObject()
        {
            return new XmlLicenseFileService() { Proxy = this.GetProxy() };
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Each call builds a new system proxy that carries the logged-on user's default
        /// credentials, so a proxy that demands Windows authentication lets the service calls
        /// through.
        /// </summary>
        private IWebProxy GetProxy()
        {
            IWebProxy proxy = WebRequest.GetSystemWebProxy();
            proxy.Credentials = CredentialCache.DefaultCredentials;
            return proxy;
        }

        #endregion
    }
}
