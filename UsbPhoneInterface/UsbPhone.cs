using System;

namespace UsbPhoneInterface
{
    ///////////////////////////////////////////////////////////////////////////////////////////
    /// Interfaces
    ///////////////////////////////////////////////////////////////////////////////////////////
    public interface IPhone
    {
        void Dial(string number);

        // Appends a DTMF dial string to the dial buffer
        void Key(char key);

        // Perform command
        void Key(KeyType key);

        // Manages the call state
        void HookSwitch(bool hook);
        /// <summary>
        /// Passing true disables the microphone, matching the state reported back through OnMute.
        /// </summary>
        void Mute(bool state);

        // modify audio routing
        void HeadSet(bool state);
        /// <summary>
        /// Passing true selects hands-free and false headset, matching OnSpeakerPhone.
        /// </summary>
        void SpeakerPhone(bool state);

        // called by real-time timer to display the call time
        CallDetailes GetCallDetailes();

        // called by device driver
        void OnReport(byte[] report);
    }

    /// <summary>
    /// Implemented by the handset side; IPhone is the telephony side it calls back into, handed
    /// over through Init.
    /// </summary>
    public interface IUsbPhone
    {
        // initialize or reinitialize HID communications
        bool Init(IPhone phone);

        // device notification
        void OnRinging(string name, string id);			// phone UI should indicate an incoming call
        void OnOutgoingCall(string name, string id);	// placing a call
        void OnIncomingCall(string name, string id);	// answering a call
        void OnCallStarted(string name, string id);		// got off-hook
        void OnCallEnded();								// call ended
        void OnDialStringChanged(string txt);			// called for each key or command executed
        void OnPresence(Presence s);
        void OnIndicator(Indicator ind);
        void OnMute(bool state);						// state is true when the microphone is disabled
        void OnSpeakerPhone(bool state);				// state is false for headset mode, true for hands-free
        void OnTimer(PhoneState state);
        void OnState(PhoneState state);				    // notifies the phone state machine has changed

        void Close();
        void SendCmd(byte[] buffer);
    }

    ///////////////////////////////////////////////////////////////////////////////////////////
    /// UsbPhone status summary
    ///////////////////////////////////////////////////////////////////////////////////////////
    public class PhoneState
    {
        /// <summary>
        /// Defaults to Idle, the first member, until the state machine sets it.
        /// </summary>
        public State State;				// see state enum below
        public Indicator Indicator;		// indicator flashes
        public Presence Presence;		// this user's online/busy state
        
        public bool Muted = false;		// microphone disabled
        
        // UsbPhone report data
        public string DialString = String.Empty;
        public string RegisteredId = String.Empty;

        // call data
        public string RemoteName = String.Empty;
        public string RemoteId = String.Empty;
        /// <summary>
        /// Zero until a call is timed; OnTimer receives the whole PhoneState so the caller reads
        /// CallTime from it.
        /// </summary>
        public TimeSpan CallTime = new TimeSpan(0);
        public string DisconnectReason = String.Empty;
    }

    ///////////////////////////////////////////////////////////////////////////////////////////
    /// UsbPhone State Enum
    ///////////////////////////////////////////////////////////////////////////////////////////
    public enum State
    {
        /// <summary>
        /// Member order fixes the numeric values; appending keeps existing values stable, inserting
        /// shifts them.
        /// </summary>
        Idle,
        Offline,
        Online,
        Incoming,
        Dialing,
        Ringing,
        Connected,
        Registering,
        Disconnecting,
    }

    ///////////////////////////////////////////////////////////////////////////////////////////
    /// Presence: user's status on the presence server when (online) as indicated by WS-Presence
    ///////////////////////////////////////////////////////////////////////////////////////////
    public enum Presence
    {
        /// <summary>
        /// Offline is first, so a Presence left unset reads as Offline.
        /// </summary>
        Offline,
        Online,
        Inactive,
        Busy,
        DND,
        Invisible
    }

    ///////////////////////////////////////////////////////////////////////////////////////////
    /// Indicator: Left-most LED flash rate
    ///////////////////////////////////////////////////////////////////////////////////////////
    public enum Indicator
    {
        OFF,
        MWI,	// message waiting indicator
        RNG,	// ringing or busying
        /// <summary>
        /// ACT is 4 rather than 3, so the values are not contiguous; code that casts an int or
        /// report byte to Indicator must not assume 0..3.
        /// </summary>
        ACT = 4,	// on phone
    }

    ///////////////////////////////////////////////////////////////////////////////////////////
    /// KeyType: Special keys
    ///////////////////////////////////////////////////////////////////////////////////////////
    public enum KeyType
    {
        /// <summary>
        /// Values run 0 to 10 in declaration order; reordering changes what each number means to
        /// the receiver.
        /// </summary>
        KEY_UP,
        KEY_DOWN,
        KEY_LEFT,
        KEY_RIGHT,
        KEY_ENTER,
        KEY_ESCAPE,
        KEY_RED,
        KEY_GREEN,
        KEY_BACKSPACE,
        KEY_MUTE,
        KEY_SPEAKERPHONE
    }

    public class CallDetailes
    {
    }
};
