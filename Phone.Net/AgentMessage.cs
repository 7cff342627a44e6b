/*
 * Holds one call event and turns it into the UTF-8 text datagram that Agent sends. Callers set the
 * properties after construction and then call Encode, which writes the fields as key=value pairs
 * separated by semicolons.
 */
using System;
using System.Text;


namespace Phone.Net
{
    /// <summary>
    /// Сообщение о событии звонка
    /// </summary>
    internal class AgentMessage
    {
        AgentEvent _type;
        DateTime _time;
        string _number;
        string _operator;
        string _confId;

        public AgentEvent Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public string Number
        {
            get { return _number; }
            set { _number = value; }
        }

        public string Operator
        {
            get { return _operator; }
            set { _operator = value; }
        }

        public string ConferenceId
        {
            get { return _confId; }
            set { _confId = value; }
        }

        public AgentMessage()
        {
            _type = AgentEvent.Unknown;
            // The timestamp is the local time at construction, not at sending, and no property
            // exposes or changes it.
            _time = DateTime.Now;
            _number = null;
            _operator = null;
            _confId = null;
        }

        /// <summary>
        /// A Hold message with operator "7", conference id "c" and no number encodes as
        /// "type=hold;time=", then the time in yyyy-MM-dd HH:mm:ss form, then
        /// ";operator=7;conf_id=c", all as UTF-8 bytes. Null fields are left out entirely.
        /// </summary>
        public byte[] Encode()
        {
            string s = "type=";

            switch (_type)
            {
                case AgentEvent.Call:
                    s += "call;";
                    break;
                case AgentEvent.Conference:
                    s += "conference;";
                    break;
                case AgentEvent.Connect:
                    s += "connect;";
                    break;
                case AgentEvent.Disconnect:
                    s += "disconnect;";
                    break;
                case AgentEvent.NoAnswer:
                    s += "no answer;";
                    break;
                case AgentEvent.Hold: 
                    s += "hold;";
                    break;
                case AgentEvent.Transfer:
                    s += "transfer;";
                    break;
                // Unknown, the type set by the constructor, lands here, so Type must be set before
                // encoding; the exception reaches Agent.Send, which logs it.
                default: 
                    throw new Exception("invalid message type");
            }

            s += "time=" + _time.ToString("yyyy-MM-dd HH:mm:ss");

            if (_number != null)
                s += ";number=" + _number;

            if (_operator != null)
                s += ";operator=" + _operator;

            if (_confId != null)
                s += ";conf_id=" + _confId;
			
			return Encoding.UTF8.GetBytes(s);
        }
    }
}
