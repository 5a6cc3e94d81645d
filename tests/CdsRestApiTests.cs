/*
 * Tests CdsRestApiAccess and CdsRestApiConfiguration with no PBX client. A default configuration
 * must yield a null token and messaging system version 0. The private ValidateCertificate is
 * reached by reflection to see how it treats a self-signed certificate, and GetBaseUri is compared
 * with a fixed address.
 */
using System;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using DorriNo.CdsApi;
using Xunit;

namespace DorriNo.Tests
{
    public class CdsRestApiTests
    {
        // A self-signed certificate whose subject is CN=pbx.
        private const string SelfSignedPbxCertificate =
            "MIIBcDCCARegAwIBAgIUXm/dcMdKuYEe3L/Rc0JWRAN1KdkwCgYIKoZIzj0EAwIwDjEMMAoGA1UEAwwDcGJ4MB4XDTI2MTIxMTExMDI1NloXDTM2MTIwODExMDI1NlowDjEMMAoGA1UEAwwDcGJ4MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAErWxxt6OL6ZRJiDkljd45x7aNYEspgqaYE8lJmKPrsFbPYmA8V3SB0ug8Ie9e9zQaIodYkypH3LOuNDYYS6gF/aNTMFEwHQYDVR0OBBYEFAiOVdf6TJlhcj/a1eiNELPh/0PMMB8GA1UdIwQYMBaAFAiOVdf6TJlhcj/a1eiNELPh/0PMMA8GA1UdEwEB/wQFMAMBAf8wCgYIKoZIzj0EAwIDRwAwRAIgSZoyTTr2N4+n1s4cksOUwiCQSp/A6KsSjnd9c/466XQCIAw+pCLrRUVKjOdIx+Vu6ErZ0tUZet4rf1UsYVk9JDfV";

        [Fact]
        public void WithoutPbxClient_NoTokenAndNoMessagingSystemVersion()
        {
            using (var cds = new CdsRestApiAccess(new CdsRestApiConfiguration()))
            {
                Assert.Null(cds.RetrieveVelvodexWareToken());
                Assert.Equal(0, cds.RetrieveMessagingSystemVersion());
            }
        }

        [Fact]
        public void ValidateCertificate_RejectsAnUntrustedCertificateWhoseSubjectNamesTheServer()
        {
            using (var cds = new CdsRestApiAccess(new CdsRestApiConfiguration()) { PbxServer = "pbx" })
            {
                var certificate = new X509Certificate(Convert.FromBase64String(SelfSignedPbxCertificate));
                // ValidateCertificate is non-public, so it is looked up by reflection. It is
                // invoked with the arguments sender, certificate, chain and policy errors, passing
                // null for the sender and the chain.
                var validate = typeof(CdsRestApiAccess).GetMethod("ValidateCertificate", BindingFlags.Instance | BindingFlags.NonPublic);
                // The certificate's subject matches PbxServer in both calls, so only the reported
                // policy errors differ: a chain error must give false, and no error must give
                // true.
                Assert.False((bool)validate.Invoke(cds, new object[] { null, certificate, null, SslPolicyErrors.RemoteCertificateChainErrors }));
                Assert.True((bool)validate.Invoke(cds, new object[] { null, certificate, null, SslPolicyErrors.None }));
            }
        }

        [Fact]
        public void GetBaseUri_BuildsTheClientApiAddress()
        {
            Assert.Equal("https://pbx:9100/IpPbx/Client/v1.0/", new CdsRestApiConfiguration().GetBaseUri("pbx"));
        }
    }
}
