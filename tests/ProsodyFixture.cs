/*
 * Runs a private prosody XMPP server for one test class and removes it afterwards. The constructor
 * makes a throwaway CA and a localhost certificate signed by it, has cert-sync add that CA to the
 * current user's Mono store, writes a config that listens only on loopback at a freshly picked
 * port, and registers two accounts through prosodyctl. It then starts the server as the prosody
 * user and polls the port until a connection succeeds. Dispose kills that process and deletes the
 * folder; Run is the shared helper for one-shot commands, which ProvisioningServer also uses.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// A prosody XMPP server of its own for the tests: config in a temp folder, accounts alice and
    /// bob on "localhost", a free loopback port, STARTTLS with a localhost certificate signed by a
    /// test CA that cert-sync makes Mono trust; stopped by its pid at the end.
    /// </summary>
    public sealed class ProsodyFixture : IDisposable
    {
        public const string Password = "secret";
        /// <summary>
        /// The GUID gives each instance its own folder, so config, keys and account data are never
        /// shared between fixtures.
        /// </summary>
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "prosody-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;
        readonly Process prosody;

        public ProsodyFixture()
        {
            string data = Path.Combine(Folder, "data");
            Directory.CreateDirectory(data);
            // Read by the signing step below: it puts localhost into subjectAltName, which TLS
            // host-name checks match, not only the CN.
            File.WriteAllText(Path.Combine(data, "ext.cnf"), "subjectAltName=DNS:localhost\n");
            // The GUID gives each run's CA a distinct subject name.
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 30 -subj \"/CN=Telephone XMPP test CA " + Guid.NewGuid().ToString("N") + "\" -keyout ca.key -out ca.crt", data);
            Run("openssl", "req -newkey rsa:2048 -nodes -subj /CN=localhost -keyout localhost.key -out localhost.csr", data);
            Run("openssl", "x509 -req -in localhost.csr -CA ca.crt -CAkey ca.key -CAcreateserial -days 30 -extfile ext.cnf -out localhost.crt", data);
            // Adds the CA to the current user's Mono trust store, so the client under test accepts
            // the server's certificate during STARTTLS.
            Run("cert-sync", "--user ca.crt", data);
            // The server runs as the prosody user and must read the key and write its pid, log and
            // account data in this folder.
            Run("chown", "-R prosody:prosody \"" + data + "\"", data);

            // Bound briefly to port 0 by FreePort; the port is free at that moment and is written
            // into the config below.
            Port = ProvisioningServer.FreePort();

            string config = Path.Combine(Folder, "prosody.cfg.lua");
            File.WriteAllText(config,
                "pidfile = \"" + data + "/prosody.pid\"\n" +
                "data_path = \"" + data + "\"\n" +
                "log = \"" + data + "/prosody.log\"\n" +
                "daemonize = false\n" +
                "interfaces = { \"127.0.0.1\" }\n" +
                "c2s_ports = { " + Port + " }\n" +
                "s2s_ports = { }\n" +
                "authentication = \"internal_plain\"\n" +
                "ssl = { certificate = \"" + data + "/localhost.crt\"; key = \"" + data + "/localhost.key\"; }\n" +
                "modules_enabled = { \"roster\"; \"saslauth\"; \"tls\"; \"disco\"; \"presence\"; \"message\"; \"posix\"; }\n" +
                "VirtualHost \"localhost\"\n");
            Run("prosodyctl", "--config \"" + config + "\" register alice localhost " + Password, data);
            Run("prosodyctl", "--config \"" + config + "\" register bob localhost " + Password, data);

            // prosody does not drop root itself (prosodyctl does): it is started as the prosody user.
            prosody = Process.Start(new ProcessStartInfo("setpriv", "--reuid=prosody --regid=prosody --init-groups prosody --config \"" + config + "\"") { UseShellExecute = false });
            // Up to 100 attempts 100 ms apart, so about 10 seconds for prosody to start listening.
            for (int i = 0; i < 100; i++)
            {
                try
                {
                    using (TcpClient client = new TcpClient("127.0.0.1", Port))
                    {
                        // A connection that succeeds means the server is ready; the constructor
                        // returns with the process still running.
                        return;
                    }
                }
                catch (SocketException)
                {
                    Thread.Sleep(100);
                }
            }
            // When a constructor throws, no caller gets an object to dispose, so the process and
            // folder are cleaned up here.
            Dispose();
            throw new InvalidOperationException("prosody does not listen on port " + Port);
        }

        internal static void Run(string file, string args, string folder)
        {
            using (Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, WorkingDirectory = folder, RedirectStandardOutput = true, RedirectStandardError = true }))
            {
                // Both streams are redirected so tool output stays out of the test log, and they
                // are read to the end before waiting for exit.
                p.StandardError.ReadToEnd();
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
            }
        }

        public void Dispose()
        {
            try
            {
                // Kill throws InvalidOperationException when the process has already exited;
                // catching it lets the folder still be deleted.
                prosody.Kill();
                prosody.WaitForExit(5000);
            }
            catch (InvalidOperationException)
            {
            }
            // Recursive, so certificates, account data and logs all go.
            Directory.Delete(Folder, true);
        }
    }
}
