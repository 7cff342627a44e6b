/*
 * Drives the Core and Session classes end to end on the phone library. NewCore builds a
 * Configuration, calls Init on a temp folder and wires a UserManager. It also attaches handlers
 * that log each Core event as a short string in an Events object. A test then calls Login,
 * InviteCall, Answered, HoldCall or TerminateCall on one or two Cores. It polls with Wait until
 * the logged events or the Core and Session properties reach the expected state. Each Core made
 * through NewCore is kept in cores, so Dispose closes it after the test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Phone.Net;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Phone.Net Core and Session as PhoneWindow joins them (Configuration, Init, UserManager, Login),
    /// on the phone.dll stand-in (stubs/phone, libphone.so); two Cores where a call needs two ends.
    /// </summary>
    public class CoreTests : IDisposable
    {
        /// <summary>
        /// Starting point for the shared number counter: a random multiple of 100 from 100000 to
        /// 899900. For example, Next returning 1234 gives 123400, and the first NewNumber returns
        /// "123401".
        /// </summary>
        static int next = new Random().Next(1000, 9000) * 100;
        /// <summary>
        /// Every Core created by NewCore, in creation order, so Dispose can close each one.
        /// </summary>
        readonly List<Core> cores = new List<Core>();
        /// <summary>
        /// Folder passed to Core.Init; the Guid suffix makes it different for each test class
        /// instance.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "coretests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Events of one Core, in the order they came
        /// </summary>
        class Events
        {
            /// <summary>
            /// Handlers add to this list while the test thread polls it, so Add, Has, Clear and
            /// Count take the list's lock; assertions read List directly once a Wait has seen the
            /// awaited entry.
            /// </summary>
            public readonly List<string> List = new List<string>();
            public void Add(string e) { lock (List) List.Add(e); }
            public bool Has(string e) { lock (List) return List.Contains(e); }
            public void Clear() { lock (List) List.Clear(); }
            public int Count { get { lock (List) return List.Count; } }
        }

        /// <summary>
        /// Interlocked.Increment makes each call return a distinct number even when tests run in
        /// parallel, so two Cores never register the same SipID.
        /// </summary>
        static string NewNumber()
        {
            return Interlocked.Increment(ref next).ToString();
        }

        /// <summary>
        /// Config must be set before Init, because Init is the first call that gets the folder. The
        /// default registrar is "localhost"; one test passes an empty string to make registration
        /// fail.
        /// </summary>
        Core NewCore(string number, Events events, string registrar = "localhost")
        {
            Configuration config = new Configuration();
            config.SipID = number;
            config.SipUserName = number;
            config.SipPassword = "secret";
            config.SipDisplayName = "User " + number;
            config.SipServerRegistrar = registrar;
            Core core = new Core();
            core.Config = config;
            core.Init(folder);
            cores.Add(core);

            // One UserManager shares the Core's Configuration and is given to both the Core and
            // its Subscribe, so call history and watched contacts' states land in the same lists.
            UserManager userManager = new UserManager();
            userManager.Config = config;
            core.UserManager = userManager;
            core.Subscribe.UserManager = userManager;

            // Log formats checked by the tests: a profile change gives status and code, e.g.
            // "SP_PS_REGISTERED 200"; an ended call gives "terminated 486"; a session state gives
            // "state SP_SS_RINGING".
            core.EventProfileChange += (status, args) => events.Add(status + " " + args.iCode);
            core.EventIncomingCall += s => events.Add("incoming " + s.Number);
            core.EventAnsweredCall += s => events.Add("answered");
            core.EventTerminateCall += s => events.Add("terminated " + s.ResultCode);
            core.EventCallBusyHere += s => events.Add("busy " + s.ResultCode);
            core.onSessionStateChange += (s, args) => events.Add("state " + args.iState);
            return core;
        }

        /// <summary>
        /// Returns only once ProfileStatus is SP_PS_REGISTERED, so tests can place calls right
        /// away; its two registration events stay in the log.
        /// </summary>
        Core Registered(string number, Events events)
        {
            Core core = NewCore(number, events);
            core.Login();
            Wait(() => core.ProfileStatus == Library.SP_ProfileStatus.SP_PS_REGISTERED, "registered " + number);
            return core;
        }

        /// <summary>
        /// Polls done every 10 ms for up to five seconds from the call. A condition already true
        /// returns at once; when time runs out, Assert.True throws with "timeout waiting for" plus
        /// the text given.
        /// </summary>
        static void Wait(Func<bool> done, string what)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(5);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < end, "timeout waiting for " + what);
                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// Reads an integer state straight from the library by channel Id, bypassing the Channel
        /// wrapper; the assert requires SP_R_OK, so -1 is returned only if the call succeeds
        /// without writing a value.
        /// </summary>
        static int ChannelState(Channel channel, Library.SP_State state)
        {
            int value = -1;
            Assert.Equal(Library.SP_Result.SP_R_OK, Library.SP_ChannelGetStateInt(channel.Id, state, ref value));
            return value;
        }

        /// <summary>
        /// A calls B and B answers
        /// </summary>
        static void Connect(Core a, Events aEvents, Core b, Events bEvents, string bNumber)
        {
            // B's number is passed and the third argument is false, as in the other calls to a
            // registered Core.
            Assert.True(a.InviteCall(bNumber, "B", false));
            Wait(() => b.ActiveSession != null, "incoming call");
            Assert.True(b.ActiveSession.Answered());
            // Both sides must log "answered" before the audio check, so the caller's ActiveSession
            // is known to be answered.
            Wait(() => aEvents.Has("answered") && bEvents.Has("answered"), "answered");
            // Returns only when both audio channels are started, so callers can read channel state
            // or expect media right after Connect.
            Wait(() => a.ActiveSession.AudioChannel != null && a.ActiveSession.AudioChannel.State == Library.SP_MediaChannelStatus.SP_MCS_STARTED
                && b.ActiveSession.AudioChannel != null && b.ActiveSession.AudioChannel.State == Library.SP_MediaChannelStatus.SP_MCS_STARTED, "audio started");
        }

        /// <summary>
        /// xUnit builds a new instance for each test, so this closes just the Cores that test
        /// created.
        /// </summary>
        public void Dispose()
        {
            foreach (Core core in cores)
            {
                core.Close();
            }
        }

        [Fact]
        public void Login_Registers_And_UnLogin_Unregisters()
        {
            Events events = new Events();
            Core core = NewCore(NewNumber(), events);

            core.Login();
            // Waits on the logged event rather than ProfileStatus, so the event and status can be
            // checked to agree.
            Wait(() => events.Has("SP_PS_REGISTERED 200"), "registered");
            Assert.Equal(Library.SP_ProfileStatus.SP_PS_REGISTERED, core.ProfileStatus);
            // Once the registrar has answered, registrationStartTime is back at DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, core.registrationStartTime);

            core.UnLogin();
            Wait(() => events.Has("SP_PS_UNREGISTERED 200"), "unregistered");
            // The full sequence is exactly four events; the REGISTERING and UNREGISTERING steps
            // carry code 0, and only the answers carry 200.
            Assert.Equal(new[] { "SP_PS_REGISTERING 0", "SP_PS_REGISTERED 200", "SP_PS_UNREGISTERING 0", "SP_PS_UNREGISTERED 200" }, events.List);
            Assert.Equal(Library.SP_ProfileStatus.SP_PS_UNREGISTERED, core.ProfileStatus);
        }

        [Fact]
        public void Login_WithoutRegistrar_EndsUnregisteredWithCode()
        {
            Events events = new Events();
            Core core = NewCore(NewNumber(), events, "");

            core.Login();
            // An empty registrar still yields exactly two events: REGISTERING, then UNREGISTERED
            // with a 4xx code.
            Wait(() => events.Count == 2, "unregistered");
            Assert.Equal(Library.SP_ProfileStatus.SP_PS_UNREGISTERED, core.ProfileStatus);
            Assert.Equal("SP_PS_REGISTERING 0", events.List[0]);
            Assert.StartsWith("SP_PS_UNREGISTERED 4", events.List[1]);
            Assert.StartsWith("4", core.SipErrorCode);
            // PhoneWindow's 8 s watchdog must not report "server not answer" after the answer came
            Assert.Equal(DateTime.MinValue, core.registrationStartTime);
            // A Core left unregistered refuses to place a call.
            Assert.False(core.InviteCall("100", "", false));
        }

        [Fact]
        public void InviteCall_IsAnsweredAndEnded_AndGoesToHistory()
        {
            Events events = new Events();
            Core core = Registered(NewNumber(), events);

            // The number belongs to no Core in this test, yet the call is expected to be answered.
            Assert.True(core.InviteCall("5550100", "Far end", false));
            Session session = core.ActiveSession;
            Assert.Equal("5550100", session.Number);
            Wait(() => events.Has("answered"), "answered");
            Assert.True(session.IsActive);
            Assert.Equal(Library.SP_SessionStatus.SP_SS_ANSWERED, session.Status);
            // GetRange(2, 4) skips the two registration events logged by Registered; the session
            // state reaches ANSWERED before the Core raises EventAnsweredCall.
            Assert.Equal(new[] { "state SP_SS_TRYING", "state SP_SS_RINGING", "state SP_SS_ANSWERED", "answered" }, events.List.GetRange(2, 4));

            core.TerminateAllCall();
            Wait(() => events.Has("terminated 200"), "terminated");
            // ActiveSession is cleared when the call ends, but the Session object taken earlier
            // keeps its final TERMINATED status.
            Assert.Null(core.ActiveSession);
            Assert.Equal(Library.SP_SessionStatus.SP_SS_TERMINATED, session.Status);
            // History is filled after the call ends, not inside TerminateAllCall, so it is waited
            // for.
            Wait(() => core.UserManager.HistoryUsers.Count == 1, "history");
            Assert.Equal("5550100", core.UserManager.HistoryUsers[0].SipNumber);
            Assert.Equal(CallType.Outgoing, core.UserManager.HistoryUsers[0].CallType);
        }

        [Fact]
        public void CallBetweenTwoCores_RingsAnswersHoldsAndEndsFromEitherSide()
        {
            string aNumber = NewNumber(), bNumber = NewNumber();
            Events aEvents = new Events(), bEvents = new Events();
            Core a = Registered(aNumber, aEvents);
            Core b = Registered(bNumber, bEvents);

            // Round 0 ends the call from B and round 1 from A. The second round also shows that
            // both Cores can call again after a call has ended.
            for (int round = 0; round < 2; round++)
            {
                // Cleared so that "answered" or "terminated 200" from the previous round cannot
                // satisfy this round's Waits.
                aEvents.Clear();
                bEvents.Clear();
                Assert.True(a.InviteCall(bNumber, "B", false));
                Wait(() => bEvents.Has("incoming " + aNumber), "incoming");
                Wait(() => a.ActiveSession.Status == Library.SP_SessionStatus.SP_SS_RINGING, "ringing");
                // B sees the caller's display name as NewCore set it, "User " plus A's number.
                Assert.Equal("User " + aNumber, b.ActiveSession.DisplayName);

                Assert.True(b.ActiveSession.Answered());
                Wait(() => aEvents.Has("answered") && bEvents.Has("answered"), "answered");
                Channel bAudio = null;
                // The channel is captured inside the lambda, so the hold and resume Waits watch
                // that same Channel object.
                Wait(() => (bAudio = b.ActiveSession.AudioChannel) != null && bAudio.State == Library.SP_MediaChannelStatus.SP_MCS_STARTED, "b audio");

                a.HoldCall(a.ActiveSession.Id);
                // IsHold changes inside HoldCall itself, while the peer's audio channel stops only
                // later, hence the Wait.
                Assert.True(a.ActiveSession.IsHold);
                Wait(() => bAudio.State == Library.SP_MediaChannelStatus.SP_MCS_STOPED, "held");
                a.UnHoldCall(a.ActiveSession.Id);
                Assert.False(a.ActiveSession.IsHold);
                Wait(() => bAudio.State == Library.SP_MediaChannelStatus.SP_MCS_STARTED, "resumed");

                Core ending = round == 0 ? b : a;
                ending.TerminateCall(ending.ActiveSession.Id);
                // Whichever side ends the call, both Cores must report code 200.
                Wait(() => aEvents.Has("terminated 200") && bEvents.Has("terminated 200"), "both ended");
                Assert.Null(a.ActiveSession);
                Assert.Null(b.ActiveSession);
            }
        }

        [Fact]
        public void RefusedCall_EndsCallerWithBusyHere()
        {
            string bNumber = NewNumber();
            Events aEvents = new Events(), bEvents = new Events();
            Core a = Registered(NewNumber(), aEvents);
            Core b = Registered(bNumber, bEvents);

            Assert.True(a.InviteCall(bNumber, "B", false));
            Wait(() => b.ActiveSession != null, "incoming");
            // B ends the call before answering, which refuses it.
            b.TerminateCall(b.ActiveSession.Id);

            // The caller gets 486 on both the busy and the terminate events and never logs
            // "answered".
            Wait(() => aEvents.Has("terminated 486"), "caller ended");
            Assert.True(aEvents.Has("busy 486"));
            Assert.False(aEvents.Has("answered"));
            Wait(() => b.ActiveSession == null, "refused leg ended");
        }

        [Fact]
        public void SmartCommand_ChangesPeerAudioThroughSmartQuality()
        {
            string bNumber = NewNumber();
            Events aEvents = new Events(), bEvents = new Events();
            Core a = Registered(NewNumber(), aEvents);
            Core b = Registered(bNumber, bEvents);
            Connect(a, aEvents, b, bEvents, bNumber);

            // The command is sent by A and carried out by B: B's audio channel state, its
            // CurrentSoundRate and its session state log all change.
            a.SendSmartCommand(Lexem.soundRate_plus);

            // From the configuration's default, one plus step sets B's rate index to 1 and the
            // channel value to 8000.
            Wait(() => ChannelState(b.ActiveSession.AudioChannel, Library.SP_State.SP_S_MAGICAUDIO) == 8000, "sound rate step");
            Assert.Equal(1, b.Config.CurrentSoundRate);
            Wait(() => bEvents.Has("state SP_SS_DTMF"), "dtmf state");

            // at the last rate a plus stays there, so a minus steps down to the one below it
            b.Config.CurrentSoundRate = 6;
            // Starting from index 6, the plus leaves the rate there and the minus then moves it to
            // 5, whose channel value is 24000.
            a.SendSmartCommand(Lexem.soundRate_plus);
            a.SendSmartCommand(Lexem.soundRate_minus);
            Wait(() => ChannelState(b.ActiveSession.AudioChannel, Library.SP_State.SP_S_MAGICAUDIO) == 24000, "sound rate below the last");
        }

        [Fact]
        public void WatchedContact_FollowsTheOtherCoresCall()
        {
            string aNumber = NewNumber(), bNumber = NewNumber();
            Events aEvents = new Events(), bEvents = new Events();
            // Registered before the watcher exists, so A's profile is in place when B subscribes.
            Core a = Registered(aNumber, aEvents);
            // the watcher is made last: Subscribe keeps its engine callbacks in static fields
            Core b = NewCore(bNumber, bEvents);
            // Subscription is switched on before Login, because registering is what starts the
            // subscriptions.
            b.Config.EnableSubcribe = true;
            // The watched contact must be in both Notebook and BaseUsers, and IsNotifyState and
            // ReSendSubscribe are set, as ModelTests shows Run setting them for a watched
            // phone-book entry.
            User watched = new User();
            watched.SipNumber = aNumber;
            watched.Name = "A";
            watched.IsNotifyState = true;
            watched.ReSendSubscribe = true;
            b.UserManager.Notebook.Add(watched);
            b.UserManager.BaseUsers.Add(watched);
            b.Login();
            // IncludeToBLF turns true once B's subscription for A is in place.
            Wait(() => watched.IncludeToBLF, "subscribed");

            List<User.NotifyResult> states = new List<User.NotifyResult>();
            // Each State change is recorded under a lock, so the exact order can be checked after
            // the call.
            watched.PropertyChanged += (sender, e) =>
            {
                lock (states) if (e.PropertyName == "State") states.Add(watched.State);
            };
            // A calls an outside number; B learns of A's call only through its subscription.
            Assert.True(a.InviteCall("5550102", "Far", false));
            Wait(() => aEvents.Has("answered"), "answered");
            a.TerminateAllCall();
            Wait(() => watched.State == User.NotifyResult.terminated, "terminated");
            lock (states)
            {
                // A's call shows on B in three steps: early while ringing, confirmed when
                // answered, and terminated.
                Assert.Equal(new[] { User.NotifyResult.early, User.NotifyResult.confirmed, User.NotifyResult.terminated }, states.ToArray());
            }
            // Entries Subscribe holds in QueueUsers while the call is in progress are removed
            // after it ends.
            Wait(() => b.UserManager.QueueUsers.Count == 0, "queue emptied");

            // a new registration watches the contact again
            b.UnLogin();
            // Unregistering drops the contact from BLF.
            Wait(() => !watched.IncludeToBLF, "unsubscribed");
            b.Login();
            Wait(() => watched.IncludeToBLF, "subscribed again");
        }

        [Fact]
        public void MuteAndVolume_GoToTheActiveCallsChannel()
        {
            Events events = new Events();
            Core core = Registered(NewNumber(), events);
            List<string> media = new List<string>();
            // Records each media notification so the test can see which setters raise one.
            core.OnMediaChange += (type, value) => media.Add(type + " " + value);
            Assert.True(core.InviteCall("5550103", "Far", false));
            Wait(() => core.ActiveSession.AudioChannel != null && core.ActiveSession.AudioChannel.State == Library.SP_MediaChannelStatus.SP_MCS_STARTED, "audio");
            Channel audio = core.ActiveSession.AudioChannel;

            // The call is already up, so each setter must act on the live audio channel, not just
            // on settings.
            core.EnableMicrophoneMute = true;
            core.EnableDynamicMute = true;
            core.SetSoundValueOut(75);
            core.SetSoundValueIn(25);

            // The engine values are read back from the channel itself. Output level 75 arrives as
            // SNDVOL 384 and input level 25 as RECVOL 128.
            Assert.Equal(1, ChannelState(audio, Library.SP_State.SP_S_SENDMUTE));
            Assert.Equal(1, ChannelState(audio, Library.SP_State.SP_S_RECVMUTE));
            Assert.Equal(384, ChannelState(audio, Library.SP_State.SP_S_SNDVOL));
            Assert.Equal(128, ChannelState(audio, Library.SP_State.SP_S_RECVOL));
            // Only the two mute switches raise OnMediaChange, in the order they were set; the
            // volume calls raise none.
            Assert.Equal(new[] { "SP_MST_MICROPHONE True", "SP_MST_SPEAKERS True" }, media);

            core.EnableMicrophoneMute = false;
            // Switching the microphone mute off also reaches the channel at once.
            Assert.Equal(0, ChannelState(audio, Library.SP_State.SP_S_SENDMUTE));
        }

        [Fact]
        public void CodecsSetThroughSetDevice_AreUsedByTheEngine()
        {
            Events events = new Events();
            Core core = Registered(NewNumber(), events);
            // as ConfigManager reads them from the settings: PCMU off, Speex first
            core.Config.AudioCodecs.Add(new Codec(Library.SP_MediaChannelType.SP_MCT_AUDIO, Library.SP_CodecType.SP_CT_G711U, false, 0, true));
            core.Config.AudioCodecs.Add(new Codec(Library.SP_MediaChannelType.SP_MCT_AUDIO, Library.SP_CodecType.SP_CT_SPEEX, true, 0, true));

            // SetDevice passes the codec list to the engine; it is called after the list changes
            // and before the call that must use it.
            core.SetDevice();

            Assert.True(core.InviteCall("5550104", "Far", false));
            Wait(() => core.ActiveSession.AudioChannel != null, "audio");
            // With PCMU disabled and Speex enabled, the new call's audio channel uses Speex.
            Assert.Equal(Library.SP_CodecType.SP_CT_SPEEX, core.ActiveSession.AudioChannel.CodecType);
        }

        [Fact]
        public void Preview_SendsFramesTheWindowDraws()
        {
            // The Core is never logged in: preview needs only Init.
            Core core = NewCore(NewNumber(), new Events());
            string frame = null;
            // BGR24 uses three bytes per pixel, so the data length must equal width * height * 3;
            // the string records the format and whether that holds.
            core.EventPrevFrameCallback += (format, width, height, data) => frame = format + " " + (data.Length == width * height * 3);

            core.EnableVideoPreview = true;

            Wait(() => frame != null, "preview frame");
            Assert.Equal("SP_PF_BGR24 True", frame);
        }

        [Fact]
        public void StoppedVideoSend_StopsThePeersPicture()
        {
            string bNumber = NewNumber();
            Events aEvents = new Events(), bEvents = new Events();
            Core a = Registered(NewNumber(), aEvents);
            Core b = Registered(bNumber, bEvents);
            int frames = 0;
            b.EventReceiveFrameCallback += (format, width, height, data) => Interlocked.Increment(ref frames);
            // Both Cores enable video send before the call, so B's EventReceiveFrameCallback
            // receives A's picture once connected.
            a.EnableVideoSend = b.EnableVideoSend = true;
            Connect(a, aEvents, b, bEvents, bNumber);
            Wait(() => frames > 0, "peer's picture");

            a.EnableVideoSend = false;
            // Clearing the flag alone is not enough: SendVideo applies it to the running call.
            a.SendVideo();
            // The first 200 ms lets frames already on the way arrive. The count is then reset, and
            // no frame may come in the next 300 ms.
            Thread.Sleep(200);
            Interlocked.Exchange(ref frames, 0);
            Thread.Sleep(300);
            Assert.Equal(0, frames);
        }

        [Fact]
        public void AudioCall_ArrivesWithoutVideo()
        {
            string bNumber = NewNumber();
            Core a = Registered(NewNumber(), new Events());
            Core b = Registered(bNumber, new Events());

            Assert.True(a.InviteCall(bNumber, "B", false));
            Wait(() => b.ActiveSession != null, "incoming call");
            // Neither Core turned on video send here, and the incoming session reports WithVideo
            // false.
            Assert.False(b.ActiveSession.WithVideo);
        }

        [Fact]
        public void P2PCall_GoesToHistoryWithItsUri()
        {
            Core core = Registered(NewNumber(), new Events());

            // Third argument true places a P2P call to a user@host address; it is ended right away
            // without waiting for an answer.
            Assert.True(core.InviteCall("5550105@localhost", "Far", true));
            core.TerminateAllCall();

            Wait(() => core.UserManager.HistoryUsers.Count == 1, "history");
            // History stores the address with "sip:" added in front and marks the entry as P2P.
            Assert.Equal("sip:5550105@localhost", core.UserManager.HistoryUsers[0].sipUri);
            Assert.True(core.UserManager.HistoryUsers[0].EnableP2P);
        }
    }
}
