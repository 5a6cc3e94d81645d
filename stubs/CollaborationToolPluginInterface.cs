// Stand-in for the host's plug-in interface: the IP PBX client that loads the plug-in through COM
// ships the real one. Declarations only, with the members that the plug-in implements for the host.
using System.Runtime.InteropServices;

namespace CollaborationToolPluginInterface
{
    public enum SessionStates
    {
        SS_CLOSED,
        SS_OPENED,
        SS_CONNECTED,
        SS_DISCONNECTED
    }

    public interface ICollaborationTool
    {
        int Initialize(string bstrRootRegKey, object vProductInfo);
        int VersionCheck(string bstrVersion);
        string FriendlyName { get; }
        string Version { get; }
        object Session { get; }
        object Attendee { get; }
        object ProductInfo { get; }
        int HasSavedCredentials { get; }
        void ResetSavedCredentials();
    }

    public interface ICollaborationSession
    {
        SessionStates State { get; }
        string InvitationString { get; }
        string InvitationText { get; }
        string Name { get; set; }
        void InvitationAccepted(int bAccepted);
        int Open();
        void Close();
        void Pause();
        void Resume();
    }

    public interface ICollaborationAttendee
    {
        SessionStates State { get; }
        string InvitationString { get; }
        string Name { get; set; }
        int Connect(string bstrInvitationString);
        void Disconnect();
        void Pause();
        void Resume();
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICollaborationSessionEvents
    {
        void OnOpen();
        void OnClose();
    }

    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ICollaborationAttendeeEvents
    {
        void OnConnect();
        void OnDisconnect();
        void OnPause();
        void OnResume();
    }
}
