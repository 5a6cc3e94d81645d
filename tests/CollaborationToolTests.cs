using System.IO;
using System.Resources;
using CollaborationToolPluginInterface;
using DorriNo.Helper;
using Xunit;

namespace DorriNo.Tests
{
    [Collection("Plug-in")]
    public class CollaborationToolTests
    {
        private readonly PluginFixture fixture;

        /// <summary>
        /// xUnit passes in the collection's PluginFixture, so every test in the Plug-in collection
        /// shares one instance.
        /// </summary>
        public CollaborationToolTests(PluginFixture aFixture)
        {
            fixture = aFixture;
        }

        [Fact]
        public void Load_WritesTheConfigWithADeviceIdThatTheNextToolKeeps()
        {
            var configManager = new ConfigManager<VelvodexMeetingFreemiumConfiguration> { FileName = fixture.ConfigFile };
            // Deleting the file first makes the first constructor write a new one. The second
            // constructor must then read that file and keep its device id, rather than create
            // another.
            File.Delete(fixture.ConfigFile);
            new CollaborationTool();
            var deviceId = configManager.Load().DeviceId;
            Assert.False(string.IsNullOrWhiteSpace(deviceId));

            new CollaborationTool();
            Assert.Equal(deviceId, configManager.Load().DeviceId);
        }

        [Fact]
        public void VersionCheck_AcceptsOnlyItsOwnVersion()
        {
            var tool = new CollaborationTool();
            Assert.Equal(1, tool.VersionCheck("1.0.0.0"));
            Assert.Equal(0, tool.VersionCheck("2.0.0.0"));
        }

        [Fact]
        public void FriendlyName_IsTheKeysDefaultValue_OrTheAssemblyNameWithoutAKey()
        {
            var tool = new CollaborationTool();
            tool.Initialize(PluginFixture.KeyName, null);
            Assert.Equal("Velvodex Meeting", tool.FriendlyName);

            tool = new CollaborationTool();
            tool.Initialize(string.Empty, null);
            Assert.Equal("VelvodexMeetingFreemium", tool.FriendlyName);
        }

        [Fact]
        public void Initialize_WithoutPbxClient_ReturnsZeroAndLoadsTheInvitationText()
        {
            var tool = new CollaborationTool();
            Assert.Equal(0, tool.Initialize(PluginFixture.KeyName, null));

            var session = (ICollaborationSession)tool.Session;
            var invitationMail = new ResourceManager("DorriNo.Properties.Resources", typeof(CollaborationTool).Assembly)
                .GetString("invitation_mail");
            // The resource must hold a {0} placeholder. Without one, string.Format would return
            // the text unchanged, and the equality below could pass with no invitation string in
            // it.
            Assert.Contains("{0}", invitationMail);
            Assert.Equal(string.Format(invitationMail, session.InvitationString), session.InvitationText);
        }

        [Fact]
        public void Session_OpenThenInvitationAccepted_ClosesAndRaisesOnClose()
        {
            var session = (CollaborationSession)new CollaborationTool().Session;
            var closed = 0;
            session.OnClose += () => closed++;

            session.Open();
            Assert.Equal(SessionStates.SS_OPENED, session.State);

            session.InvitationAccepted(1);
            Assert.Equal(SessionStates.SS_CLOSED, session.State);
            Assert.Equal(1, closed);
        }
    }
}
