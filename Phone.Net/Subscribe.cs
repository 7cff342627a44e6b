/*
 * Keeps BLF subscriptions on a native profile for the users held by a UserManager, and turns
 * native BLF notifications into changes in those users and in the incoming call queue. The
 * constructor registers two native callbacks. Start switches the object on and calls Restart,
 * which adds users marked ReSendSubscribe no more than once per BlfTimeOutMilisecond, so each
 * later Restart call retries. The notify callback updates Notebook users directly and posts
 * QueueUsers changes to the constructing thread's context. Stop removes every subscribed contact
 * for later resending, and Close stops and then makes all methods and callbacks return at once.
 */
using System;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;

namespace Phone.Net
{
    /// <summary>
    /// Subscribe to users
    /// </summary>
    public class Subscribe
    {
        #region Variables
        Configuration config;
        UserManager userManager;

        /// <summary>
        /// Gates the callbacks, Restart, AddContact and DeleteContact; set by Start and cleared by
        /// Stop.
        /// </summary>
        bool active = false;

        /// <summary>
        /// Used only in the constructor to register the callbacks.
        /// </summary>
        IntPtr phone;

        /// <summary>
        /// Native profile that contacts are added to and removed from.
        /// </summary>
        IntPtr profile;

        /// <summary>
        /// Set once by Close; afterwards both callbacks return 0 at once and Start, Stop and
        /// Restart do nothing.
        /// </summary>
        bool isDispose = false;

        /// <summary>
        /// MinValue makes the first Restart after Start run at once, since the time elapsed from it
        /// exceeds any timeout.
        /// </summary>
        DateTime timeStart = DateTime.MinValue;

        /// <summary>
        /// Context of the thread that made Subscribe (Core.Init, the window's), for QueueUsers shown by the window
        /// </summary>
        SynchronizationContext context;

        /// <summary>
        /// Static fields keep the delegates referenced while native code holds the function
        /// pointers made from them.
        /// </summary>
        static Library.ProfileBlfNotifyCallback OnProfileBlfNotifyCallback;
        static Library.ProfileBlfStateChangedCallback OnProfileBlfStateChangedCallback;

        #endregion

        #region Properties

        /// <summary>
        /// Configuration
        /// </summary>
        public Configuration Config
        {
            get
            {
                return config;
            }
            set
            {
                config = value;
            }
        }

        /// <summary>
        /// Get current profile
        /// </summary>
        public IntPtr Profile
        {
            get
            {
                return profile;
            }
            set
            {
                profile = value;
            }
        }
        /// <summary>
        /// Users will be subscribed to state
        /// </summary>
        public UserManager UserManager
        {
            get
            {
                return userManager;
            }
            set
            {
                userManager = value;
            }
        }

        /// <summary>
        /// Raised on the captured context when a queued call ends with state "terminated"; the user
        /// passed has CallType None.
        /// </summary>
        public event Library.DelegateBlfCall EventBlfCall;
 
        /// <summary>
        /// Create subscribe
        /// </summary>
        public Subscribe(IntPtr phone, IntPtr profile, Configuration config, UserManager userManager)
        {
            this.phone = phone;
            this.config = config;
            this.profile = profile;
            this.userManager = userManager;
            // Captured on the constructing thread; QueueUsers changes from callbacks are posted to
            // it.
            context = SynchronizationContext.Current;

            OnProfileBlfNotifyCallback = new Library.ProfileBlfNotifyCallback(ProfileBlfNotifyCallback);
            // The delegate is turned into a native function pointer, stored in a static field and
            // registered for BLF notify messages.
            intPtrProfileBlfNotifyCallback = Marshal.GetFunctionPointerForDelegate(OnProfileBlfNotifyCallback);
            Library.SP_PhoneSetCallback(phone, Library.SP_MessageType.SP_M_PROFILE_BLFNOTIFY, intPtrProfileBlfNotifyCallback);

            OnProfileBlfStateChangedCallback = new Library.ProfileBlfStateChangedCallback(ProfileBlfStateChangedCallback);
            intPtrProfileBlfStateChangedCallback = Marshal.GetFunctionPointerForDelegate(OnProfileBlfStateChangedCallback);
            Library.SP_PhoneSetCallback(phone, Library.SP_MessageType.SP_M_PROFILE_BLFSTATECHANGED, intPtrProfileBlfStateChangedCallback);
        }

