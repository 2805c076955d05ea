/*
 * Tests the custom web client's handling of authentication challenges and cookies against
 * ChallengingServer, a local HttpListener that records each request's headers. The credentials
 * callback is a static event, so each test subscribes inside try and unsubscribes in finally;
 * without that, later tests would still reach the handler. Both a site challenge (401) and a proxy
 * challenge (407) must ask the callback once, with the endpoint's authority and the realm. An
 * accepted answer is sent on the retry and kept for that host. A declined one surfaces as a
 * WebException that carries the status, with no retry.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Evernote.UI.Utils;
using Xunit;

namespace Tests.UI
{
    /// <summary>
    /// A server (or proxy) on this machine that asks for credentials until a request brings them,
    /// and keeps the headers each request came with.
    /// </summary>
    public sealed class ChallengingServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly int _status;
        private readonly string _challenge;

        public ChallengingServer(int status, string challenge)
        {
            // Binding to port 0 lets the system pick a free port. The listener is stopped once its
            // number is read, so HttpListener can take the port.
            var port = new TcpListener(IPAddress.Loopback, 0);
            port.Start();
            Address = new Uri("http://127.0.0.1:" + ((IPEndPoint)port.LocalEndpoint).Port + "/");
            port.Stop();
            _status = status;
            _challenge = challenge;
            // The wildcard host lets the listener answer whatever host a request names, such as
            // notes.test when it acts as a proxy.
            _listener.Prefixes.Add("http://*:" + Address.Port + "/");
            _listener.Start();
            // A background thread, so the blocking Serve loop does not keep the test process
            // alive.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public Uri Address { get; }
        public List<System.Collections.Specialized.NameValueCollection> Requests { get; } = new List<System.Collections.Specialized.NameValueCollection>();

        private void Serve()
        {
            try
            {
                while (true)
                {
                    HttpListenerContext context = _listener.GetContext();
                    // Filled on the listener thread and read by the test after the client call
                    // returns.
                    Requests.Add(context.Request.Headers);
                    // A 407 server plays a proxy: it checks Proxy-Authorization and challenges
                    // with Proxy-Authenticate. Any other status uses the site headers.
                    string header = _status == 407 ? "Proxy-Authorization" : "Authorization";
                    // With a null challenge, or once a request carries the header, the response
                    // keeps its default 200 status.
                    if (_challenge != null && context.Request.Headers[header] == null)
                    {
                        context.Response.StatusCode = _status;
                        context.Response.AddHeader(_status == 407 ? "Proxy-Authenticate" : "WWW-Authenticate", _challenge);
                    }
                    // The body is written even with the challenge status, so the client only
                    // returns it when the request succeeds.
                    byte[] body = Encoding.UTF8.GetBytes("hello");
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            // Closing the listener makes GetContext throw, which ends the Serve loop through the
            // empty catch.
            _listener.Close();
        }
    }

    public class CustomWebClientTests
    {
        /// <summary>
        /// Builds a Basic header value from the base64 of the UTF-8 "user:password"; for example,
        /// "a:b" gives "Basic YTpi".
        /// </summary>
        private static string Basic(string credentials)
        {
            return "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(credentials));
        }

        // The user's answer goes with the retry and stays kept for that host.
        [Fact]
        public void ChallengeAsksTheUserAndTheRetryCarriesTheAnswer()
        {
            using (var server = new ChallengingServer(401, "Basic realm=\"corp net\""))
            {
                var asked = new List<string>();
                // The login carries a domain before the backslash, which the test later expects
                // split into Domain and UserName.
                GetProxyCredentials answer = (Uri endpoint, string realm, ref string login, ref string password, WebRequest request, WebResponse response) =>
                {
                    asked.Add(endpoint.GetLeftPart(UriPartial.Authority) + " " + realm);
                    login = @"CORP\alice";
                    password = "secret";
                    return true;
                };
                CustomWebClient.OnProxyCredentialsRequested += answer;
                try
                {
                    using (var client = new CustomWebClient())
                    {
                        Assert.Equal("hello", client.DownloadString(server.Address));
                    }
                }
                finally
                {
                    CustomWebClient.OnProxyCredentialsRequested -= answer;
                }

                // Exactly one question was asked: the server's scheme, host and port, followed by
                // the realm from the challenge header.
                Assert.Equal(new[] { server.Address.GetLeftPart(UriPartial.Authority) + " corp net" }, asked);
                // The last recorded request is the retry; the first one went out without
                // credentials.
                Assert.Equal(Basic(@"CORP\alice:secret"), server.Requests[server.Requests.Count - 1]["Authorization"]);
                // The lookup by address after the call shows that the answer was stored for that
                // host.
                NetworkCredential kept = CustomWebClient.GetCredentialsForProxy(server.Address);
                Assert.Equal(new[] { "CORP", "alice", "secret" }, new[] { kept.Domain, kept.UserName, kept.Password });
            }
        }

        // A site asks about itself; a proxy is asked about as the proxy, not the site behind it.
        [Theory]
        [InlineData(401)]
        [InlineData(407)]
        public void DeclinedChallengeEndsWithTheRefusal(int status)
        {
            using (var server = new ChallengingServer(status, "Basic realm=\"other\""))
            {
                var asked = new List<string>();
                GetProxyCredentials decline = (Uri endpoint, string realm, ref string login, ref string password, WebRequest request, WebResponse response) =>
                {
                    asked.Add(endpoint.GetLeftPart(UriPartial.Authority) + " " + realm);
                    return false;
                };
                CustomWebClient.OnProxyCredentialsRequested += decline;
                try
                {
                    var error = Assert.Throws<WebException>(() =>
                    {
                        // For 407 the server acts as the proxy, so CheckConnection gets the site
                        // address and the proxy address separately.
                        if (status == 407)
                        {
                            // Through the proxy to a host only the proxy would resolve.
                            CustomWebClient.CheckConnection("http://notes.test/", server.Address, null);
                        }
                        else
                        {
                            using (var client = new CustomWebClient())
                            {
                                client.DownloadString(server.Address);
                            }
                        }
                    });
                    // The refusal keeps the server's status, 401 or 407, on the exception's
                    // response.
                    Assert.Equal(status, (int)((HttpWebResponse)error.Response).StatusCode);
                }
                finally
                {
                    CustomWebClient.OnProxyCredentialsRequested -= decline;
                }
                Assert.Equal(new[] { server.Address.GetLeftPart(UriPartial.Authority) + " other" }, asked);
                // A declined challenge must not be retried, so the server saw only the first
                // request.
                Assert.Single(server.Requests);
            }
        }

        [Fact]
        public void CookiesGoWithEachRequestSplitAtTheFirstEquals()
        {
            // Status 200 with no challenge: the server only records headers.
            using (var server = new ChallengingServer(200, null))
            using (var client = new CustomWebClient())
            {
                client.SetCookies("auth=a=b; lang=en;broken", "/", "127.0.0.1");

                client.DownloadString(server.Address);

                string cookies = server.Requests[0]["Cookie"];
                Assert.Contains("auth=a=b", cookies);
                Assert.Contains("lang=en", cookies);
                Assert.DoesNotContain("broken", cookies);
            }
        }
    }
}
