/*
 * Drives the plug-in the way its host would, from the command line. It checks the arguments, makes
 * sure the registry key exists, then creates a CollaborationTool, calls VersionCheck and
 * Initialize and prints their results. With open, it opens the tool's session, prints the
 * invitation when OnOpen fires, waits for Enter and closes the session. With join, it connects the
 * tool's attendee to the given invitation and blocks until OnDisconnect fires.
 */
using System;
using System.Diagnostics;
using System.Threading;
using DorriNo;
using Microsoft.Win32;

namespace HostExample
{
    // Does the host's part: the IP PBX client loads the plug-in, opens a session from a call or joins a meeting.
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Accepts either a key followed by open, or a key followed by join and an invitation.
            // For example, "K join" with no third argument prints the usage text and returns 1.
            if (args.Length < 2 || (args[1] != "open" && (args[1] != "join" || args.Length < 3)))
            {
                Console.Error.WriteLine("usage: HostExample.exe <registry key> open | <registry key> join <invitation>");
                return 1;
            }
            Trace.Listeners.Add(new ConsoleTraceListener());
            // CreateSubKey opens the key, creating it under HKLM if absent, so Initialize is given
            // a key that exists; the returned handle is disposed at once.
            Registry.LocalMachine.CreateSubKey(args[0]).Dispose();

            var tool = new CollaborationTool();
            Console.WriteLine("VersionCheck: " + tool.VersionCheck("1.0.0.0"));
            Console.WriteLine("Initialize: " + tool.Initialize(args[0], null));
            Console.WriteLine("FriendlyName: " + tool.FriendlyName);

            if (args[1] == "open")
            {
                // The cast to the concrete class gives access to its OnOpen and OnClose events.
                var session = (CollaborationSession)tool.Session;
                session.OnOpen += () => Console.WriteLine("OnOpen: " + session.InvitationText);
                session.OnClose += () => Console.WriteLine("OnClose: the session is closed");
                session.Open();
                Console.ReadLine();
                Console.WriteLine("State: " + session.State);
                Console.WriteLine("InvitationText: " + session.InvitationText);
                session.Close();
            }
            else
            {
                var attendee = (CollaborationAttendee)tool.Attendee;
                // Main waits on this event with no timeout, so it returns only after OnDisconnect
                // has fired.
                var disconnected = new ManualResetEvent(false);
                attendee.OnConnect += () => Console.WriteLine("OnConnect");
                attendee.OnDisconnect += () =>
                {
                    Console.WriteLine("OnDisconnect");
                    disconnected.Set();
                };
                attendee.Connect(args[2]);
                disconnected.WaitOne();
            }
            return 0;
        }
    }
}