        /// <summary>
        /// Receive notification about the status of the user
        /// </summary>
        private int ProfileBlfNotifyCallback(IntPtr pProfile, IntPtr nUser, ref Library.SP_ProfileBlfNotifyArgs arg)
        {
            // Returns 0 on every path; after Close it returns before touching any state.
            if (isDispose == true)
            {
                return 0;
            }

            // While stopped, notifications are ignored.
            if (active == true)
            {
                try
                {
                    string sip, domain;

                    // Notebook user state is updated here on the callback's thread; only
                    // QueueUsers changes are posted.
                    NotifyStateUser(arg);

                    // If the remote URI cannot be parsed, the whole URI is used as the number.
                    if (!Library.TryParseUri(arg.szRemoteUri, out sip, out domain))
                    {
                        sip = arg.szRemoteUri;
                    }

                    // add or delete abonent informing sip users 
                    if (arg.szState == "early")
                    {
                        // An "early" state is treated as an incoming call and queued with its call
                        // id and start time.
                        User user = new User();
                        user.SipNumber = sip;
                        user.sipUri = arg.szRemoteUri;
                        user.CallType = CallType.Incoming;
                        user.TimeStart = DateTime.Now;
                        user.State = User.NotifyResult.early;
                        user.CallId = arg.szCallId; 
                        Core.Post(context, this + ". QueueUsers", delegate { userManager.AddToListNotExist(userManager.QueueUsers, user); });       // add incoming call
                    }
                    else
                    {
                        // arg is a ref parameter, which C# does not allow inside an anonymous
                        // delegate, so the needed values are copied first.
                        string callId = arg.szCallId;
                        bool terminated = arg.szState == "terminated";
                        Core.Post(context, this + ". QueueUsers", delegate
                        {
                            if (terminated)
                            {
                                User user = userManager.FindUserCallId(userManager.QueueUsers, callId);

                                if (user != null)
                                {
                                    user.CallType = CallType.None;

                                    if (EventBlfCall != null)
                                    {
                                        EventBlfCall(user);
                                    }
                                }
                            }
                            // Any state other than "early" removes the call id from QueueUsers;
                            // only "terminated" raises EventBlfCall first.
                            userManager.DeleteFromListByCallId(userManager.QueueUsers, callId);
                        });
                    }
                }
                catch (Exception e)
                {
                    Logger.Log.Error(this + ". ProfileBlfNotifyCallback error: " + e.Message);
                }
            }
            return 0;
        }

        /// <summary>
        /// Receive notification about the changed state of the user
        /// </summary>
        private int ProfileBlfStateChangedCallback(IntPtr pProfile, IntPtr nUser, ref Library.SP_ProfileBlfStateArgs args)
        {
            // Unlike the notify callback, active is not checked here; DeleteContact checks it
            // instead.
            if (isDispose == true)
            {
                return 0;
            }

            try
            {
                Logger.Log.Debug("BlfStateChanged  uri: " + args.szUri + " state: " + args.iState + " code: " + args.iCode);

                // An unsubscribed state or any code of 300 or above, e.g. 404 or 486, drops the
                // contact with resend false, so Restart does not add it again; a 200 keeps it.
                if (args.iState == Library.SP_ProfileBlfStatus.SP_PSS_UNSUBSCRIBED || args.iCode >= 300)
                {
                    DeleteContact(args.szUri, args, false);
                }

            }
            catch (Exception e)
            {
                Logger.Log.Error(this + ". ProfileBlfStateChangedCallback: " + e.Message);
            }
            return 0;
        }

        /// <summary>
        /// Выполняем обновление состояния 
        /// </summary>
        private void NotifyStateUser(Library.SP_ProfileBlfNotifyArgs arg)
        {
            // конвертируем sip в нормальный вид
            string domain;
            string sip;
            // The user is looked up in Notebook by the parsed number; if parsing fails or the
            // number is empty, nothing happens and nothing is logged.
            if (Library.TryParseUri(arg.szUri, out sip, out domain))
            {
                if (!String.IsNullOrEmpty(sip))
                {
                    // находим пользователя
                    User user = userManager.FindUser(userManager.Notebook, sip);
                    if (user != null)
                    {
                        if (arg.szState == "early")
                        {
                            user.State = User.NotifyResult.early;
                        }

                        else if (arg.szState == "confirmed")
                        {
                            user.State = User.NotifyResult.confirmed;
                        }
                        else if (arg.szState == "terminated")
                        {
                            user.State = User.NotifyResult.terminated;
                        }
                        else
                        {
                            // Any state other than early, confirmed and terminated resets the user
                            // to none.
                            user.State = User.NotifyResult.none;
                        }


                        Logger.Log.Debug(string.Format("{0}. NotifyState number: {1} name: {2} state: {3}", this, user.SipNumber,user.Name, user.State));
                    }
                    else
                    {
                        Logger.Log.Error(string.Format("{0}. NotifyState user not found number: {1} state: {2}", this, arg.szUri, arg.szState));
                    }
                }
            }
        }

