/*
 * Sets the process-wide default proxy for WebRequest. When UseProxy is on, SetProxy installs a
 * proxy built from ProxyUrl and optional credentials, or else the system proxy with default
 * network credentials. The properties must be assigned before SetProxy is called.
 */
using System;
using System.Net;

namespace JalviRia.Service
{
    public class ProxySetter
    {
        public Boolean IsSet { get; set; } = false;
        public Boolean UseProxy { get; set; } = false;

        /// <summary>
        /// Kept between calls; ConfigureProxySettings never clears it, so a later call with an
        /// empty ProxyUrl still reuses an earlier proxy.
        /// </summary>
        WebProxy CustomProxy = null;
        public void SetProxy()
        {
            if (UseProxy)
            {
                ConfigureProxySettings();
                if (CustomProxy != null)
                {
                    WebRequest.DefaultWebProxy = CustomProxy;

                }
                else
                {
                    // Check system settings and try with default credentials
                    var webProxy = WebRequest.GetSystemWebProxy();
                    // Credentials already on the system proxy are left in place.
                    if (webProxy.Credentials == null) webProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
                    WebRequest.DefaultWebProxy = webProxy;
                }
            }
        }

        public String ProxyUrl { get; set; } = null;
        public String ProxyUser { get; set; } = null;
        public String ProxyPassword { get; set; } = null;
        public String ProxyDomain { get; set; } = null;

        /// <summary>
        /// Build custom proxy info from manual user info
        /// </summary>
        void ConfigureProxySettings()
        {
            if (!String.IsNullOrEmpty(ProxyUrl))
            {
                CustomProxy = new WebProxy(ProxyUrl);
                // User and password must both be present; a null domain becomes an empty string.
                if (!String.IsNullOrEmpty(ProxyUser) && !String.IsNullOrEmpty(ProxyPassword))
                    CustomProxy.Credentials = new NetworkCredential(ProxyUser, ProxyPassword, ProxyDomain ?? String.Empty);
                else
                    CustomProxy.Credentials = CredentialCache.DefaultNetworkCredentials;
            }
        }

    }
}
