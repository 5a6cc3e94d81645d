/*
 * Obtains the PBX server, user and access tokens from the locally registered client line manager
 * COM object, then calls the server's CDS REST API over HTTPS with a bearer token. Setup is lazy
 * and chained: AccessTicketReady calls HttpClientReady, which builds the handler (reading the COM
 * settings first) and then the base URI, so the server name exists before the URI is formed. Each
 * stage caches its result in a field, and later calls reuse it. The public methods either return
 * the cached secondary token, or check federation settings and then ask for the user's messaging
 * system version, returning null or 0 on failure.
 */
using System;
using System.Net.Http;
using IpPbx.CLMgrLib;
using System.Net.Http.Headers;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace DorriNo.CdsApi
{
    public class CdsRestApiAccess : IDisposable
    {
        #region Constants
        private const int PbxAuthModePassword = 1;
        #endregion

        #region Members
        private readonly CdsRestApiConfiguration configuration;
        private HttpClientHandler httpClientHandler = null;
        private HttpClient httpClient = null;
        private Uri baseUri = null;
        /// <summary>
        /// Filled by the COM call in LoginControlSettingsReady; once it is non-empty,
        /// AccessTicketReady returns at once.
        /// </summary>
        private string _currentAccessToken;
        private string _velvodexWareAccessToken;
        /// <summary>
        /// Also filled by the COM call; it forms the user/{id} request paths.
        /// </summary>
        private int _userId;
        private bool disposedValue = false;
        #endregion

        #region Constructor
        public CdsRestApiAccess(CdsRestApiConfiguration aConfiguration)
        {
            configuration = aConfiguration ?? throw new ArgumentNullException(nameof(aConfiguration));
        }
        #endregion

        #region Properties
        public string PbxServer { get; set; } = string.Empty;
        public string PbxUser { get; set; } = string.Empty;
        #endregion

        #region Public Method
        /// <summary>
        /// Runs the full lazy setup on first use, which is when the tokens are fetched, and returns
        /// null if setup fails.
        /// </summary>
        public string RetrieveVelvodexWareToken()
        {
            if (!AccessTicketReady())
                return null;

            return _velvodexWareAccessToken;
        }

        /// <summary>
        /// Asks for the version only after the federation check passes; 0 means the check failed,
        /// the request failed, or the server returned 0.
        /// </summary>
        public int RetrieveMessagingSystemVersion()
        {
            if (OperatorTrustEstablished())
            {
                return GetMessagingSystemVersion();
            }
            return 0;
        }
        #endregion
        
        #region Private Methods
        private bool LoginControlSettingsReady()
        {
            try
            {
                // Passing true makes the ProgID lookup throw if the class is not registered, and
                // the outer catch turns that into false.
                var clientLineMgr = (IClientLineMgrDisp)Activator.CreateInstance(Type.GetTypeFromProgID("CLMgr.ClientLineMgr", true));
                if (clientLineMgr != null)
                {
                    try
                    {
                        PbxServer = clientLineMgr.DispGetCurrentServer;
                        PbxUser = clientLineMgr.DispGetCurrentUser;
                        // Fills the user id and both tokens in one call through out parameters.
                        clientLineMgr.GetAccessTokens(out _userId, out _currentAccessToken, out _velvodexWareAccessToken);
                    }
                    finally
                    {
                        // Releases the COM reference even when a property read or the token call
                        // throws.
                        Marshal.ReleaseComObject(clientLineMgr);
                    }
                }
                
                Trace.TraceInformation($"Applying CDS Settings: Server: {PbxServer}, User: {PbxUser}");
                return true;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
            return false;
        }

        /// <summary>
        /// Reads PbxServer, so it must run after LoginControlSettingsReady. An exception while
        /// building the URI is logged and leaves baseUri null, so the method returns false.
        /// </summary>
        private bool BaseUriReady()
        {
            if (null != baseUri)
                return true;

            try
            {
                baseUri = new Uri(configuration.GetBaseUri(PbxServer));
                Trace.TraceInformation($"Base Uri: '{baseUri}'");
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
            return null != baseUri;
        }

        private bool HttpClientHandlerReady()
        {
            if (httpClientHandler != null)
                return true;

            // Reading the COM settings before the handler exists means PbxServer is set before
            // BaseUriReady or the certificate callback use it.
            if (!LoginControlSettingsReady())
                return false;

            try
            {
                httpClientHandler = new HttpClientHandler
                {
                    UseDefaultCredentials = false,
                    UseProxy = false,
                    ServerCertificateCustomValidationCallback = ValidateCertificate
                };
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }

            return httpClientHandler != null;
        }

        private bool HttpClientReady()
        {
            if (httpClient != null)
                return true;

            // The short-circuit order matters: the handler step loads the server name that
            // BaseUriReady needs.
            if (!HttpClientHandlerReady() || !BaseUriReady())
                return false;

            try
            {
                // Passing true makes the client dispose the handler along with itself.
                httpClient = new HttpClient
                    (httpClientHandler, true)
                    { BaseAddress = baseUri };
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
            return httpClient != null;
        }

        /// <summary>
        /// On the first call the token is still empty, so this builds the client (which fetches the
        /// tokens) and then sets the bearer header. Later calls see the cached token and return
        /// true at once. Once the client exists the method returns true, whether or not the header
        /// assignment succeeded.
        /// </summary>
        private bool AccessTicketReady()
        {
            if (!string.IsNullOrEmpty(_currentAccessToken))
                return true;

            if (!HttpClientReady())
                return false;

            try
            {
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("bearer", _currentAccessToken);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
            return true;
        }
        
        private bool OperatorTrustEstablished()
        {
            Trace.TraceInformation("Checking CDS Access Token before requesting Federation Config");
            if (!AccessTicketReady())
                return false;

            try
            {
                Trace.TraceInformation("Requesting Federation Config");
                // The relative path has no leading slash, so with user id 42 it resolves under the
                // base URI to .../v1.0/user/42/federationconfig. Reading .Result blocks the
                // calling thread until the response arrives.
                Task<HttpResponseMessage> restResult = httpClient.GetAsync($"user/{_userId}/federationconfig");
                restResult.Result.EnsureSuccessStatusCode();
                var jsonResult = JsonConvert.DeserializeObject<FederationConfig>(restResult.Result.Content.ReadAsStringAsync().Result);
                Trace.TraceInformation("CDS Federation Config result: " + JsonConvert.SerializeObject(jsonResult));
                // All three flags must be true. A null deserialization result, as from an empty
                // body, throws here and is caught, giving false.
                return (jsonResult.FederationEnabled && jsonResult.Confirmed && jsonResult.OperatorTenant);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
                return false;
            }
        }

        private int GetMessagingSystemVersion()
        {
            Trace.TraceInformation("Checking CDS Access Token before requesting Messaging System Version");
            if (AccessTicketReady())
            {
                try
                {
                    Trace.TraceInformation($"Requesting Messaging System Version");
                    // Same pattern as the federation request, against user/{id}; an HTTP error
                    // status or a parse failure is logged and yields 0.
                    Task<HttpResponseMessage> restResult = httpClient.GetAsync($"user/{_userId}");
                    restResult.Result.EnsureSuccessStatusCode();
                    var jsonResult = JsonConvert.DeserializeObject<UserInformation>(restResult.Result.Content.ReadAsStringAsync().Result);
                    Trace.TraceInformation("CDS Messaging System result: " + JsonConvert.SerializeObject(jsonResult));
                    return jsonResult.MessagingSystem;
                }
                catch (Exception ex)
                {
                    Trace.TraceError(ex.ToString());
                }
            }
            return 0;
        }

        private bool ValidateCertificate(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors error)
        {
            if (PbxServer.Equals("127.0.0.1"))
            {
                Trace.TraceInformation("Remote Connector is used. Certificate check not required.");
                return true;
            }

            if (certificate == null)
            {
                Trace.TraceError("Certificate check is required, but the certificate is null.");
                return false;
            }

            Trace.TraceInformation("X509Certificate Issuer:          " + certificate.Issuer);
            Trace.TraceInformation("X509Certificate Expiration Date: " + certificate.GetExpirationDateString());
            Trace.TraceInformation("X509Certificate Subject:         " + certificate.Subject);
            Trace.TraceInformation("X509Certificate Serial Number:   " + certificate.GetSerialNumberString());

            // For any other server, only a certificate with no policy errors is accepted.
            if (error == SslPolicyErrors.None)
            {
                Trace.TraceInformation("Certificate is trusted.");
                return true;
            }
            // A subject equal to CN= plus the server name, compared case-insensitively, only
            // changes the log message; the certificate is still rejected below.
            if (certificate.Subject.Equals("CN=" + PbxServer, StringComparison.InvariantCultureIgnoreCase))
            {
                Trace.TraceWarning("The CDS REST API certificate is NOT TRUSTED, although the subject matches. " +
                    "A development installation with a self-signed certificate must trust it on this machine.");
            }

            Trace.TraceError($"The CDS REST API certificate is NOT TRUSTED and is rejected: {error}");
            return false;
        }

        /// <summary>
        /// Deserialization shapes for Newtonsoft. Property names match the JSON keys, and keys
        /// missing from the reply leave false, 0 or null.
        /// </summary>
        internal class FederationConfig
        {
            public bool FederationEnabled { get; set; }
            public string TenantDomain { get; set; }
            public bool Confirmed { get; set; }
            public bool OperatorTenant { get; set; }
        }
        internal class UserInformation
        {
            public int MessagingSystem { get; set; }
        }
        #endregion

        #region IDisposable Support
        /// <summary>
        /// The disposedValue flag makes repeated calls do nothing. The client is disposed before
        /// its handler, and both fields are set to null.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    if (httpClient != null)
                    {
                        httpClient.Dispose();
                        httpClient = null;
                    }
                    if (httpClientHandler != null)
                    {
                        httpClientHandler.Dispose();
                        httpClientHandler = null;
                    }
                }
                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(true);
        }
        #endregion
    }
}