        public void Restart()
        {
            // Does nothing unless subscribing is enabled, the object is started and not closed,
            // and a user manager is set.
            if (!config.EnableSubcribe || isDispose || !active || userManager == null)
            {
                return;
            }

            // time for restart
            if ((DateTime.UtcNow - timeStart).TotalMilliseconds >= config.BlfTimeOutMilisecond)
            {
                try
                {
                    for (int i = 0; i < userManager.BaseUsers.Count; i++)
                    {
                        if (userManager.BaseUsers[i].ReSendSubscribe)
                        {
                            // AddContact applies its own checks, so only users who want notify
                            // state and are not already in BLF are added.
                            AddContact(userManager.BaseUsers[i]);
                        }
                    }
                }
                catch (Exception e)
                {
                    Logger.Log.Error(this + ". Restart: " + e.Message);
                }

                timeStart = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Start
        /// </summary>
        public void Start()
        {
            if (config.EnableSubcribe == true && active == false && !isDispose)
            {
                Logger.Log.Debug(this + ". Start");
                active = true;
                // Resetting the timer makes the Restart call below subscribe at once.
                timeStart = DateTime.MinValue;

                Restart();
            }
        }

        /// <summary>
        /// Stop
        /// </summary>
        public void Stop()
        {
            if (active == true && !isDispose)
            {
                // Each user is removed with resend true, so a later Start adds it again, while
                // active is still true, because DeleteContact does nothing when inactive.
                for (int i = 0; i < userManager.BaseUsers.Count; i++)
                {
                    DeleteContact(userManager.BaseUsers[i], true);
                }
                active = false;
                Logger.Log.Debug(this + ". Stop");
            }
        }

        /// <summary>
        /// Очистка перед закрытием программы
        /// </summary>
        public void Close()
        {
            if (!isDispose)
            {
                // Stop must run before isDispose is set, since Stop does nothing once it is true.
                Stop();
                isDispose = true;
                Logger.Log.Debug(this + ". Close");
            }
        }

        /// <summary>
        /// Add contact to BLF
        /// </summary>
        public void AddContact(User user)
        {
            // A user is added only when active, wanting notify state, not yet in BLF and marked
            // for resend.
            if (active == true && user.IsNotifyState == true && user.IncludeToBLF == false && user.ReSendSubscribe == true)
            {
                Logger.Log.Debug(string.Format("{0}. AddContact number: {1} name: {2}", this, user.SipNumber, user.Name));
                Library.SP_Result result = Library.SP_Result.SP_R_OK;
                // Flags are set before the native call; on failure only IncludeToBLF is restored,
                // so ReSendSubscribe stays false and Restart does not pick the user up again.
                user.IncludeToBLF = true;
                user.ReSendSubscribe = false;
                result = Library.SP_ProfileAddBlfContact(profile, user.SipNumber);
                if (result != Library.SP_Result.SP_R_OK)
                {
                    user.IncludeToBLF = false;
                    Logger.Log.Error(this + ".AddContact error: " + result);
                }
            }
        }

        /// <summary>
        /// Delete contact from BLF
        /// </summary>
        public void DeleteContact(User user, bool resend)
        {
            // Only users currently in BLF are removed; the flags are cleared before the native
            // call and stay cleared even if removal fails.
            if (active == true && user.IncludeToBLF == true)
            {
                Logger.Log.Debug(string.Format("{0}. DeleteContact number: {1} name: {2}", this, user.SipNumber, user.Name));
                Library.SP_Result result = Library.SP_Result.SP_R_OK;
                user.IncludeToBLF = false;
                user.State = User.NotifyResult.none;
                // resend decides whether Restart adds the user again: Stop passes true, and the
                // state-change callback passes false.
                user.ReSendSubscribe = resend;
                result = Library.SP_ProfileRemoveBlfContact(profile, user.SipNumber);
                if (result != Library.SP_Result.SP_R_OK)
                {
                    Logger.Log.Error(this + ".DeleteContact error: " + result);
                }
            }
        }


        public void DeleteContact(string uri, Library.SP_ProfileBlfStateArgs arg, bool resend)
        {

            string domain;
            string sip;
            // Looks the user up in BaseUsers and stores the state arguments on it before removing;
            // an unparsable URI or an unknown user leaves everything unchanged.
            if (Library.TryParseUri(uri, out sip, out domain))
            {
                if (!String.IsNullOrEmpty(sip))
                {
                    // находим пользователя
                    User user = userManager.FindUser(userManager.BaseUsers, sip);
                    if (user != null)
                    {
                        user.BlfStateArgs = arg;
                        DeleteContact(user, resend);
                    }
                }
            }
        }

        #endregion

        #region Static variables

        /// <summary>
        /// Native function pointers for the registered callbacks, set in the constructor.
        /// </summary>
        static IntPtr intPtrProfileBlfNotifyCallback = IntPtr.Zero;

        static IntPtr intPtrProfileBlfStateChangedCallback = IntPtr.Zero;        
        #endregion

    }
}
