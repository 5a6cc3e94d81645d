/*
 * Tests the CollaborationAttendee obtained through CollaborationTool.Attendee. Connect must raise
 * OnConnect and then OnDisconnect, leaving the state SS_DISCONNECTED, whether or not the
 * invitation is a web address. Pause and Resume must raise their events, and must not throw when
 * no handler is bound.
 */
using System.Collections.Generic;
using System.Threading;
using CollaborationToolPluginInterface;
using Xunit;

namespace DorriNo.Tests
{
    /// <summary>
    /// Joins the Plug-in collection, so xUnit does not run these tests in parallel with the other
    /// tests that load the plug-in.
    /// </summary>
    [Collection("Plug-in")]
    public class CollaborationAttendeeTests
    {
        [Theory]
        [InlineData("https://conference.example/meeting/42")]
        [InlineData("no web address")]
        public void Connect_RaisesOnConnectThenOnDisconnect(string invitation)
        {
            var attendee = (CollaborationAttendee)new CollaborationTool().Attendee;
            var events = new List<string>();
            var disconnected = new ManualResetEventSlim();
            attendee.OnConnect += () => events.Add("OnConnect");
            attendee.OnDisconnect += () =>
            {
                events.Add("OnDisconnect");
                disconnected.Set();
            };

            attendee.Connect(invitation);

            // Allows up to 10 seconds because OnDisconnect may come after Connect returns. The
            // order check below reads the list only once that event has fired.
            Assert.True(disconnected.Wait(10000));
            Assert.Equal(new[] { "OnConnect", "OnDisconnect" }, events);
            Assert.Equal(SessionStates.SS_DISCONNECTED, attendee.State);
        }

        [Fact]
        public void PauseAndResume_RaiseTheirEvents_AndDoNotThrowWhenUnbound()
        {
            var attendee = (CollaborationAttendee)new CollaborationTool().Attendee;
            attendee.Pause();
            attendee.Resume();

            var events = new List<string>();
            attendee.OnPause += () => events.Add("OnPause");
            attendee.OnResume += () => events.Add("OnResume");
            attendee.Pause();
            attendee.Resume();
            Assert.Equal(new[] { "OnPause", "OnResume" }, events);
        }
    }
}
