/*
 * Groups the events of one call under one conference id. The id is a fresh GUID made in the
 * constructor. Each Do method builds an AgentMessage with that id, the operator name and its event
 * type, plus the dialed number for connect, no answer, transfer and call. It then hands the
 * message to the owning Agent's Send. DoConnect is internal, so the connect event is sent through
 * Agent.DoConnect when the conference is created.
 */
using System;

namespace Phone.Net
{
    /// <summary>
    /// Конференция клиента
    /// </summary>
    public class AgentConference
    {
         
        Agent  _agent;
        string _confId;
        string _operator;

        /// <summary>
        /// The operator name is copied here, so later changes to Agent.OperatorName do not affect
        /// messages of an existing conference.
        /// </summary>
        public AgentConference(Agent agent, string oper)
        {
            _agent = agent;
            _confId = Guid.NewGuid().ToString();
            _operator = oper;
        }

        internal void DoConnect(string number)
        {
            AgentMessage msg = new AgentMessage();
            msg.Type = AgentEvent.Connect;
            msg.Operator = _operator;
            msg.ConferenceId = _confId;
            msg.Number = number;
            _agent.Send(msg);
        }

        /// <summary>
        /// No number is set, so the encoded message has no number field; the same holds for DoHold
        /// and DoConference.
        /// </summary>
        public void DoDisconnect()
        {
            AgentMessage msg = new AgentMessage();
            msg.Type = AgentEvent.Disconnect;
            msg.Operator = _operator;
            msg.ConferenceId = _confId;
            _agent.Send(msg);
        }

        public void DoNoAnswer(string number)
        {
            AgentMessage msg = new AgentMessage();
            msg.Number = number;
            msg.Type = AgentEvent.NoAnswer;
            msg.Operator = _operator;
            msg.ConferenceId = _confId;
            _agent.Send(msg);
        }

        public void DoHold()
        {
            AgentMessage msg = new AgentMessage();
            msg.Type = AgentEvent.Hold;
            msg.Operator = _operator;
            msg.ConferenceId = _confId;
            _agent.Send(msg);
        }

        public void DoTransfer(string number)
        {
            AgentMessage msg = new AgentMessage();
            msg.Type = AgentEvent.Transfer;
            msg.Operator = _operator;
            msg.ConferenceId = _confId;
            msg.Number = number;
            _agent.Send(msg);
        }

        public void DoConference()
        {
            AgentMessage msg = new AgentMessage();
            msg.Type = AgentEvent.Conference;
            msg.Operator = _operator;
            msg.ConferenceId = _confId;
            _agent.Send(msg);
        }

        public void DoCall(string number)
        {
            AgentMessage msg = new AgentMessage();
            msg.Type = AgentEvent.Call;
            msg.Operator = _operator;
            msg.ConferenceId = _confId;
            msg.Number = number;
            _agent.Send(msg);
        }
    }
}
