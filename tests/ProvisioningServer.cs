using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// Runs the provisioning stand-in (stubs/provisioning/provisioning.py) on a free loopback port
    /// with an accounts file and a test CA in a temp folder of its own; the stand-in makes the CA
    /// and the localhost certificate with openssl and trusts the CA for Mono with cert-sync.
    /// </summary>
    public sealed class ProvisioningServer : IDisposable
    {
        public const string Login = "anna";
        public const string Password = "p&ss w=rd";

        public readonly string Folder = Path.Combine(Path.GetTempPath(), "provisioning-" + Guid.NewGuid().ToString("N"));
        /// <summary>host:port, as Provider.Url / UserAccess.Web_url hold it.</summary>
        public readonly string Url;

        readonly Process process;

        public ProvisioningServer()
        {
            Directory.CreateDirectory(Folder);
            string accounts = Path.Combine(Folder, "accounts.txt");
            File.WriteAllText(accounts,
                "login;password;user_name;proxy_address;proxy_port;user_id;reg_login;reg_password\n" +
                Login + ";" + Password + ";Anna Test;sip.localhost;5060;2001;anna$2001;sip-secret\n");

            int port = FreePort();
            Url = "localhost:" + port;
            string script = Path.Combine(SourceFolder(), "..", "stubs", "provisioning", "provisioning.py");
            process = new Process();
            process.StartInfo = new ProcessStartInfo("python3", "\"" + script + "\" " + port + " \"" + accounts + "\" \"" + Path.Combine(Folder, "cert") + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            var listening = new ManualResetEventSlim();
            string errors = "";
            process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.StartsWith("listening")) listening.Set(); };
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) errors += e.Data + "\n"; };
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            if (!listening.Wait(60000))
            {
                Dispose();
                throw new InvalidOperationException("provisioning stand-in did not start: " + errors);
            }
        }

        /// <summary>The stand-in's localhost certificate with its key, for a listener of a test's own.</summary>
        public X509Certificate2 Certificate()
        {
            string cert = Path.Combine(Folder, "cert");
            // 3DES/SHA1 protection: Mono cannot read the AES one openssl 3 uses by default.
            ProsodyFixture.Run("openssl", "pkcs12 -export -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -passout pass:test -in server.crt -inkey server.key -out server.pfx", cert);
            return new X509Certificate2(Path.Combine(cert, "server.pfx"), "test");
        }

        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string SourceFolder([CallerFilePath] string path = "")
        {
            return Path.GetDirectoryName(path);
        }

        public void Dispose()
        {
            if (!process.HasExited)
            {
                process.Kill();
                process.WaitForExit(5000);
            }
            process.Dispose();
            Directory.Delete(Folder, true);
        }
    }
}
