/*
 * Attendee side of a collaboration session, exposed to COM. Connect records the invitation and
 * starts a worker thread, which opens the invitation if it is an http or https address and then
 * raises OnConnect and OnDisconnect in turn. Pause and Resume only forward to their events, and
 * Disconnect only logs.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Diagnostics;
using CollaborationToolPluginInterface;

namespace DorriNo
{
    /// <summary>
    /// The GUID and ComSourceInterfaces bind this class and its event interface to COM clients;
    /// changing the GUID changes the class identity those clients see.
    /// </summary>
    [Guid("D40B607F-162D-461C-BE63-013E1489C7C0"),
    ComVisible(true), ClassInterface(ClassInterfaceType.None),
    ComSourceInterfaces(typeof(ICollaborationAttendeeEvents))]

    public class CollaborationAttendee : ICollaborationAttendee
    {
        public CollaborationAttendee(RegistryKey registryRootKey)
        {
            this.State = SessionStates.SS_DISCONNECTED;
        }

        public SessionStates State { get; private set; }
        public string InvitationString { get; private set; }
        public string Name { get; set; }
        public delegate void ConnectDelegate();
        public event ConnectDelegate OnConnect;
        public delegate void DisconnectDelegate();
        public event DisconnectDelegate OnDisconnect;
        public delegate void PauseDelegate();
        public event PauseDelegate OnPause;
        public delegate void ResumeDelegate();
        public event ResumeDelegate OnResume;

        /// <summary>
        /// Returns 0 straight away in every case. The browser is opened later on the worker thread,
        /// so a launch failure never reaches the caller.
        /// </summary>
        public int Connect(string bstrInvitationString)
        {
            try
            {
                Trace.TraceInformation("Attendee: Connect(" + bstrInvitationString + ")");
                InvitationString = bstrInvitationString;
                var webBrowserThread = new System.Threading.Thread(JoinVelvodexMeeting);
                webBrowserThread.Start();
            }
            catch (System.Exception e)
            {
                Trace.TraceError(e.ToString());
            }
            return System.Convert.ToInt32(false);
        }

        public void Disconnect()
        {
            Trace.TraceWarning("Disconnect(): Not implemented");
        }

        public void Pause()
        {
            Trace.TraceWarning("Pause()");
            // The event is raised synchronously on the caller's thread; with no subscriber the
            // call is only logged.
            if (OnPause != null)
            {
                OnPause();
            }
            else
            {
                Trace.TraceError("Attendee: OnPause-Event not bound");
            }
        }

        public void Resume()
        {
            Trace.TraceWarning("Resume()");
            if (OnResume != null)
            {
                OnResume();
            }
            else
            {
                Trace.TraceError("Attendee: OnResume-Event not bound");
            }
        }

        /// <summary>
        /// Runs on the thread started by Connect, so all three events fire on that thread rather
        /// than the COM caller's. State goes to SS_CONNECTED and then straight back to
        /// SS_DISCONNECTED, so a subscriber sees OnConnect followed at once by OnDisconnect.
        /// </summary>
        public void JoinVelvodexMeeting()
        {
            try
            {
                try
                {
                    // Only an absolute http or https URI is passed on; a mailto: string or a bare
                    // host name, for example, is logged and not started.
                    if (System.Uri.TryCreate(InvitationString, System.UriKind.Absolute, out System.Uri invitationUri)
                        && (invitationUri.Scheme == System.Uri.UriSchemeHttps || invitationUri.Scheme == System.Uri.UriSchemeHttp))
                    {
                        // Process.Start with a URL string hands it to the shell's default handler,
                        // and this method does not wait for the browser.
                        Process.Start(InvitationString);
                    }
                    else
                    {
                        Trace.TraceError("Could not start browser: '" + InvitationString + "' is not a web address.");
                    }
                }
                catch (System.Exception ex)
                {
                    Trace.TraceError("Could not start browser: '" + InvitationString + "'. " + ex.Message);
                }
                // Reached even when the browser could not be started, because the inner catch
                // swallows that failure.
                State = SessionStates.SS_CONNECTED;
                if (OnConnect != null)
                {
                    OnConnect();
                }
                else
                {
                    Trace.TraceError("Attendee: OnConnect-Event not bound.");
                }
            }
            catch (System.Exception ex)
            {
                Trace.TraceError("Could not start the web browser: " + ex.Message);
            }
            // Runs on every path, including after an exception from an OnConnect handler is caught
            // above.
            State = SessionStates.SS_DISCONNECTED;
            if (OnDisconnect != null)
            {
                OnDisconnect();
            }
            else
            {
                Trace.TraceError("Attendee: OnDisconnect-Event not bound.");
            }
        }
    }
}
