/*
 * Wraps a native SIP phone engine and turns its callbacks into .NET events for the windows. Init
 * allocates and initializes the engine, registers five managed callbacks kept alive in fields, and
 * builds the device, BLF, quality and report helpers; Login then creates and activates a SIP
 * profile whose states come back through ProfileStateChanged. Calls are created by Call or arrive
 * through SessionIncoming and are kept in a handle-keyed dictionary under a lock, because engine
 * callbacks run on the engine's thread while the window calls in from its own. SessionStateChanged
 * and ChannelStateChanged update those sessions, start audio and video once a channel is ready,
 * and on termination destroy the session, queue reports and post the history entry to the Init
 * thread. Close ends the calls, preview, ring and subscription timer before shutting the engine
 * down.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Media;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Media.Imaging;

namespace Phone.Net
{
    /// <summary>
    /// The phone: the engine phone.dll with its SIP profile, the calls (Session) and their media
    /// channels (Channel), devices and codecs (Device), BLF watch (Subscribe), quality commands of
    /// the peer (SmartQuality) and call-centre reports (Agent). Events come on the engine's thread;
    /// the windows pass them to their dispatcher themselves.
    /// </summary>
    public class Core : INotifyPropertyChanged
    {
        #region Delegates and events
        public delegate void DelegateFillImage(WriteableBitmap bm);
        /// <summary>
        /// The handler gets the engine's render window handle and whether the video area should be
        /// visible, computed from the preview and call-video state at each raise.
        /// </summary>
        public delegate void ShowVideoWindow(IntPtr window, bool enable);

        /// <summary>
        /// Raised from SessionIncoming for a ringing call that was not auto-answered, either
        /// because auto-answer is off or because AnswerCall failed.
        /// </summary>
        public event Library.DelegateCallChange EventIncomingCall;
        /// <summary>
        /// Raised last for an ended call, after the session has left the list, CallEnded has queued
        /// reports and history, and EventCallBusyHere has fired for code 486.
        /// </summary>
        public event Library.DelegateCallChange EventTerminateCall;
        /// <summary>
        /// Raised when the engine reports SP_SS_ANSWERED, after the session became active and
        /// ActiveSession points to it.
        /// </summary>
        public event Library.DelegateCallChange EventAnsweredCall;
        /// <summary>
        /// The other party answered busy (SIP 486)
        /// </summary>
        public event Library.DelegateCallChange EventCallBusyHere;
        /// <summary>
        /// Raised from ProfileStateChanged for each state of the current profile, after
        /// subscriptions have been started or stopped for that state.
        /// </summary>
        public event Library.DelegateProfileChange EventProfileChange;
        /// <summary>
        /// Carries a message text when a call cannot be placed (no engine or profile, or an engine
        /// error turned to text) or when the camera cannot be switched.
        /// </summary>
        public event Library.DelegateMessageShow EventAccessDeniedToSwitch;
        /// <summary>
        /// Nothing in Phone.Net fills an image, so the handler is not kept (a field of this type
        /// would keep Mono from loading the class)
        /// </summary>
        public event DelegateFillImage OnFillImage { add { } remove { } }
        /// <summary>
        /// Raised for every state change of a known session, DTMF included, and before the specific
        /// answered or terminated events.
        /// </summary>
        public event Library.DelegateCallChangeArg onSessionStateChange;
        /// <summary>
        /// MediaFrame sends frames that belong to a session here and frames without a session (the
        /// preview) to EventPrevFrameCallback.
        /// </summary>
        public event Library.DelegateVideoCallback EventReceiveFrameCallback;
        public event Library.DelegateVideoCallback EventPrevFrameCallback;
        /// <summary>
        /// Raised with WindowVideoHandle when a video channel starts, when preview or sending is
        /// toggled, and when the last call ends.
        /// </summary>
        public event ShowVideoWindow OnShowVideoWindow;
        /// <summary>
        /// Microphone or speaker mute changed (true = muted)
        /// </summary>
        public event Library.DelegateStateChange OnMediaChange;
        /// <summary>
        /// Raised with true instead of EventIncomingCall when Config.EnableAutoAnswer is on and
        /// AnswerCall succeeded.
        /// </summary>
        public event Library.DelegateCallIncoming EventIncomingCallAutoAnswer;
        #endregion

        #region Variables
        /// <summary>
        /// Engine handle: zero before Init and after Close, and Login, Call and Preview return
        /// early while it is zero.
        /// </summary>
        IntPtr phone = IntPtr.Zero;
        /// <summary>
        /// Handle of the current SIP profile; each Login replaces it and Call refuses to place a
        /// call while it is zero.
        /// </summary>
        IntPtr profile = IntPtr.Zero;

        /// <summary>
        /// Sessions by handle
        /// </summary>
        readonly Dictionary<IntPtr, Session> sessions = new Dictionary<IntPtr, Session>();
        /// <summary>
        /// Guards the sessions dictionary, which engine callbacks and window calls reach from
        /// different threads; Sessions() hands out a copy so loops run without holding it.
        /// </summary>
        readonly object sync = new object();

        Device device;
        SmartQuality smartQuality;
        Agent agent;
        /// <summary>
        /// Opened by agent.DoConnect at the first answered call while it is null and dropped when
        /// the last session ends; it is only touched inside Report delegates.
        /// </summary>
        AgentConference conference;

        /// <summary>
        /// Channel of the camera preview, without a session
        /// </summary>
        Channel previewChannel;

        /// <summary>
        /// The looping ring; PlayRingtone stops and drops it before starting another one, so at
        /// most one ring plays through this field.
        /// </summary>
        SoundPlayer ringPlayer;

        /// <summary>
        /// Calls Subscribe.Restart, which re-subscribes contacts after Config.BlfTimeOutMilisecond
        /// </summary>
        Timer subscribeTimer;

        /// <summary>
        /// Context of the thread that called Init (the window's), for the history list bound to it
        /// </summary>
        SynchronizationContext context;

        /// <summary>
        /// The delegates handed to the engine stay referenced here while it may call them
        /// </summary>
        Library.ProfileStateChangedCalback onProfileState;
        Library.SessionIncomingCalback onSessionIncoming;
        Library.SessionStateChangedCallback onSessionState;
        Library.ChannelStateChangedCallback onChannelState;
        Library.MediaFrameCallback onMediaFrame;

        /// <summary>
        /// Backing field of EnableVideoPreview; Preview writes it directly on a failed capture so
        /// that the property setter, and with it Preview, is not entered again.
        /// </summary>
        bool enableVideoPreview;
        bool enableMicrophoneMute;
        bool enableDynamicMute;

        /// <summary>
        /// Sending both directions of a channel or a call
        /// </summary>
        const Library.SP_Direction sendRecv = Library.SP_Direction.SP_MCD_SEND | Library.SP_Direction.SP_MCD_RECV;
        #endregion

        #region Properties
        /// <summary>
        /// The window binds Config.* before Init is given the configuration, so a change is announced.
        /// </summary>
        public Configuration Config
        {
            get { return config; }
            set
            {
                // Init and the later methods read Config without a null check, so it has to be set
                // before Init; setting it announces the change even when the same object is set
                // again.
                config = value;
                if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs("Config"));
            }
        }
        Configuration config;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Read by Init for Subscribe and by AddHistory at the end of each call; history is skipped
        /// while it is null.
        /// </summary>
        public UserManager UserManager { get; set; }

        /// <summary>
        /// Created by Init with a zero profile; Login hands it each new profile before activating
        /// it.
        /// </summary>
        public Subscribe Subscribe { get; private set; }

        /// <summary>
        /// The call shown to the user: the last placed or answered, else the first incoming
        /// </summary>
        public Session ActiveSession { get; private set; }

        /// <summary>
        /// SP_PS_DISABLED after Init, then the state of each ProfileStateChanged for the current
        /// profile; RestartSubscribe acts only while it is SP_PS_REGISTERED.
        /// </summary>
        public Library.SP_ProfileStatus ProfileStatus { get; set; }

        /// <summary>
        /// Time (UTC) of the last Login until the registration ends; PhoneWindow's watchdog reads it
        /// </summary>
        public DateTime registrationStartTime { get; set; }

        /// <summary>
        /// Code and description of the last failed registration
        /// </summary>
        public string SipErrorCode { get; set; }

        /// <summary>
        /// The engine's own video window (Config.EnableCoreRendering)
        /// </summary>
        public IntPtr WindowVideoHandle { get; private set; }

        /// <summary>
        /// The active call receives video
        /// </summary>
        public bool HasVideo { get; private set; }

        /// <summary>
        /// The loud (speakerphone) devices are in use
        /// </summary>
        public bool IsLoudSound { get; private set; }

        /// <summary>
        /// Read when a call is created or answered (OfferVideo and Session.WithVideo), when a video
        /// channel starts, and by SendVideo and ChangeCamera.
        /// </summary>
        public bool EnableVideoSend { get; set; }

        /// <summary>
        /// Read only by DoubleVideo, which passes it to the preview and call channels.
        /// </summary>
        public bool EnableDubleVideo { get; set; }

        /// <summary>
        /// Setting true creates the preview channel when none exists; setting false stops and
        /// destroys it; both paths raise OnShowVideoWindow.
        /// </summary>
        public bool EnableVideoPreview
        {
            get { return enableVideoPreview; }
            set
            {
                enableVideoPreview = value;
                Preview(value);
            }
        }

        /// <summary>
        /// Applied at once to the audio channel of every current session, and StartAudio applies it
        /// again to channels that become ready later.
        /// </summary>
        public bool EnableMicrophoneMute
        {
            get { return enableMicrophoneMute; }
            set
            {
                enableMicrophoneMute = value;
                foreach (Session session in Sessions())
                {
                    if (session.AudioChannel != null) session.AudioChannel.MicrophoneMute(value);
                }
                OnMediaChange?.Invoke(Library.SP_MediaSourceType.SP_MST_MICROPHONE, value);
            }
        }

        /// <summary>
        /// Same as the microphone mute but for the speakers, raised to OnMediaChange as
        /// SP_MST_SPEAKERS.
        /// </summary>
        public bool EnableDynamicMute
        {
            get { return enableDynamicMute; }
            set
            {
                enableDynamicMute = value;
                foreach (Session session in Sessions())
                {
                    if (session.AudioChannel != null) session.AudioChannel.DynamicMute(value);
                }
                OnMediaChange?.Invoke(Library.SP_MediaSourceType.SP_MST_SPEAKERS, value);
            }
        }
        #endregion

        #region Engine
        /// <summary>
        /// Start the engine; Config must be set
        /// </summary>
        /// <param name="applicationConfigPath">folder of the settings, where the engine writes its log</param>
        public void Init(string applicationConfigPath)
        {
            // AddHistory posts to this context; when Init runs on a thread without one it is null
            // and history lists are changed at once on the engine's thread.
            context = SynchronizationContext.Current;
            ProfileStatus = Library.SP_ProfileStatus.SP_PS_DISABLED;
            registrationStartTime = DateTime.MinValue;

            // The debug flag is true when Log_Level is at least SP_LL_DEBUG; initialization runs
            // only after a successful allocation, and a failure of either is logged while Init
            // carries on.
            Library.SP_Result result = Library.SP_PhoneAllocate(ref phone, Config.Log_Level >= (int)Library.SP_LogLevel.SP_LL_DEBUG);
            if (result == Library.SP_Result.SP_R_OK)
            {
                result = Library.SP_PhoneInitialize(phone, Library.SP_InitFlags.SP_IP_NULL);
            }
            if (result != Library.SP_Result.SP_R_OK)
            {
                Logger.Log.Error(this + ".Init engine error: " + result);
            }

            // The engine writes a log only when a folder is given and Log_Level is above zero.
            if (!String.IsNullOrEmpty(applicationConfigPath) && Config.Log_Level > 0)
            {
                Library.SP_PhoneSetStateStr(phone, Library.SP_State.SP_S_LOGDIR, applicationConfigPath);
                Library.SP_PhoneSetStateInt(phone, Library.SP_State.SP_S_LOGLEVEL, Config.Log_Level);
            }
            // video frames come in a format that PhoneWindow draws (BGR24 or ARGB)
            Library.SP_PhoneSetStateInt(phone, Library.SP_State.SP_S_DEFPIXELXFORMAT, (int)Library.SP_PixelFormat.SP_PF_BGR24);

            // Marshal.GetFunctionPointerForDelegate does not keep the delegate alive, so each
            // callback is stored in a field first; otherwise the garbage collector could free it
            // while the engine still calls the pointer.
            onProfileState = ProfileStateChanged;
            onSessionIncoming = SessionIncoming;
            onSessionState = SessionStateChanged;
            onChannelState = ChannelStateChanged;
            onMediaFrame = MediaFrame;
            SetCallback(Library.SP_MessageType.SP_M_PROFILE_STATECHANGED, onProfileState);
            SetCallback(Library.SP_MessageType.SP_M_SESSION_INCOMING, onSessionIncoming);
            SetCallback(Library.SP_MessageType.SP_M_SESSION_STATECHANGED, onSessionState);
            SetCallback(Library.SP_MessageType.SP_M_CHANNEL_STATECHANGED, onChannelState);
            SetCallback(Library.SP_MessageType.SP_M_MEDIA_FRAME, onMediaFrame);

            // The device helper is built from the Config and its video flag as they are at Init;
            // SetDevice refreshes its Config later.
            device = new Device(Config, Config.EnableVideo);
            // The profile is still IntPtr.Zero here; Login sets Subscribe.Profile once a profile
            // exists.
            Subscribe = new Subscribe(phone, IntPtr.Zero, Config, UserManager);
            // Fires after one second and then every second on a thread-pool thread;
            // RestartSubscribe does nothing unless registered and catches its own exceptions,
            // since an exception escaping a timer callback would end the process.
            subscribeTimer = new Timer(delegate { RestartSubscribe(); }, null, 1000, 1000);

            smartQuality = new SmartQuality(this);
            try
            {
                // Clears quality settings left by an earlier run; a failure is only logged so the
                // phone still starts.
                smartQuality.ClearSmartQuality();
            }
            catch (Exception ex)
            {
                Logger.Log.Error(this + ".Init smart quality: " + ex.Message);
            }

            // A new Agent has no server yet, so Report skips every report until SetReportServer
            // runs during Login.
            agent = new Agent();

            // The window checks the saved device indices against these lists (Config.UpdateDevice),
            // and the saved codec settings reach the engine before the first call.
            GetDevices();
            SetDevice();
        }

        /// <summary>
        /// Registers one engine callback by its function pointer; the caller keeps the delegate
        /// referenced, as Init does with its fields.
        /// </summary>
        void SetCallback(Library.SP_MessageType type, Delegate callback)
        {
            Library.SP_PhoneSetCallback(phone, type, Marshal.GetFunctionPointerForDelegate(callback));
        }

        /// <summary>
        /// End the calls and the engine
        /// </summary>
        public void Close()
        {
            // Returns at once when Init never ran or Close already ran, so a second Close does
            // nothing.
            if (phone == IntPtr.Zero)
            {
                return;
            }

            // Calls, preview and ring are stopped while the engine handle is still set, because
            // TerminateCall needs the engine and Preview returns early once phone is zero.
            TerminateAllCall();
            EnableVideoPreview = false;
            PlayRingtone(null, false);

            // The timer goes before Subscribe.Close so RestartSubscribe no longer fires against
            // closed subscriptions.
            if (subscribeTimer != null)
            {
                subscribeTimer.Dispose();
                subscribeTimer = null;
            }
            try
            {
                Subscribe.Close();
            }
            catch (Exception ex)
            {
                Logger.Log.Error(this + ".Close subscribe: " + ex.Message);
            }

            // phone is zeroed before the shutdown so that Login, Call or Preview reached meanwhile
            // return early; the old handle stays in closing for shutdown and finalize.
            IntPtr closing = phone;
            phone = IntPtr.Zero;
            Library.SP_PhoneShutdown(closing, 1000);
            // The profile is destroyed after the shutdown and before the engine is finalized.
            if (profile != IntPtr.Zero)
            {
                Library.SP_ProfileDestroy(profile);
                profile = IntPtr.Zero;
            }
            Library.SP_PhoneFinalize(closing);
            Logger.Log.Debug(this + ".Close");
        }
        #endregion

        #region Registration
        /// <summary>
        /// Register the SIP account of the Sip* settings; the states come by EventProfileChange
        /// </summary>
        public void Login()
        {
            // Without an engine there is nothing to register, and no event is raised.
            if (phone == IntPtr.Zero)
            {
                return;
            }

            // Any previous profile is stopped, deactivated and destroyed first, so each Login
            // leaves exactly one profile in the field.
            DestroyProfile();

            Library.SP_SipAccount account = new Library.SP_SipAccount();
            // iSize carries the marshalled size of the structure, taken from the structure type
            // itself.
            account.iSize = Marshal.SizeOf(typeof(Library.SP_SipAccount));
            account.DisplayName = Config.SipDisplayName;
            account.UserName = Config.SipID;
            account.AuthUserName = Config.SipUserName;
            account.Password = Config.SipPassword;
            account.Domain = Config.SipDomain;
            account.Registrar = Config.SipServerRegistrar;
            account.Proxy = Config.SipProxy;

            // On failure the method returns before the report server is read and before anything
            // is activated.
            Library.SP_Result result = Library.SP_PhoneCreateProfile(phone, ref account, ref profile);
            if (result != Library.SP_Result.SP_R_OK)
            {
                Logger.Log.Error(this + ".Login create profile error: " + result);
                return;
            }

            // Subscribe gets the new handle before activation, so Subscribe.Start on
            // SP_PS_REGISTERED works with this profile.
            Subscribe.Profile = profile;
            // The report settings are read from Config again on every Login, so changed settings
            // take effect at the next registration.
            SetReportServer();
            // Set just before activation; ProfileStateChanged resets it to MinValue on
            // SP_PS_REGISTERED or SP_PS_UNREGISTERED, so any other value means a registration
            // attempt is still open.
            registrationStartTime = DateTime.UtcNow;

            // 1 activates the profile; the outcome comes later through ProfileStateChanged, not
            // through this result.
            result = Library.SP_ProfileActivate(profile, 1);
            if (result != Library.SP_Result.SP_R_OK)
            {
                Logger.Log.Error(this + ".Login activate profile error: " + result);
            }
        }

        /// <summary>
        /// Reports go from the operator (our SIP id) to Config.ReportServer:ReportServerPort when set
        /// </summary>
        void SetReportServer()
        {
            // Enabled and OperatorName are set on each Login and Server is cleared first, so a
            // failed lookup leaves Server null and Report skips every report.
            agent.Enabled = Config.EnableRepotSend;
            agent.OperatorName = Config.SipID;
            agent.Server = null;
            try
            {
                if (Config.EnableRepotSend)
                {
                    IPAddress address;
                    // A literal address is used as it is; a host name is resolved and the first
                    // IPv4 address taken, and when there is none First throws, which is logged
                    // below.
                    if (!IPAddress.TryParse(Config.ReportServer, out address))
                    {
                        address = Dns.GetHostAddresses(Config.ReportServer).First(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
                    }
                    agent.Server = new IPEndPoint(address, Config.ReportServerPort);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(this + ".Report server " + Config.ReportServer + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Unregister the SIP account; the profile is destroyed at the next Login or Close
        /// </summary>
        public void UnLogin()
        {
            // The start time is cleared at once, subscriptions stop and the profile is deactivated
            // with 0; the handle is kept, so Call still finds a profile afterwards.
            registrationStartTime = DateTime.MinValue;
            StopSubscribe();

            if (profile != IntPtr.Zero)
            {
                Library.SP_Result result = Library.SP_ProfileActivate(profile, 0);
                if (result != Library.SP_Result.SP_R_OK)
                {
                    Logger.Log.Error(this + ".UnLogin error: " + result);
                }
            }
        }

        /// <summary>
        /// Does nothing without a profile; otherwise subscriptions stop before the profile is
        /// deactivated and destroyed, and the field is zeroed last.
        /// </summary>
        void DestroyProfile()
        {
            if (profile != IntPtr.Zero)
            {
                StopSubscribe();
                Library.SP_ProfileActivate(profile, 0);
                Library.SP_ProfileDestroy(profile);
                profile = IntPtr.Zero;
            }
        }

        /// <summary>
        /// Runs on the engine's thread and returns 0 on every path; exceptions are logged here
        /// rather than passed back into the native caller.
        /// </summary>
        int ProfileStateChanged(IntPtr pProfile, IntPtr nUser, ref Library.SP_ProfileStateArgs args)
        {
            try
            {
                Logger.Log.Debug(this + ".ProfileStateChanged " + args.iState + " code: " + args.iCode + " " + args.szDesc);

                // Events of a profile other than the current one, such as one replaced by a later
                // Login, are dropped without raising EventProfileChange.
                if (pProfile != profile)
                {
                    return 0;
                }

                ProfileStatus = args.iState;

                // Registered or unregistered ends the attempt that Login started, so the watchdog
                // stops timing it.
                if (args.iState == Library.SP_ProfileStatus.SP_PS_REGISTERED || args.iState == Library.SP_ProfileStatus.SP_PS_UNREGISTERED)
                {
                    registrationStartTime = DateTime.MinValue;
                }
                // SIP codes of 300 and above keep code and text, e.g. iCode 403 with szDesc
                // "Forbidden" gives "403 Forbidden"; a later success does not clear it.
                if (args.iCode >= 300)
                {
                    SipErrorCode = args.iCode + " " + args.szDesc;
                }

                // SP_PS_REGISTERED starts subscriptions when Subscribe has a UserManager,
                // SP_PS_REGISTERING leaves them as they are, and every other state stops them.
                if (args.iState == Library.SP_ProfileStatus.SP_PS_REGISTERED)
                {
                    if (Subscribe.UserManager != null) Subscribe.Start();
                }
                else if (args.iState != Library.SP_ProfileStatus.SP_PS_REGISTERING)
                {
                    StopSubscribe();
                }

                EventProfileChange?.Invoke(args.iState, args);
            }
            catch (Exception ex)
            {
                Logger.Log.Error(this + ".ProfileStateChanged error: " + ex);
            }
            return 0;
        }

        /// <summary>
        /// Stops only when Subscribe exists and has a UserManager; used by UnLogin, DestroyProfile
        /// and ProfileStateChanged, and its errors are only logged.
        /// </summary>
        void StopSubscribe()
        {
            try
            {
                if (Subscribe != null && Subscribe.UserManager != null) Subscribe.Stop();
            }
            catch (Exception ex)
            {
                Logger.Log.Error(this + ".Subscribe stop: " + ex.Message);
            }
        }

        /// <summary>
        /// Called each second by subscribeTimer; acts only while ProfileStatus is SP_PS_REGISTERED,
        /// and any exception is logged so it cannot escape the timer thread.
        /// </summary>
        void RestartSubscribe()
        {
            try
            {
                if (Subscribe != null && ProfileStatus == Library.SP_ProfileStatus.SP_PS_REGISTERED) Subscribe.Restart();
            }
            catch (Exception ex)
            {
                Logger.Log.Error(this + ".Subscribe restart: " + ex.Message);
            }
        }
        #endregion

        #region Calls
        /// <summary>
        /// Call a number of the account's server or a direct address user@host
        /// </summary>
        /// <returns>true if the call is placed</returns>
        public bool InviteCall(string number, string displayName, bool enableP2P)
        {
            // A number without Library.sabaka gets Library.sabaka and the domain appended, or the
            // registrar when SipDomain is empty, then "sip:" in front; e.g. number "100", empty
            // SipDomain, registrar "srv" gives "sip:100" + Library.sabaka + "srv".
            string uri = number;
            if (number.IndexOf(Library.sabaka) < 0)
            {
                uri = number + Library.sabaka + (String.IsNullOrEmpty(Config.SipDomain) ? Config.SipServerRegistrar : Config.SipDomain);
            }
            if (!uri.StartsWith("sip:"))
            {
                uri = "sip:" + uri;
            }
            string sip, domain, p2pUri = null;
            // For P2P the sip part that Library.TryParseUri takes from the given number replaces
            // it, and the full uri is kept as P2PUri so the history entry records a direct call.
            if (enableP2P && Library.TryParseUri(number, out sip, out domain))
            {
                number = sip;
                p2pUri = uri;
            }

            // Pickup id 0 tells Call this is an ordinary call.
            bool placed = Call(number, displayName, uri, 0, p2pUri);
            if (placed)
            {
                // Only a placed call is reported, and only to a conference that is already open.
                Report(delegate { if (conference != null) conference.DoCall(number); });
            }
            return placed;
        }

        /// <summary>
        /// Take the call ringing at a watched user (callId from its BLF notify)
        /// </summary>
        public bool Pickup(string sipNumber, string name, string callId)
        {
            int id;
            // The id has to parse to a non-zero int, because Call treats 0 as no pickup; e.g.
            // "abc" or "0" is refused and logged.
            if (!int.TryParse(callId, out id) || id == 0)
            {
                Logger.Log.Error(this + ".Pickup wrong call id: " + callId);
                return false;
            }
            // The pickup uri is always built from the number and the account's domain or
            // registrar, with no P2P.
            string uri = "sip:" + sipNumber + Library.sabaka + (String.IsNullOrEmpty(Config.SipDomain) ? Config.SipServerRegistrar : Config.SipDomain);
            return Call(sipNumber, name, uri, id, null);
        }

        bool Call(string number, string displayName, string uri, int pickupId, string p2pUri)
        {
            // Without engine or profile the caller is told through EventAccessDeniedToSwitch with
            // the text of SP_R_INVPROFILE, and no session is created.
            if (phone == IntPtr.Zero || profile == IntPtr.Zero)
            {
                EventAccessDeniedToSwitch?.Invoke(Library.SP_ResultToString(Library.SP_Result.SP_R_INVPROFILE));
                return false;
            }

            IntPtr id = IntPtr.Zero;
            Library.SP_Result result = Library.SP_PhoneCreateSession(phone, profile, ref id);
            if (result != Library.SP_Result.SP_R_OK)
            {
                Logger.Log.Error(this + ".InviteCall " + uri + " create session error: " + result);
                EventAccessDeniedToSwitch?.Invoke(Library.SP_ResultToString(result));
                return false;
            }

            if (pickupId != 0)
            {
                // The pickup id is set on the engine session before it is registered, so the call
                // goes out as a pickup.
                Library.SP_SessionSetStateInt(id, Library.SP_State.SP_S_PICKUPID, pickupId);
            }
            // The video size is set before SP_SessionRegister so the call is placed with it.
            OfferVideo(id);

            // false marks an outgoing call; its status stays SP_SS_REGISTERING until the engine
            // reports states.
            Session session = new Session(this, id, number, displayName, false);
            session.WithVideo = Config.EnableVideo && EnableVideoSend;
            session.P2PUri = p2pUri;
            session.Status = Library.SP_SessionStatus.SP_SS_REGISTERING;
            // The session is stored and made active before SP_SessionRegister, because
            // SessionStateChanged drops states for handles that Find does not know.
            lock (sync)
            {
                sessions[id] = session;
            }
            ActiveSession = session;

            result = Library.SP_SessionRegister(id, uri, displayName);
            // On failure the session leaves the list (RemoveSession picks another active session),
            // the engine session is destroyed and the caller is told through
            // EventAccessDeniedToSwitch.
            if (result != Library.SP_Result.SP_R_OK)
            {
                Logger.Log.Error(this + ".InviteCall " + uri + " error: " + result);
                RemoveSession(session);
                Library.SP_SessionDestroy(id);
                EventAccessDeniedToSwitch?.Invoke(Library.SP_ResultToString(result));
                return false;
            }
            Logger.Log.Debug(this + ".InviteCall " + uri);
            return true;
        }

        /// <summary>
        /// A video call (EnableVideoSend) of a phone with video offers (or accepts) video with the current size
        /// </summary>
        void OfferVideo(IntPtr id)
        {
            // Size 0 unless video is enabled, sending is on and a resolution is chosen; then it is
            // that resolution's Index, e.g. Index 2 gives 2.
            int size = 0;
            if (Config.EnableVideo && EnableVideoSend && Config.CurrentVideoResolution != null)
            {
                size = Config.CurrentVideoResolution.Index;
            }
            Library.SP_SessionSetStateInt(id, Library.SP_State.SP_S_VIDEOSIZE, size);
        }

        /// <summary>
        /// Sets the video size, then answers; ActiveSession changes only on success, while IsActive
        /// and the start time wait for SP_SS_ANSWERED.
        /// </summary>
        internal bool AnswerCall(Session session)
        {
            OfferVideo(session.Id);
            Library.SP_Result result = Library.SP_SessionAnswer(session.Id);
            if (result != Library.SP_Result.SP_R_OK)
            {
                Logger.Log.Error(this + ".Answer " + session + " error: " + result);
                return false;
            }
            ActiveSession = session;
            return true;
        }

        /// <summary>
        /// End the call; a ringing incoming call is refused as busy
        /// </summary>
        public void TerminateCall(IntPtr sessionId)
        {
            // Unknown handles are ignored; the session itself is removed later when the engine
            // reports SP_SS_TERMINATED.
            Session session = Find(sessionId);
            if (session == null)
            {
                return;
            }

            Library.SP_SessionTerminationCode code = Library.SP_SessionTerminationCode.SP_STC_NORMAL;
            // An incoming call not yet answered is refused with SP_STC_BUSY, every other call ends
            // with SP_STC_NORMAL.
            if (session.IsIncoming && !session.IsActive)
            {
                code = Library.SP_SessionTerminationCode.SP_STC_BUSY;
            }
            Library.SP_Result result = Library.SP_SessionTerminate(sessionId, code);
            if (result != Library.SP_Result.SP_R_OK)
            {
                Logger.Log.Error(this + ".TerminateCall " + session + " error: " + result);
            }
        }

        public void TerminateAllCall()
        {
            // Loops over a copy, since the termination callbacks remove sessions from the
            // dictionary.
            foreach (Session session in Sessions())
            {
                TerminateCall(session.Id);
            }
        }

        public void HoldCall(IntPtr sessionId)
        {
            Hold(sessionId, true);
        }

        public void UnHoldCall(IntPtr sessionId)
        {
            Hold(sessionId, false);
        }

        /// <summary>
        /// Hold stops the media of the call in both directions (SP_S_DIRECTION none), resume restarts it
        /// </summary>
        void Hold(IntPtr sessionId, bool hold)
        {
            // Unknown sessions and a session already in the requested state are left alone, so a
            // repeated hold sends nothing.
            Session session = Find(sessionId);
            if (session == null || session.IsHold == hold)
            {
                return;
            }

            Library.SP_Direction direction = hold ? Library.SP_Direction.SP_MCD_NONE : sendRecv;
            // IsHold changes only when the engine accepted the direction, and the conference hears
            // of a hold but not of a resume.
            Library.SP_Result result = Library.SP_SessionSetStateInt(sessionId, Library.SP_State.SP_S_DIRECTION, (int)direction);
            if (result != Library.SP_Result.SP_R_OK)
            {
                Logger.Log.Error(this + (hold ? ".HoldCall " : ".UnHoldCall ") + session + " error: " + result);
                return;
            }
            session.IsHold = hold;
            if (hold)
            {
                Report(delegate { if (conference != null) conference.DoHold(); });
            }
        }

        /// <summary>
        /// Returns null for a handle that is not in the list.
        /// </summary>
        Session Find(IntPtr id)
        {
            lock (sync)
            {
                Session session;
                sessions.TryGetValue(id, out session);
                return session;
            }
        }

        /// <summary>
        /// A copy taken under the lock; callers can iterate it while callbacks add or remove
        /// sessions.
        /// </summary>
        List<Session> Sessions()
        {
            lock (sync)
            {
                return sessions.Values.ToList();
            }
        }

        void RemoveSession(Session session)
        {
            lock (sync)
            {
                // When the removed call was the active one, the next active session is the first
                // still answered, else the first left, else null, in dictionary enumeration order.
                sessions.Remove(session.Id);
                if (ActiveSession == session)
                {
                    ActiveSession = sessions.Values.FirstOrDefault(s => s.IsActive) ?? sessions.Values.FirstOrDefault();
                }
            }
        }

        /// <summary>
        /// Runs on the engine's thread for each new incoming call and returns 0 on every path.
        /// </summary>
        int SessionIncoming(IntPtr pSession, IntPtr nUser, ref Library.SP_SessionIncomingArgs args)
        {
            try
            {
                string number, domain;
                // The number is the user part parsed from the uri, or the whole uri when parsing
                // fails.
                if (!Library.TryParseUri(args.Uri, out number, out domain))
                {
                    number = args.Uri;
                }

                // true marks the call incoming; it starts as SP_SS_RINGING and becomes
                // ActiveSession only when no call is shown yet.
                Session session = new Session(this, pSession, number, args.DisplayName, true);
                session.WithVideo = args.WithVideo;
                session.Status = Library.SP_SessionStatus.SP_SS_RINGING;
                lock (sync)
                {
                    sessions[pSession] = session;
                    if (ActiveSession == null)
                    {
                        ActiveSession = session;
                    }
                }
                Logger.Log.Debug(this + ".SessionIncoming " + args.Uri + " " + args.DisplayName + " video: " + args.WithVideo);

                // With auto-answer a successful AnswerCall raises EventIncomingCallAutoAnswer
                // instead of EventIncomingCall; a failed answer presents the call as usual.
                if (Config.EnableAutoAnswer)
                {
                    if (AnswerCall(session))
                    {
                        EventIncomingCallAutoAnswer?.Invoke(session, true);
                        return 0;
                    }
                }
                EventIncomingCall?.Invoke(session);
            }
            catch (Exception ex)
            {
                Logger.Log.Error(this + ".SessionIncoming error: " + ex);
            }
            return 0;
        }

        int SessionStateChanged(IntPtr pSession, IntPtr nUser, ref Library.SP_SessionStateArgs args)
        {
            try
            {
                // States of handles not in the list, such as one already terminated, are dropped.
                Session session = Find(pSession);
                if (session == null)
                {
                    return 0;
                }
                Logger.Log.Debug(this + ".SessionStateChanged " + session + " " + args.iState + " code: " + args.SipCode + " " + args.Description);

                if (args.iState == Library.SP_SessionStatus.SP_SS_DTMF)
                {
                    // quality commands of the peer come as DTMF
                    smartQuality.AppendDTMFSymbol(args.Dtmf);
                    // Each symbol is appended and then the collected command is applied; the
                    // call's status and result code stay as they were.
                    smartQuality.ApplySmartQuality();
                    onSessionStateChange?.Invoke(session, args);
                    return 0;
                }

                // Read before ANSWERED or TERMINATED change IsActive; CallEnded uses it to tell an
                // outgoing call that was never answered.
                bool wasActive = session.IsActive;
                session.ResultCode = args.SipCode;
                // An answered call becomes active, starts its time and becomes the shown call,
                // whichever call it is.
                if (args.iState == Library.SP_SessionStatus.SP_SS_ANSWERED)
                {
                    session.IsActive = true;
                    session.TimeStartUTC = DateTime.UtcNow;
                    ActiveSession = session;
                }
                // Channels, list entry and engine session are all gone before any event is raised,
                // so handlers get a session that Find no longer returns.
                if (args.iState == Library.SP_SessionStatus.SP_SS_TERMINATED)
                {
                    session.IsActive = false;
                    CloseChannels(session);
                    RemoveSession(session);
                    Library.SP_SessionDestroy(pSession);
                }
                // The status is written even after removal, so handlers see SP_SS_TERMINATED.
                session.Status = args.iState;

                onSessionStateChange?.Invoke(session, args);

                if (args.iState == Library.SP_SessionStatus.SP_SS_ANSWERED)
                {
                    // The first answered call opens the conference report; later answers reuse the
                    // open one.
                    Report(delegate
                    {
                        if (conference == null) conference = agent.DoConnect(session.Number);
                    });
                    EventAnsweredCall?.Invoke(session);
                }
                if (args.iState == Library.SP_SessionStatus.SP_SS_TERMINATED)
                {
                    // Order: reports and history from CallEnded, then EventCallBusyHere for SIP
                    // 486, then EventTerminateCall.
                    CallEnded(session, wasActive);
                    if (args.SipCode == 486)
                    {
                        EventCallBusyHere?.Invoke(session);
                    }
                    EventTerminateCall?.Invoke(session);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(this + ".SessionStateChanged error: " + ex);
            }
            return 0;
        }

        /// <summary>
        /// Reports, history and the per-call quality after a call ended
        /// </summary>
        void CallEnded(Session session, bool wasActive)
        {
            // Counted after RemoveSession, so last is true when the ended call was the only one.
            bool last = Sessions().Count == 0;
            Report(delegate
            {
                // An outgoing call that ended without being answered is reported as no answer, and
                // the last call closes the conference report.
                if (conference != null && !wasActive && !session.IsIncoming) conference.DoNoAnswer(session.Number);
                if (conference != null && last)
                {
                    conference.DoDisconnect();
                    conference = null;
                }
            });

            // When no call is left, video state and peer quality changes are reset, and the video
            // area stays visible only for the preview.
            if (last)
            {
                HasVideo = false;
                try
                {
                    smartQuality.ClearSmartQuality();
                }
                catch (Exception ex)
                {
                    Logger.Log.Error(this + ".ClearSmartQuality: " + ex.Message);
                }
                OnShowVideoWindow?.Invoke(WindowVideoHandle, EnableVideoPreview);
            }

            AddHistory(session);
        }

        /// <summary>
        /// The ended call goes first in UserManager.HistoryUsers (on the thread of Init, whose
        /// window shows the list)
        /// </summary>
        void AddHistory(Session session)
        {
            // UserManager is read once, so the posted change uses the same manager even if the
            // property changes later.
            UserManager userManager = UserManager;
            if (userManager == null)
            {
                return;
            }

            User user = new User();
            user.SipNumber = session.Number;
            user.Name = session.DisplayName;
            user.CallType = session.IsIncoming ? CallType.Incoming : CallType.Outgoing;
            user.sipUri = session.P2PUri;
            user.EnableP2P = session.P2PUri != null;
            // TimeStartUTC is set when the call is answered and is shown here in local time.
            user.TimeStart = session.TimeStartUTC.ToLocalTime();

            // Insert at index 0 keeps the list newest first.
            Post(context, this + ".AddHistory", delegate { userManager.HistoryUsers.Insert(0, user); });
        }

        /// <summary>
        /// Change a list of UserManager on the thread of the context (the window's, which shows the
        /// list), or at once without one; a fault is logged under the name
        /// </summary>
        internal static void Post(SynchronizationContext context, string name, Action change)
        {
            // Wraps the change so an exception is logged under the name instead of reaching the
            // context's thread.
            SendOrPostCallback run = delegate
            {
                try
                {
                    change();
                }
                catch (Exception ex)
                {
                    Logger.Log.Error(name + ": " + ex.Message);
                }
            };
            // context.Post runs the change later on that thread; without a context it runs at once
            // on the calling thread.
            if (context != null) context.Post(run, null);
            else run(null);
        }
        #endregion

        #region Channels
        /// <summary>
        /// Runs on the engine's thread; a channel is matched to its call through args.pSession, and
        /// channels of unknown sessions are dropped.
        /// </summary>
        int ChannelStateChanged(IntPtr pChannel, IntPtr nUser, ref Library.SP_MediaChannelStateArgs args)
        {
            try
            {
                Session session = Find(args.pSession);
                if (session == null)
                {
                    return 0;
                }
                Logger.Log.Debug(this + ".ChannelStateChanged " + session + " " + args.iType + " " + args.iState);

                bool video = args.iType == Library.SP_MediaChannelType.SP_MCT_VIDEO;
                // The media type picks which slot of the session, audio or video, the channel
                // belongs to.
                Channel channel = video ? session.VideoChannel : session.AudioChannel;

                // A new Channel object replaces the slot's content when the engine reports
                // SP_MCS_CREATED, when the slot is empty, or when it holds another channel handle.
                if (args.iState == Library.SP_MediaChannelStatus.SP_MCS_CREATED || channel == null || channel.Id != pChannel)
                {
                    channel = new Channel(Config);
                    channel.Id = pChannel;
                    channel.pSession = args.pSession;
                    channel.Type = args.iType;
                    channel.Name = session.Number + " " + args.iType;
                    if (video) session.VideoChannel = channel;
                    else session.AudioChannel = channel;
                }
                // Every state update copies state, direction and both codecs, with CodecType taken
                // from the target codec.
                channel.State = args.iState;
                channel.Direction = args.iDirection;
                channel.targetCodec = args.targetCodec;
                channel.listenerCodec = args.listenerCodec;
                channel.CodecType = args.targetCodec.iCodec;

                // Media starts only on SP_MCS_READY; other states just update the channel object.
                if (args.iState == Library.SP_MediaChannelStatus.SP_MCS_READY)
                {
                    if (video) StartVideo(session, channel);
                    else StartAudio(channel);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(this + ".ChannelStateChanged error: " + ex);
            }
            return 0;
        }

        /// <summary>
        /// Microphone and speaker of the call with the current mute, volume and echo settings
        /// </summary>
        void StartAudio(Channel channel)
        {
            // Devices come first, then the current mute flags, volumes and echo setting, and the
            // channel starts in both directions last.
            SetAudioDevices(channel);
            channel.MicrophoneMute(EnableMicrophoneMute);
            channel.DynamicMute(EnableDynamicMute);
            channel.SetSoundInValue(Config.SoundValueIn);
            channel.SetSoundOutValue(Config.SoundValueOut);
            channel.EchoCancel(Config.EnableEchoMute);
            channel.Start(sendRecv);
        }

        void SetAudioDevices(Channel channel)
        {
            // IsLoudSound picks the device pair, e.g. with IsLoudSound true the microphone is
            // Config.DeviceLoudAudioIn and the speaker Config.DeviceLoudAudioOut.
            channel.Capture(Library.SP_MediaSourceType.SP_MST_MICROPHONE, IsLoudSound ? Config.DeviceLoudAudioIn : Config.DeviceAudioIn, true);
            channel.ReferAudio(Library.SP_MediaSourceType.SP_MST_SPEAKERS, IsLoudSound ? Config.DeviceLoudAudioOut : Config.DeviceAudioOut, true);
        }

        /// <summary>
        /// Camera (when sending video) and the picture of the peer: to the engine's window or, frame by
        /// frame, to EventReceiveFrameCallback
        /// </summary>
        void StartVideo(Session session, Channel channel)
        {
            // A call that delivers a video channel counts as a video call even if it was placed
            // without video; the camera is captured only while sending is on.
            session.WithVideo = true;
            if (EnableVideoSend)
            {
                channel.Capture(Config.SourceVideo, Config.DeviceVideo, true);
            }
            ReferVideo(channel);
            channel.SetVideoProperty();
            channel.Start(sendRecv);
            // HasVideo follows only the shown call, so video of a background call does not change
            // it.
            if (session == ActiveSession)
            {
                HasVideo = true;
            }
            DoubleVideo();
            OnShowVideoWindow?.Invoke(WindowVideoHandle, true);
        }

        void ReferVideo(Channel channel)
        {
            Library.SP_ChannelDirection direction = new Library.SP_ChannelDirection();
            direction.media = Library.SP_MediaChannelType.SP_MCT_VIDEO;
            // With core rendering the channel draws into WindowVideoHandle, zero the first time,
            // and the engine's window handle is read back so later channels and OnShowVideoWindow
            // use it.
            if (Config.EnableCoreRendering)
            {
                direction.iType = Library.SP_MediaSourceType.SP_MST_RENDERER;
                direction.handle = WindowVideoHandle;
                if (channel.Refer(ref direction, true))
                {
                    IntPtr window = IntPtr.Zero;
                    if (Library.SP_ChannelGetStatePtr(channel.Id, Library.SP_State.SP_S_WNDHANDLE, ref window) == Library.SP_Result.SP_R_OK)
                    {
                        WindowVideoHandle = window;
                    }
                }
            }
            else
            {
                // Without core rendering each frame comes through the SP_M_MEDIA_FRAME callback
                // into MediaFrame.
                direction.iType = Library.SP_MediaSourceType.SP_MST_CALLBACK;
                channel.Refer(ref direction, true);
            }
        }

        void CloseChannels(Session session)
        {
            if (session.AudioChannel != null) session.AudioChannel.Destroy();
            if (session.VideoChannel != null) session.VideoChannel.Destroy();
        }

        /// <summary>
        /// Camera preview, a channel of the phone without a call
        /// </summary>
        void Preview(bool enable)
        {
            // Without an engine nothing changes except the flag already stored by the property.
            if (phone == IntPtr.Zero)
            {
                return;
            }
            if (enable && previewChannel == null)
            {
                Library.SP_ChannelDirection direction = new Library.SP_ChannelDirection();
                direction.iType = Config.SourceVideo;
                direction.iIndex = Config.DeviceVideo;
                direction.media = Library.SP_MediaChannelType.SP_MCT_VIDEO;
                IntPtr id = IntPtr.Zero;
                // The preview captures Config.SourceVideo / Config.DeviceVideo on a channel of the
                // phone; on failure the flag is cleared directly so the property shows preview
                // off.
                Library.SP_Result result = Library.SP_PhoneCaptureDevice(phone, ref direction, ref id);
                if (result != Library.SP_Result.SP_R_OK)
                {
                    Logger.Log.Error(this + ".Preview error: " + result);
                    enableVideoPreview = false;
                }
                else
                {
                    previewChannel = new Channel(Config);
                    previewChannel.Id = id;
                    previewChannel.Type = Library.SP_MediaChannelType.SP_MCT_VIDEO;
                    previewChannel.Name = "preview";
                    previewChannel.State = Library.SP_MediaChannelStatus.SP_MCS_READY;
                    previewChannel.CaptureSource = direction.iType;
                    previewChannel.CaptureSourceIndex = direction.iIndex;
                    ReferVideo(previewChannel);
                    previewChannel.SetVideoProperty();
                    // The preview only sends, with nothing to receive, and DoubleVideo then lays
                    // it out with any call picture.
                    previewChannel.Start(Library.SP_Direction.SP_MCD_SEND);
                    DoubleVideo();
                }
            }
            if (!enable && previewChannel != null)
            {
                previewChannel.Stop(Library.SP_Direction.SP_MCD_SEND);
                previewChannel.Destroy();
                previewChannel = null;
            }
            // Visibility is recomputed on every path from the preview flag and HasVideo.
            OnShowVideoWindow?.Invoke(WindowVideoHandle, enableVideoPreview || HasVideo);
        }

        int MediaFrame(IntPtr pChannel, IntPtr nUser, ref Library.SP_MediaFrame frame)
        {
            try
            {
                // A frame with no session is the preview, any other belongs to a call; e.g. with
                // EventPrevFrameCallback unset, preview frames are dropped.
                Library.DelegateVideoCallback callback = frame.session == IntPtr.Zero ? EventPrevFrameCallback : EventReceiveFrameCallback;
                // Frames with no data or size 0 are skipped; others are copied into a new array of
                // frame.size bytes before the handler runs.
                if (callback != null && frame.data != IntPtr.Zero && frame.size > 0)
                {
                    byte[] data = new byte[frame.size];
                    Marshal.Copy(frame.data, data, 0, frame.size);
                    callback(frame.format.px_fmt, frame.format.width, frame.format.height, data);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(this + ".MediaFrame error: " + ex.Message);
            }
            return 0;
        }

        Channel ActiveVideoChannel()
        {
            // ActiveSession is read once, so a change from another thread cannot split the null
            // check and the channel read between two sessions.
            Session session = ActiveSession;
            return session != null ? session.VideoChannel : null;
        }

        Channel ActiveAudioChannel()
        {
            Session session = ActiveSession;
            return session != null ? session.AudioChannel : null;
        }

        /// <summary>
        /// Apply the video settings (size, fps, bitrate, quality) to the call and the preview
        /// </summary>
        public void SetQuality()
        {
            // Only the shown call and the preview get the new settings; other calls keep theirs.
            Channel channel = ActiveVideoChannel();
            if (channel != null) channel.SetVideoProperty();
            if (previewChannel != null) previewChannel.SetVideoProperty();
        }

        /// <summary>
        /// Start or stop sending the camera in the active call (EnableVideoSend)
        /// </summary>
        public void SendVideo()
        {
            Channel channel = ActiveVideoChannel();
            if (channel != null)
            {
                // The third argument turns camera capture on or off for the shown call according
                // to EnableVideoSend.
                channel.Capture(Config.SourceVideo, Config.DeviceVideo, EnableVideoSend);
            }
            OnShowVideoWindow?.Invoke(WindowVideoHandle, EnableVideoPreview || HasVideo);
        }

        /// <summary>
        /// Capture from the camera Config.SourceVideo / Config.DeviceVideo
        /// </summary>
        public void ChangeCamera()
        {
            Channel channel = ActiveVideoChannel();
            if (channel != null && EnableVideoSend)
            {
                // A failed switch in the shown call raises the localized video-device message with
                // the device index; a failure on the preview is not reported.
                if (!channel.Capture(Config.SourceVideo, Config.DeviceVideo, true))
                {
                    EventAccessDeniedToSwitch?.Invoke(LocalizationLanguage.L.mes_videoDevice + ": " + Config.DeviceVideo);
                }
            }
            if (previewChannel != null)
            {
                previewChannel.Capture(Config.SourceVideo, Config.DeviceVideo, true);
            }
        }

        /// <summary>
        /// The peer asked for another camera (quality command)
        /// </summary>
        public void InvokeChangeCamera(int index)
        {
            // The index is written to Config first, so ChangeCamera and later calls use the camera
            // the peer asked for.
            Config.DeviceVideo = index;
            ChangeCamera();
        }

        /// <summary>
        /// Place the pictures of the engine's window: the peer full and the preview in the corner, or
        /// side by side (EnableDubleVideo)
        /// </summary>
        public void DoubleVideo()
        {
            // The preview and the shown call's channel are passed the EnableDubleVideo flag, with
            // 0 as last argument for the preview and 1 for the call picture.
            if (previewChannel != null) previewChannel.VideoResize(true, EnableDubleVideo, 0);
            Channel channel = ActiveVideoChannel();
            if (channel != null) channel.VideoResize(EnableDubleVideo, EnableDubleVideo, 1);
        }

        /// <summary>
        /// Switch between the usual and the loud (speakerphone) devices
        /// </summary>
        public void ChangeAudioDeviceToLoudSound()
        {
            // Only the shown call's channel switches at once; other calls take the chosen pair
            // when their audio channel starts.
            IsLoudSound = !IsLoudSound;
            Channel channel = ActiveAudioChannel();
            if (channel != null) SetAudioDevices(channel);
        }

        public void EchoCancel()
        {
            // Applies Config.EnableEchoMute to the audio channel of every current call, unlike the
            // volume and HD audio setters, which change only the shown call.
            foreach (Session session in Sessions())
            {
                if (session.AudioChannel != null) session.AudioChannel.EchoCancel(Config.EnableEchoMute);
            }
        }

        public void SetHDAudio(int value)
        {
            Channel channel = ActiveAudioChannel();
            if (channel != null) channel.SetHDAudio(value);
        }

        public void SetSoundValueIn(int value)
        {
            Channel channel = ActiveAudioChannel();
            if (channel != null) channel.SetSoundInValue(value);
        }

        public void SetSoundValueOut(int value)
        {
            Channel channel = ActiveAudioChannel();
            if (channel != null) channel.SetSoundOutValue(value);
        }
        #endregion

        #region Devices
        /// <summary>
        /// Device lists and codecs of the engine into Config
        /// </summary>
        public void GetDevices()
        {
            try
            {
                // Fills Config's device and codec lists from the engine; a failure is logged and
                // Config keeps what it had.
                device.GetDevices(Config, phone);
            }
            catch (Exception ex)
            {
                Logger.Log.Error(this + ".GetDevices error: " + ex.Message);
            }
        }

        /// <summary>
        /// Changed codecs of Config to the engine
        /// </summary>
        public void SetDevice()
        {
            try
            {
                // device.Config is refreshed first, because Config may have been replaced since
                // Init built the helper.
                device.Config = Config;
                device.SetDevice(phone);
            }
            catch (Exception ex)
            {
                Logger.Log.Error(this + ".SetDevice error: " + ex.Message);
            }
        }

        /// <summary>
        /// Play the sound file (looped) or stop it
        /// </summary>
        public void PlayRingtone(string fileName, bool play)
        {
            try
            {
                // Any playing ring is stopped first, so PlayRingtone(null, false) just stops it.
                if (ringPlayer != null)
                {
                    ringPlayer.Stop();
                    ringPlayer = null;
                }
                if (play && !String.IsNullOrEmpty(fileName))
                {
                    ringPlayer = new SoundPlayer(fileName);
                    ringPlayer.PlayLooping();
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(this + ".PlayRingtone " + fileName + " error: " + ex.Message);
            }
        }

        /// <summary>
        /// The peer tells of an incoming call (quality command): the ring file sounds once
        /// </summary>
        public void NotifyIncomingCall()
        {
            try
            {
                // A separate one-shot player, so PlayRingtone stopping ringPlayer does not cut
                // this sound.
                if (!String.IsNullOrEmpty(Config.SoundFileRington))
                {
                    new SoundPlayer(Config.SoundFileRington).Play();
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(this + ".NotifyIncomingCall error: " + ex.Message);
            }
        }
        #endregion

        #region Smart quality and reports
        /// <summary>
        /// The current video settings are kept to be restored after a call whose peer changed them
        /// </summary>
        public void SaveSmartQuality()
        {
            try
            {
                // Kept by smartQuality so that ClearSmartQuality, run when the last call ends, can
                // restore these settings.
                smartQuality.SaveSmartQuality();
            }
            catch (Exception ex)
            {
                Logger.Log.Error(this + ".SaveSmartQuality error: " + ex.Message);
            }
        }

        /// <summary>
        /// Ask the peer to change its quality: the command goes as the DTMF code Scanner reads
        /// </summary>
        public void SendSmartCommand(Lexem command)
        {
            string code = null;
            // Commands outside this list and the camera range leave code null, and nothing is
            // sent.
            switch (command)
            {
                case Lexem.notifyIncomingCall: code = "011"; break;
                case Lexem.soundRate_minus: code = "A11"; break;
                case Lexem.soundRate_plus: code = "A12"; break;
                case Lexem.fps_minus: code = "B11"; break;
                case Lexem.fps_plus: code = "B12"; break;
                case Lexem.video_minus: code = "B21"; break;
                case Lexem.video_plus: code = "B22"; break;
                case Lexem.videoQuality_minus: code = "B31"; break;
                case Lexem.videoQuality_plus: code = "B32"; break;
                case Lexem.bitrate_minus: code = "B41"; break;
                case Lexem.bitrate_plus: code = "B42"; break;
                default:
                    if (command >= Lexem.camera0 && command <= Lexem.camera9)
                    {
                        // A camera command sends its offset from Lexem.camera0 followed by "CA",
                        // e.g. an offset of 3 gives "3CA".
                        code = (command - Lexem.camera0) + "CA";
                    }
                    break;
            }

            Session session = ActiveSession;
            // Sent only over the shown call, and only after it has been answered.
            if (code != null && session != null && session.IsActive)
            {
                session.SendDTMF(code);
            }
        }

        public void ReportDoTransfer(string number)
        {
            Report(delegate { if (conference != null) conference.DoTransfer(number); });
        }

        public void ReportDoConference()
        {
            Report(delegate { if (conference != null) conference.DoConference(); });
        }

        /// <summary>
        /// Call-centre reports (Config.EnableRepotSend) never stop the phone
        /// </summary>
        void Report(Action report)
        {
            // Skips the report unless reporting is enabled and both server and operator are set; a
            // failing report is logged and the call goes on.
            if (agent == null || !agent.Enabled || agent.Server == null || agent.OperatorName == null)
            {
                return;
            }
            try
            {
                report();
            }
            catch (Exception ex)
            {
                Logger.Log.Error(this + ".Report error: " + ex.Message);
            }
        }
        #endregion

        public override string ToString()
        {
            // Prefix of this class's log lines.
            return "Core";
        }
    }
}
