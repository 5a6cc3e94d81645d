/*
 * Host side of a meeting session, exposed to COM. Open starts a worker thread that exchanges
 * tokens in three steps: a token from the local CDS access is swapped at the stepping-stone
 * service for a Coligo token, which is then sent with the device id over a websocket Communicator.
 * The Communicator's callback either stores the session token and meeting id, raises OnOpen and
 * opens the meeting page, or closes the session. InvitationString and InvitationText depend on
 * MeetingId, so they are complete only after a successful callback.
 */
using System.Threading;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DorriNo.CdsApi;
using System.Diagnostics;
using CollaborationToolPluginInterface;
using Coligo;
using Microsoft.Win32;
using System;

namespace DorriNo
{
    [Guid("07BFAB5F-B346-493A-9A80-5897B628A068"),
    ComVisible(true), ClassInterface(ClassInterfaceType.None),
    ComSourceInterfaces(typeof(ICollaborationSessionEvents))]
    public class CollaborationSession : ICollaborationSession
    {
        private readonly VelvodexMeetingFreemiumConfiguration config;
        /// <summary>
        /// Created on the worker thread. Close and CloseSession check it for null because they can
        /// run before it exists or after setup failed.
        /// </summary>
        private Communicator wsComm = null;

        public CollaborationSession(RegistryKey registryRootKey, VelvodexMeetingFreemiumConfiguration aConfig)
        {
            Trace.TraceInformation("CollaborationSession(SMFreemium)");
            Name = "Velvodex Meeting Freemium";
            State = SessionStates.SS_CLOSED;
            config = aConfig;
        }

        private string Token { get; set; }
        private string MeetingId { get; set; }

        public SessionStates State { get; private set; }
        public string InvitationString => config.MeetingUrl + "meeting/" + MeetingId;
        public string Name { get; set; }

        public string InvitationText
        {
            // Needs CollaborationTool.Initialize to have loaded the resources first; otherwise
            // GetStringRes returns an empty format string and the text is empty.
            get { return string.Format(CollaborationTool.GetStringRes("invitation_mail"), InvitationString); }
        }

        public delegate void VoidDelegate();
        public event VoidDelegate OnClose;
        public event VoidDelegate OnOpen;

        /// <summary>
        /// Closes the session whatever the value of bAccepted.
        /// </summary>
        public void InvitationAccepted(int bAccepted)
        {
            Trace.TraceInformation(string.Format("Invitation accepted:{0}", bAccepted));
            CloseSession();
        }

        /// <summary>
        /// State becomes SS_OPENED before the worker has done anything, and the method returns 0 at
        /// once; the outcome arrives later through OnOpen or OnClose.
        /// </summary>
        public int Open()
        {
            Trace.TraceInformation("Open(SMFreemium)");
            var webBrowserThread = new System.Threading.Thread(StartVelvodexMeeting);
            // The CDS step creates a COM object on this thread, and the thread is set to a
            // single-threaded apartment before it starts.
            webBrowserThread.SetApartmentState(System.Threading.ApartmentState.STA);
            webBrowserThread.Start();
            State = SessionStates.SS_OPENED;
            return System.Convert.ToInt32(false);
        }

        private void StartVelvodexMeeting()
        {
            try
            {
                Trace.TraceInformation("Starting Velvodex Meeting Freemium");

                string token;
                // Each access object is disposed right after its one call, which releases its HTTP
                // client.
                using (CdsRestApiAccess cds = new CdsRestApiAccess(config.CdsConfig))
                {
                    token = cds.RetrieveVelvodexWareToken();
                }

                // If either token step fails, the method returns without raising any event, so
                // State stays SS_OPENED.
                if (string.IsNullOrEmpty(token))
                {
                    Trace.TraceError("Failed to acquire Velvodex Token");
                    return;
                }

                using (SteppingStoneAccess stepper = new SteppingStoneAccess(config.SteppingStoneBaseUrl))
                {
                    token = stepper.RetrieveColigoToken(token);
                }

                if (string.IsNullOrEmpty(token))
                {
                    Trace.TraceError("Failed to acquire Coligo Token");
                    return;
                }

                wsComm = new Communicator(config.LoginUrl);
                // Replies to the request below come back through OnCallback.
                wsComm.SetCallback(OnCallback);

                Trace.TraceInformation("Start Websocket authentication...");
                wsComm.GetTokenAndMeetingIdWithToken(token, config.DeviceId);
            }
            catch (Exception ex)
            {
                Trace.TraceError(ex.ToString());
            }
        }

        private void OnCallback(Communicator.CallbackResult status, Tuple<string, string> tuple, string msg)
        {
            // This callback function accepts responses from the meeting server
            Trace.TraceInformation("WebsocketCommunicator callback: " + msg);

            // Any status other than Success ends the session, closing the websocket and raising
            // OnClose.
            if (status == Communicator.CallbackResult.Success)
                HandleSuccess(tuple);
            else
                CloseSession();
        }

        private void HandleSuccess(Tuple<string, string> tuple)
        {
            // Item1 is kept as the session token and Item2 as the meeting id.
            Token = tuple.Item1;
            MeetingId = tuple.Item2;

            if (OnOpen != null)
            {
                OnOpen();
            }
            else
            {
                Trace.TraceError("Session: OnOpen-Event is not bound");
            }

            try
            {
                // The token travels in the query string; the error log below masks it.
                Process.Start($"{config.MeetingUrl}?token={Token}");
            }
            catch (Exception ex)
            {
                Trace.TraceError("Could not start browser with: '" + config.MeetingUrl + "?token=***'. " + ex.Message);
            }
        }

        /// <summary>
        /// Only closes the websocket. Unlike CloseSession, it leaves State unchanged and raises no
        /// OnClose.
        /// </summary>
        public void Close()
        {
            Trace.TraceWarning("Close(SMFreemium)");
            if (wsComm != null)
                wsComm.Close();
        }

        public void Pause()
        {
            Trace.TraceWarning("Pause(SMFreemium): Not implemented");
        }

        public void Resume()
        {
            Trace.TraceWarning("Resume(SMFreemium): Not implemented");
        }

        private void CloseSession()
        {
            Trace.TraceInformation("(SMFreemium) Close session.");
            if (wsComm != null)
                wsComm.Close();
            State = SessionStates.SS_CLOSED;
            if (OnClose != null)
            {
                OnClose();
            }
            else
            {
                Trace.TraceError("Session: OnClose-Event not bound");
            }
        }
    }
}
