using System;
using System.ComponentModel;
using System.Threading;

namespace Phone.Net
{
    /// <summary>
    /// One call of the engine (a session handle of phone.dll). Its state is changed by Core from the
    /// engine's callbacks, so PropertyChanged comes on the engine's thread.
    /// </summary>
    public class Session : INotifyPropertyChanged
    {
        #region Variables
        Core core;

        Library.SP_SessionStatus status;
        bool isHold;
        int valueSendDTMF;
        bool finishSendTDMF;

        /// <summary>
        /// SendDTMF calls whose tones are not all sent yet
        /// </summary>
        int pendingDTMF;

        /// <summary>
        /// Tones of two SendDTMF calls are not mixed
        /// </summary>
        static readonly object dtmfLock = new object();

        /// <summary>
        /// Length of one tone and the pause after it, ms
        /// </summary>
        const int dtmfDuration = 100;
        const int dtmfPause = 150;
        #endregion

        #region Properties
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// handle сессии звонка
        /// </summary>
        public IntPtr Id { get; private set; }

        /// <summary>
        /// Number (user part of the uri) of the other party
        /// </summary>
        public string Number { get; internal set; }

        public string DisplayName { get; internal set; }

        /// <summary>
        /// Incoming call (else outgoing)
        /// </summary>
        internal bool IsIncoming { get; set; }

        public bool WithVideo { get; internal set; }

        /// <summary>
        /// Address of a direct (P2P) call, else null
        /// </summary>
        internal string P2PUri { get; set; }

        /// <summary>
        /// The conversation is going on (answered and not yet ended)
        /// </summary>
        public bool IsActive { get; internal set; }

        /// <summary>
        /// SIP code of the last state, e.g. 486 when the other party is busy
        /// </summary>
        public int ResultCode { get; internal set; }

        /// <summary>
        /// Start of the call, then of the conversation once answered
        /// </summary>
        public DateTime TimeStartUTC { get; internal set; }

        public Channel AudioChannel { get; internal set; }

        internal Channel VideoChannel { get; set; }

        public Library.SP_SessionStatus Status
        {
            get { return status; }
            internal set { status = value; OnPropertyChanged("Status"); }
        }

        public bool IsHold
        {
            get { return isHold; }
            internal set { isHold = value; OnPropertyChanged("IsHold"); }
        }

        /// <summary>
        /// Number of tones of the last SendDTMF already sent (progress of the transfer window)
        /// </summary>
        public int ValueSendDTMF
        {
            get { return valueSendDTMF; }
            set { valueSendDTMF = value; OnPropertyChanged("ValueSendDTMF"); }
        }

        /// <summary>
        /// All tones of the last SendDTMF are sent
        /// </summary>
        public bool FinishSendTDMF
        {
            get { return finishSendTDMF; }
            set { finishSendTDMF = value; OnPropertyChanged("FinishSendTDMF"); }
        }
        #endregion

        internal Session(Core core, IntPtr id, string number, string displayName, bool incoming)
        {
            this.core = core;
            Id = id;
            Number = number;
            DisplayName = displayName;
            IsIncoming = incoming;
            TimeStartUTC = DateTime.UtcNow;
        }

        /// <summary>
        /// Answer the incoming call
        /// </summary>
        /// <returns>true if the engine took the answer</returns>
        public bool Answered()
        {
            return core.AnswerCall(this);
        }

        /// <summary>
        /// Send the symbols as DTMF tones one by one in the background; ValueSendDTMF counts them and
        /// FinishSendTDMF is set after the last one when no other SendDTMF is pending
        /// </summary>
        public void SendDTMF(string dtmf)
        {
            if (String.IsNullOrEmpty(dtmf))
            {
                return;
            }

            Interlocked.Increment(ref pendingDTMF);
            Thread thread = new Thread(delegate ()
            {
                lock (dtmfLock)
                {
                    for (int i = 0; i < dtmf.Length; i++)
                    {
                        Library.SP_Result result = Library.SP_SessionDtmf(Id, (int)Library.SP_DtmfType.SP_DTMF_SIP_INFO, dtmf[i].ToString(), dtmfDuration);
                        if (result != Library.SP_Result.SP_R_OK)
                        {
                            Logger.Log.Error(this + ".SendDTMF '" + dtmf[i] + "' error: " + result);
                        }
                        ValueSendDTMF = i + 1;
                        Thread.Sleep(dtmfPause);
                    }
                    if (Interlocked.Decrement(ref pendingDTMF) == 0) FinishSendTDMF = true;
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        public override string ToString()
        {
            return "Session " + Id + " " + Number;
        }

        void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
