using DorriNo.CdsApi;
using Xunit;

namespace DorriNo.Tests
{
    public class CdsRestApiTests
    {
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
        public void GetBaseUri_BuildsTheClientApiAddress()
        {
            Assert.Equal("https://pbx:9100/IpPbx/Client/v1.0/", new CdsRestApiConfiguration().GetBaseUri("pbx"));
        }
    }
}
