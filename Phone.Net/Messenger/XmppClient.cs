using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Security;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using Phone.Net;

namespace Messenger
{
    /// <summary>
    /// XMPP (Jabber) client of the messenger: one connection to Server:Port, chat messages,
    /// subscription requests and the history of every contact in path + jid + ".txt".
    /// Events are raised from the client's own reading thread; the Disconnected of UnLogin from
    /// the caller's.
    /// </summary>
    public class XmppClient
    {
        public delegate void MessageReceiveHandler(string jid, string nick, string message);
        public delegate void UserSubscribeRequestHandler(string jid);
        public delegate void StateChange(XmppConnectionState state);
        public delegate void ErrorMessage(ErrorType type, string mes);

        public enum ErrorType
        {
            /// <summary>
            /// The server cannot be reached, or the connection was lost
            /// </summary>
            Connection,
            /// <summary>
            /// The server refused the user name or password
            /// </summary>
            Authentication
        }

        const string NsStreams = "http://etherx.jabber.org/streams";
        const string NsTls = "urn:ietf:params:xml:ns:xmpp-tls";
        const string NsSasl = "urn:ietf:params:xml:ns:xmpp-sasl";
        const string NsRoster = "jabber:iq:roster";

        #region Variables
        readonly string historyPath;
        readonly object sync = new object();
        readonly object historySync = new object();

        /// <summary>
        /// The current connection and the stream written to; null while logged out. A reading
        /// thread whose connection is no longer the current one ends without raising events.
        /// </summary>
        TcpClient tcp;
        Stream stream;

        /// <summary>
        /// Roster names by bare JID
        /// </summary>
        readonly Dictionary<string, string> roster = new Dictionary<string, string>();
        #endregion

        #region Properties
        public event MessageReceiveHandler OnMessageReceive;
        public event UserSubscribeRequestHandler OnUserSubscribeRequest;
        public event StateChange OnStateChange;
        public event ErrorMessage OnErrorMessage;

        /// <summary>
        /// Contacts whose Name is the nick of a JID missing from the roster, and whose
        /// EnableMessaging follows the contact's presence
        /// </summary>
        public UserManager UserManager { get; set; }

        public bool Enabled { get; set; }

        public string UserName { get; set; }

        public string UserPassword { get; set; }

        /// <summary>
        /// Domain of the account, also the host connected to
        /// </summary>
        public string Server { get; set; }

        public int Port { get; set; }

        /// <summary>
        /// Folder of the history files
        /// </summary>
        public string path { get { return historyPath; } }

        public XmppConnectionState State { get; private set; }
        #endregion

        public XmppClient(string path)
        {
            historyPath = path;
            Port = 5222;
            State = XmppConnectionState.Disconnected;
        }

        /// <summary>
        /// Splits "name@server/resource" into name and server; a JID without '@' gives only the
        /// name, an empty one neither
        /// </summary>
        public static void ParseJid(string jid, out string name, out string server)
        {
            name = null;
            server = null;
            if (!string.IsNullOrEmpty(jid))
            {
                string bare = BareJid(jid);
                int at = bare.IndexOf('@');
                if (at < 0)
                {
                    name = bare;
                }
                else
                {
                    name = bare.Substring(0, at);
                    server = bare.Substring(at + 1);
                }
            }
        }

        /// <summary>
        /// Starts logging in on a thread of its own, closing any connection first. The result is
        /// told by OnStateChange (Authenticated) or OnErrorMessage and Disconnected.
        /// </summary>
        public void Login()
        {
            UnLogin();
            TcpClient client = new TcpClient();
            lock (sync)
            {
                tcp = client;
            }
            Thread thread = new Thread(Run);
            thread.IsBackground = true;
            thread.Name = "XmppClient";
            thread.Start(client);
        }

        /// <summary>
        /// Closes the stream and the connection, if there is one
        /// </summary>
        public void UnLogin()
        {
            TcpClient client;
            lock (sync)
            {
                client = tcp;
                if (client == null)
                {
                    return;
                }
                if (stream != null)
                {
                    try
                    {
                        Write(stream, "</stream:stream>");
                    }
                    catch (Exception e)
                    {
                        Logger.Log.Error("XmppClient.UnLogin error " + e.Message);
                    }
                }
                tcp = null;
                stream = null;
            }
            client.Close();
            SetState(XmppConnectionState.Disconnected);
        }

        public void SendMessage(string jid, string text)
        {
            Send("<message to='" + SecurityElement.Escape(jid) + "' type='chat'><body>" + SecurityElement.Escape(text) + "</body></message>");
            WriteHistory(jid, "<- " + UserName, text);
        }

        /// <summary>
        /// Adds the contact to the roster and asks for its presence subscription
        /// </summary>
        public void AddContact(string jid, string nick)
        {
            Send("<iq type='set' id='add'><query xmlns='" + NsRoster + "'><item jid='" + SecurityElement.Escape(jid) + "' name='" + SecurityElement.Escape(nick) + "'/></query></iq>");
            Send("<presence to='" + SecurityElement.Escape(jid) + "' type='subscribe'/>");
        }

