/*
 * Sends call events as UDP datagrams to one configured server. DoConnect first checks that Server
 * and OperatorName are set. It then creates an AgentConference and has it send the connect event.
 * The conference routes each later event back through Send, which encodes the message and sends it
 * on one socket that all conferences of this agent share.
 */
namespace Phone.Net
{
    using System;
    using System.Net;
    using System.Net.Sockets;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Xml.XPath;

    public class Agent
    {
        private IPEndPoint server;
        private string operatorName;
        
        private Socket socket;
        /// <summary>
        /// Send drops every message while this is false, so Enabled must be set to true before any
        /// event is delivered.
        /// </summary>
        private bool enabled;

        public bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public IPEndPoint Server
        {
            get { return server; }
            set { server = value; }
        }

        public string OperatorName
        {
            get { return operatorName; }
            set { operatorName = value; }
        }

        public Agent()
        {
            server = null;
            operatorName = null;
        }

        public AgentConference DoConnect(string number)
        {
            if (server == null || operatorName == null)
            {
                throw new Exception("server address or operator number not specified");
            }

            AgentConference conf = new AgentConference(this, operatorName);
            conf.DoConnect(number);
            return conf;
        }

        /// <summary>
        /// The socket is made on first use and kept for all later sends. Any exception from
        /// creating it, encoding or sending is logged here and not rethrown, so callers never see a
        /// delivery failure.
        /// </summary>
        internal void Send(AgentMessage msg)
        {
            if (enabled == true && msg != null)
            {
                try
                {
                    if (socket == null)
                    {
                        socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                    }
                    socket.SendTo(msg.Encode(), server);
                }
                catch (Exception e)
                {
                    Logger.ShowError(this + ". Ошибка в методе отправки отчетов по UDP: " + e.Message);
                }
            }
        }
    }
}
