/*
 * Tests SteppingStoneAccess.RetrieveColigoToken against a one-shot local HTTP server. On status
 * 200 it must POST to /coligo/token/ with the given token as a Bearer Authorization header, and
 * return the reply's access_token. On status 401 it must return null.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace DorriNo.Tests
{
    public class SteppingStoneAccessTests
    {
        [Fact]
        public void RetrieveColigoToken_PostsTheBearerTokenAndReturnsTheAccessToken()
        {
            string token = null;
            var request = Serve(200, "{\"access_token\":\"coligo-token\"}", baseUrl =>
            {
                using (var stepper = new SteppingStoneAccess(baseUrl))
                {
                    token = stepper.RetrieveColigoToken("velvodex-token");
                }
            });

            // The server reports the method, the path and the Authorization header joined by
            // spaces, so this one string checks all three.
            Assert.Equal("POST /coligo/token/ Bearer velvodex-token", request);
            Assert.Equal("coligo-token", token);
        }

        [Fact]
        public void RetrieveColigoToken_GivesNullForAnErrorStatus()
        {
            Serve(401, "{\"access_token\":\"coligo-token\"}", baseUrl =>
            {
                using (var stepper = new SteppingStoneAccess(baseUrl))
                {
                    Assert.Null(stepper.RetrieveColigoToken("velvodex-token"));
                }
            });
        }

        // Answers one request on a free port of 127.0.0.1 while the client runs, and tells what was asked.
        private static string Serve(int status, string reply, System.Action<string> client)
        {
            // Binding to port 0 lets the system choose a free port. The finder is stopped at once
            // so that HttpListener can take the same port.
            var portFinder = new TcpListener(IPAddress.Loopback, 0);
            portFinder.Start();
            var baseUrl = $"http://127.0.0.1:{((IPEndPoint)portFinder.LocalEndpoint).Port}/";
            portFinder.Stop();

            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(baseUrl);
                listener.Start();
                var server = Task.Run(() =>
                {
                    // GetContext blocks until the client sends its request. The task then answers
                    // with the given status and body, and returns the summary line.
                    var context = listener.GetContext();
                    var body = Encoding.UTF8.GetBytes(reply);
                    context.Response.StatusCode = status;
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                    return $"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} {context.Request.Headers["Authorization"]}";
                });
                client(baseUrl);
                // Result waits for the server task once the client is done, and rethrows any
                // server failure wrapped in an AggregateException.
                return server.Result;
            }
        }
    }
}
