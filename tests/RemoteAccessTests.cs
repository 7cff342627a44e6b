/*
 * Tests UserAccess.GetAccess, which fetches provisioning data over the web and reports the outcome
 * through OnDelegateAccess. One test uses the shared provisioning server from the class fixture
 * with its known account. The others use a port with no listener, a one-off TLS listener from
 * Serve that answers with a chosen body using the fixture's certificate, or a plain listener that
 * plays an HTTP proxy. xUnit makes a new instance for each test, so the flag, reason and event
 * that NewAccess's handler fills belong to that test alone. Every outcome is awaited with a time
 * limit because it arrives after GetAccess returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using RemoteAccess;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Web provisioning: UserAccess.GetAccess against the provisioning stand-in. The error
    /// reply (Root/Errors) is not tested: ParseErrorData calls Logger.ShowError, which Mono cannot
    /// compile.
    /// </summary>
    public class RemoteAccessTests : IClassFixture<ProvisioningServer>
    {
        readonly ProvisioningServer server;
        /// <summary>
        /// Null until OnDelegateAccess fires, then the success flag it reported.
        /// </summary>
        bool? succes;
        string result;
        /// <summary>
        /// Set last by the handler, so once a wait on it succeeds, succes and result hold what the
        /// callback passed.
        /// </summary>
        readonly ManualResetEventSlim raised = new ManualResetEventSlim();

        public RemoteAccessTests(ProvisioningServer server)
        {
            this.server = server;
        }

        // Set up as PhoneWindow.LoginWeb does, from the selected provider; OnDelegateAccess fills succes and result and sets raised.
        UserAccess NewAccess(string url, string login)
        {
            var access = new UserAccess();
            access.Web_url = url;
            access.Web_login = login;
            access.Web_password = ProvisioningServer.Password;
            access.enableProxy = false;
            access.OnDelegateAccess += (s, reason) => { succes = s; result = reason; raised.Set(); };
            return access;
        }

        [Fact]
        public void GetAccess_KnownAccount_FillsSipAccountAndRaisesSuccess()
        {
            UserAccess access = NewAccess(server.Url, ProvisioningServer.Login);

            access.GetAccess();

            // Up to 15 seconds for the request and reply.
            Assert.True(raised.Wait(15000));
            Assert.True(succes, result);
            Assert.Equal("Anna Test", access.Sip_DisplayName);
            Assert.Equal("sip.localhost", access.Sip_proxy_address);
            Assert.Equal("2001", access.Sip_user_id);
            // The SIP login is expected to equal the web login, while the SIP password comes from
            // the reg_password column of the accounts file.
            Assert.Equal("anna", access.Sip_login);
            Assert.Equal("sip-secret", access.Sip_password);
            // The SIP domain is expected to be the web host:port itself.
            Assert.Equal(server.Url, access.Sip_Domain);
        }

        [Fact]
        public void GetAccess_EmptyLogin_RaisesNothing()
        {
            // A request, if one were sent, would fail at once and raise OnDelegateAccess(false).
            UserAccess access = NewAccess("localhost:" + ProvisioningServer.FreePort(), "");

            access.GetAccess();

            // Passes only if no event arrives within the whole 2 seconds.
            Assert.False(raised.Wait(2000));
        }

        [Fact]
        public void GetAccess_UnreachableServer_RaisesFailureWithReason()
        {
            // Nothing listens on this port, so the connection is refused.
            UserAccess access = NewAccess("localhost:" + ProvisioningServer.FreePort(), ProvisioningServer.Login);

            access.GetAccess();

            Assert.True(raised.Wait(15000));
            Assert.False(succes);
            // A failure must carry a non-empty reason.
            Assert.False(String.IsNullOrEmpty(result));
        }

        [Fact]
        public void GetAccess_ReplyWithoutRoot_RaisesFailure()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // One connection, answered with well-formed HTML that has no Root element.
            Task served = Serve(listener, server.Certificate(), 1, "<html><body>Service unavailable</body></html>", new List<string>());
            try
            {
                UserAccess access = NewAccess("localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port, ProvisioningServer.Login);

                access.GetAccess();

                // The listener finishing shows the TLS request was served, so the failure below
                // comes from the body, not the connection.
                Assert.True(served.Wait(15000));
                Assert.True(raised.Wait(15000));
                Assert.False(succes);
                // The exact reason given when the reply has no Root element.
                Assert.Equal("no answer", result);
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void GetAccess_TwiceCloseTogether_SendsEachLogin()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var lines = new List<string>();
            // Two connections with empty bodies; lines collects each request line.
            Task served = Serve(listener, server.Certificate(), 2, "", lines);
            try
            {
                UserAccess access = NewAccess("localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port, ProvisioningServer.Login);

                access.GetAccess();
                // Changed as soon as the first call returns, possibly before its request is sent;
                // the test checks each request still carries its own login.
                access.Web_login = "bob";
                access.GetAccess();

                Assert.True(served.Wait(15000));
                // The login travels as the u query parameter on the request line.
                Assert.Contains(lines, l => l.Contains("?u=anna&"));
                Assert.Contains(lines, l => l.Contains("?u=bob&"));
            }
            finally
            {
                listener.Stop();
            }
        }

        [Fact]
        public void GetAccess_WithProxy_GoesThroughTheProxyAddress()
        {
            var proxy = new TcpListener(IPAddress.Loopback, 0);
            proxy.Start();
            var lines = new List<string>();
            // No certificate: a client sends CONNECT to a proxy in plain text.
            Task served = Serve(proxy, null, 1, "", lines);
            try
            {
                // Mono never sends requests to localhost through a proxy: the host is one only the proxy could reach.
                UserAccess access = NewAccess("provisioning.invalid:8443", ProvisioningServer.Login);
                access.enableProxy = true;
                access.proxy_address = "localhost:" + ((IPEndPoint)proxy.LocalEndpoint).Port;

                access.GetAccess();

                Assert.True(served.Wait(15000));
                // A tunnel request names the target host and port on its first line.
                Assert.StartsWith("CONNECT provisioning.invalid:8443 ", lines[0]);
                Assert.True(raised.Wait(15000));
                // Serve replies 200 to the CONNECT and then closes the socket, so the TLS
                // handshake through the tunnel cannot finish and GetAccess reports failure.
                Assert.False(succes);
            }
            finally
            {
                proxy.Stop();
            }
        }

        // A listener of the test's own: answers count connections in turn with body (over TLS when a
        // certificate is given) and keeps the first line of each request.
        static Task Serve(TcpListener listener, X509Certificate2 certificate, int count, string body, List<string> lines)
        {
            // Runs on a pool thread so the test thread can call GetAccess meanwhile.
            return Task.Run(() =>
            {
                for (int i = 0; i < count; i++)
                {
                    // Blocks until a client connects; if fewer than count arrive, the task never
                    // completes and the test's Wait on it times out.
                    using (TcpClient client = listener.AcceptTcpClient())
                    {
                        Stream stream = client.GetStream();
                        if (certificate != null)
                        {
                            var ssl = new SslStream(stream);
                            // Uses the provisioning server's localhost certificate, whose CA is
                            // trusted for Mono, so the client accepts this listener too.
                            ssl.AuthenticateAsServer(certificate);
                            stream = ssl;
                        }
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        // Locked because the list is shared with the test thread.
                        lock (lines) lines.Add(reader.ReadLine());
                        // Skips header lines up to the blank line that ends the request head; no
                        // request body is read.
                        while (!String.IsNullOrEmpty(reader.ReadLine())) { }
                        byte[] data = Encoding.UTF8.GetBytes(body);
                        // Content-Length counts UTF-8 bytes, not characters; Connection: close
                        // tells the client not to reuse the connection, so each request arrives on
                        // a new one.
                        byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/xml\r\nContent-Length: " + data.Length + "\r\nConnection: close\r\n\r\n");
                        stream.Write(head, 0, head.Length);
                        stream.Write(data, 0, data.Length);
                        // Pushes the reply out before the using block closes the connection.
                        stream.Flush();
                    }
                }
            });
        }
    }
}
