/*
 * Settings stored as JSON by CollaborationTool. Values missing from the file keep these defaults,
 * and an empty DeviceId is replaced with a new GUID on load.
 */
using DorriNo.CdsApi;

namespace DorriNo
{
    public class VelvodexMeetingFreemiumConfiguration
    {
        public CdsRestApiConfiguration CdsConfig { get; set; } = new CdsRestApiConfiguration();
        public string SteppingStoneBaseUrl { get; set; } = "https://token-exchange.example/";
        public string DeviceId { get; set; } = string.Empty;
        public string LoginUrl { get; set; } = "login.example";
        public string MeetingUrl { get; set; } = "https://conference.example/";
    }
}
