// Stand-in for Coligo.Communicator, the meeting client that cannot be had here: a small working replacement
// with only the members that CollaborationSession calls. It hands the Coligo token and the device id to the
// login server over a websocket and passes the meeting token and meeting id of its reply to the callback.
using System;
using System.IO;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Coligo
{
    public class Communicator
    {
        public enum CallbackResult
        {
            Success,
            Failure
        }

        private readonly Uri loginUri;
        private ClientWebSocket socket;
        private Action<CallbackResult, Tuple<string, string>, string> callback;

        public Communicator(string aLoginUrl)
        {
            loginUri = new Uri("wss://" + aLoginUrl + "/");
        }

        public void SetCallback(Action<CallbackResult, Tuple<string, string>, string> aCallback)
        {
            callback = aCallback;
        }

        public void GetTokenAndMeetingIdWithToken(string token, string deviceId)
        {
            Tuple<string, string> tokenAndMeetingId;
            try
            {
                socket = new ClientWebSocket();
                socket.ConnectAsync(loginUri, CancellationToken.None).Wait();
                var request = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { token, deviceId }));
                socket.SendAsync(new ArraySegment<byte>(request), WebSocketMessageType.Text, true, CancellationToken.None).Wait();
                var reply = JObject.Parse(Receive());
                tokenAndMeetingId = Tuple.Create((string)reply["token"], (string)reply["meetingId"]);
                if (tokenAndMeetingId.Item1 == null || tokenAndMeetingId.Item2 == null)
                    throw new InvalidDataException("The login server's reply holds no meeting token or meeting id");
            }
            catch (Exception ex)
            {
                callback(CallbackResult.Failure, null, ex.GetBaseException().Message);
                return;
            }
            callback(CallbackResult.Success, tokenAndMeetingId, "Received the meeting token and meeting id");
        }

        public void Close()
        {
            if (socket != null && socket.State == WebSocketState.Open)
                socket.CloseAsync(WebSocketCloseStatus.NormalClosure, string.Empty, CancellationToken.None).Wait();
        }

        private string Receive()
        {
            var buffer = new ArraySegment<byte>(new byte[4096]);
            using (var message = new MemoryStream())
            {
                WebSocketReceiveResult result;
                do
                {
                    result = socket.ReceiveAsync(buffer, CancellationToken.None).Result;
                    if (result.MessageType == WebSocketMessageType.Close)
                        throw new WebSocketException("The login server closed the connection");
                    message.Write(buffer.Array, 0, result.Count);
                }
                while (!result.EndOfMessage);
                return Encoding.UTF8.GetString(message.ToArray());
            }
        }
    }
}
