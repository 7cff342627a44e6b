using System;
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
    /// Web provisioning (job 4): UserAccess.GetAccess against the provisioning stand-in. The error
    /// reply (Root/Errors) is not tested: ParseErrorData calls Logger.ShowError, which Mono cannot
    /// compile.
    /// </summary>
    public class RemoteAccessTests : IClassFixture<ProvisioningServer>
    {
        readonly ProvisioningServer server;
        bool? succes;
        string result;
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

            Assert.True(raised.Wait(15000));
            Assert.True(succes, result);
            Assert.Equal("Anna Test", access.Sip_DisplayName);
            Assert.Equal("sip.localhost", access.Sip_proxy_address);
            Assert.Equal("2001", access.Sip_user_id);
            Assert.Equal("anna", access.Sip_login);
            Assert.Equal("sip-secret", access.Sip_password);
            Assert.Equal(server.Url, access.Sip_Domain);
        }

        [Fact]
        public void GetAccess_EmptyLogin_RaisesNothing()
        {
            // A request, if one were sent, would fail at once and raise OnDelegateAccess(false).
            UserAccess access = NewAccess("localhost:" + ProvisioningServer.FreePort(), "");

            access.GetAccess();

            Assert.False(raised.Wait(2000));
        }

        [Fact]
        public void GetAccess_UnreachableServer_RaisesFailureWithReason()
        {
            UserAccess access = NewAccess("localhost:" + ProvisioningServer.FreePort(), ProvisioningServer.Login);

            access.GetAccess();

            Assert.True(raised.Wait(15000));
            Assert.False(succes);
            Assert.False(String.IsNullOrEmpty(result));
        }

        [Fact]
        public void GetAccess_ReplyWithoutRoot_RaisesNothing()
        {
            // A listener of the test's own answers one request with a page that has no Root element.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            X509Certificate2 certificate = server.Certificate();
            Task served = Task.Run(() =>
            {
                using (TcpClient client = listener.AcceptTcpClient())
                using (var ssl = new SslStream(client.GetStream()))
                {
                    ssl.AuthenticateAsServer(certificate);
                    var reader = new StreamReader(ssl, Encoding.ASCII);
                    while (!String.IsNullOrEmpty(reader.ReadLine())) { }
                    byte[] body = Encoding.UTF8.GetBytes("<html><body>Service unavailable</body></html>");
                    byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: text/html\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    ssl.Write(head);
                    ssl.Write(body);
                    ssl.Flush();
                }
            });
            try
            {
                UserAccess access = NewAccess("localhost:" + ((IPEndPoint)listener.LocalEndpoint).Port, ProvisioningServer.Login);

                access.GetAccess();

                Assert.True(served.Wait(15000));
                Assert.False(raised.Wait(2000));
            }
            finally
            {
                listener.Stop();
            }
        }
    }
}
