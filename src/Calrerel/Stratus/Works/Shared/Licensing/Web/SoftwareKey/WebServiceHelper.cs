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
        #region Declarations

        /// <summary>
        /// Proxy credentials entered in <see cref="ProxyCredentials"/>. Until then the proxy gets the
        /// user's default credentials.
        /// </summary>
        private ICredentials _proxyCredentials;

        #endregion

        #region Public Methods

        public XmlActivationService CreateXmlActivationServiceObject()
        {
            return new XmlActivationService() { Proxy = this.GetProxy() };
        }

        public XmlLicenseFileService CreateXmlLicenseFileServiceObject()
        {
            return new XmlLicenseFileService() { Proxy = this.GetProxy() };
        }

        /// <summary>
        /// Asks for the credentials of a proxy that refuses the default ones. Service objects created
        /// afterwards use them.
        /// </summary>
        public void PromptForProxyCredentials()
        {
            using (ProxyCredentials proxyCredentials = new ProxyCredentials())
            {
                proxyCredentials.ShowDialog();
                this._proxyCredentials = proxyCredentials.Credentials;
            }
        }

        #endregion

        #region Private Methods

        private IWebProxy GetProxy()
        {
            IWebProxy proxy = WebRequest.GetSystemWebProxy();
            proxy.Credentials = this._proxyCredentials ?? CredentialCache.DefaultCredentials;
            return proxy;
        }

        #endregion
    }
}