        public void ApproveSubscribeRequest(string jid)
        {
            Send("<presence to='" + SecurityElement.Escape(jid) + "' type='subscribed'/>");
        }

        public void RefuseSubscribeRequest(string jid)
        {
            Send("<presence to='" + SecurityElement.Escape(jid) + "' type='unsubscribed'/>");
        }

        /// <summary>
        /// Reading thread: stream, STARTTLS where offered, SASL PLAIN, resource binding, session,
        /// roster and initial presence, then the incoming stanzas until the stream ends
        /// </summary>
        private void Run(object o)
        {
            TcpClient client = (TcpClient)o;
            ErrorType errorType = ErrorType.Connection;
            try
            {
                Step(client, XmppConnectionState.Connecting);
                client.Connect(Server, Port);
                Stream s = client.GetStream();
                SetStream(client, s);
                Step(client, XmppConnectionState.Connected);

                XmlReader reader = OpenStream(s);
                XmlElement features = Next(reader);
                if (features["starttls", NsTls] != null)
                {
                    Send("<starttls xmlns='" + NsTls + "'/>");
                    if (Next(reader).LocalName != "proceed")
                    {
                        throw new IOException("STARTTLS failed");
                    }
                    Step(client, XmppConnectionState.Securing);
                    SslStream ssl = new SslStream(s);
                    ssl.AuthenticateAsClient(Server);
                    s = ssl;
                    SetStream(client, s);
                    reader = OpenStream(s);
                    features = Next(reader);
                }

                Step(client, XmppConnectionState.Authenticating);
                string plain = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + UserName + "\0" + UserPassword));
                Send("<auth xmlns='" + NsSasl + "' mechanism='PLAIN'>" + plain + "</auth>");
                XmlElement answer = Next(reader);
                if (answer.LocalName != "success")
                {
                    errorType = ErrorType.Authentication;
                    throw new IOException("Authentication failed: " + (answer.FirstChild != null ? answer.FirstChild.LocalName : answer.LocalName));
                }

                reader = OpenStream(s);
                features = Next(reader);
                Send("<iq type='set' id='bind'><bind xmlns='urn:ietf:params:xml:ns:xmpp-bind'><resource>Telephone</resource></bind></iq>");
                if (Next(reader).GetAttribute("type") != "result")
                {
                    throw new IOException("Resource binding failed");
                }
                if (features["session", "urn:ietf:params:xml:ns:xmpp-session"] != null)
                {
                    Send("<iq type='set' id='session'><session xmlns='urn:ietf:params:xml:ns:xmpp-session'/></iq>");
                    Next(reader);
                }
                Send("<iq type='get' id='roster'><query xmlns='" + NsRoster + "'/></iq>");
                Send("<presence/>");
                Step(client, XmppConnectionState.Authenticated);

