/*
 * Exchanges a bearer token for another token at a token service, by posting to coligo/token/ under
 * a fixed base address and reading access_token from the JSON reply. The HTTP handler and client
 * are built lazily on first use, reused afterwards, and released by Dispose. Certificates are
 * accepted only when the platform reports no policy errors. Every failure is logged and surfaces
 * as a null token.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;

namespace DorriNo
{
    public class SteppingStoneAccess : IDisposable
    {
        /// <summary>
        /// Deserialization target; the property name matches the access_token key of the reply.
        /// </summary>
        private class SteppingStoneReply
        {
            public string access_token { get; set; }
        }

        private HttpClientHandler httpClientHandler;
        private HttpClient httpClient;
        private readonly Uri baseUri;
        private bool disposedValue = false;

        /// <summary>
        /// An invalid or null URL makes the Uri constructor throw here, before any request.
        /// </summary>
        public SteppingStoneAccess(string steppingStoneBaseUrl)
        {
            this.baseUri = new Uri(steppingStoneBaseUrl);
        }

        /// <summary>
        /// Returns null if the client cannot be built or the exchange fails.
        /// </summary>
        public string RetrieveColigoToken(string velvodexToken)
        {
            if (!HttpClientReady())
                return null;

            try
            {
                return AcquireToken(velvodexToken);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
            return null;
        }

        private bool HttpClientHandlerReady()
        {
            if (httpClientHandler != null)
                return true;

            try
            {
                httpClientHandler = new HttpClientHandler
                {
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

            if (!HttpClientHandlerReady())
                return false;

            try
            {
                // Passing true makes the client dispose the handler along with itself.
                httpClient = new HttpClient (httpClientHandler, true) { BaseAddress = baseUri };
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
            return httpClient != null;
        }

        private string AcquireToken(string velvodexToken)
        {
            // Repeats the readiness check so the method can also be called on its own; after the
            // first build it returns at once.
            if (!HttpClientReady())
                return null;

            try
            {
                Trace.TraceInformation("Requesting Coligo token for Velvodex token: ***");
                // Set on the shared default headers, so each call replaces the token used by the
                // previous one.
                httpClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", velvodexToken);
                var result = httpClient.PostAsync(new Uri(baseUri, new Uri("coligo/token/", UriKind.Relative)), new StringContent(string.Empty)).Result;
                // The body is read before the status check, so the status is logged even for an
                // error reply, which then throws and returns null.
                var jsonResult = result.Content.ReadAsStringAsync().Result;

                Trace.TraceInformation($"SteppingStone reply status: {result.StatusCode}");
                result.EnsureSuccessStatusCode();
                var reply = JsonConvert.DeserializeObject<SteppingStoneReply>(jsonResult);
                Trace.TraceInformation("Returning SteppingStone token: ***");
                // A reply without access_token yields null. A body of just null makes reply null,
                // so this throws and also ends in null.
                return reply.access_token;
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
            return null;
        }

        private bool ValidateCertificate(
            object sender,
            X509Certificate certificate,
            X509Chain chain,
            SslPolicyErrors error)
        {
            // Unlike the CDS client there is no exception for a loopback server, and a missing
            // certificate is rejected.
            if (certificate == null)
            {
                Trace.TraceError("SteppingStone Certificate check is required, but the certificate is null.");
                return false;
            }

            Trace.TraceInformation("X509Certificate Issuer:          " + certificate.Issuer);
            Trace.TraceInformation("X509Certificate Expiration Date: " + certificate.GetExpirationDateString());
            Trace.TraceInformation("X509Certificate Subject:         " + certificate.Subject);
            Trace.TraceInformation("X509Certificate Serial Number:   " + certificate.GetSerialNumberString());

            if (error == SslPolicyErrors.None)
            {
                Trace.TraceInformation("Certificate is trusted.");
                return true;
            }
            else
            {
                Trace.TraceError($"The SteppingStone certificate is NOT TRUSTED and is rejected: {error}");
                return false;
            }
        }

        #region IDisposable Support
        /// <summary>
        /// Repeated calls do nothing after the first; the client is disposed before its handler.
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
