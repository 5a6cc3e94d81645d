/*
 * Holds the parts of the CDS REST address and joins them with the PBX server name into an HTTPS
 * URI on port 9100.
 */
namespace DorriNo.CdsApi
{
    public class CdsRestApiConfiguration
    {
        public string RestProxyPlatform { get; set; } = "IpPbx";
        public string RestProxyApiType { get; set; } = "Client";
        public string RestProxyVerMajor { get; set; } = "1";
        public string RestProxyVerMinor { get; set; } = "0";

        /// <summary>
        /// The trailing slash lets relative request paths append to the last segment instead of
        /// replacing it.
        /// </summary>
        public string GetBaseUri(string pbxServer)
        {
            return $"https://{pbxServer}:9100/" +
                   $"{RestProxyPlatform}/{RestProxyApiType}/" +
                   $"v{RestProxyVerMajor}.{RestProxyVerMinor}/";
        }
    }
}