                while (true)
                {
                    Receive(Next(reader));
                }
            }
            catch (Exception e)
            {
                bool current;
                lock (sync)
                {
                    current = tcp == client;
                    if (current)
                    {
                        tcp = null;
                        stream = null;
                    }
                }
                client.Close();
                if (current)
                {
                    Logger.Log.Error("XmppClient error " + e.Message);
                    if (OnErrorMessage != null)
                    {
                        OnErrorMessage(errorType, e.Message);
                    }
                    SetState(XmppConnectionState.Disconnected);
                }
            }
        }

        /// <summary>
        /// Handles one stanza of the established session
        /// </summary>
        private void Receive(XmlElement stanza)
        {
            string jid = BareJid(stanza.GetAttribute("from"));
            string type = stanza.GetAttribute("type");

            if (stanza.LocalName == "message")
            {
                XmlElement body = stanza["body"];
                if (body != null && type != "error")
                {
                    string nick = Nick(jid);
                    WriteHistory(jid, "-> " + nick, body.InnerText);
                    if (OnMessageReceive != null)
                    {
                        OnMessageReceive(jid, nick, body.InnerText);
                    }
                }
            }
            else if (stanza.LocalName == "presence")
            {
                if (type == "subscribe")
                {
                    if (OnUserSubscribeRequest != null)
                    {
                        OnUserSubscribeRequest(jid);
                    }
                }
                else if (type == "" || type == "unavailable")
                {
                    SetOnline(jid, type == "");
                }
            }
            else if (stanza.LocalName == "iq")
            {
                XmlElement query = stanza["query", NsRoster];
                if (query != null)
                {
                    // The roster answer and roster pushes carry the items; a push is confirmed.
                    lock (roster)
                    {
                        foreach (XmlElement item in query.GetElementsByTagName("item", NsRoster))
                        {
                            if (item.GetAttribute("subscription") == "remove")
                            {
                                roster.Remove(item.GetAttribute("jid"));
                            }
                            else
                            {
                                roster[item.GetAttribute("jid")] = item.GetAttribute("name");
                            }
                        }
                    }
                    if (type == "set")
                    {
                        Send("<iq type='result' id='" + SecurityElement.Escape(stanza.GetAttribute("id")) + "'/>");
                    }
                }
                else if (type == "get" || type == "set")
                {
                    Send("<iq type='error' id='" + SecurityElement.Escape(stanza.GetAttribute("id")) + "' to='" + SecurityElement.Escape(stanza.GetAttribute("from")) +
                        "'><error type='cancel'><service-unavailable xmlns='urn:ietf:params:xml:ns:xmpp-stanzas'/></error></iq>");
                }
            }
        }

        /// <summary>
        /// Nick of a JID: the roster name, else the name of the contact with that Jid, else the
        /// JID's name part
        /// </summary>
        private string Nick(string jid)
        {
            string nick;
            lock (roster)
            {
                if (roster.TryGetValue(jid, out nick) && !string.IsNullOrEmpty(nick))
                {
                    return nick;
                }
            }
            if (UserManager != null)
            {
                for (int i = 0; i < UserManager.Notebook.Count; i++)
                {
                    if (UserManager.Notebook[i].Jid == jid && !string.IsNullOrEmpty(UserManager.Notebook[i].Name))
                    {
                        return UserManager.Notebook[i].Name;
                    }
                }
            }
            string server;
            ParseJid(jid, out nick, out server);
            return nick;
        }

        private void SetOnline(string jid, bool online)
        {
            if (UserManager != null)
            {
                for (int i = 0; i < UserManager.Notebook.Count; i++)
                {
                    if (UserManager.Notebook[i].Jid == jid)
                    {
                        UserManager.Notebook[i].EnableMessaging = online;
                    }
                }
            }
        }

        /// <summary>
        /// Appends one line to the contact's history; line breaks of the text become spaces
        /// </summary>
        private void WriteHistory(string jid, string who, string text)
        {
            try
            {
                string line = DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss") + " " + who + ": " + text.Replace("\r\n", " ").Replace('\n', ' ').Replace('\r', ' ');
                lock (historySync)
                {
                    File.AppendAllText(historyPath + jid + ".txt", line + Environment.NewLine, Encoding.UTF8);
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error("XmppClient.WriteHistory error " + e.Message);
            }
        }

        private void SetState(XmppConnectionState state)
        {
            State = state;
            if (OnStateChange != null)
            {
                OnStateChange(state);
            }
        }

        /// <summary>
        /// Raises the next state of the login, unless the connection was closed or replaced
        /// meanwhile: then it throws and the reading thread ends silently
        /// </summary>
        private void Step(TcpClient client, XmppConnectionState state)
        {
            SetStream(client, null);
            SetState(state);
        }

        /// <summary>
        /// Makes s (if not null) the stream written to; throws if the connection was closed or
        /// replaced meanwhile
        /// </summary>
        private void SetStream(TcpClient client, Stream s)
        {
            lock (sync)
            {
                if (tcp != client)
                {
                    throw new IOException("closed");
                }
                if (s != null)
                {
                    stream = s;
                }
            }
        }

        /// <summary>
        /// Sends a stanza on the current stream; without one the stanza is dropped and logged
        /// </summary>
        private void Send(string xml)
        {
            try
            {
                lock (sync)
                {
                    if (stream == null)
                    {
                        throw new IOException("not connected");
                    }
                    Write(stream, xml);
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error("XmppClient.Send error " + e.Message);
            }
        }

        private static void Write(Stream s, string xml)
        {
            byte[] data = Encoding.UTF8.GetBytes(xml);
            s.Write(data, 0, data.Length);
            s.Flush();
        }

        /// <summary>
        /// Opens a new stream to the server and returns the reader of the server's stream,
        /// positioned on its stream:stream element
        /// </summary>
        private XmlReader OpenStream(Stream s)
        {
            Send("<?xml version='1.0'?><stream:stream to='" + SecurityElement.Escape(Server) + "' xmlns='jabber:client' xmlns:stream='" + NsStreams + "' version='1.0'>");
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.CloseInput = false;
            XmlReader reader = XmlReader.Create(s, settings);
            reader.MoveToContent();
            return reader;
        }

        /// <summary>
        /// Reads the next top-level element of the server's stream. Only that element is read,
        /// nothing after it, so the stream can be handed to TLS right after &lt;proceed/&gt;.
        /// The end of the stream and a stream error throw.
        /// </summary>
        private static XmlElement Next(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    XmlDocument doc = new XmlDocument();
                    using (XmlReader subtree = reader.ReadSubtree())
                    {
                        doc.Load(subtree);
                    }
                    XmlElement element = doc.DocumentElement;
                    if (element.LocalName == "error" && element.NamespaceURI == NsStreams)
                    {
                        throw new IOException("Stream error: " + (element.FirstChild != null ? element.FirstChild.LocalName : ""));
                    }
                    return element;
                }
                if (reader.NodeType == XmlNodeType.EndElement)
                {
                    break;
                }
            }
            throw new IOException("The server closed the stream");
        }

        private static string BareJid(string jid)
        {
            return jid.Split('/')[0];
        }
    }
}
