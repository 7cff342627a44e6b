/*
 * Drives Messenger.XmppClient against the prosody server from ProsodyFixture, which all tests in
 * this class share. NewClient gives each client its own history folder inside the fixture's folder
 * and points it at the fixture's port. LoginAndWait blocks until the client reports Authenticated
 * or Disconnected and then requires Authenticated. Tests hook events before logging in, wait on
 * reset events with time limits, and call UnLogin in finally blocks so no session stays open into
 * the next test. They cover the states seen during a login, a rejected password, a session dropped
 * by a second login, message delivery with history files, and subscription approval.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Messenger;
using Phone.Net;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Messenger.XmppClient against a real XMPP server (prosody, see ProsodyFixture)
    /// </summary>
    public class XmppTests : IClassFixture<ProsodyFixture>
    {
        readonly ProsodyFixture server;

        public XmppTests(ProsodyFixture server)
        {
            this.server = server;
        }

        /// <summary>
        /// A client as PhoneWindow.InitMessenger/SetMessengerParams makes it, with a history folder
        /// of its own
        /// </summary>
        XmppClient NewClient(string jid, string password)
        {
            // The trailing separator matters: tests build history file names by appending them to
            // client.path.
            string history = Path.Combine(server.Folder, Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(history);
            XmppClient client = new XmppClient(history);
            string name, host;
            XmppClient.ParseJid(jid, out name, out host);
            client.UserName = name;
            client.UserPassword = password;
            // The host from the address is localhost, the VirtualHost in the fixture's config and
            // the name in its certificate; the port is the fixture's, not the standard one.
            client.Server = host;
            client.Port = server.Port;
            client.Enabled = true;
            return client;
        }

        static void LoginAndWait(XmppClient client)
        {
            ManualResetEvent done = new ManualResetEvent(false);
            // Either end state releases the wait, so a failed login returns at once and the assert
            // below reports which state was reached.
            client.OnStateChange += state => { if (state == XmppConnectionState.Authenticated || state == XmppConnectionState.Disconnected) done.Set(); };
            client.Login();
            Assert.True(done.WaitOne(10000), "no answer from the server");
            Assert.Equal(XmppConnectionState.Authenticated, client.State);
        }

        [Fact]
        public void LoginReachesAuthenticatedAndUnLoginDisconnects()
        {
            XmppClient client = NewClient("alice@localhost/Home", ProsodyFixture.Password);
            List<XmppConnectionState> states = new List<XmppConnectionState>();
            // Added before LoginAndWait's own handler and records every state; locked because
            // events may arrive on another thread.
            client.OnStateChange += state => { lock (states) states.Add(state); };
            try
            {
                LoginAndWait(client);
                lock (states)
                {
                    // Login must report Connecting first, pass through Securing for STARTTLS, and
                    // end at Authenticated.
                    Assert.Equal(XmppConnectionState.Connecting, states[0]);
                    Assert.Contains(XmppConnectionState.Securing, states);
                    Assert.Equal(XmppConnectionState.Authenticated, states[states.Count - 1]);
                }
            }
            finally
            {
                client.UnLogin();
            }
            // Checked right after UnLogin returns, so UnLogin is expected to reach Disconnected
            // before returning.
            Assert.Equal(XmppConnectionState.Disconnected, client.State);
        }

        [Fact]
        public void WrongPasswordEndsDisconnectedWithError()
        {
            XmppClient client = NewClient("alice@localhost", "wrong");
            ManualResetEvent disconnected = new ManualResetEvent(false);
            XmppClient.ErrorType? error = null;
            // Each error overwrites the last, so the last reported type is the one checked.
            client.OnErrorMessage += (type, mes) => error = type;
            client.OnStateChange += state => { if (state == XmppConnectionState.Disconnected) disconnected.Set(); };
            client.Login();
            Assert.True(disconnected.WaitOne(10000), "not disconnected");
            // A bad password must be reported as an authentication error, not a connection one.
            Assert.Equal(XmppClient.ErrorType.Authentication, error);
            Assert.Equal(XmppConnectionState.Disconnected, client.State);
        }

        /// <summary>
        /// A second login of the same account and resource makes the server drop the first one
        /// </summary>
        [Fact]
        public void LostConnectionEndsDisconnectedWithError()
        {
            XmppClient first = NewClient("bob@localhost", ProsodyFixture.Password);
            // Same account and the same address, so the server sees a second session for the same
            // resource.
            XmppClient second = NewClient("bob@localhost", ProsodyFixture.Password);
            try
            {
                LoginAndWait(first);
                ManualResetEvent disconnected = new ManualResetEvent(false);
                XmppClient.ErrorType? error = null;
                // Attached after the first login, so only events caused by the drop are captured.
                first.OnErrorMessage += (type, mes) => error = type;
                first.OnStateChange += state => { if (state == XmppConnectionState.Disconnected) disconnected.Set(); };
                LoginAndWait(second);
                Assert.True(disconnected.WaitOne(5000), "not disconnected");
                // A session dropped by the server is expected as a connection error.
                Assert.Equal(XmppClient.ErrorType.Connection, error);
            }
            finally
            {
                first.UnLogin();
                // UnLogin is also called on the client that has already been dropped.
                second.UnLogin();
            }
        }

        [Fact]
        public void MessageReachesTheOtherClientAndBothHistories()
        {
            XmppClient alice = NewClient("alice@localhost", ProsodyFixture.Password);
            XmppClient bob = NewClient("bob@localhost", ProsodyFixture.Password);
            ManualResetEvent received = new ManualResetEvent(false);
            string from = null, text = null;
            // The handler gets the sender's address, a nick and the text.
            bob.OnMessageReceive += (jid, nick, message) => { from = jid; text = message; received.Set(); };
            try
            {
                LoginAndWait(alice);
                LoginAndWait(bob);
                // The angle brackets and ampersand check that the text is escaped for XML when
                // sent and restored on receipt.
                alice.SendMessage("bob@localhost", "Hello <bob> & all");
                Assert.True(received.WaitOne(5000), "message not received");
                Assert.Equal("alice@localhost", from);
                Assert.Equal("Hello <bob> & all", text);
                // Each side keeps history in its own folder, in a file named after the peer's
                // address plus .txt.
                Assert.Contains("Hello <bob> & all", File.ReadAllText(alice.path + "bob@localhost.txt"));
                Assert.Contains("Hello <bob> & all", File.ReadAllText(bob.path + "alice@localhost.txt"));
            }
            finally
            {
                alice.UnLogin();
                bob.UnLogin();
            }
        }

        [Fact]
        public void ApprovedSubscriptionShowsTheContactOnline()
        {
            XmppClient alice = NewClient("alice@localhost", ProsodyFixture.Password);
            XmppClient bob = NewClient("bob@localhost", ProsodyFixture.Password);
            User contact = new User();
            contact.Name = "Bob";
            contact.Jid = "bob@localhost";
            // The contact object in the sender's notebook is the one whose EnableMessaging the
            // presence updates are expected to set.
            alice.UserManager = new UserManager();
            alice.UserManager.Notebook.Add(contact);
            ManualResetEvent requested = new ManualResetEvent(false);
            string asker = null;
            bob.OnUserSubscribeRequest += jid => { asker = jid; requested.Set(); };
            try
            {
                LoginAndWait(alice);
                LoginAndWait(bob);
                // No presence has been seen before the subscription.
                Assert.False(contact.EnableMessaging);
                // The subscription request reaches the other client as OnUserSubscribeRequest with
                // the requester's address.
                alice.AddContact("bob@localhost", "Bob");
                Assert.True(requested.WaitOne(5000), "no subscription request");
                Assert.Equal("alice@localhost", asker);
                bob.ApproveSubscribeRequest(asker);
                // Polls up to 50 times 100 ms apart, about 5 seconds, for the contact's presence
                // to arrive after approval.
                for (int i = 0; i < 50 && !contact.EnableMessaging; i++)
                {
                    Thread.Sleep(100);
                }
                Assert.True(contact.EnableMessaging, "the asker sees no presence of the contact");
            }
            finally
            {
                alice.UnLogin();
                bob.UnLogin();
            }
        }
    }
}
