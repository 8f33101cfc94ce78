/*
 * A RestSharp client preset for one API subdomain, with base URL, Basic authentication, default
 * headers, no redirects and a short timeout.
 */
using RestSharp;
using System.Net;
using RestSharp.Authenticators;
using System.Configuration;
using ZalteLio.Resources;

namespace ZalteLio.Services.HttpClient
{
    public class EvnemexRestClient : RestClient
    {
        /// <summary>
        /// This template is read once per process from appSettings key host_url, and {0} receives
        /// the subdomain.
        /// </summary>
        private static string HostUrl = ConfigurationManager.AppSettings["host_url"] ?? "https://{0}.evnemex.com";

        public EvnemexRestClient(string subDomain, string apiKey, string clientAppHeader = null) : base(string.Format(HostUrl, subDomain))
        {
            // This setting is process-wide, so it affects every ServicePointManager connection,
            // not just this client.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
            FollowRedirects = false;
            // The API key is sent as the Basic password with the fixed user name api-key.
            Authenticator = new HttpBasicAuthenticator("api-key", apiKey);
            this.AddDefaultHeader(EvnemexResource.SdkHttpHeaderKey, EvnemexResource.SdkHttpHeaderValue);
            if (!string.IsNullOrWhiteSpace(clientAppHeader)) { this.AddDefaultHeader("app", clientAppHeader); }
            // The value is in milliseconds, so each request gives up after three seconds.
            Timeout = 3000;
        }
    }
}
