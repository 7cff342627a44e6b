/*
 * Runs the main window of a softphone. It ties a call engine (Core), a contact and call-history
 * manager, an optional XMPP messenger and an optional USB handset to one WPF window. The
 * constructor restores the saved geometry, and Init subscribes to engine events. Window_Loaded
 * then binds routed commands, starts a 50 ms thread-pool timer and begins registration. Engine,
 * messenger, web-access and handset callbacks are handed to the window's Dispatcher with
 * BeginInvoke, and the Invoke* methods they post update the buttons, the shared handset state
 * tubeState and the video bitmaps. The button layout moves between ButtonToIdle, ButtonToInvite
 * and ButtonToTalk as calls start and end, while DoWorkTimer polls shared flags and PhoneClose
 * detaches events and shuts the parts down in turn.
 */
using System;
using System.IO;
using System.Windows;
using System.Threading;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Globalization;
using System.Diagnostics;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Input;
using UsbPhoneInterface;
using System.ComponentModel;
using System.Windows.Media.Animation;
using Phone.Net;
using static Phone.Net.Library;
using RemoteAccess;
using System.Windows.Documents;
using System.Collections.ObjectModel;
using Messenger;

namespace Telephone
{
    /// <summary>
    /// Окно телефона
    /// </summary>
    public partial class PhoneWindow : Window, IPhone
    {
        #region Свойства

        /// <summary>
        /// Список режимов вывода изображения
        /// </summary>
        public ObservableCollection<ScreenViewItem> ScreenModesList
        {
            // Design adds the entries in a fixed order, and SetLanguage relabels them by position
            // 0 to 5. SetLanguage must therefore not run before Design has filled the list, and
            // the two must change together.
            get { return screenModesList; }
        }

        #endregion

        #region Переменные

        /// <summary>
        /// Holds the current ScreenMode, the last non-full-screen mode and the last window
        /// rectangle. The combo box, size and state handlers all route mode changes through it.
        /// </summary>
        ScreenModel screenModel;
        /// <summary>
        /// Set at the start of PhoneClose. From then on GetPreviewVideo and GetReceiveVideo stop
        /// posting frames to the dispatcher.
        /// </summary>
        bool isClose;
        Core phoneCore;
        Manager configManager;
        UserManager userManager;
        IncomingCall incomingCallWindow;
        TransferWindow transferWindow;
        NotifyWindow notifyWindow;
        TrayIcon trayIcon;
        /// <summary>
        /// Tab that was open before a call. ButtonToInvite saves it and switches to tab 0, and
        /// ButtonToIdle selects it again when the call ends.
        /// </summary>
        int lastTabIndex;
        /// <summary>
        /// Extra seconds added to the 1 s handset refresh period in DoWorkTimer.
        /// Invoke_phoneCore_onSessionStateChange sets it to 3 when a call ends, and the next
        /// refresh puts it back to 0.
        /// </summary>
        long usbTimerDelay;
        /// <summary>
        /// Every change of textBoxNumber sets this to manual, and pressing the answer button resets
        /// it to none. In manual mode buttonAswerCall_Click dials even an empty box, so InviteCall
        /// reports the empty number; in any other mode an empty box is ignored.
        /// buttonAutoCall_Click takes the typed number as the redial suffix only in manual mode.
        /// </summary>
        SelectCall selectCall;
        /// <summary>
        /// True between the first and second press of the transfer command. The first press holds
        /// the call and opens TransferWindow, and the second sends the DTMF string and clears the
        /// flag. Hold and Conference clear it too, and SetNumberForTransfer fills the transfer
        /// window only while it is true.
        /// </summary>
        bool transferEnable;
        /// <summary>
        /// Thread-pool timer created in Window_Loaded with no start delay and a 50 ms period. Its
        /// callback only posts DoWorkTimer to the dispatcher.
        /// </summary>
        System.Threading.Timer mainTimer;
        /// <summary>
        /// Gate checked by DoWorkTimer. PhoneClose clears it before disposing the timer, so ticks
        /// already queued on the dispatcher do nothing.
        /// </summary>
        bool mainTimerWork;
        /// <summary>
        /// Number suffix for auto-redial. The dialled number is Config.AutoRingingNumber followed
        /// by this value, so a prefix of 9 and a suffix of 123 give 9123. ButtonToIdle clears it
        /// unless auto-redial is still on.
        /// </summary>
        string autoRingingNumber;
        /// <summary>
        /// Switch for the auto-redial loop. buttonAutoCall_Click turns it on.
        /// buttonTerminate_Click, a non-486 busy result in InvokeCallBusy and a non-486 termination
        /// in InvokeTerminateCall turn it off.
        /// </summary>
        bool EnableAutoRinging;
        /// <summary>
        /// Incremented by each AutoRinging call, whether or not a call was placed.
        /// </summary>
        int countAutoRinging;
        /// <summary>
        /// InvokeCallBusy arms this when a redialled call gets result 486. DoWorkTimer consumes it
        /// once no session is active and redials if the loop is still on.
        /// </summary>
        bool enableRetryRinging;
        /// <summary>
        /// Copy of the seven SIP account fields, taken by ConfigPhone before the settings dialog
        /// opens. IsSameSipConfig compares it afterwards to decide whether to register again.
        /// </summary>
        Configuration bufConfig;
        /// <summary>
        /// Stored so that PhoneClose can remove from access.OnDelegateAccess the same handler
        /// instance that Init added.
        /// </summary>
        UserAccess.DelegateAccess EventAccess;
        /// <summary>
        /// Built once in the constructor and reused for every BeginInvoke from the matching engine
        /// event, so posting does not create a new delegate each time. They are created before Init
        /// subscribes to the engine.
        /// </summary>
        DelegateProfileChange delegateInvokeEventProfileStatus;
        DelegateCallChange delegateInvokeAnsweredCall;
        DelegateCallChange delegateInvokeIcomingCall;
        DelegateCallChange delegateInvokeTerminateCall;
        XmppClient.MessageReceiveHandler delegateMessageReceive;
        XmppClient messenger;
        MessengerWindow messengerWindow;
        XmppClient.StateChange delegateMessengerState;
        /// <summary>
        /// Arms two checks in DoWorkTimer: the 8 s registration timeout and the 10 s auto-hide of
        /// panelConnectProgress. It is set after a non-registered status or an access-denied
        /// message, and cleared when the panel hides or is closed by hand.
        /// </summary>
        bool enableStartHideConnectPanel;
        /// <summary>
        /// Null when no handset was found or USB support is off; every use is guarded by a null
        /// check.
        /// </summary>
        IUsbPhone usbPhone;
        /// <summary>
        /// True while digits are being typed with a handset attached. DoWorkTimer dials the typed
        /// number after a 3 s pause if the handset is off the hook and no call is active.
        /// </summary>
        bool IsInputNumber;
        /// <summary>
        /// Last hook state the handset reported through Invoke_HookSwitch; true means off the hook.
        /// </summary>
        bool isTubeOn;
        /// <summary>
        /// Counts each preview frame and each received frame that reaches the drawing code.
        /// </summary>
        int countFrameVideoPrev;
        int countFrameVideoReceive;
        /// <summary>
        /// Target bitmaps for local and remote video. Each is reused while incoming frames keep the
        /// same width and height, and replaced when the size changes. ButtonToIdle drops the
        /// received one at the end of a call.
        /// </summary>
        WriteableBitmap bmPreview;
        WriteableBitmap bmReceive;
        /// <summary>
        /// Rectangles covering the whole of bmPreview and bmReceive. They are rebuilt together with
        /// the bitmaps and passed to WritePixels.
        /// </summary>
        Int32Rect bmPreviewRect;
        Int32Rect bmReceiveRect;
        WinApi.HookProc myCallbackDelegate;
        GraphicsControlHost ghost;

        /// <summary>
        /// Web-access client that fetches SIP credentials from the selected provider. LoginWeb
        /// fills it and starts the request, and the answer comes back through
        /// access_OnDelegateAccess.
        /// </summary>
        RemoteAccess.UserAccess access = new RemoteAccess.UserAccess();

        /// <summary>
        /// Single shared state object for the handset display. The incoming, outgoing, session,
        /// profile and timer code each set its fields and then push it with usbPhone.OnTimer.
        /// </summary>
        PhoneState tubeState = new PhoneState();
        /// <summary>
        /// Time of the last handset refresh. Starting at MinValue makes the first timer tick that
        /// has a handset refresh it at once.
        /// </summary>
        DateTime timerUSB = DateTime.MinValue;

        DateTime reloadTime = DateTime.MinValue;

        DateTime autoRingingTime = DateTime.MinValue;
        DateTime timeStartAutoRinging = DateTime.MinValue;

        ObservableCollection<ScreenViewItem> screenModesList = new ObservableCollection<ScreenViewItem>();

        /// <summary>
        /// Whether the side control panel is shown. butControlPanelVisible_Click toggles it, and so
        /// does MaximazeWindow when F11 asks to hide the panel.
        /// </summary>
        bool IsViewControlPanel = true;
        /// <summary>
        /// One storyboard shared by HideControlPanel and UnHideControlPanel, so ViewControlPanel
        /// can stop a slide in progress before starting the opposite one.
        /// </summary>
        Storyboard storyboardControlPanel = new Storyboard();

        /// <summary>
        /// Formats used for both bitmap creation and stride: Bgr24 for SP_PF_BGR24 frames and
        /// Bgra32 for SP_PF_ARGB frames.
        /// </summary>
        PixelFormat pf_bgr24 = PixelFormats.Bgr24;
        PixelFormat pf_bgra32 = PixelFormats.Bgra32;
        /// <summary>
        /// Width the call buttons return to in ToNormalMode. Design replaces it with the button's
        /// width from markup when that width is positive.
        /// </summary>
        double buttonNormalWidth = 55.0;
        /// <summary>
        /// Time of the last dial-string change with a handset attached. DoWorkTimer measures the 3
        /// s dial pause from it.
        /// </summary>
        DateTime lastTimeInputKeyFromUSBPhone = DateTime.MinValue;
        /// <summary>
        /// Start of the 10 s auto-hide period for panelConnectProgress. InvokeEventProfileStatus
        /// stamps it, and so does DoWorkTimer when it hides the panel.
        /// </summary>
        DateTime hideConnectPanelTime = DateTime.MinValue;

        /// <summary>
        /// Padding for the call buttons. The normal layout leaves 20 units at the bottom; the
        /// full-screen layout uses 1 on every side and also blanks the button text.
        /// </summary>
        Thickness marginNormal = new Thickness(1, 1, 1, 20);
        Thickness marginFull = new Thickness(1, 1, 1, 1);

        /// <summary>
        /// Scaling mode applied to both video images after each frame, exposed through ScMode.
        /// </summary>
        BitmapScalingMode scMode = BitmapScalingMode.LowQuality;

        /// <summary>
        /// Native video window handle that SetVideoWindow last embedded. A repeated handle is not
        /// reparented again.
        /// </summary>
        IntPtr WindowVideoHandle_Last = IntPtr.Zero;

        #endregion

        #region Конструкторы
        /// <summary>
        /// Loads the configuration before InitializeComponent so the window can be sized and placed
        /// from it. It then seeds ScreenModel with the saved rectangle, creates the tray icon and
        /// the marshalling delegates, and calls Init. The order matters: Init subscribes the engine
        /// events whose handlers post the delegates built here.
        /// </summary>
        public PhoneWindow()
        {
            // The Manager instance is taken from the application resources under this key, so the
            // window shares the instance registered there.
            string dataManager = "ManagerDataSource";
            Object configManagerRes = App.Current.TryFindResource(dataManager);
            if (configManagerRes != null && (configManagerRes is Manager))
            {
                configManager = (Manager)configManagerRes;
                // Both config files live in App.applicationConfigPath, and Load reads them before
                // any setting below is used.
                configManager.ConfigFile = App.applicationConfigPath + "\\config.xml";
                configManager.stdfilename = App.applicationConfigPath + "\\stdconfig.xml";
                configManager.Load();
            }

            // Named controls such as panelConnectProgress and labelVersion exist only after this
            // call.
            InitializeComponent();

            Grid.SetColumn(panelConnectProgress, 2);

            Width = configManager.Config.MainWindowWidth;
            Height = configManager.Config.MainWindowHeigth;

            // Negative saved coordinates are clamped to 0 and written back into the config. A
            // position such as X = -8 therefore opens at the left edge and is saved that way on
            // exit.
            if (configManager.Config.MainWindowLocationX < 0) { configManager.Config.MainWindowLocationX = 0; }
            if (configManager.Config.MainWindowLocationY < 0) { configManager.Config.MainWindowLocationY = 0; }

            Left = configManager.Config.MainWindowLocationX;
            Top = configManager.Config.MainWindowLocationY;
            // The window handle does not exist yet, and SourceInitialized is the first point where
            // a message hook can be attached.
            SourceInitialized += new EventHandler(PhoneWindow_SourceInitialized);
            screenModel = new ScreenModel(this);
            // Seeds the screen model with the saved geometry, so a later return from full screen
            // has a rectangle to go back to.
            ScreenModel.Rect lastRect = new ScreenModel.Rect();
            lastRect.Height = configManager.Config.MainWindowHeigth;
            lastRect.Width = configManager.Config.MainWindowWidth;
            lastRect.X = configManager.Config.MainWindowLocationX;
            lastRect.Y = configManager.Config.MainWindowLocationY;
            screenModel.LastSizemode = lastRect;

            trayIcon = new TrayIcon();
            trayIcon.Mainwindow = this;

            Title = "Телефон";
            Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            labelVersion.Content = "beta " + ver.Major.ToString() + "." + ver.Minor.ToString() + "." + ver.Build.ToString() + " (R)";

            delegateInvokeGetPreviewVideo = new DelegateVideoCallback(InvokeGetPreviewVideo);
            delegateInvokeGetReceiveVideo = new DelegateVideoCallback(InvokeGetReceiveVideo);

            delegateInvokeEventProfileStatus = new DelegateProfileChange(InvokeEventProfileStatus);
            delegateInvokeAnsweredCall = new DelegateCallChange(InvokeAnsweredCall);
            delegateInvokeIcomingCall = new DelegateCallChange(InvokeIcomingCall);
            delegateInvokeTerminateCall = new DelegateCallChange(InvokeTerminateCall);

            delegateFillImage = new Phone.Net.Core.DelegateFillImage(Invoke_phoneCore_OnFillImage);

            // The handset display starts in Idle until a profile or call event changes it.
            tubeState.State = UsbPhoneInterface.State.Idle;


            Init();


        }

        private void PhoneWindow_SourceInitialized(object sender, EventArgs e)
        {
            // The HwndSource of this window receives each Win32 message before WPF does, and Hook
            // decides whether default handling goes ahead.
            HwndSource hwndSource = (HwndSource)PresentationSource.FromVisual(this);
            hwndSource.AddHook(Hook);
        }

        /// <summary>
        /// Keeps the screen saver and monitor power-off away during a call. It matches
        /// WM_SYSCOMMAND requests for SC_SCREENSAVE or SC_MONITORPOWER and sets handled when the
        /// engine has an active session, which stops default processing of the request. With no
        /// active session, or for any other message, handled stays false and the message goes on as
        /// normal.
        /// </summary>
        private IntPtr Hook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == WM_SYSCOMMAND)
            {
                // The mask clears the low four bits of wParam before comparing, so 0xF142, for
                // example, still matches SC_SCREENSAVE.
                if (((long)wParam & 0xFFF0) == SC_SCREENSAVE ||
                     ((long)wParam & 0xFFF0) == SC_MONITORPOWER)
                {
                    if (phoneCore != null && phoneCore.ActiveSession != null)
                    {
                        handled = true;
                    }
                }
            }

            return IntPtr.Zero;
        }

        /// <summary>
        /// Win32 message and system-command values compared in Hook.
        /// </summary>
        private const int WM_SYSCOMMAND = 0x0112;
        private const int SC_SCREENSAVE = 0xF140;
        private const int SC_MONITORPOWER = 0xF170;

        /// <summary>
        /// Second stage of start-up. It applies the saved screen mode, takes the Core instance from
        /// the application resources, gives it the shared configuration and subscribes each engine
        /// event to a handler that posts work to the dispatcher. It then builds the helper windows,
        /// the user manager and its list bindings, and, when enabled, the messenger and USB
        /// handset. If the Manager or the Core resource is missing, start-up is treated as fatal
        /// and the application shuts down with exit code 1.
        /// </summary>
        private void Init()
        {
            bool InitCompleace = true;

            string dataManager = "ManagerDataSource";
            Object phoneCoreRes = null;

            if (configManager != null)
            {
                // Compact is the fallback when the saved value cannot be read.
                ScreenMode scrMode = ScreenMode.Compact;
                try
                {
                    scrMode = (ScreenMode)configManager.Config.ScreenMode;
                }
                catch
                {
                    scrMode = ScreenMode.Compact;
                }
                screenModel.SMode = scrMode;
                // The combo box index is the numeric ScreenMode value. The SelectionChanged
                // handler is attached only at the end of Window_Loaded, so this assignment neither
                // calls screenModel.Change nor writes the config.
                comboBoxScreenMode.SelectedIndex = (int)scrMode;
                if (screenModel.SMode == ScreenMode.FullScreen)
                {
                    // Full screen is shown as a maximized window, and phoneW_StateChanged later
                    // maps Maximized back to FullScreen.
                    WindowState = WindowState.Maximized;
                }

                dataManager = "PhoneCoreDataSource";

                phoneCoreRes = App.Current.TryFindResource(dataManager);
                if (phoneCoreRes != null && (phoneCoreRes is Core))
                {
                    phoneCore = (Core)phoneCoreRes;

                    // Core and Manager share one Configuration object, so a setting changed
                    // through either is seen by both.
                    phoneCore.Config = configManager.Config;

                    phoneCore.Init(App.applicationConfigPath);

                    // Each handler below only re-posts its arguments to the dispatcher. The real
                    // work is in the matching Invoke* method, which runs on the window's thread.
                    phoneCore.EventIncomingCall += new DelegateCallChange(EventIcomingCall);
                    phoneCore.EventTerminateCall += new DelegateCallChange(EventTerminateCall);
                    phoneCore.EventAnsweredCall += new DelegateCallChange(EventAnsweredCall);
                    phoneCore.EventCallBusyHere += new DelegateCallChange(EventCallBusy);
                    phoneCore.EventProfileChange += new DelegateProfileChange(EventProfileStatus);
                    phoneCore.EventAccessDeniedToSwitch += new DelegateMessageShow(phoneCore_EventAccessDeniedToSwith);
                    phoneCore.OnFillImage += new Phone.Net.Core.DelegateFillImage(phoneCore_OnFillImage);
                    phoneCore.onSessionStateChange += new DelegateCallChangeArg(phoneCore_onSessionStateChange);

                    phoneCore.EventReceiveFrameCallback += new DelegateVideoCallback(GetReceiveVideo);
                    phoneCore.EventPrevFrameCallback += new DelegateVideoCallback(GetPreviewVideo);
                    phoneCore.OnShowVideoWindow += new Core.ShowVideoWindow(phoneCore_OnShowVideoWindow);

                    phoneCore.OnMediaChange += new DelegateStateChange(phoneCore_OnMediaChange);

                    phoneCore.EventIncomingCallAutoAnswer += new DelegateCallIncoming(phoneCore_EventIncomingCallAutoAnswer);


                    // The incoming-call and transfer windows are created once and reused for every
                    // call; PhoneClose sets IsClose before closing them.
                    incomingCallWindow = new IncomingCall(phoneCore, this);
                    transferWindow = new TransferWindow(phoneCore);

                    EventAccess = new UserAccess.DelegateAccess(access_OnDelegateAccess);
                    access.OnDelegateAccess += EventAccess;

                    // The same UserManager goes to the engine and to its subscription component,
                    // so contact and history changes made by any of them show in the bound lists.
                    userManager = new UserManager();
                    userManager.Config = configManager.Config;
                    phoneCore.UserManager = userManager;
                    phoneCore.Subscribe.UserManager = userManager;

                    listBoxAbonent.DataContext = userManager;
                    listBoxAbonent.ItemsSource = userManager.Notebook;

                    listBoxHistory.DataContext = userManager;
                    listBoxHistory.ItemsSource = userManager.HistoryUsers;

                    listBoxQueue.DataContext = userManager;
                    listBoxQueue.ItemsSource = userManager.QueueUsers;

                    notifyWindow = new NotifyWindow(phoneCore);

                    // The messenger is created only when XMPP is enabled. ConfigPhone may create
                    // it later if the setting is turned on.
                    if (configManager.Config.EnableXmpp)
                    {
                        InitMessenger();
                    }

                    if (trayIcon != null)
                    {
                        trayIcon.Setlanguage();
                    }


                    // The handset is opened only when the config enables it, and SelectUSBPhone
                    // leaves usbPhone null if none is found.
                    if (phoneCore != null && phoneCore.Config.EnableUSBTube)
                    {
                        SelectUSBPhone(phoneCore.Config.SelectUSBTube);
                    }
                }
                else
                {
                    InitCompleace = false;
                }
            }
            else
            {
                InitCompleace = false;
            }

            // Reached when the Manager or Core resource is missing: the error is shown, the log
            // closed and the application ends with exit code 1.
            if (!InitCompleace)
            {
                Logger.ShowError(this + " Fatal error Application is shutdown...");
                Logger.Log.Close();
                Application.Current.Shutdown(1);
            }
        }

        /// <summary>
        /// Posts the engine's image callback to the dispatcher with the delegate built in the
        /// constructor.
        /// </summary>
        void phoneCore_OnFillImage(WriteableBitmap bm)
        {
            this.Dispatcher.BeginInvoke(delegateFillImage, bm);
        }

        Phone.Net.Core.DelegateFillImage delegateFillImage;

        void Invoke_phoneCore_OnFillImage(WriteableBitmap bm)
        {
            
        }

        /// <summary>
        /// Binds a routed command to a handler on the window itself, so a command raised by any
        /// element inside the window, such as a list item, bubbles up to it. The handlers read the
        /// item from e.OriginalSource and its DataContext.
        /// </summary>
        public void AddCommand(System.Windows.Input.ICommand command, System.Windows.Input.ExecutedRoutedEventHandler method)
        {
            CommandBinding bind = new CommandBinding(command);
            bind.Executed += method;
            this.CommandBindings.Add(bind);
        }

        /// <summary>
        /// Можно ли регистрировать
        /// </summary>
        private void Registration()
        {
            // Chooses how to register at start-up. With web requests enabled it fetches
            // credentials from the provider, either automatically or after AccessWindow.
            // Otherwise, if a SIP account is configured, it registers directly or after
            // SipAccessWindow. With neither it opens the settings window on page 1, and a null
            // Config does nothing.
            if (configManager.Config != null)
            {
                if (configManager.Config.EnableWebRequest)
                {
                    if (configManager.Config.EnableConnectAutomat)
                    {
                        LoginWeb();
                    }
                    else
                    {
                        ViewWebregistration();
                    }
                }
                else
                {
                    if (configManager.Config.IsSipConfig())
                    {
                        if (configManager.Config.EnableConnectAutomat)
                        {
                            LoginSIP();
                        }
                        else
                        {
                            ViewSIPregistration();
                        }
                    }
                    else
                    {
                        ConfigPhone(1);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the SIP account dialog over the main window. Only an OK result saves the edited
        /// config and starts SIP registration; Cancel or closing leaves everything unchanged.
        /// </summary>
        private void ViewSIPregistration()
        {
            SipAccessWindow ac = new SipAccessWindow(configManager.Config);
            ac.Owner = this;
            bool? res = ac.ShowDialog();

            if (res != null && res.Value == true)
            {
                configManager.Save();

                LoginSIP();
            }
            ac = null;
        }

        /// <summary>
        /// Shows the provider login dialog. On OK, LoginWeb copies the entered provider and proxy
        /// settings into access and saves the config itself.
        /// </summary>
        private void ViewWebregistration()
        {
            AccessWindow ac = new AccessWindow(configManager.Config);
            ac.Owner = this;
            bool? res = ac.ShowDialog();

            if (res != null && res.Value == true)
            {
                LoginWeb();
            }
            ac = null;
        }

        /// <summary>
        /// Starts the credential request to the web provider. The stored SIP account is cleared
        /// first, so the fields are filled only from the provider's answer. Provider and proxy
        /// settings are copied into access, the config is saved and the progress panel is shown,
        /// and the result arrives later through access_OnDelegateAccess. When no provider is
        /// selected, only the SIP account is cleared and no request starts.
        /// </summary>
        private void LoginWeb()
        {
            configManager.Config.ClearSipAccaunt();

            if (configManager.Config.SelectProvider != null)
            {
                access.Web_url = configManager.Config.SelectProvider.Url;
                access.Web_login = configManager.Config.SelectProvider.Web_login;
                access.Web_password = configManager.Config.SelectProvider.Web_password;

                access.prox_password = configManager.Config.Prox_password;
                access.proxy_address = configManager.Config.Proxy_address;
                access.proxy_username = configManager.Config.Proxy_username;

                access.enableProxy = configManager.Config.EnableProxy;
                access.enableProxyAutorization = configManager.Config.EnableProxyAutorization;

                configManager.Save();

                panelConnectProgress.Visibility = Visibility.Visible;

                access.GetAccess();
            }
        }

        /// <summary>
        /// Registers the SIP account when SIP registration is enabled. The three required fields
        /// are checked together, and every missing one goes into a single error text; an empty
        /// server and an empty password give one message naming both. Only when all three are
        /// present are the progress panel shown and Login called. The outcome comes back through
        /// EventProfileStatus.
        /// </summary>
        private void LoginSIP()
        {
            if (configManager.Config.EnabledSIPRegistration)
            {
                bool IsCompleace = true;

                string error = LocalizationLanguage.L.mes_registrationError + ":" + Environment.NewLine;

                if (String.IsNullOrEmpty(phoneCore.Config.SipServerRegistrar))
                {
                    error += LocalizationLanguage.L.mes_EmptyParam + " " + LocalizationLanguage.L.labelServer + Environment.NewLine;
                    IsCompleace = false;
                }
                if (String.IsNullOrEmpty(phoneCore.Config.SipID))
                {
                    error += LocalizationLanguage.L.mes_EmptyParam + " " + LocalizationLanguage.L.labelLogin + Environment.NewLine;
                    IsCompleace = false;
                }
                if (String.IsNullOrEmpty(phoneCore.Config.SipPassword))
                {
                    error += LocalizationLanguage.L.mes_EmptyParam + " " + LocalizationLanguage.L.labelPassword;
                    IsCompleace = false;
                }
                if (IsCompleace)
                {
                    // InvokeEventProfileStatus turns this text red on a failed attempt, so each
                    // new attempt starts in black.
                    tbConnectProgress.Foreground = System.Windows.Media.Brushes.Black;
                    panelConnectProgress.Visibility = Visibility.Visible;
                    tbConnectProgress.Text = LocalizationLanguage.L.tbConnectProgress;
                    phoneCore.Login();
                }
                else
                {
                    Logger.ShowError(error);
                }
            }
        }

        /// <summary>
        /// Posts an engine access-denied message to the dispatcher. DoWorkTimer's registration
        /// timeout also uses this path to show its error.
        /// </summary>
        private void phoneCore_EventAccessDeniedToSwith(string message)
        {
            this.Dispatcher.BeginInvoke(new DelegateMessageShow(InvokephoneCore_EventAccessDeniedToSwith), message);
        }

        private void InvokephoneCore_EventAccessDeniedToSwith(string message)
        {
            // The message stays in the progress panel and the timer auto-hide is armed.
            // hideConnectPanelTime is not stamped here, so the 10 s are counted from its last
            // value.
            panelConnectProgress.Visibility = Visibility.Visible;
            enableStartHideConnectPanel = true;
            tbConnectProgress.Text = message;
        }
        #endregion

        #region Обработчики событий

        /// <summary>
        /// Completes start-up once the window is laid out. Design must run before SetLanguage
        /// touches the screen-mode list, and the commands are bound before any list item can raise
        /// them. The timer starts with no delay and a 50 ms period, and Registration runs after the
        /// devices are refreshed. The location, state, size and combo-box handlers are attached
        /// only at the end, so layout changes during start-up do not overwrite the saved geometry
        /// or screen mode.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            screenModel.GetCurrentDPI();
            screenModel.enablePositionChangeWidth = true;

            Design();

            AddCommand(PhoneCommands.Hold, Hold);
            AddCommand(PhoneCommands.Transfer, Transfer);
            AddCommand(PhoneCommands.Conference, Conference);
            AddCommand(PhoneCommands.EditUser, EditUser);
            AddCommand(PhoneCommands.AddUser, AddEditUser);
            AddCommand(PhoneCommands.DeleteUser, DeleteUser);
            AddCommand(PhoneCommands.MessagerShow, MessengerShow);
            AddCommand(PhoneCommands.Call, CallCommand);
            AddCommand(PhoneCommands.CallWithVideo, CallWithVideoCommand);

            userManager.Run();

            incomingCallWindow.Owner = this;

            mainTimer = new System.Threading.Timer(CallbackTimer, null, 0, 50);
            mainTimerWork = true;

            if (messengerWindow != null)
            {
                messengerWindow.SetLanguage();
            }

            SetMessengerParams();

            if (phoneCore != null)
            {
                phoneCore.Config.UpdateDevice();
            }

            Registration();

            this.LocationChanged += new EventHandler(phoneW_LocationChanged);
            this.StateChanged += new EventHandler(phoneW_StateChanged);
            this.SizeChanged += new SizeChangedEventHandler(Window_SizeChanged);
            this.comboBoxScreenMode.SelectionChanged += new SelectionChangedEventHandler(cbScreenMode_SelectionChanged);
        }

        /// <summary>
        /// Opens the USB handset, closing any handset already open first. The window is passed to
        /// Init as the IPhone receiver for handset events. If Init returns false, the handset is
        /// closed and usbPhone reset to null; an exception is only logged.
        /// </summary>
        private void SelectUSBPhone(int index)
        {
            if (phoneCore != null)
            {
                try
                {
                    if (usbPhone != null)
                    {
                        usbPhone.Close();
                    }

                    usbPhone = new CX300Phone.UsbPhone();

                    if (usbPhone != null)
                    {
                        if (usbPhone.Init(this))
                        {
                            Logger.Log.Debug("Init usb phone");
                        }
                        else
                        {
                            Logger.Log.Debug("usb phone not found");
                            usbPhone.Close();
                            usbPhone = null;
                        }
                    }

                }
                catch (Exception ex)
                {
                    Logger.Log.Error("Init usb phone error: " + ex.ToString());
                }
            }
        }

        // This is the method to run when the timer is raised.

        private void CallbackTimer(Object param)
        {
            // Runs on a thread-pool thread every 50 ms. It only posts DoWorkTimer to the
            // dispatcher at Normal priority, so all the periodic work touches controls on the
            // window's thread. The string argument just fits Action<string>.
            this.Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Normal,
            new System.Action<string>(DoWorkTimer),
            "DoWork");

        }

        /// <summary>
        /// Главный таймер
        /// </summary>
        /// <param name="someArg"></param>
        private void DoWorkTimer(string someArg)
        {
            // Each tick works from one UtcNow reading. Ticks posted before PhoneClose still run,
            // so this gate makes them do nothing once closing has begun.
            if (mainTimerWork)
            {
                System.DateTime timeUTC = System.DateTime.UtcNow;

                if (enableStartHideConnectPanel)
                {
                    // Registration timeout. While the profile is not registered and a start time
                    // is recorded, 8 s without success ends the attempt. For example, a start at
                    // 12:00:00 and a tick at 12:00:08.02 give 8.02 s, so the start time is
                    // cleared, the profile set to SP_PS_DISABLED, the icon updated and the
                    // server-not-answering error shown through the access-denied path.
                    if (phoneCore.ProfileStatus != SP_ProfileStatus.SP_PS_REGISTERED && phoneCore.registrationStartTime != System.DateTime.MinValue)
                    {
                        TimeSpan ts = timeUTC - phoneCore.registrationStartTime;
                        if (ts.TotalSeconds >= 8)
                        {
                            phoneCore.registrationStartTime = DateTime.MinValue;
                            phoneCore.ProfileStatus = SP_ProfileStatus.SP_PS_DISABLED;
                            VoipStatus(phoneCore.ProfileStatus);
                            phoneCore_EventAccessDeniedToSwith(LocalizationLanguage.L.MessageHeader_Error+": "+ LocalizationLanguage.L.mes_serverNotAnswer);
                            Logger.Log.Error("registration sip error: server not answered");
                        }
                    }

                    // The connection panel auto-hides 10 s after hideConnectPanelTime, which
                    // InvokeEventProfileStatus sets on every non-OK status.
                    TimeSpan ts_hideConnectPanel = timeUTC - hideConnectPanelTime;
                    if (ts_hideConnectPanel.TotalSeconds >= 10)
                    {
                        hideConnectPanelTime = timeUTC;
                        enableStartHideConnectPanel = false;
                        panelConnectProgress.Visibility = Visibility.Collapsed;
                    }
                }

                // Dial by pause on the handset. Once the handset is off the hook, digits have been
                // typed and no call is active, 3 s without a new digit dials the text box. Input
                // typed at 10.0 s is dialled on the first tick at or after 13.0 s, and
                // IsInputNumber is cleared even when the box is empty.
                if (IsInputNumber && isTubeOn && phoneCore != null && phoneCore.ActiveSession == null)
                {
                    TimeSpan ts = timeUTC - lastTimeInputKeyFromUSBPhone;
                    if (ts.TotalSeconds >= 3)
                    {
                        IsInputNumber = false;
                        if (!String.IsNullOrEmpty(textBoxNumber.Text))
                        {
                            InviteCall(textBoxNumber.Text, "", false);
                        }
                    }
                }

                // After a busy answer during auto-redial the number is dialled again once the
                // busy call is gone. Terminate clears EnableAutoRinging and stops the loop.
                if (enableRetryRinging && phoneCore != null && phoneCore.ActiveSession == null)
                {
                    enableRetryRinging = false;
                    if (EnableAutoRinging)
                    {
                        AutoRinging();
                    }
                }

                if (usbPhone != null && phoneCore != null)
                {
                    try
                    {
                        // The handset display is refreshed every 1 + usbTimerDelay seconds. After a
                        // call ends usbTimerDelay is 3, so the next refresh comes 4 s after the
                        // previous one and then the period drops back to 1 s.
                        if (((timeUTC - timerUSB).TotalSeconds) >= (1 + usbTimerDelay))
                        {
                            usbTimerDelay = 0;
                            if (phoneCore.ActiveSession != null)
                            {
                                // The call time shown on the handset is measured from the
                                // session's UTC start time.
                                tubeState.CallTime = timeUTC - phoneCore.ActiveSession.TimeStartUTC;
                            }

                            if (tubeState != null)
                            {
                                usbPhone.OnTimer(tubeState);
                            }

                            // The stamp uses a fresh UtcNow rather than timeUTC, so time spent in
                            // OnTimer is not counted toward the next period.
                            timerUSB = System.DateTime.UtcNow;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log.Error(this + ".DoWorkTimer usbPhone error: " + ex.ToString());
                    }
                }
            }
        }


        /// <summary>
        /// Остановка воспроизведения
        /// </summary>
        /// <param name="sound"></param>
        public void StopSound(SoundType sound)
        {
            // Stops looping playback of the ringtone or message sound. One flag, isPlayRingtone,
            // covers both types, so nothing is sent unless PlaySound set it, and the stop then
            // goes only to the file of the type passed in. Two calls in a row send a single stop.
            if (isPlayRingtone)
            {
                isPlayRingtone = false;
                if (sound == SoundType.rington)
                {
                    phoneCore.PlayRingtone(configManager.Config.SoundFileRington, false);
                }
                if (sound == SoundType.message)
                {
                    phoneCore.PlayRingtone(configManager.Config.SoundFileMessage, false);
                }
            }
        }

        /// <summary>
        /// Воспроизвести мелодию
        /// </summary>
        /// <param name="sound"></param>
        public void PlaySound(SoundType sound)
        {
            // Starts the configured sound file for the given type with the true argument, and
            // records that a sound is playing so StopSound will act. Nothing happens without an
            // engine.
            if (phoneCore != null)
            {
                if (sound == SoundType.rington)
                {
                    phoneCore.PlayRingtone(configManager.Config.SoundFileRington, true);
                    isPlayRingtone = true;
                }
                if (sound == SoundType.message)
                {
                    phoneCore.PlayRingtone(configManager.Config.SoundFileMessage, true);
                    isPlayRingtone = true;
                }
            }
        }

        /// <summary>
        /// Prepares the window's look on load: the call-button width, the six screen-mode entries,
        /// the logo, the hidden progress panel, the localized texts, the idle button layout and the
        /// taskbar setting. SetLanguage depends on the entries added here and must come after them.
        /// </summary>
        private void Design()
        {

            // A non-positive width from markup falls back to 55.
            buttonNormalWidth = buttonAswerCall.Width;
            if (buttonNormalWidth <= 0)
            {
                buttonNormalWidth = 55;
            }

            screenModesList.Add(new ScreenViewItem(ScreenMode.User, "Image/ScreenMode5.png", LocalizationLanguage.L.screenModeUser));
            screenModesList.Add(new ScreenViewItem(ScreenMode.FullScreen, "Image/ScreenMode4.png", LocalizationLanguage.L.screenModeFullScreen));
            screenModesList.Add(new ScreenViewItem(ScreenMode.CompactVideoWithButton, "Image/ScreenMode3.png", LocalizationLanguage.L.screenCompactVideoWithButton));
            screenModesList.Add(new ScreenViewItem(ScreenMode.CompactWithButton, "Image/ScreenMode2.png", LocalizationLanguage.L.screenCompactWithButton));
            screenModesList.Add(new ScreenViewItem(ScreenMode.CompactVideo, "Image/ScreenMode1.png", LocalizationLanguage.L.screenCompactVideo));
            screenModesList.Add(new ScreenViewItem(ScreenMode.Compact, "Image/ScreenMode0.png", LocalizationLanguage.L.screenCompact));

            SetLogo();

            panelConnectProgress.Visibility = Visibility.Collapsed;

            labelVersion.FontSize = 14;

            SetLanguage();

            ButtonToIdle();

            this.ShowInTaskbar = configManager.Config.ShowInTaskbar;

        }

        /// <summary>
        /// Places the side control panel on the left or right by swapping the two main grid
        /// columns. The panel's column gets Auto width, and the column holding the video content
        /// takes the remaining space. The video images and the full-screen control panel move with
        /// border1.
        /// </summary>
        private void SetControlPanelLeft()
        {
            System.Windows.GridLengthConverter cnv = new GridLengthConverter();
            GridLength left = (GridLength)cnv.ConvertFromString("Auto");
            GridLength center = (GridLength)cnv.ConvertFromString("*");

            if (userManager.Config.ControlPanelLeft)
            {
                mainGrid.ColumnDefinitions[0].Width = left;
                mainGrid.ColumnDefinitions[1].Width = center;
                Grid.SetColumn(userControl, 0);
                Grid.SetColumn(border1, 1);

                Grid.SetColumn(contentReceiveVideo, 1);
                Grid.SetColumn(contentPreviewVideo, 1);
                Grid.SetColumn(panelControlFullScreen, 1);

            }
            else
            {
                mainGrid.ColumnDefinitions[0].Width = center;
                mainGrid.ColumnDefinitions[1].Width = left;
                Grid.SetColumn(userControl, 1);
                Grid.SetColumn(border1, 0);

                Grid.SetColumn(contentReceiveVideo, 0);
                Grid.SetColumn(contentPreviewVideo, 0);
                Grid.SetColumn(panelControlFullScreen, 0);
            }
        }

        /// <summary>
        /// Shows or hides the side panel with a 0.5 s margin slide. The running storyboard is
        /// stopped first, so a slide still in progress does not end on top of the new one. The
        /// button icon shows the new state, and its tooltip the action a further click would take.
        /// </summary>
        void ViewControlPanel(bool Value)
        {
            storyboardControlPanel.Stop();

            if (!Value)
            {
                HideControlPanel();
            }
            else
            {
                UnHideControlPanel();
            }


            if (Value)
            {
                butControlPanelVisible.BackImageSource = ImageButton.ChangeImage("Image/ControlPanel_Active.png");
                butControlPanelVisible.ToolTip = LocalizationLanguage.L.butControlPanelVisibleToolTipIdle;
            }
            else
            {
                butControlPanelVisible.BackImageSource = ImageButton.ChangeImage("Image/ControlPanel_Deactive.png");
                butControlPanelVisible.ToolTip = LocalizationLanguage.L.butControlPanelVisibleToolTipActive;
            }

        }
        /// <summary>
        /// Slides the panel in from a margin of minus its own width, on the side where it sits, to
        /// a zero margin. For a 250-wide panel on the right the margin runs from (0,0,-250,0) to
        /// (0,0,0,0) in 0.5 s. Nothing runs when the right margin is already 0.
        /// </summary>
        private void UnHideControlPanel()
        {
            ThicknessAnimation myThicknessAnimation;
            if (userControl.Margin.Right != 0)
            {
                myThicknessAnimation = new ThicknessAnimation();

                if (userManager.Config.ControlPanelLeft)
                {
                    myThicknessAnimation.From = new Thickness(-userControl.Width, 0, 0, 0);
                }
                else
                {
                    myThicknessAnimation.From = new Thickness(0, 0, -userControl.Width, 0);
                }
                myThicknessAnimation.To = new Thickness(0, 0, 0, 0);
                myThicknessAnimation.Duration = TimeSpan.FromSeconds(0.5);

                System.Windows.Media.Animation.Storyboard.SetTarget(myThicknessAnimation, userControl);
                System.Windows.Media.Animation.Storyboard.SetTargetProperty(myThicknessAnimation, new PropertyPath(FrameworkElement.MarginProperty));

                // Clearing the children replaces the previous animation, so the shared storyboard
                // holds only one at a time.
                storyboardControlPanel.Children.Clear();
                storyboardControlPanel.Children.Add(myThicknessAnimation);
                storyboardControlPanel.Begin();
            }
        }
        /// <summary>
        /// Reverse slide, from a zero margin to minus the panel width on its side; for a 250-wide
        /// panel on the left that is (0,0,0,0) to (-250,0,0,0). Nothing runs unless the right
        /// margin is 0.
        /// </summary>
        private void HideControlPanel()
        {
            ThicknessAnimation myThicknessAnimation;

            if (userControl.Margin.Right == 0)
            {
                myThicknessAnimation = new ThicknessAnimation();

                myThicknessAnimation.From = new Thickness(0, 0, 0, 0);
                if (userManager.Config.ControlPanelLeft)
                {
                    myThicknessAnimation.To = new Thickness(-userControl.Width, 0, 0, 0);
                }
                else
                {
                    myThicknessAnimation.To = new Thickness(0, 0, -userControl.Width, 0);
                }
                myThicknessAnimation.Duration = TimeSpan.FromSeconds(0.5);

                System.Windows.Media.Animation.Storyboard.SetTarget(myThicknessAnimation, userControl);
                System.Windows.Media.Animation.Storyboard.SetTargetProperty(myThicknessAnimation, new PropertyPath(FrameworkElement.MarginProperty));

                storyboardControlPanel.Children.Clear();
                storyboardControlPanel.Children.Add(myThicknessAnimation);
                storyboardControlPanel.Begin();
            }
        }

        /// <summary>
        /// Copies the texts currently shown by the controls into the localization object, field by
        /// field. A control whose text, header or tooltip is null stores null. SetLanguage works in
        /// the reverse direction.
        /// </summary>
        private void GetLanguage()
        {
            if (this.Title != null)
            {
                LocalizationLanguage.L.PhoneWindowTitle = this.Title.ToString();
            }
            else
            {
                LocalizationLanguage.L.PhoneWindowTitle = null;
            }
            if (this.butHold.Content != null)
            {
                LocalizationLanguage.L.butHold_Idle = this.butHold.Content.ToString();
            }
            else
            {
                LocalizationLanguage.L.butHold_Idle = null;
            }
            if (this.buttonAswerCall.Content != null)
            {
                LocalizationLanguage.L.buttonAswerCall_Idle = this.buttonAswerCall.Content.ToString();
            }
            else
            {
                LocalizationLanguage.L.buttonAswerCall_Idle = null;
            }
            if (this.buttonAutoCall.Content != null)
            {
                LocalizationLanguage.L.buttonAutoCall_Idle = this.buttonAutoCall.Content.ToString();
            }
            else
            {
                LocalizationLanguage.L.buttonAutoCall_Idle = null;
            }
            if (this.buttonClose.Content != null)
            {
                LocalizationLanguage.L.buttonClose = this.buttonClose.Content.ToString();
            }
            else
            {
                LocalizationLanguage.L.buttonClose = null;
            }
            if (this.buttonConference.Content != null)
            {
                LocalizationLanguage.L.buttonConference_Idle = this.buttonConference.Content.ToString();
            }
            else
            {
                LocalizationLanguage.L.buttonConference_Idle = null;
            }
            if (this.buttonConfig.Header != null)
            {
                LocalizationLanguage.L.buttonConfig = this.buttonConfig.Header.ToString();
            }
            else
            {
                LocalizationLanguage.L.buttonConfig = null;
            }
            if (this.buttonTerminate.Content != null)
            {
                LocalizationLanguage.L.buttonTerminate = this.buttonTerminate.Content.ToString();
            }
            else
            {
                LocalizationLanguage.L.buttonTerminate = null;
            }
            if (this.buttonMaximize.ToolTip != null)
            {
                LocalizationLanguage.L.buttonMaximizeToolTip = this.buttonMaximize.ToolTip.ToString();
            }
            else
            {
                LocalizationLanguage.L.buttonMaximizeToolTip = null;
            }
            if (this.butMenuAbout.Header != null)
            {
                LocalizationLanguage.L.butMenuAbout = this.butMenuAbout.Header.ToString();
            }
            else
            {
                LocalizationLanguage.L.butMenuAbout = null;
            }
            if (this.butMenuClose.Header != null)
            {
                LocalizationLanguage.L.butMenuClose = this.butMenuClose.Header.ToString();
            }
            else
            {
                LocalizationLanguage.L.butMenuClose = null;
            }
            if (this.butMobileRequest.Header != null)
            {
                LocalizationLanguage.L.butMobileRequest = this.butMobileRequest.Header.ToString();
            }
            else
            {
                LocalizationLanguage.L.butMobileRequest = null;
            }
            if (this.butNewContact.Content != null)
            {
                LocalizationLanguage.L.butNewContact = this.butNewContact.Content.ToString();
            }
            else
            {
                LocalizationLanguage.L.butNewContact = null;
            }
            if (this.butNewContact.ToolTip != null)
            {
                LocalizationLanguage.L.butNewContactToolTip = this.butNewContact.ToolTip.ToString();
            }
            else
            {
                LocalizationLanguage.L.butNewContactToolTip = null;
            }
            if (this.butReg.Header != null)
            {
                LocalizationLanguage.L.butReg_Idle = this.butReg.Header.ToString();
            }
            else
            {
                LocalizationLanguage.L.butReg_Idle = null;
            }
            if (this.buttonVideoPrev.Content != null)
            {
                LocalizationLanguage.L.buttonVideoPrev = this.buttonVideoPrev.Content.ToString();
            }
            else
            {
                LocalizationLanguage.L.buttonVideoPrev = null;
            }
            if (this.buttonVideoPrev.ToolTip != null)
            {
                LocalizationLanguage.L.buttonVideoPrevToolTip = this.buttonVideoPrev.ToolTip.ToString();
            }
            else
            {
                LocalizationLanguage.L.buttonVideoPrevToolTip = null;
            }
            if (this.buttonVideoSend.Content != null)
            {
                LocalizationLanguage.L.buttonVideoSend = this.buttonVideoSend.Content.ToString();
            }
            else
            {
                LocalizationLanguage.L.buttonVideoSend = null;
            }
            if (this.buttonVideoSend.ToolTip != null)
            {
                LocalizationLanguage.L.buttonVideoSendToolTip = this.buttonVideoSend.ToolTip.ToString();
            }
            else
            {
                LocalizationLanguage.L.buttonVideoSendToolTip = null;
            }
            if (this.buttonVideoSend.Content != null)
            {
                LocalizationLanguage.L.buttonVideoSend = this.buttonVideoSend.Content.ToString();
            }
            else
            {
                LocalizationLanguage.L.buttonVideoSend = null;
            }
            if (this.buttonVideoSend.ToolTip != null)
            {
                LocalizationLanguage.L.buttonVideoSendToolTip = this.buttonVideoSend.ToolTip.ToString();
            }
            else
            {
                LocalizationLanguage.L.buttonVideoSendToolTip = null;
            }
            if (this.butTransfer.Content != null)
            {
                LocalizationLanguage.L.butTransfer = this.butTransfer.Content.ToString();
            }
            else
            {
                LocalizationLanguage.L.butTransfer = null;
            }
            if (this.butTransfer.ToolTip != null)
            {
                LocalizationLanguage.L.butTransferToolTip = this.butTransfer.ToolTip.ToString();
            }
            else
            {
                LocalizationLanguage.L.butTransferToolTip = null;
            }
            if (this.buttonMicMute.Content != null)
            {
                LocalizationLanguage.L.buttonMicMute = this.buttonMicMute.Content.ToString();
            }
            else
            {
                LocalizationLanguage.L.buttonMicMute = null;
            }
            if (this.buttonMicMute.ToolTip != null)
            {
                LocalizationLanguage.L.buttonMicMuteToolTip = this.buttonMicMute.ToolTip.ToString();
            }
            else
            {
                LocalizationLanguage.L.buttonMicMuteToolTip = null;
            }
            if (this.buttonDinamicMute.Content != null)
            {
                LocalizationLanguage.L.buttonDinamicMute = this.buttonDinamicMute.Content.ToString();
            }
            else
            {
                LocalizationLanguage.L.buttonDinamicMute = null;
            }
            if (this.buttonDinamicMute.ToolTip != null)
            {
                LocalizationLanguage.L.buttonDinamicMuteToolTip = this.buttonDinamicMute.ToolTip.ToString();
            }
            else
            {
                LocalizationLanguage.L.buttonDinamicMuteToolTip = null;
            }
            if (this.checkBoxDinam.ToolTip != null)
            {
                LocalizationLanguage.L.checkBoxDinamToolTip = this.checkBoxDinam.ToolTip.ToString();
            }
            else
            {
                LocalizationLanguage.L.checkBoxDinamToolTip = null;
            }
            if (this.checkBoxMic.ToolTip != null)
            {
                LocalizationLanguage.L.checkBoxMicToolTip = this.checkBoxMic.ToolTip.ToString();
            }
            else
            {
                LocalizationLanguage.L.checkBoxMicToolTip = null;
            }
            if (this.tbConnectProgress.Text != null)
            {
                LocalizationLanguage.L.tbConnectProgress = this.tbConnectProgress.Text.ToString();
            }
            else
            {
                LocalizationLanguage.L.tbConnectProgress = null;
            }
            if (this.labelTabCalls.Content != null)
            {
                LocalizationLanguage.L.labelTabCalls = this.labelTabCalls.Content.ToString();
            }
            else
            {
                LocalizationLanguage.L.labelTabCalls = null;
            }
            if (this.labelTabContact.Content != null)
            {
                LocalizationLanguage.L.labelTabContact = this.labelTabContact.Content.ToString();
            }
            else
            {
                LocalizationLanguage.L.labelTabContact = null;
            }
            if (this.labelTabPhone.Content != null)
            {
                LocalizationLanguage.L.labelTabPhone = this.labelTabPhone.Content.ToString();
            }
            else
            {
                LocalizationLanguage.L.labelTabPhone = null;
            }
            if (this.displayBox.Header != null)
            {
                LocalizationLanguage.L.displayBoxHeader = this.displayBox.Header.ToString();
            }
            else
            {
                LocalizationLanguage.L.displayBoxHeader = null;
            }
            if (this.buttonVoipReg.Content != null)
            {
                LocalizationLanguage.L.labelStatusReg_Disable = this.buttonVoipReg.Content.ToString();
            }
            else
            {
                LocalizationLanguage.L.labelStatusReg_Disable = null;
            }
            if (this.labelMainMenu.Text != null)
            {
                LocalizationLanguage.L.labelMainMenu = this.labelMainMenu.Text.ToString();
            }
            else
            {
                LocalizationLanguage.L.labelMainMenu = null;
            }

        }
        /// <summary>
        /// Pushes the current localization strings into every labelled control, tooltip, menu
        /// header, command text and screen-mode entry. The screen-mode list must already hold six
        /// entries, as Design provides. butReg.Header is first set to the idle text, and the
        /// closing VoipStatus call sets the active text again when the engine is registered, so the
        /// engine must exist before this runs.
        /// </summary>
        private void SetLanguage()
        {
            this.Title = LocalizationLanguage.L.PhoneWindowTitle;
            this.butHold.Content = LocalizationLanguage.L.butHold_Idle;
            this.buttonAswerCall.Content = LocalizationLanguage.L.buttonAswerCall_Idle;
            this.buttonAutoCall.Content = LocalizationLanguage.L.buttonAutoCall_Idle;
            this.buttonConference.Content = LocalizationLanguage.L.buttonConference_Idle;
            this.buttonTerminate.Content = LocalizationLanguage.L.buttonTerminate;
            this.butTransfer.Content = LocalizationLanguage.L.butTransfer;

            this.buttonAswerCall.ToolTip = LocalizationLanguage.L.buttonAswerCall_Idle;
            this.buttonAutoCall.ToolTip = LocalizationLanguage.L.buttonAutoCall_Idle;
            this.buttonConference.ToolTip = LocalizationLanguage.L.buttonConference_Idle;
            this.buttonTerminate.ToolTip = LocalizationLanguage.L.buttonTerminate;
            this.butTransfer.ToolTip = LocalizationLanguage.L.butTransfer;
            this.butHold.ToolTip = LocalizationLanguage.L.butHold_Idle;
            this.buttonClose.ToolTip = LocalizationLanguage.L.buttonClose;
            this.buttonMaximize.ToolTip = LocalizationLanguage.L.buttonMaximizeToolTip;
            this.buttonMin.ToolTip = LocalizationLanguage.L.buttonMinToolTip;

            this.buttonConfig.Header = LocalizationLanguage.L.buttonConfig;
            this.comboBoxScreenMode.ToolTip = LocalizationLanguage.L.cbScreenModeToolTip;
            this.butMenuAbout.Header = LocalizationLanguage.L.butMenuAbout;
            this.butMenuClose.Header = LocalizationLanguage.L.butMenuClose;
            this.butMobileRequest.Header = LocalizationLanguage.L.butMobileRequest;
            this.butNewContact.Content = LocalizationLanguage.L.butNewContact;
            this.butNewContact.ToolTip = LocalizationLanguage.L.butNewContactToolTip;
            this.butReg.Header = LocalizationLanguage.L.labelTabPhone + ": " + LocalizationLanguage.L.butReg_Idle;
            this.buttonVideoPrev.Content = LocalizationLanguage.L.buttonVideoPrev;
            this.buttonVideoPrev.ToolTip = LocalizationLanguage.L.buttonVideoPrevToolTip;
            this.buttonVideoSend.Content = LocalizationLanguage.L.buttonVideoSend;
            this.buttonVideoSend.ToolTip = LocalizationLanguage.L.buttonVideoSendToolTip;
            this.buttonVideoSend.Content = LocalizationLanguage.L.buttonVideoSend;
            this.buttonVideoSend.ToolTip = LocalizationLanguage.L.buttonVideoSendToolTip;
            this.menuItemMessagReg.Header = LocalizationLanguage.L.tabSettingMessaging + ": " + LocalizationLanguage.L.butReg_Idle;
            this.buttonMicMute.Content = LocalizationLanguage.L.buttonMicMute;
            this.buttonMicMute.ToolTip = LocalizationLanguage.L.buttonMicMuteToolTip;
            this.buttonDinamicMute.Content = LocalizationLanguage.L.buttonDinamicMute;
            this.buttonDinamicMute.ToolTip = LocalizationLanguage.L.buttonDinamicMuteToolTip;
            this.checkBoxDinam.ToolTip = LocalizationLanguage.L.checkBoxDinamToolTip;
            this.checkBoxMic.ToolTip = LocalizationLanguage.L.checkBoxMicToolTip;
            this.tbConnectProgress.Text = LocalizationLanguage.L.tbConnectProgress;
            this.labelTabCalls.Content = LocalizationLanguage.L.labelTabCalls;
            this.labelTabContact.Content = LocalizationLanguage.L.labelTabContact;
            this.labelTabPhone.Content = LocalizationLanguage.L.labelTabPhone;
            this.displayBox.Header = LocalizationLanguage.L.displayBoxHeader;
            this.buttonVoipReg.Content = LocalizationLanguage.L.labelStatusReg_Disable;
            this.labelMainMenu.Text = LocalizationLanguage.L.labelMainMenu;

            // Entries are addressed by position, matching the order of the Add calls in Design.
            screenModesList[0].Comments = LocalizationLanguage.L.screenModeUser;
            screenModesList[1].Comments = LocalizationLanguage.L.screenModeFullScreen;
            screenModesList[2].Comments = LocalizationLanguage.L.screenCompactVideoWithButton;
            screenModesList[3].Comments = LocalizationLanguage.L.screenCompactWithButton;
            screenModesList[4].Comments = LocalizationLanguage.L.screenCompactVideo;
            screenModesList[5].Comments = LocalizationLanguage.L.screenCompact;

            buttonLoudSound.ToolTip = LocalizationLanguage.L.buttonLoudSoundToolTip;
            butControlPanelVisible.ToolTip = LocalizationLanguage.L.butControlPanelVisibleToolTipIdle;

            butNotifyList.ToolTip = LocalizationLanguage.L.butNotifyListToolTip;

            PhoneCommands.EditUser.Text = LocalizationLanguage.L.labelEditUser;
            PhoneCommands.Call.Text = LocalizationLanguage.L.commandCall;
            PhoneCommands.CallWithVideo.Text = LocalizationLanguage.L.commandCallWithVideo;
            PhoneCommands.DeleteUser.Text = LocalizationLanguage.L.commandDeleteUser;

            labelFPS.Text = LocalizationLanguage.L.labelFPS;
            labelResolution.Text = LocalizationLanguage.L.labelResolution;
            labelQuality.Text = LocalizationLanguage.L.labelQuality;
            labelBitrate.Text = LocalizationLanguage.L.labelBitrate;

            VoipStatus(phoneCore.ProfileStatus);
        }

        /// <summary>
        /// Loads the logo from the configured file path when the file exists and shows it,
        /// uniformly stretched, as the background of imageLogo. The bitmap is kept in
        /// bitmapImageLogo for the About window, and any exception leaves the default background.
        /// </summary>
        private void SetLogo()
        {
            if (phoneCore != null)
            {
                try
                {
                    if (File.Exists(phoneCore.Config.LogoImageFile))
                    {
                        Uri Path;

                        Path = new Uri(phoneCore.Config.LogoImageFile, UriKind.RelativeOrAbsolute);
                        if (Path != null)
                        {
                            bitmapImageLogo = new BitmapImage(Path);
                            if (bitmapImageLogo != null)
                            {
                                ImageBrush bi = new ImageBrush(bitmapImageLogo);
                                bi.Stretch = System.Windows.Media.Stretch.Uniform;
                                imageLogo.Background = bi;
                            }
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Puts the window into the no-call layout after a call ends, a dial fails or settings
        /// change. It resets HD audio, reopens the tab saved by ButtonToInvite, shows the
        /// video-send icon for the engine's current flag and drops the received video and its
        /// bitmap. It also returns the preview to full size, cancels a pending transfer and clears
        /// the number box. While auto-redial is on, the redial suffix is kept and the terminate
        /// button replaces the answer button, so the loop can be stopped.
        /// </summary>
        private void ButtonToIdle()
        {
            buttonHDAudio.Content = "off";
            comboBoxHDAudio.SelectedIndex = 0;

            tabUserPanel.SelectedIndex = lastTabIndex;

            //call buttons
            if (phoneCore.EnableVideoSend)
            {
                buttonVideoSend.BackImageSource = ImageButton.ChangeImage("Image/videoSendOn.png");
            }
            else
            {
                buttonVideoSend.BackImageSource = ImageButton.ChangeImage("Image/videoSendOff.png");
            }

            buttonLoudSound.BackImageSource = ImageButton.ChangeImage("Image/LoudSoundOff.png");


            //camera windows
            contentReceiveVideo.Visibility = Visibility.Collapsed;

            // Dropping the bitmap makes the next received frame allocate a new one of the right
            // size.
            bmReceive = null;
            contentReceiveVideo.Source = null;

            // NaN width and height let the preview size itself from its content again.
            contentPreviewVideo.Width = System.Double.NaN;
            contentPreviewVideo.Height = System.Double.NaN;
            contentPreviewVideo.Opacity = 1;
            contentPreviewVideo.VerticalAlignment = VerticalAlignment.Center;
            contentPreviewVideo.HorizontalAlignment = HorizontalAlignment.Center;

            //controls
            buttonConfig.IsEnabled = true;
            transferEnable = false;
            if (!EnableAutoRinging)
            {
                autoRingingNumber = null;
            }
            butReg.IsEnabled = true;
            textBoxNumber.Text = null;

            buttonAswerCall.Visibility = Visibility.Visible;
            // The auto-call button is shown only when a redial prefix is configured.
            if (configManager != null && !String.IsNullOrEmpty(configManager.Config.AutoRingingNumber))
            {
                buttonAutoCall.Visibility = Visibility.Visible;
            }
            else
            {
                buttonAutoCall.Visibility = Visibility.Collapsed;
            }
            butHold.Visibility = Visibility.Collapsed;
            butTransfer.Visibility = Visibility.Collapsed;
            buttonConference.Visibility = Visibility.Collapsed;
            buttonTerminate.Visibility = Visibility.Collapsed;

            butHold.BackImageSource = ImageButton.ChangeImage("Image/callLock2.png");
            if (EnableAutoRinging)
            {
                buttonAswerCall.Visibility = Visibility.Collapsed;
                buttonTerminate.Visibility = Visibility.Visible;
            }

            butHold.Content = LocalizationLanguage.L.butHold_Idle;
            buttonAswerCall.Content = LocalizationLanguage.L.buttonAswerCall_Idle;
            buttonAutoCall.Content = LocalizationLanguage.L.buttonAutoCall_Idle;
            buttonConference.Content = LocalizationLanguage.L.buttonConference_Idle;
            buttonTerminate.Content = LocalizationLanguage.L.buttonTerminate;
            butTransfer.Content = LocalizationLanguage.L.butTransfer;
        }

        /// <summary>
        /// Layout for an outgoing call being placed. The current tab is remembered and the first
        /// tab shown. The preview shrinks to 176 wide at the bottom right with 80% opacity over the
        /// received video, registration and settings are disabled, and terminate is the only call
        /// button left visible. During auto-redial the auto-call button is shown in place of
        /// terminate.
        /// </summary>
        public void ButtonToInvite()
        {
            lastTabIndex = tabUserPanel.SelectedIndex;
            tabUserPanel.SelectedIndex = 0;

            contentReceiveVideo.Visibility = Visibility.Visible;

            contentPreviewVideo.Width = 176;
            contentPreviewVideo.VerticalAlignment = VerticalAlignment.Bottom;
            contentPreviewVideo.HorizontalAlignment = HorizontalAlignment.Right;

            contentPreviewVideo.Opacity = 0.8;

            butReg.IsEnabled = false;
            buttonConfig.IsEnabled = false;
            textBoxNumber.Text = null;
            buttonAswerCall.Visibility = Visibility.Collapsed;
            buttonAutoCall.Visibility = Visibility.Collapsed;
            butHold.Visibility = Visibility.Collapsed;
            butTransfer.Visibility = Visibility.Collapsed;
            buttonConference.Visibility = Visibility.Collapsed;
            buttonTerminate.Visibility = Visibility.Visible;

            if (EnableAutoRinging)
            {
                buttonAutoCall.Visibility = Visibility.Visible;
                buttonTerminate.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Layout for a connected or incoming call. It uses the same video arrangement as
        /// ButtonToInvite and shows hold, transfer, conference and terminate. Unlike
        /// ButtonToInvite, it keeps the current tab and the number box text.
        /// </summary>
        private void ButtonToTalk()
        {
            contentReceiveVideo.Visibility = Visibility.Visible;
            contentPreviewVideo.Width = 176;
            contentPreviewVideo.VerticalAlignment = VerticalAlignment.Bottom;
            contentPreviewVideo.HorizontalAlignment = HorizontalAlignment.Right;

            contentPreviewVideo.Opacity = 0.8;

            butReg.IsEnabled = false;
            buttonConfig.IsEnabled = false;
            buttonAswerCall.Visibility = Visibility.Collapsed;
            buttonAutoCall.Visibility = Visibility.Collapsed;
            butHold.Visibility = Visibility.Visible;
            butTransfer.Visibility = Visibility.Visible;
            buttonConference.Visibility = Visibility.Visible;
            buttonTerminate.Visibility = Visibility.Visible;

        }

        /// <summary>
        /// Включить режим наблюдения
        /// </summary>
        private void ButtonToWatcherRegime()
        {
            // Uses the same video arrangement as a call, with both the answer and terminate
            // buttons visible and the in-call buttons hidden.
            contentReceiveVideo.Visibility = Visibility.Visible;
            contentPreviewVideo.Width = 176;
            contentPreviewVideo.VerticalAlignment = VerticalAlignment.Bottom;
            contentPreviewVideo.HorizontalAlignment = HorizontalAlignment.Right;

            contentPreviewVideo.Opacity = 0.8;

            butReg.IsEnabled = false;
            buttonConfig.IsEnabled = false;
            buttonAswerCall.Visibility = Visibility.Visible;
            buttonAutoCall.Visibility = Visibility.Collapsed;
            butHold.Visibility = Visibility.Collapsed;
            butTransfer.Visibility = Visibility.Collapsed;
            buttonConference.Visibility = Visibility.Collapsed;
            buttonTerminate.Visibility = Visibility.Visible;
        }

        private void ReloadFiles()
        {

        }

        /// <summary>
        /// Moves the call buttons from the full-screen overlay back into the normal control grid at
        /// a height of 65, and restores their text, padding and width. The panel is removed from
        /// one grid before being added to the other, because a WPF element can have only one parent
        /// and Add throws otherwise.
        /// </summary>
        private void ToNormalMode()
        {
            callPanel.Height = 65;
            gridControlFullScreen.Children.Remove(callPanel);
            panelControlFullScreen.Visibility = Visibility.Collapsed;
            gridForButtonControl.Children.Add(callPanel);

            butHold.Content = LocalizationLanguage.L.butHold_Idle;
            buttonAswerCall.Content = LocalizationLanguage.L.buttonAswerCall_Idle;
            buttonAutoCall.Content = LocalizationLanguage.L.buttonAutoCall_Idle;
            buttonConference.Content = LocalizationLanguage.L.buttonConference_Idle;
            buttonTerminate.Content = LocalizationLanguage.L.buttonTerminate;
            butTransfer.Content = LocalizationLanguage.L.butTransfer;

            buttonAswerCall.Padding = marginNormal;
            buttonAutoCall.Padding = marginNormal;
            buttonTerminate.Padding = marginNormal;
            butTransfer.Padding = marginNormal;
            butHold.Padding = marginNormal;
            buttonConference.Padding = marginNormal;

            buttonAswerCall.Width = buttonNormalWidth;
            buttonAutoCall.Width = buttonNormalWidth;
            buttonTerminate.Width = buttonNormalWidth;
            butTransfer.Width = buttonNormalWidth;
            butHold.Width = buttonNormalWidth;
            buttonConference.Width = buttonNormalWidth;
        }



        /// <summary>
        /// Moves the call buttons into the full-screen overlay at a height of 35 and makes the
        /// overlay visible. Every call button gets tight padding and empty text. Remove comes
        /// before Add for the same single-parent reason as in ToNormalMode.
        /// </summary>
        private void ToFullScreenMode()
        {
            callPanel.Height = 35;
            gridForButtonControl.Children.Remove(callPanel);
            gridControlFullScreen.Children.Add(callPanel);
            panelControlFullScreen.Visibility = Visibility.Visible;

            buttonAswerCall.Padding = marginFull;
            buttonAutoCall.Padding = marginFull;
            buttonTerminate.Padding = marginFull;
            butTransfer.Padding = marginFull;
            butHold.Padding = marginFull;
            buttonConference.Padding = marginFull;

            butHold.Content = "";
            butTransfer.Content = "";
            buttonAswerCall.Content = "";
            buttonAutoCall.Content = "";
            buttonConference.Content = "";
            buttonTerminate.Content = "";
        }

        /// <summary>
        /// Selects the mode the screen model uses when video is present. Once Window_Loaded has
        /// attached the combo-box handler, cbScreenMode_SelectionChanged applies and saves this
        /// change.
        /// </summary>
        public void SetVideoMode()
        {
            comboBoxScreenMode.SelectedIndex = (int)screenModel.GetModeIfVideo(true);
        }

        /// <summary>
        /// Creates the XMPP client and its window. Message history goes into a MessagesHistory
        /// folder next to the config file, created when missing, and the path is also written to
        /// the config. Client events are wired to handlers that post to the dispatcher. When the
        /// client is enabled its account parameters are set and login starts; gridInfo's left
        /// margin is -86 with messaging on and -40 with it off.
        /// </summary>
        private void InitMessenger()
        {
            Logger.Log.Debug("InitMessenger");

            string pathOfHistoryMessenger = System.IO.Path.GetDirectoryName(configManager.ConfigFile) + "\\MessagesHistory\\";

            if (!Directory.Exists(pathOfHistoryMessenger))
            {
                Directory.CreateDirectory(pathOfHistoryMessenger);
            }
            configManager.Config.JabberPathOfHistory = pathOfHistoryMessenger;
            messenger = new XmppClient(pathOfHistoryMessenger);

            messenger.UserManager = userManager;

            delegateMessengerState = new XmppClient.StateChange(Invokemessenger_OnStateChange);
            delegateMessageReceive = new XmppClient.MessageReceiveHandler(Invokemessenger_OnMessageReceive);

            messenger.OnMessageReceive += new XmppClient.MessageReceiveHandler(messenger_OnMessageReceive);
            messenger.OnUserSubscribeRequest += new XmppClient.UserSubscribeRequestHandler(messenger_OnUserSubscribeRequest);
            messenger.OnStateChange += new XmppClient.StateChange(messenger_OnStateChange);
            messenger.OnErrorMessage += new XmppClient.ErrorMessage(messenger_OnErrorMessage);

            messengerWindow = new MessengerWindow(messenger);
            messengerWindow.messengerControl1.UserManager = userManager;

            messenger.Enabled = configManager.Config.EnableXmpp;
            if (messenger.Enabled)
            {
                SetMessengerParams();
                messenger.Login();
                gridInfo.Margin = new Thickness(-86, 8, 0, 2);
            }
            else
            {
                gridInfo.Margin = new Thickness(-40, 8, 0, 2);
            }

        }

        /// <summary>
        /// The error type is ignored, and the message text is shown as it is.
        /// </summary>
        void messenger_OnErrorMessage(XmppClient.ErrorType type, string mes)
        {
            Logger.ShowError(mes);
        }

        /// <summary>
        /// Posts messenger state changes to the dispatcher with the delegate made in InitMessenger.
        /// </summary>
        void messenger_OnStateChange(XmppConnectionState state)
        {
            this.Dispatcher.BeginInvoke(delegateMessengerState, state);
        }

        /// <summary>
        /// Updates the messenger indicator. The tooltip first gets the state's enum name.
        /// Connecting, Disconnected and Authenticated then replace it with a localized text and
        /// their own icon, and the last two also set the menu header. Any other state keeps the
        /// previous icon.
        /// </summary>
        void Invokemessenger_OnStateChange(XmppConnectionState state)
        {
            buttonMessageReg.ToolTip = state.ToString();

            if (state == XmppConnectionState.Connecting)
            {
                buttonMessageReg.ToolTip = LocalizationLanguage.L.labelStatusReg_REGISTERING;
                buttonMessageReg.BackImageSource = ImageButton.ChangeImage("Image/indicatorM_Connecting.png");
            }
            
            if (state == XmppConnectionState.Disconnected)
            {
                buttonMessageReg.ToolTip = LocalizationLanguage.L.labelStatusReg_Disable;
                buttonMessageReg.BackImageSource = ImageButton.ChangeImage("Image/indicatorM_offline.png");
                menuItemMessagReg.Header = LocalizationLanguage.L.tabSettingMessaging + ": " + LocalizationLanguage.L.butReg_Idle;
            }
            if (state == XmppConnectionState.Authenticated)
            {
                buttonMessageReg.ToolTip = LocalizationLanguage.L.labelStatusReg_REGISTERED;
                buttonMessageReg.BackImageSource = ImageButton.ChangeImage("Image/indicatorM_online.png");
                menuItemMessagReg.Header = LocalizationLanguage.L.tabSettingMessaging + ": " + LocalizationLanguage.L.butReg_Active;
            }
        }

        void messenger_OnUserSubscribeRequest(string jid)
        {
            this.Dispatcher.BeginInvoke(new XmppClient.UserSubscribeRequestHandler(InvokeMessenger_OnUserSubscribeRequest), jid);
        }

        /// <summary>
        /// Asks the user whether to accept a contact request. On OK a new contact, whose name and
        /// Jid are both the requesting JID, is appended to the notebook; otherwise nothing changes.
        /// </summary>
        void InvokeMessenger_OnUserSubscribeRequest(string jid)
        {
            AutorizJIDWindow win = new AutorizJIDWindow(messenger, jid);
            win.Owner = this;
            bool? res = win.ShowDialog();
            if (res != null && res.Value == true)
            {
                User usr = new User();
                usr.Name = jid;
                usr.Jid = jid;

                userManager.Notebook.Add(usr);
            }
        }

        void messenger_OnMessageReceive(string jid, string nick, string message)
        {
            this.Dispatcher.BeginInvoke(delegateMessageReceive, jid, nick, message);
        }

        /// <summary>
        /// Marks the first notebook contact whose Jid matches as having an unread message, then
        /// starts the tray animation and balloon. user stays null when no contact matches. If the
        /// messenger window is visible, the animation stops again and the unread flag is cleared,
        /// whether or not the window is active.
        /// </summary>
        void Invokemessenger_OnMessageReceive(string jid, string nick, string message)
        {
            User user = null;
            for (int i = 0; i < userManager.Notebook.Count && user == null; i++)
            {
                if (jid == userManager.Notebook[i].Jid)
                {
                    user = userManager.Notebook[i];
                    user.ReceiveMessage = true;
                }
            }

            trayIcon.EnableAnimation(true, user);
            trayIcon.ShowMessage("Пришло сообщение от:", jid);

            if (messengerWindow != null)
            {
                if (messengerWindow.Visibility == Visibility.Visible)
                {
                    trayIcon.EnableAnimation(false, user);
                    if (messengerWindow.IsActive)
                    {
                        if (user != null)
                        {
                            user.ReceiveMessage = false;
                        }
                    }
                    else
                    {
                        if (user != null)
                        {
                            user.ReceiveMessage = false;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the XMPP account settings into the client. With XMPP disabled in the config,
        /// every notebook contact's EnableMessaging is cleared first. ParseJid fills the name and
        /// server from the configured user name, and the server is also stored back as
        /// XmppServerRegistrar. Password and port come straight from the config, and nothing
        /// happens without a client.
        /// </summary>
        private void SetMessengerParams()
        {
            if (messenger != null)
            {
                if (!configManager.Config.EnableXmpp)// если мессенджер отключен обнуляем признак статуса аккаунта в нем (onLine/offLine записей...)
                {
                    for (int i = 0; i < userManager.Notebook.Count; i++)
                    {
                        userManager.Notebook[i].EnableMessaging = false;
                    }
                }

                string name = null;
                string server = null;
                XmppClient.ParseJid(userManager.Config.XmppUserName, out name, out server);

                messenger.UserName = name;
                messenger.UserPassword = userManager.Config.XmppUserPassword;
                messenger.Server = server;
                userManager.Config.XmppServerRegistrar = server;
                messenger.Port = userManager.Config.XmppRegistrarPort;
            }
        }

        /// <summary>
        /// Opens the chat for a contact, or does nothing when the messenger is not set up.
        /// </summary>
        public void ShowMessageWindow(User user)
        {
            if (messengerWindow != null)
            {
                messengerWindow.ActivateContact(user);
            }
        }

        /// <summary>
        /// Routed-command handler that opens the chat only for a list item bound to a User with a
        /// non-empty Jid.
        /// </summary>
        private void MessengerShow(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.OriginalSource != null && e.OriginalSource is ContentControl)
            {
                ContentControl cont = (ContentControl)e.OriginalSource;
                if (cont.DataContext != null && cont.DataContext is User)
                {
                    User user = (User)cont.DataContext;
                    if (user != null && !String.IsNullOrEmpty(user.Jid))
                    {
                        if (messengerWindow != null)
                        {
                            messengerWindow.ActivateContact(user);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns true when all seven SIP account fields match, using ordinal string equality, and
        /// two nulls count as equal. Any single difference gives false; a changed password alone
        /// makes ConfigPhone unregister and register again.
        /// </summary>
        bool IsSameSipConfig(Configuration oldConfig, Configuration newConfig)
        {
            bool result = true;
            if (oldConfig.SipDisplayName != newConfig.SipDisplayName)
            {
                result = false;
            }
            if (oldConfig.SipDomain != newConfig.SipDomain)
            {
                result = false;
            }
            if (oldConfig.SipID != newConfig.SipID)
            {
                result = false;
            }
            if (oldConfig.SipPassword != newConfig.SipPassword)
            {
                result = false;
            }
            if (oldConfig.SipProxy != newConfig.SipProxy)
            {
                result = false;
            }
            if (oldConfig.SipServerRegistrar != newConfig.SipServerRegistrar)
            {
                result = false;
            }
            if (oldConfig.SipUserName != newConfig.SipUserName)
            {
                result = false;
            }
            return result;
        }


        /// <summary>
        /// Runs the settings dialog, starting on pageIndex. Video preview is paused and the frame
        /// callbacks detached while the dialog is open, and both are restored afterwards whatever
        /// the result. On OK the config and contacts are saved and the language, taskbar, device
        /// and quality settings reapplied. SIP registration is then redone, or the subscription
        /// started or stopped; the messenger is created, dropped or logged in again, and the idle
        /// layout is shown. userManager.Run is called on both paths.
        /// </summary>
        private void ConfigPhone(int pageIndex)
        {
            bool enableViewPreview = phoneCore.EnableVideoPreview;
            if (phoneCore.EnableVideoPreview)
            {
                phoneCore.EnableVideoPreview = false;
            }

            // Snapshot of the SIP fields as they stand before the dialog, for IsSameSipConfig
            // afterwards.
            bufConfig = new Configuration();
            bufConfig.SipDisplayName = configManager.Config.SipDisplayName;
            bufConfig.SipDomain = configManager.Config.SipDomain;
            bufConfig.SipID = configManager.Config.SipID;
            bufConfig.SipPassword = configManager.Config.SipPassword;
            bufConfig.SipProxy = configManager.Config.SipProxy;
            bufConfig.SipServerRegistrar = configManager.Config.SipServerRegistrar;
            bufConfig.SipUserName = configManager.Config.SipUserName;
            // Removing with a new delegate works because delegates compare equal by target and
            // method, so this detaches the handlers added in Init.
            phoneCore.EventReceiveFrameCallback -= new DelegateVideoCallback(GetReceiveVideo);
            phoneCore.EventPrevFrameCallback -= new DelegateVideoCallback(GetPreviewVideo);

            // Refreshes the device list so the dialog shows the devices present now.
            phoneCore.GetDevices();

            ConfigWindow ConfigWindow = new ConfigWindow(configManager.Config, pageIndex);
            ConfigWindow.Owner = this;
            bool? res = ConfigWindow.ShowDialog();
            if (res != null && res.Value == true)
            {
                configManager.Save();
                userManager.Save();

                phoneCore.Subscribe.Config = phoneCore.Config;

                configManager.SetLanguage();
                SetLanguage();

                if (messengerWindow != null)
                {
                    messengerWindow.SetLanguage();
                }

                this.ShowInTaskbar = configManager.Config.ShowInTaskbar;

                phoneCore.SetDevice();
                phoneCore.SaveSmartQuality();

                // IsSameSipConfig returns true when nothing changed. A false result means at
                // least one SIP field was edited, so the account is unregistered and registered
                // again with the new values.
                if (!IsSameSipConfig(bufConfig, configManager.Config))//меняем регистрационное имя или пароль - перерегистрация на сервере
                {
                    phoneCore.UnLogin();
                    LoginSIP();
                }
                else
                {
                    if (!phoneCore.Config.EnableSubcribe) // если подписка выключена (EnableSubscribe) удалить ее!!
                    {
                        phoneCore.Subscribe.Stop();
                    }
                    else
                    {
                        phoneCore.Subscribe.Start();
                    }
                }

                if (configManager.Config.EnableXmpp)
                {
                    if (messenger == null)
                    {
                        InitMessenger();
                    }
                }
                else
                {
                    if (messenger != null)
                    {
                        messenger.UnLogin();
                    }
                    messenger = null;
                }

                // A live client is always logged out here. If it is still enabled and has both a
                // user name and a server, it logs in again with the refreshed parameters; this
                // also happens to a client InitMessenger has just created.
                if (messenger != null)
                {
                    messenger.UnLogin();
                    messenger.Enabled = configManager.Config.EnableXmpp;
                    if (messenger.Enabled)
                    {
                        SetMessengerParams();
                        if (String.IsNullOrEmpty(messenger.UserName) || String.IsNullOrEmpty(messenger.Server))
                        {
                            Logger.ShowError(LocalizationLanguage.L.mes_IMAccauntEmpty);
                        }
                        else
                        {
                            messenger.Login();
                        }
                        gridInfo.Margin = new Thickness(-86, 8, 0, 2);
                    }
                    else
                    {
                        gridInfo.Margin = new Thickness(-40, 8, 0, 2);
                    }
                }

                ButtonToIdle();

                if (trayIcon != null)
                {
                    trayIcon.Setlanguage();
                }

                userManager.Run();
            }
            else
            {
                userManager.Run();
            }

            phoneCore.EventReceiveFrameCallback += new DelegateVideoCallback(GetReceiveVideo);
            phoneCore.EventPrevFrameCallback += new DelegateVideoCallback(GetPreviewVideo);

            if (enableViewPreview)
            {
                phoneCore.EnableVideoPreview = true;
            }

            ConfigWindow = null;
        }
        /// <summary>
        /// Starts an outgoing call; an empty number only shows an error. When the engine accepts
        /// the call, the handset, if any, is set to Dialing with the remote name and number, the
        /// own SIP ID and zero call time, and is told about the outgoing call. The UI then switches
        /// to ButtonToInvite; a handset exception is logged and does not stop the switch. When the
        /// engine refuses, the idle layout is restored.
        /// </summary>
        private void InviteCall(string Number, string DisplayName, bool enableP2P)
        {
            if (!String.IsNullOrEmpty(Number))
            {
                if (phoneCore.InviteCall(Number, DisplayName, enableP2P))
                {
                    if (usbPhone != null)
                    {
                        try
                        {
                            tubeState.State = UsbPhoneInterface.State.Dialing;
                            tubeState.RemoteName = DisplayName;
                            tubeState.RemoteId = Number;
                            tubeState.RegisteredId = configManager.Config.SipID;
                            tubeState.CallTime = TimeSpan.Zero;
                            usbPhone.OnTimer(tubeState);

                            usbPhone.OnOutgoingCall(DisplayName, Number);

                            Logger.Log.Debug(this + ".InviteCall usbPhone : " + tubeState.State);
                        }
                        catch (Exception ex)
                        {
                            Logger.Log.Error(this + ".InviteCall usbPhone error: " + ex.ToString());
                        }
                    }

                    ButtonToInvite();
                }
                else
                {
                    ButtonToIdle();
                }
            }
            else
            {
                Logger.ShowError(LocalizationLanguage.L.mes_numberEmpty);
            }

        }

        /// <summary>
        /// Double-click action for the contact and history lists. It does nothing during a call or
        /// without a selected User. A contact with an unread message opens the chat and clears the
        /// flag instead of calling. Otherwise a peer-to-peer contact with a SIP URI is called by
        /// URI with the P2P flag, and any other contact by SipNumber.
        /// </summary>
        private void InviteAbonentFromList(ListBox list)
        {
            if (!(phoneCore.ActiveSession == null &&
                list.SelectedItem != null &&
                list.SelectedItem is User))
            {
                return;
            }

            User user = (User)list.SelectedItem;

            if (user.ReceiveMessage)
            {
                ShowMessageWindow(user);
                user.ReceiveMessage = false;
                return;
            }

            if (user.EnableP2P && !String.IsNullOrEmpty(user.sipUri))
            {
                InviteCall(user.sipUri, user.Name, true);
            }
            else
            {
                InviteCall(user.SipNumber, user.Name, false);
            }
        }


        /// <summary>
        /// Picks up a queued call using the selected entry's number, name and call ID. On success
        /// the entry leaves the queue and the talk layout is shown; on failure the idle layout is
        /// shown.
        /// </summary>
        private void PickupAbonentFromList(ListBox list)
        {
            if (list.SelectedItem != null && list.SelectedItem is User)
            {
                User user = (User)list.SelectedItem;

                if (phoneCore.Pickup(user.SipNumber, user.Name, user.CallId))
                {
                    userManager.DeleteFromList(userManager.QueueUsers, user);
                    ButtonToTalk();
                }
                else
                {
                    ButtonToIdle();
                }
            }
        }

        /// <summary>
        /// Toggles hold on the active call. It acts only when the command comes from an ImageButton
        /// bound to the engine and a call exists. Releasing hold also cancels a pending transfer
        /// and restores the transfer button text.
        /// </summary>
        private void Hold(object sender, ExecutedRoutedEventArgs e)
        {

            if (e.OriginalSource != null && e.OriginalSource is ImageButton)
            {
                ImageButton but = (ImageButton)e.OriginalSource;

                if (but.DataContext != null && but.DataContext is Core && phoneCore.ActiveSession != null)
                {
                    if (!phoneCore.ActiveSession.IsHold)
                    {
                        phoneCore.HoldCall(phoneCore.ActiveSession.Id);
                        butHold.Content = LocalizationLanguage.L.butHold_Active;
                        butHold.BackImageSource = ImageButton.ChangeImage("Image/lock_yellow.png");
                    }
                    else
                    {
                        phoneCore.UnHoldCall(phoneCore.ActiveSession.Id);
                        butHold.Content = LocalizationLanguage.L.butHold_Idle;
                        but.BackImageSource = ImageButton.ChangeImage("Image/callLock2.png");

                        butTransfer.Content = LocalizationLanguage.L.butTransfer;

                        transferEnable = false;
                    }
                }
            }
        }

        /// <summary>
        /// Two-step transfer. The first press puts the active call on hold if it is not already,
        /// opens TransferWindow for it and marks the transfer pending. The second press sends the
        /// DTMF string *1 on the active call, clears the pending mark and takes the call off hold.
        /// </summary>
        private void Transfer(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.OriginalSource != null && e.OriginalSource is ImageButton)
            {
                ImageButton but = (ImageButton)e.OriginalSource;

                if (but.DataContext != null && but.DataContext is Core)
                {
                    if (transferEnable)
                    {
                        Session session = phoneCore.ActiveSession;

                        if (session != null)
                        {
                            session.SendDTMF("*1");
                        }

                        butTransfer.Content = LocalizationLanguage.L.butTransfer;
                        transferEnable = false;

                        phoneCore.UnHoldCall(phoneCore.ActiveSession.Id);
                        butHold.Content = LocalizationLanguage.L.butHold_Idle;
                        butHold.BackImageSource = ImageButton.ChangeImage("Image/callLock2.png");
                    }
                    else
                    {
                        if (phoneCore.ActiveSession != null)
                        {
                            if (!phoneCore.ActiveSession.IsHold)
                            {
                                phoneCore.HoldCall(phoneCore.ActiveSession.Id);
                                butHold.Content = LocalizationLanguage.L.butHold_Active;
                                butHold.BackImageSource = ImageButton.ChangeImage("Image/lock_yellow.png");
                            }
                        }

                        Session ses = phoneCore.ActiveSession;
                        if (ses != null)
                        {
                            transferEnable = true;
                            transferWindow.Owner = this;
                            transferWindow.BeginTransfer(ses);

                            butTransfer.Content = LocalizationLanguage.L.butTransfer_Active;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Conference: releases hold on the active call, asks the engine to join the calls with
        /// ReportDoConference and cancels any pending transfer.
        /// </summary>
        private void Conference(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.OriginalSource != null && e.OriginalSource is ImageButton)
            {
                ImageButton but = (ImageButton)e.OriginalSource;

                if (but.DataContext != null && but.DataContext is Core)
                {
                    if (phoneCore.ActiveSession != null)
                    {
                        phoneCore.UnHoldCall(phoneCore.ActiveSession.Id);

                        butHold.Content = LocalizationLanguage.L.butHold_Idle;
                        butHold.BackImageSource = ImageButton.ChangeImage("Image/callLock2.png");

                        phoneCore.ReportDoConference();
                        butTransfer.Content = LocalizationLanguage.L.butTransfer;
                        transferEnable = false;
                    }
                }
            }
        }

        /// <summary>
        /// Treats any address containing @ as peer-to-peer. user@host gives true, 100 gives false,
        /// and null or empty gives false.
        /// </summary>
        private bool IsP2P(string uri)
        {
            bool isp2p = false;
            if (!String.IsNullOrEmpty(uri))
            {
                if (uri.Contains("@"))
                {
                    isp2p = true;
                }
            }
            return isp2p;
        }

        /// <summary>
        /// One auto-redial attempt. It dials the configured prefix followed by autoRingingNumber,
        /// choosing P2P by the @ rule, but only when no call is active. The counter goes up either
        /// way.
        /// </summary>
        private void AutoRinging()
        {
            if (phoneCore.ActiveSession == null)
            {
                string number = configManager.Config.AutoRingingNumber + autoRingingNumber;
                InviteCall(number, "", IsP2P(number));
            }

            countAutoRinging++;
        }

        /// <summary>
        /// Puts the contact's name and SIP number on the clipboard as one line, such as Name phone:
        /// 100.
        /// </summary>
        private void CopyUser(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.OriginalSource != null && e.OriginalSource is ContentControl)
            {
                ContentControl cont = (ContentControl)e.OriginalSource;
                if (cont.DataContext != null && cont.DataContext is User)
                {
                    User user = (User)cont.DataContext;
                    if (user != null)
                    {
                        Clipboard.SetText(user.Name + " phone: " + user.SipNumber);
                    }
                }
            }
        }
        /// <summary>
        /// Opens the contact editor for an existing entry. On OK, presence subscription is added or
        /// removed according to IsNotifyState. The contact list is saved whatever the dialog
        /// result.
        /// </summary>
        private void EditUser(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.OriginalSource != null && e.OriginalSource is ContentControl)
            {
                ContentControl cont = (ContentControl)e.OriginalSource;
                if (cont.DataContext != null && cont.DataContext is User)
                {
                    User user = (User)cont.DataContext;
                    if (user != null)
                    {
                        EditUserWindow EditUser = new EditUserWindow(phoneCore, user, false);
                        EditUser.Owner = this;
                        bool? res = EditUser.ShowDialog();
                        if (res != null && res.Value == true)
                        {
                            if (user.IsNotifyState)
                            {
                                phoneCore.Subscribe.AddContact(user);
                            }
                            else
                            {
                                phoneCore.Subscribe.DeleteContact(user, false);
                            }
                        }
                        userManager.Save();
                        EditUser = null;
                    }
                }
            }
        }

        /// <summary>
        /// Asks for confirmation, showing the contact name as the text and the delete command text
        /// plus a question mark as the caption. On Yes the contact's subscription is dropped, the
        /// entry removed from both Notebook and BaseUsers, and the lists saved.
        /// </summary>
        private void DeleteUser(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.OriginalSource != null && e.OriginalSource is ContentControl)
            {
                ContentControl cont = (ContentControl)e.OriginalSource;
                if (cont.DataContext != null && cont.DataContext is User)
                {
                    User user = (User)cont.DataContext;
                    if (user != null)
                    {
                        if (System.Windows.MessageBox.Show(user.Name, PhoneCommands.DeleteUser.Text + "?", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            phoneCore.Subscribe.DeleteContact(user, false);
                            userManager.DeleteFromList(userManager.Notebook, user);
                            userManager.DeleteFromList(userManager.BaseUsers, user);

                            userManager.Save();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same flow as EditUser, but the editor is opened with its third argument set to true, for
        /// an entry being added.
        /// </summary>
        private void AddEditUser(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.OriginalSource != null && e.OriginalSource is ContentControl)
            {
                ContentControl cont = (ContentControl)e.OriginalSource;
                if (cont.DataContext != null && cont.DataContext is User)
                {
                    User user = (User)cont.DataContext;
                    if (user != null)
                    {
                        EditUserWindow EditUser = new EditUserWindow(phoneCore, user, true);
                        EditUser.Owner = this;
                        bool? res = EditUser.ShowDialog();
                        if (res != null && res.Value == true)
                        {
                            if (user.IsNotifyState)
                            {
                                phoneCore.Subscribe.AddContact(user);
                            }
                            else
                            {
                                phoneCore.Subscribe.DeleteContact(user, false);
                            }
                        }
                        userManager.Save();
                        EditUser = null;
                    }
                }
            }
        }

        /// <summary>
        /// While a transfer is pending and its window is visible, selecting a contact copies its
        /// SIP number, and its name followed by its group, into the transfer window.
        /// </summary>
        private void SetNumberForTransfer(object sender)
        {
            if (transferEnable && transferWindow.Visibility == Visibility.Visible)
            {
                if (sender is ListBox)
                {
                    ListBox box = (ListBox)sender;
                    if (box.SelectedItem != null && box.SelectedItem is User)
                    {
                        User usr = (User)box.SelectedItem;
                        transferWindow.textBoxNumber.Text = usr.SipNumber;
                        transferWindow.textBoxName.Text = usr.Name + " " + usr.Group;
                    }
                }
            }
        }


        /// <summary>
        /// Routed Call command. A non-P2P contact is dialled by SipNumber. A P2P contact is dialled
        /// by sipUri only when it has one; otherwise nothing happens.
        /// </summary>
        private void CallCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.OriginalSource != null && e.OriginalSource is ContentControl)
            {
                ContentControl cont = (ContentControl)e.OriginalSource;
                if (cont.DataContext != null && cont.DataContext is User)
                {
                    User user = (User)cont.DataContext;
                    if (user != null)
                    {
                        if (!user.EnableP2P)
                        {
                            InviteCall(user.SipNumber, user.Name, user.EnableP2P);
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(user.sipUri))
                            {
                                InviteCall(user.sipUri, user.Name, user.EnableP2P);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same dialling rule as CallCommand, with video sending switched on first; the setting
        /// stays on after the call.
        /// </summary>
        private void CallWithVideoCommand(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.OriginalSource != null && e.OriginalSource is ContentControl)
            {
                ContentControl cont = (ContentControl)e.OriginalSource;
                if (cont.DataContext != null && cont.DataContext is User)
                {
                    User user = (User)cont.DataContext;
                    if (user != null)
                    {
                        phoneCore.EnableVideoSend = true;
                        if (!user.EnableP2P)
                        {
                            InviteCall(user.SipNumber, user.Name, user.EnableP2P);
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(user.sipUri))
                            {
                                InviteCall(user.sipUri, user.Name, user.EnableP2P);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Posts an auto-answered incoming call to the dispatcher. The handler only switches to the
        /// talk layout and ignores the bool argument.
        /// </summary>
        void phoneCore_EventIncomingCallAutoAnswer(Session session, bool arg)
        {
            this.Dispatcher.BeginInvoke(new DelegateCallIncoming(InvokePhoneCore_EventIncomingCallAutoAnswer), session, arg);
        }
        void InvokePhoneCore_EventIncomingCallAutoAnswer(Session session, bool arg)
        {
            ButtonToTalk();
        }

        private void phoneCore_OnMediaChange(SP_MediaSourceType media, bool value)
        {
            this.Dispatcher.BeginInvoke(new DelegateStateChange(InvokePhoneCore_OnMediaChange), media, value);
        }

        /// <summary>
        /// Mirrors a microphone or speaker mute change from the engine. The handset is told through
        /// OnMute or OnSpeakerPhone, and the matching button icon follows, with true showing the
        /// muted icon. Other media types are ignored.
        /// </summary>
        private void InvokePhoneCore_OnMediaChange(SP_MediaSourceType media, bool value)
        {
            if (media == SP_MediaSourceType.SP_MST_MICROPHONE)
            {
                if (usbPhone != null)
                {
                    usbPhone.OnMute(value);
                }

                if (value)
                {
                    buttonMicMute.BackImageSource = ImageButton.ChangeImage("Image/microphoneMute.png");
                }
                else
                {
                    buttonMicMute.BackImageSource = ImageButton.ChangeImage("Image/microphone_red.png");
                }
            }
            if (media == SP_MediaSourceType.SP_MST_SPEAKERS)
            {
                if (usbPhone != null)
                {
                    usbPhone.OnSpeakerPhone(value);
                }

                if (value)
                {
                    buttonDinamicMute.BackImageSource = ImageButton.ChangeImage("Image/headphoneMute.png");
                }
                else
                {
                    buttonDinamicMute.BackImageSource = ImageButton.ChangeImage("Image/headphone.png");
                }
            }
        }

        /// <summary>
        /// Created on first use, then reused for every post.
        /// </summary>
        private Phone.Net.Core.ShowVideoWindow delegate_OnShowVideoWindow;

        private void phoneCore_OnShowVideoWindow(IntPtr window, bool enable)
        {
            if (delegate_OnShowVideoWindow == null)
            {
                delegate_OnShowVideoWindow = new Phone.Net.Core.ShowVideoWindow(InvokePhoneCore_OnShowVideoWindow);
            }

            this.Dispatcher.BeginInvoke(delegate_OnShowVideoWindow, window, enable);
        }

        /// <summary>
        /// Shows video through one of two paths. With EnableCoreRendering off, frames arrive
        /// through the frame callbacks and are drawn into the two Image controls: the preview is
        /// shown while preview is on, and the remote image while the engine has video. With it on,
        /// both images are collapsed and the engine's own window is embedded in VideoWindow
        /// whenever preview or remote video is active. The window argument is only logged, and
        /// SetVideoWindow reads the handle from the engine.
        /// </summary>
        private void InvokePhoneCore_OnShowVideoWindow(IntPtr window, bool enable)
        {
            Logger.Log.Debug("OnShowVideoWindow handle = " + window);

            if (phoneCore.EnableVideoSend) {
                buttonVideoSend.BackImageSource = ImageButton.ChangeImage("Image/videoSendOn.png");
            } else {
                buttonVideoSend.BackImageSource = ImageButton.ChangeImage("Image/videoSendOff.png");
            }

            if (phoneCore.EnableVideoPreview)
            {
                buttonVideoPrev.BackImageSource = ImageButton.ChangeImage("Image/videoOn.png");
                if (!phoneCore.Config.EnableCoreRendering)
                {
                    contentPreviewVideo.Visibility = Visibility.Visible;
                }
            }
            else
            {
                buttonVideoPrev.BackImageSource = ImageButton.ChangeImage("Image/videoOff.png");
                contentPreviewVideo.Visibility = Visibility.Collapsed;
                bmPreview = null;
                if (!phoneCore.HasVideo)
                {
                    VideoWindow.Visibility = Visibility.Collapsed;
                }
            }

            if (phoneCore.HasVideo)
            {
                if (!phoneCore.Config.EnableCoreRendering)
                {
                    contentReceiveVideo.Visibility = Visibility.Visible;
                }
            }
            else
            {
                contentReceiveVideo.Visibility = Visibility.Collapsed;
                if (!phoneCore.EnableVideoPreview)
                {
                    VideoWindow.Visibility = Visibility.Collapsed;
                }
            }

            // Core rendering overrides the visibility set above; without it, VideoWindow always
            // ends up collapsed.
            if (phoneCore.Config.EnableCoreRendering)
            {
                contentReceiveVideo.Visibility = Visibility.Collapsed;
                contentPreviewVideo.Visibility = Visibility.Collapsed;

                if (phoneCore.EnableVideoPreview || phoneCore.HasVideo)
                {
                    VideoWindow.Visibility = Visibility.Visible;
                    VideoWindow.HorizontalAlignment = HorizontalAlignment.Stretch;
                    VideoWindow.VerticalAlignment = VerticalAlignment.Stretch;
                    SetVideoWindow();
                }
            }
            else
            {
                VideoWindow.Visibility = Visibility.Collapsed;
            }
        }

        void phoneCore_onSessionStateChange(Phone.Net.Session session, SP_SessionStateArgs args)
        {
            this.Dispatcher.BeginInvoke(new DelegateCallChangeArg(Invoke_phoneCore_onSessionStateChange), session, args);
        }

        void Invoke_phoneCore_onSessionStateChange(Phone.Net.Session session, SP_SessionStateArgs args)
        {
            // Session changes matter here only when a handset is attached. CallTime is reset and
            // then measured from the session start for SP_SS_ANSWERED and SP_SS_TERMINATED.
            if (session != null && usbPhone != null)
            {
                try
                {
                    tubeState.CallTime = TimeSpan.Zero;
                    // Ringing, answered and terminated each set the handset state and call the
                    // matching handset method. Other statuses only refresh the remote name and
                    // numbers.
                    if (session.Status == SP_SessionStatus.SP_SS_RINGING)
                    {
                        tubeState.State = UsbPhoneInterface.State.Ringing;
                        usbPhone.OnRinging(session.DisplayName, session.Number);
                    }
                    if (session.Status == SP_SessionStatus.SP_SS_ANSWERED)
                    {
                        tubeState.State = UsbPhoneInterface.State.Connected;
                        tubeState.CallTime = DateTime.UtcNow - session.TimeStartUTC;
                        usbPhone.OnCallStarted(session.DisplayName, session.Number);
                    }
                    if (session.Status == SP_SessionStatus.SP_SS_TERMINATED)
                    {
                        tubeState.CallTime = DateTime.UtcNow - session.TimeStartUTC;
                        tubeState.State = UsbPhoneInterface.State.Idle;
                        usbPhone.OnCallEnded();

                        usbTimerDelay = 3;
                    }
                    tubeState.RemoteName = session.DisplayName;
                    tubeState.RemoteId = session.Number;
                    tubeState.RegisteredId = configManager.Config.SipID;
                    // On SP_SS_TERMINATED only OnCallEnded is sent. The state refresh is left to the
                    // timer.
                    if (session.Status != SP_SessionStatus.SP_SS_TERMINATED)
                    {
                        usbPhone.OnTimer(tubeState);
                    }
                    Logger.Log.Debug(this + ".SessionStateChanged usbPhone : " + tubeState.State + " ts: " + tubeState.CallTime.ToString());
                }
                catch (Exception ex)
                {
                    Logger.Log.Error(this + ".SessionStateChanged. usbPhone error: " + ex.ToString());
                }
            }
        }



        private void access_OnDelegateAccess(bool succes, string result)
        {
            // This BeginInvoke overload takes the first argument separately and the rest as an
            // array, so succes and result reach the handler in order.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new UserAccess.DelegateAccess(InvokeAccess_OnDelegateAccess), succes, new object[] { result });
        }

        private void InvokeAccess_OnDelegateAccess(bool succes, string result)
        {
            panelConnectProgress.Visibility = Visibility.Collapsed;
            if (succes)
            {
                configManager.Config.SipID = access.Sip_user_id;
                configManager.Config.SipUserName = access.Sip_login;
                configManager.Config.SipPassword = access.Sip_password;
                configManager.Config.SipProxy = access.Sip_proxy_address;
                configManager.Config.SipServerRegistrar = access.Sip_proxy_address;
                configManager.Config.SipDisplayName = access.Sip_DisplayName;
                configManager.Config.SipDomain = access.Sip_Domain;

                string loopback = "127.0.0.1";
                if (access.Web_url != loopback && configManager.Config.SipProxy == loopback)
                {
                    configManager.Config.SipProxy = access.Web_url;
                    configManager.Config.SipServerRegistrar = access.Web_url;
                }

                LoginSIP();
            }
            else
            {
                Logger.ShowError(result);
            }
        }

        public void HeadSet(bool state)
        {
        }

        private void EventProfileStatus(SP_ProfileStatus ProfileStatus, SP_ProfileStateArgs args)
        {
            // Uses the same overload as access_OnDelegateAccess: the status first, then the args
            // object wrapped in an array.
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, delegateInvokeEventProfileStatus, ProfileStatus, new object[] { args });
        }

        /// <summary>
        /// Reflects a registration status change in the indicator, the handset and the progress
        /// panel.
        /// </summary>
        private void InvokeEventProfileStatus(SP_ProfileStatus ProfileStatus, SP_ProfileStateArgs args)
        {
            VoipStatus(ProfileStatus);
            if (usbPhone != null)
            {
                try
                {
                    // The handset shows Idle with the registered ID only while registered. Every
                    // other status shows Offline with an empty ID.
                    if (ProfileStatus == SP_ProfileStatus.SP_PS_REGISTERED)
                    {
                        tubeState.State = UsbPhoneInterface.State.Idle;
                        tubeState.RegisteredId = configManager.Config.SipID;
                    }
                    else
                    {
                        tubeState.State = UsbPhoneInterface.State.Offline;
                        tubeState.RegisteredId = string.Empty;
                    }
                    tubeState.RemoteName = string.Empty;
                    tubeState.RemoteId = string.Empty;
                    tubeState.CallTime = System.TimeSpan.Zero;
                    usbPhone.OnTimer(tubeState);
                    Logger.Log.Debug(this + ". ProfileStateChanged usbPhone status: " + tubeState.State);

                }
                catch (Exception ex)
                {
                    Logger.Log.Error(this + ". ProfileStateChanged usbPhone error: " + ex.ToString());
                }
            }

            // Success hides the connection panel at once. Any other status stamps hideConnectPanelTime, so
            // DoWorkTimer hides the panel 10 s later.
            if (ProfileStatus == SP_ProfileStatus.SP_PS_REGISTERED)
            {
                panelConnectProgress.Visibility = Visibility.Collapsed;
            }
            else
            {
                hideConnectPanelTime = DateTime.UtcNow;
                enableStartHideConnectPanel = true;
            }

            // A positive code other than 200 is shown in red with its description. For a 403 reply
            // that is the description, then (Code: 403), then the hint. A zero or negative code
            // leaves the panel text as it is, and the red stays until LoginSIP sets black again.
            if (args.iCode != 200 && args.iCode > 0)
            {
                tbConnectProgress.Text = args.szDesc + " (Code: " + args.iCode + ")" + Environment.NewLine +
                    "Please check your authorization parameters";
                tbConnectProgress.Foreground = System.Windows.Media.Brushes.Red;
            }
        }


        private void VoipStatus(SP_ProfileStatus ProfileStatus)
        {
            // DISABLED and UNREGISTERED share the offline icon, and REGISTERING and UNREGISTERING
            // share the connecting icon.
            if (ProfileStatus == SP_ProfileStatus.SP_PS_DISABLED)
            {
                buttonVoipReg.ToolTip = LocalizationLanguage.L.labelStatusReg_Disable;
                buttonVoipReg.BackImageSource = ImageButton.ChangeImage("Image/indicatorT_offline.png");
            }
            if (ProfileStatus == SP_ProfileStatus.SP_PS_REGISTERING)
            {
                buttonVoipReg.ToolTip = LocalizationLanguage.L.labelStatusReg_REGISTERING;
                buttonVoipReg.BackImageSource = ImageButton.ChangeImage("Image/indicatorT_connect.png");
            }
            if (ProfileStatus == SP_ProfileStatus.SP_PS_UNREGISTERED)
            {
                buttonVoipReg.ToolTip = LocalizationLanguage.L.labelStatusReg_UNREGISTERED;
                buttonVoipReg.BackImageSource = ImageButton.ChangeImage("Image/indicatorT_offline.png");
            }
            if (ProfileStatus == SP_ProfileStatus.SP_PS_UNREGISTERING)
            {
                buttonVoipReg.ToolTip = LocalizationLanguage.L.labelStatusReg_UNREGISTERING;
                buttonVoipReg.BackImageSource = ImageButton.ChangeImage("Image/indicatorT_connect.png");
            }
            if (ProfileStatus == SP_ProfileStatus.SP_PS_REGISTERED)
            {
                buttonVoipReg.ToolTip = LocalizationLanguage.L.labelStatusReg_REGISTERED;
                buttonVoipReg.BackImageSource = ImageButton.ChangeImage("Image/indicatorT_Online.png");
                // Only SP_PS_REGISTERED shows the "active" menu header. Statuses not listed here leave the
                // icon and tooltip unchanged.
                butReg.Header = LocalizationLanguage.L.labelTabPhone + ": " + LocalizationLanguage.L.butReg_Active;
            }
            else
            {
                butReg.Header = LocalizationLanguage.L.labelTabPhone + ": " + LocalizationLanguage.L.butReg_Idle;
            }
        }

        private void EventCallBusy(Phone.Net.Session session)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new DelegateCallChange(InvokeCallBusy), session);
        }

        /// <summary>
        /// Busy handling for auto-redial. Result 486 arms a retry that DoWorkTimer runs once the
        /// call is gone, and any other result stops the loop. Outside auto-redial nothing happens.
        /// </summary>
        private void InvokeCallBusy(Session session)
        {
            if (EnableAutoRinging)
            {
                if (session.ResultCode == 486)
                {
                    enableRetryRinging = true;
                }
                else
                {
                    enableRetryRinging = false;
                    EnableAutoRinging = false;
                }
            }
        }

        private void EventAnsweredCall(Session session)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, delegateInvokeAnsweredCall, session);
        }
        /// <summary>
        /// The ringtone stops when any call is answered, and then the talk layout is shown.
        /// </summary>
        private void InvokeAnsweredCall(Session session)
        {
            StopSound(SoundType.rington);
            ButtonToTalk();
        }

        private void EventIcomingCall(Session session)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, delegateInvokeIcomingCall, session);
        }

        /// <summary>
        /// Incoming call: the ringtone starts, the handset shows Incoming with the caller's name
        /// and number, and a minimized window is restored and activated. The incoming-call window
        /// is shown if hidden and given the session. Then the talk layout is shown and, for a video
        /// call, the video screen mode is selected. Without the incoming-call window, only the
        /// sound, handset and restore steps run.
        /// </summary>
        private void InvokeIcomingCall(Session session)
        {
            PlaySound(SoundType.rington);

            if (usbPhone != null)
            {
                try
                {
                    tubeState.State = UsbPhoneInterface.State.Incoming;
                    tubeState.RemoteName = session.DisplayName;
                    tubeState.RemoteId = session.Number;
                    tubeState.RegisteredId = configManager.Config.SipID;
                    tubeState.CallTime = TimeSpan.Zero;
                    usbPhone.OnTimer(tubeState);

                    usbPhone.OnIncomingCall(session.DisplayName, session.Number);

                    Logger.Log.Debug(this + ".SessionIncoming usbPhone : " + tubeState.State);
                }
                catch (Exception ex)
                {
                    Logger.Log.Error(this + ".SessionIncoming usbPhone error: " + ex.ToString());
                }
            }

            if (this.WindowState == WindowState.Minimized)
            {
                this.WindowState = WindowState.Normal;
                this.Activate();
            }

            if (incomingCallWindow != null)
            {
                if (!(incomingCallWindow.Visibility == Visibility.Visible))
                {
                    incomingCallWindow.Visibility = Visibility.Visible;
                    incomingCallWindow.Activate();
                }

                incomingCallWindow.AddIncCall(session);

                ButtonToTalk();

                if (session.WithVideo)
                {
                    SetVideoMode();
                }

            }
        }

        private void EventTerminateCall(Session session)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, delegateInvokeTerminateCall, session);
        }

        /// <summary>
        /// Call end: the ringtone stops, and auto-redial survives only a 486 result so the busy
        /// retry can run. The idle layout is then restored. Errors are logged with their message
        /// only.
        /// </summary>
        private void InvokeTerminateCall(Session session)
        {
            try
            {
                StopSound(SoundType.rington);
                if (session.ResultCode != 486)
                {
                    EnableAutoRinging = false;
                }
                ButtonToIdle();
            }
            catch (Exception ex)
            {
                Logger.Log.Error(this + ". InvokeTerminateCall: " + ex.Message);
            }
        }


        /// <summary>
        /// Closing is refused while the incoming-call window is visible. Otherwise every call is
        /// ended and PhoneClose runs.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (incomingCallWindow != null && incomingCallWindow.Visibility == Visibility.Visible)
            {
                e.Cancel = true;
                return;
            }

            bool canClose = true;

            if (phoneCore != null)
            {
                phoneCore.TerminateAllCall();
            }


            if (canClose)
            {
                PhoneClose();
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
                Logger.ShowError(LocalizationLanguage.L.mes_callTerminateOnExit);
            }
        }
        /// <summary>
        /// Закрыть телефон
        /// </summary>
        private void PhoneClose()
        {
            // Shuts everything down in order. isClose is set first so the frame callbacks stop
            // posting, and mainTimerWork is cleared before the timer is disposed so queued ticks
            // do nothing. Engine events are detached with new delegates, which compare equal to
            // the ones added in Init. The position is saved, each helper window gets IsClose set
            // before Close, and the engine is closed last, before the log. An exception shows a
            // message box and skips the remaining steps.
            try
            {
                isClose = true;
                if (trayIcon != null)
                {
                    trayIcon.Close();
                }

                mainTimerWork = false;

                if (phoneCore.EnableVideoPreview)
                {
                    phoneCore.EnableVideoPreview = false;
                }

                CloseVideoWindow();

                phoneCore.EventReceiveFrameCallback -= new DelegateVideoCallback(GetReceiveVideo);
                phoneCore.EventPrevFrameCallback -= new DelegateVideoCallback(GetPreviewVideo);

                phoneCore.EventIncomingCall -= new DelegateCallChange(EventIcomingCall);
                phoneCore.EventTerminateCall -= new DelegateCallChange(EventTerminateCall);
                phoneCore.EventAnsweredCall -= new DelegateCallChange(EventAnsweredCall);
                phoneCore.EventProfileChange -= new DelegateProfileChange(EventProfileStatus);
                phoneCore.EventCallBusyHere -= new DelegateCallChange(EventCallBusy);

                if (usbPhone != null)
                {
                    usbPhone.Close();
                }

                if (access != null && EventAccess != null)
                {
                    access.OnDelegateAccess -= EventAccess;
                }

                if (configManager != null)
                {
                    configManager.Config.MainWindowLocationX = (int)Left;
                    configManager.Config.MainWindowLocationY = (int)Top;

                    configManager.Save();
                }

                if (notifyWindow != null)
                {
                    notifyWindow.IsClose = true;
                    notifyWindow.Close();
                }



                if (userManager != null)
                {
                    userManager.Close();
                }

                if (incomingCallWindow != null)
                {
                    incomingCallWindow.IsClose = true;
                    incomingCallWindow.Close();
                }

                if (transferWindow != null)
                {
                    transferWindow.IsClose = true;
                    transferWindow.Close();
                }

                if (messengerWindow != null)
                {
                    messengerWindow.IsClose = true;
                    messengerWindow.Close();
                }


                if (messenger != null && configManager.Config.EnableXmpp)
                {
                    messenger.UnLogin();
                }

                if (mainTimer != null)
                {
                    mainTimer.Dispose();
                }

                if (phoneCore != null)
                {
                    phoneCore.TerminateAllCall();
                    phoneCore.Close();
                }

                Logger.Log.Close();
            }
            catch (Exception ex)
            {
                System.Windows.MessageBox.Show(this + ". " + LocalizationLanguage.L.mes_ErrorCloseAppl + " " + ex.Message);
            }
        }

        #region Обработка видеопотока

        /// <summary>
        /// Вывод мат. фильтра
        /// </summary>
        public BitmapScalingMode ScMode
        {
            // Both frame handlers read this each time they assign a bitmap.
            get { return scMode; }
            set { scMode = value; }
        }


        /// <summary>
        /// Получение изображения из локального видео
        /// </summary>
        /// <param name="format"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="pixel"></param>
        private void GetPreviewVideo(SP_PixelFormat format, int width, int height, byte[] pixel)
        {
            // Posts a preview frame to the dispatcher unless closing has begun. The width, height
            // and pixels travel in the argument array.
            if (!isClose)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, delegateInvokeGetPreviewVideo, format, new object[] { width, height, pixel });
            }
        }

        /// <summary>
        /// Получение изображения из удаленного видео
        /// </summary>
        /// <param name="format"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="pixel"></param>
        private void GetReceiveVideo(SP_PixelFormat format, int width, int height, byte[] pixel)
        {
            // Same as GetPreviewVideo, for frames from the remote side.
            if (!isClose)
            {
                this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, delegateInvokeGetReceiveVideo, format, new object[] { width, height, pixel });
            }
        }

        /// <summary>
        /// Установка видео в окно (локальная камера)
        /// </summary>
        /// <param name="format"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="pixel"></param>
        private void InvokeGetPreviewVideo(SP_PixelFormat format, int width, int height, byte[] pixel)
        {
            // Draws a preview frame. Frames are skipped while the window is minimized, while the
            // preview image is hidden, or when there are no pixels. The bitmap is kept while the
            // size stays the same. It is shown in the preview image only when there is no remote
            // video; otherwise InvokeGetReceiveVideo assigns it. A drawing error shows its message
            // on a generated bitmap instead, and formats other than BGR24 and ARGB are ignored.
            if (WindowState != System.Windows.WindowState.Minimized)
            {
                if (contentPreviewVideo.Visibility == Visibility.Visible && pixel != null)
                {
                    countFrameVideoPrev++;

                    switch (format)
                    {
                        case SP_PixelFormat.SP_PF_BGR24:
                            {
                                // Stride in bytes rounds the bit count up to whole bytes; a
                                // 640-pixel BGR24 row is (640 × 24 + 7) / 8 = 1920 bytes.
                                int stride = (width * pf_bgr24.BitsPerPixel + 7) / 8;

                                try
                                {
                                    if (bmPreview == null || bmPreview.Width != width || bmPreview.Height != height)
                                    {
                                        bmPreview = new WriteableBitmap(width, height, screenModel.DesktopDpiX, screenModel.DesktopDpiY, pf_bgr24, null);
                                        bmPreviewRect = new Int32Rect(0, 0, width, height);
                                    }
                                    bmPreview.WritePixels(bmPreviewRect, pixel, stride, 0);
                                    if (!phoneCore.HasVideo)
                                    {
                                        if (bmPreview != null)
                                        {
                                            contentPreviewVideo.Source = bmPreview;
                                            RenderOptions.SetBitmapScalingMode(contentPreviewVideo, ScMode);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    contentPreviewVideo.Source = DrawingBitmap("Ошибка получения изображения: " + ex.Message);
                                }
                            }
                            break;
                        case SP_PixelFormat.SP_PF_ARGB:
                            {
                                // Bgra32 has 32 bits per pixel, so a 640-pixel row is (640 × 32 +
                                // 7) / 8 = 2560 bytes.
                                int stride = (width * pf_bgra32.BitsPerPixel + 7) / 8;

                                try
                                {
                                    if (bmPreview == null || bmPreview.Width != width || bmPreview.Height != height)
                                    {
                                        bmPreview = new WriteableBitmap(width, height, screenModel.DesktopDpiX, screenModel.DesktopDpiY, pf_bgra32, null);
                                        bmPreviewRect = new Int32Rect(0, 0, width, height);
                                    }
                                    bmPreview.WritePixels(bmPreviewRect, pixel, stride, 0);
                                    if (!phoneCore.HasVideo)
                                    {
                                        if (bmPreview != null)
                                        {
                                            contentPreviewVideo.Source = bmPreview;
                                            RenderOptions.SetBitmapScalingMode(contentPreviewVideo, ScMode);
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    contentPreviewVideo.Source = DrawingBitmap("Ошибка получения изображения: " + ex.Message);
                                }
                            }

                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Установка видео в окно (удаленная камера)
        /// </summary>
        /// <param name="format"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="pixel"></param>
        private void InvokeGetReceiveVideo(SP_PixelFormat format, int width, int height, byte[] pixel)
        {
            // Draws a remote frame, skipped while minimized or without pixels. Each frame also
            // puts the preview bitmap back into the preview image when preview is on, because
            // InvokeGetPreviewVideo does not assign it while remote video is present. The receive
            // bitmap follows the same reuse and stride rules as the preview.
            if (WindowState != System.Windows.WindowState.Minimized)
            {
                if (pixel != null)
                {
                    if (bmPreview != null)
                    {
                        if (phoneCore.EnableVideoPreview)
                        {
                            contentPreviewVideo.Source = bmPreview;
                        }
                    }
                    countFrameVideoReceive++;

                    switch (format)
                    {
                        case SP_PixelFormat.SP_PF_BGR24:
                            {
                                int stride = (width * pf_bgr24.BitsPerPixel + 7) / 8;

                                try
                                {
                                    if (bmReceive == null || bmReceive.Width != width || bmReceive.Height != height)
                                    {
                                        bmReceive = new WriteableBitmap(width, height, screenModel.DesktopDpiX, screenModel.DesktopDpiY, pf_bgr24, null);
                                        bmReceiveRect = new Int32Rect(0, 0, width, height);
                                    }
                                    bmReceive.WritePixels(bmReceiveRect, pixel, stride, 0);
                                    contentReceiveVideo.Source = bmReceive;
                                    RenderOptions.SetBitmapScalingMode(contentReceiveVideo, ScMode);
                                }
                                catch (Exception ex)
                                {
                                    contentReceiveVideo.Source = DrawingBitmap("Ошибка получения изображения: " + ex.Message);
                                }
                            }

                            break;
                        case SP_PixelFormat.SP_PF_ARGB:
                            {
                                int stride = (width * pf_bgra32.BitsPerPixel + 7) / 8;

                                try
                                {
                                    if (bmReceive == null || bmReceive.Width != width || bmReceive.Height != height)
                                    {
                                        bmReceive = new WriteableBitmap(width, height, screenModel.DesktopDpiX, screenModel.DesktopDpiY, pf_bgra32, null);
                                        bmReceiveRect = new Int32Rect(0, 0, width, height);
                                    }
                                    bmReceive.WritePixels(bmReceiveRect, pixel, stride, 0);
                                    contentReceiveVideo.Source = bmReceive;
                                    RenderOptions.SetBitmapScalingMode(contentReceiveVideo, ScMode);
                                }
                                catch (Exception ex)
                                {
                                    contentReceiveVideo.Source = DrawingBitmap("Ошибка получения изображения: " + ex.Message);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }

        }


        /// <summary>
        /// Сообщение на черном квадрате
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        private static RenderTargetBitmap DrawingBitmap(string message)
        {
            // Renders the text at size 12 in Calibri at (20, 80) on a 640 × 480 bitmap at 96 DPI.
            // The frame handlers use it in place of a frame that failed to draw.
            Rect r = new Rect(0, 0, 640, 480);
            RenderTargetBitmap rtb = new RenderTargetBitmap((Int32)r.Width, (Int32)r.Height, 96.0, 96.0, PixelFormats.Default);
            DrawingVisual dv = new DrawingVisual();

            using (DrawingContext dc = dv.RenderOpen())
            {
                dc.DrawText(new System.Windows.Media.FormattedText(message, CultureInfo.GetCultureInfo("ru-ru"), System.Windows.FlowDirection.LeftToRight, new Typeface("Calibri"), 12, Brushes.Black), new System.Windows.Point(20, 80));
            }

            rtb.Render(dv);
            return rtb;
        }


        DelegateVideoCallback delegateInvokeGetPreviewVideo;
        DelegateVideoCallback delegateInvokeGetReceiveVideo;

        #endregion

        /// <summary>
        /// Pushes the current tubeState to the handset at once instead of waiting for the timer.
        /// </summary>
        void RefreshUsbphoneStatus()
        {
            if (usbPhone != null && tubeState != null)
            {
                usbPhone.OnTimer(tubeState);
            }
        }

        /// <summary>
        /// Handset callback for a full dial string. It is posted to the dispatcher, where the
        /// ringtone is stopped and a non-empty number dialled.
        /// </summary>
        public void Dial(string number)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action<string>(InvokeDial), number);
        }

        public void InvokeDial(string number)
        {
            StopSound(SoundType.rington);
            if (!String.IsNullOrEmpty(number))
            {
                InviteCall(number, "", false);
            }
        }

        public void Key(char key)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action<Char>(Invoke_Key), key);
        }

        /// <summary>
        /// Handset key press. During a call the character is appended to the number box and sent as
        /// DTMF. Without a call, # or the zero character ends the input and dials a non-empty box.
        /// Any other key is appended, and the TextChanged handler then arms the 3 s pause dial.
        /// </summary>
        public void Invoke_Key(char key)
        {
            try
            {
                if (phoneCore.ActiveSession != null)
                {
                    string s = textBoxNumber.Text;
                    s += key;
                    textBoxNumber.Text = s;

                    phoneCore.ActiveSession.SendDTMF(Convert.ToString(key));
                }
                else
                {
                    if (!((key == '#') || (key == 0)))
                    {
                        string s = textBoxNumber.Text;
                        s += key;
                        textBoxNumber.Text = s;
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(textBoxNumber.Text))
                        {
                            InviteCall(textBoxNumber.Text, "", false);
                            IsInputNumber = false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Invoke_Key " + ex);
            }
        }

        public void Key(KeyType key)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action<KeyType>(Invoke_Key2), key);
        }
        public void Invoke_Key2(KeyType key)
        {
            // Only KEY_BACKSPACE is handled: it removes the last character, and an empty number is left
            // as it is.
            if (key == KeyType.KEY_BACKSPACE)
            {
                int length = textBoxNumber.Text.Length;
                if (length > 0)
                {
                    string text = textBoxNumber.Text.Remove(length - 1, 1);
                    textBoxNumber.Text = text;
                }
            }
        }

        public void HookSwitch(bool hook)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action<bool>(Invoke_HookSwitch), hook);
        }
        /// <summary>
        /// Hook switch from the handset. Lifting it answers a ringing call through the
        /// incoming-call window's accept handler, when that window is open and visible. Putting it
        /// down ends every call. The state is stored first so DoWorkTimer's pause dial sees it.
        /// </summary>
        public void Invoke_HookSwitch(bool hook)
        {
            isTubeOn = hook;
            try
            {
                if (phoneCore != null)
                {
                    if (hook)
                    {
                        if (phoneCore.ActiveSession != null && !incomingCallWindow.IsClose && incomingCallWindow.IsVisible)
                        {
                            incomingCallWindow.butAccept_Click(null, null);
                        }
                    }
                    else
                    {
                        phoneCore.TerminateAllCall();
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error("Invoke_HookSwitch " + ex);
            }
        }
        public void Mute(bool state)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action<bool>(Invoke_Mute), state);
        }
        /// <summary>
        /// Handset mute request. It sets the microphone mute on the engine and shows the icon for
        /// the value the engine now reports.
        /// </summary>
        public void Invoke_Mute(bool state)
        {
            phoneCore.EnableMicrophoneMute = state;
            if (phoneCore.EnableMicrophoneMute)
            {
                buttonMicMute.BackImageSource = ImageButton.ChangeImage("Image/microphoneMute.png");
            }
            else
            {
                buttonMicMute.BackImageSource = ImageButton.ChangeImage("Image/microphone_red.png");
            }
        }
        public void SpeakerPhone(bool state)
        {
            this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new System.Action<bool>(Invoke_SpeakerPhone), state);
        }
        /// <summary>
        /// Same as Invoke_Mute, for the speaker.
        /// </summary>
        public void Invoke_SpeakerPhone(bool state)
        {
            phoneCore.EnableDynamicMute = state;
            if (phoneCore.EnableDynamicMute)
            {
                buttonDinamicMute.BackImageSource = ImageButton.ChangeImage("Image/headphoneMute.png");
            }
            else
            {
                buttonDinamicMute.BackImageSource = ImageButton.ChangeImage("Image/headphone.png");
            }
        }

        /// <summary>
        /// Returns a new, empty CallDetailes object.
        /// </summary>
        public CallDetailes GetCallDetailes()
        {
            CallDetailes det = new CallDetailes();
            return det;
        }
        public void OnReport(byte[] report)
        {
        }

        /// <summary>
        /// Brings the window back from the tray or the minimized state and activates it.
        /// ShowInTaskbar stays as buttonMin_Click set it.
        /// </summary>
        public void ShowWindow()
        {
            WindowState = WindowState.Normal;
            this.Visibility = Visibility.Visible;
            Activate();
        }

        #region Смена режимов

        /// <summary>
        /// Keeps the config and the screen model in step with manual resizing, storing the rendered
        /// size every time. Outside full screen, when FittingSize reports a matching mode, that
        /// mode is selected. Otherwise the mode switches to User unless both dimensions grew by
        /// exactly 16: 400 × 300 to 416 × 316 keeps the mode, while 400 × 300 to 420 × 300 selects
        /// User. The first layout, with a zero previous size, never switches, and the new rectangle
        /// is remembered for later restores.
        /// </summary>
        private void Window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (configManager != null && configManager.Config != null)
            {
                configManager.Config.MainWindowWidth = (int)RenderSize.Width;
                configManager.Config.MainWindowHeigth = (int)RenderSize.Height;
            }

            double pw = e.PreviousSize.Width;
            double ph = e.PreviousSize.Height;

            double w = e.NewSize.Width;
            double h = e.NewSize.Height;

            ScreenMode mode = screenModel.SMode;

            if (mode != ScreenMode.FullScreen)
            {
                ScreenMode fitMode;
                if (screenModel.FittingSize(e.NewSize.Width, e.NewSize.Height, out fitMode))
                {
                    comboBoxScreenMode.SelectedIndex = (int)fitMode;
                }
                else
                {
                    double fm = 16;

                    if (pw != 0 && ph != 0)
                    {
                        if (pw + fm != w || ph + fm != h)
                        {
                            comboBoxScreenMode.SelectedIndex = (int)ScreenMode.User;
                        }
                    }
                }

                ScreenModel.Rect r = new ScreenModel.Rect();
                r.Height = e.NewSize.Height;
                r.Width = e.NewSize.Width;
                r.X = Left;
                r.Y = Top;
                screenModel.LastSizemode = r;
            }

        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Maximizing selects full screen. Restoring to normal selects the last mode, or Compact
        /// when the last mode was full screen, so a restore never lands in full screen again.
        /// </summary>
        private void phoneW_StateChanged(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Maximized)
            {
                comboBoxScreenMode.SelectedIndex = (int)ScreenMode.FullScreen;
            }

            if (WindowState == WindowState.Normal)
            {
                if (screenModel.LastMode == ScreenMode.FullScreen)
                {
                    comboBoxScreenMode.SelectedIndex = (int)ScreenMode.Compact;
                }
                else
                {
                    comboBoxScreenMode.SelectedIndex = (int)screenModel.LastMode;
                }
            }
        }
        #endregion

        #endregion

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }

        /// <summary>
        /// Applies the chosen mode and persists its index, which is the numeric ScreenMode value.
        /// </summary>
        private void cbScreenMode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            screenModel.Change((ScreenMode)comboBoxScreenMode.SelectedIndex);
            configManager.Config.ScreenMode = comboBoxScreenMode.SelectedIndex;
        }

        #region Кнопки панели управления
        public void buttonConfig_Click(object sender, RoutedEventArgs e)
        {
            ConfigPhone(0);
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Dials the typed number when no call is active. After typing (manual mode), even an empty
        /// box is passed on so InviteCall reports it; otherwise only a non-empty box is dialled.
        /// The selection mode is reset to none either way.
        /// </summary>
        private void buttonAswerCall_Click(object sender, RoutedEventArgs e)
        {

            if (selectCall == SelectCall.manual)
            {
                if (phoneCore.ActiveSession == null)
                {
                    InviteCall(textBoxNumber.Text, "", IsP2P(textBoxNumber.Text));
                }
            }
            else
            {
                if (!String.IsNullOrEmpty(textBoxNumber.Text))
                {
                    if (phoneCore.ActiveSession == null)
                    {
                        InviteCall(textBoxNumber.Text, "", IsP2P(textBoxNumber.Text));
                    }
                }
            }
            selectCall = SelectCall.none;
        }

        /// <summary>
        /// Auto-redial is switched off before the calls end, so the termination and busy handlers
        /// do not start another attempt.
        /// </summary>
        private void buttonTerminate_Click(object sender, RoutedEventArgs e)
        {
            EnableAutoRinging = false;
            phoneCore.TerminateAllCall();
        }

        /// <summary>
        /// PlaySound sets it and StopSound clears it; both sound types share it.
        /// </summary>
        private bool isPlayRingtone;

        private System.Windows.Media.Imaging.BitmapImage bitmapImageLogo;

        public enum SoundType
        {
            rington,
            message,
        }

        public enum SelectCall
        {
            none,
            manual,
            history,
            speed,
            queue,
        }

        /// <summary>
        /// Starts the auto-redial loop, which needs a configured redial prefix. A number typed by
        /// hand becomes the new suffix; without one, the suffix kept from the previous loop is
        /// used. An empty suffix shows an error; otherwise the loop is switched on and the first
        /// attempt dialled.
        /// </summary>
        private void buttonAutoCall_Click(object sender, RoutedEventArgs e)
        {
            if ((!String.IsNullOrEmpty(configManager.Config.AutoRingingNumber)))
            {
                if (selectCall == SelectCall.manual)
                {
                    autoRingingNumber = textBoxNumber.Text;
                }

                if (!String.IsNullOrEmpty(autoRingingNumber))
                {
                    string number = configManager.Config.AutoRingingNumber + autoRingingNumber;
                    EnableAutoRinging = true;
                    InviteCall(number, "", IsP2P(number));
                }
                else
                {
                    Logger.ShowError(LocalizationLanguage.L.mes_numberEmpty);
                }
            }
            else
            {
                Logger.ShowError(LocalizationLanguage.L.mes_numberAutoCallisNull);
            }
        }

        /// <summary>
        /// Dial-pad handler keyed by the button's content. R redials the newest history entry, by
        /// URI for P2P contacts that have one. C clears the number and &lt; deletes its last
        /// character. Any other text is appended and sent as DTMF when a call is answered.
        /// </summary>
        private void buttonDigitalClic(object sender, RoutedEventArgs e)
        {
            if (e.OriginalSource != null && e.OriginalSource is ContentControl)
            {
                ContentControl cont = (ContentControl)e.OriginalSource;
                if (cont.Content != null)
                {
                    string s = cont.Content.ToString();
                    if (s == "R")
                    {
                        if (userManager.HistoryUsers.Count > 0)
                        {
                            User u = userManager.HistoryUsers[0];
                            if (u.EnableP2P && !String.IsNullOrEmpty(u.sipUri))
                            {
                                InviteCall(u.sipUri, "", u.EnableP2P);
                            }
                            else
                            {
                                InviteCall(u.SipNumber, "", false);
                            }

                        }
                    }
                    else
                        if (s == "C")
                        {
                            textBoxNumber.Text = null;
                        }
                        else
                            if (s == "<")
                            {
                                int length = textBoxNumber.Text.Length;

                                if (length > 0)
                                {
                                    string text = textBoxNumber.Text.Remove(length - 1, 1);
                                    textBoxNumber.Text = text;
                                }

                            }
                            else
                            {
                                textBoxNumber.Text += s;
                                SendDTMF(s);
                            }
                }
            }
        }

        private void SendDTMF(string character)
        {
            if (phoneCore.ActiveSession != null)
            {
                // DTMF is sent only while the session is SP_SS_ANSWERED. Digits typed during ringing or
                // hold only change the text box.
                if (phoneCore.ActiveSession.Status == SP_SessionStatus.SP_SS_ANSWERED)
                {
                    phoneCore.ActiveSession.SendDTMF(character);
                }
            }
        }
        #endregion

        private void buttonMaximize_Click(object sender, RoutedEventArgs e)
        {
            MaximazeWindow(false);
        }

        /// <summary>
        /// Toggles full screen through the mode combo box. From Normal it selects FullScreen, and
        /// from Maximized the last mode; a minimized window is left alone. With hideUserPanel, as
        /// F11 passes, the side panel is hidden on entering full screen and shown again on leaving.
        /// </summary>
        private void MaximazeWindow(bool hideUserPanel)
        {
            if (WindowState == WindowState.Normal)
            {
                comboBoxScreenMode.SelectedIndex = (int)ScreenMode.FullScreen;
                if (hideUserPanel)
                {
                    IsViewControlPanel = false;
                    ViewControlPanel(IsViewControlPanel);
                }
            }
            else
                if (WindowState == WindowState.Maximized)
                {
                    comboBoxScreenMode.SelectedIndex = (int)screenModel.LastMode;
                    if (hideUserPanel)
                    {
                        IsViewControlPanel = true;
                        ViewControlPanel(IsViewControlPanel);
                    }
                }
        }

        /// <summary>
        /// Hides the window to the tray and takes it off the taskbar; ShowWindow brings it back.
        /// </summary>
        private void buttonMin_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            this.ShowInTaskbar = false;
        }


        /// <summary>
        /// Toggles SIP registration from the menu. Unregistering resets the header at once instead
        /// of waiting for the status event.
        /// </summary>
        private void butReg_Click(object sender, RoutedEventArgs e)
        {
            if (phoneCore.ProfileStatus != SP_ProfileStatus.SP_PS_REGISTERED)
            {
                LoginSIP();
            }
            else
            {
                butReg.Header = LocalizationLanguage.L.labelTabPhone + ": " + LocalizationLanguage.L.butReg_Idle;
                phoneCore.UnLogin();
            }
        }

        private void LabelRegistration_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (phoneCore.ProfileStatus != SP_ProfileStatus.SP_PS_REGISTERED)
                {
                    LoginSIP();
                }
                else
                {
                    phoneCore.UnLogin();
                }
            }
        }


        /// <summary>
        /// Toggles video sending only during an active session, then sends the change. The icon
        /// always shows the engine's current flag, so without a call the click just refreshes it.
        /// </summary>
        private void buttonVideoSend_Click(object sender, RoutedEventArgs e)
        {
            if (phoneCore.ActiveSession != null && phoneCore.ActiveSession.IsActive)
            {
                phoneCore.EnableVideoSend = !phoneCore.EnableVideoSend;
                phoneCore.SendVideo();
            }

            if (phoneCore.EnableVideoSend)
            {
                buttonVideoSend.BackImageSource = ImageButton.ChangeImage("Image/videoSendOn.png");
            }
            else
            {
                buttonVideoSend.BackImageSource = ImageButton.ChangeImage("Image/videoSendOff.png");
            }
        }

        /// <summary>
        /// Enter in the number box dials when no call is active, using the @ rule for P2P.
        /// </summary>
        private void textBoxNumber_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                if (phoneCore.ActiveSession == null)
                {
                    InviteCall(textBoxNumber.Text, "", IsP2P(textBoxNumber.Text));
                }
            }
        }

        /// <summary>
        /// Flips the engine's microphone mute; the icon is not changed here.
        /// </summary>
        private void buttonMicMute_Click(object sender, RoutedEventArgs e)
        {
            if (phoneCore != null)
            {
                phoneCore.EnableMicrophoneMute = !phoneCore.EnableMicrophoneMute;
            }
        }
        private void buttonDinamicMute_Click(object sender, RoutedEventArgs e)
        {
            if (phoneCore != null)
            {
                phoneCore.EnableDynamicMute = !phoneCore.EnableDynamicMute;
            }
        }
        /// <summary>
        /// The volume popup closes itself when it loses focus or the mouse leaves it.
        /// </summary>
        private void controlSoundDinamic_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is FrameworkElement)
            {
                FrameworkElement el = (FrameworkElement)sender;
                el.Visibility = Visibility.Collapsed;
            }
        }

        private void controlSoundDinamic_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender != null && sender is FrameworkElement)
            {
                FrameworkElement el = (FrameworkElement)sender;
                el.Visibility = Visibility.Collapsed;
            }
        }

        private void checkBoxDinam_Click(object sender, RoutedEventArgs e)
        {
        }
        private void checkBoxMic_Click(object sender, RoutedEventArgs e)
        {
        }

        private void butMenuClose_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// A double-click on the control panel toggles full screen without touching the side panel.
        /// </summary>
        private void controlPanel_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ClickCount == 2)
            {
                MaximazeWindow(false);
            }
        }

        private void buttonVideoPrev_Click(object sender, RoutedEventArgs e)
        {
            phoneCore.EnableVideoPreview = !phoneCore.EnableVideoPreview;
        }

        /// <summary>
        /// The full-screen overlay is opaque while the mouse is over it and 70% opaque otherwise.
        /// </summary>
        private void gridControlStatus_MouseEnter(object sender, MouseEventArgs e)
        {
            panelControlFullScreen.Opacity = 1;
        }

        private void gridControlStatus_MouseLeave(object sender, MouseEventArgs e)
        {
            panelControlFullScreen.Opacity = 0.7;
        }

        private void listBoxAbonent_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                InviteAbonentFromList(listBoxAbonent);
            }
        }

        private void listBoxHistory_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                InviteAbonentFromList(listBoxHistory);
            }
        }

        /// <summary>
        /// The queue list picks up a waiting call instead of dialling.
        /// </summary>
        private void listBoxQueue_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                PickupAbonentFromList(listBoxQueue);
            }
        }

        /// <summary>
        /// Opens the editor for a new contact, with no user passed. The lists are saved whatever
        /// the result.
        /// </summary>
        private void butNewContact_Click(object sender, RoutedEventArgs e)
        {
            EditUserWindow EditUser = new EditUserWindow(phoneCore, null, true);
            EditUser.Owner = this;
            bool? res = EditUser.ShowDialog();
            if (res != null && res.Value == true)
            {
            }
            userManager.Save();
            EditUser = null;
        }

        private void butMenuAbout_Click(object sender, RoutedEventArgs e)
        {
            // The About window receives the logo loaded by SetLogo.
            AboutWindow AboutW = new AboutWindow(false, bitmapImageLogo, null, null);
            AboutW.Owner = this;
            AboutW.ShowDialog();
            AboutW = null;
        }

        private void MenuItem_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Lets the user re-enter account details through the dialog that matches the registration
        /// mode.
        /// </summary>
        private void butMobileRequest_Click(object sender, RoutedEventArgs e)
        {
            if (configManager.Config.EnableWebRequest)
            {
                ViewWebregistration();
            }
            else
            {
                ViewSIPregistration();
            }
        }

        private void listBoxAbonent_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetNumberForTransfer(sender);
        }

        private void listBoxHistory_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetNumberForTransfer(sender);
        }

        /// <summary>
        /// Shows the notify window without blocking.
        /// </summary>
        private void butNotifyList_Click(object sender, RoutedEventArgs e)
        {
            notifyWindow.Owner = this;
            notifyWindow.Show();
        }
        private void butMyProfile_Click(object sender, RoutedEventArgs e)
        {
            buttonConfig_Click(sender, null);
        }

        private void controlVideo_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        private void controlVideo_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void butControlPanelVisible_Click(object sender, RoutedEventArgs e)
        {
            IsViewControlPanel = !IsViewControlPanel;
            ViewControlPanel(IsViewControlPanel);
        }

        /// <summary>
        /// Asks the engine to switch the audio device, then sets the icon from the engine's
        /// IsLoudSound flag.
        /// </summary>
        private void buttonLoudSound_Click(object sender, RoutedEventArgs e)
        {
            phoneCore.ChangeAudioDeviceToLoudSound();
            if (phoneCore.IsLoudSound)
            {
                buttonLoudSound.BackImageSource = ImageButton.ChangeImage("Image/LoudSoundOn.png");
            }
            else
            {
                buttonLoudSound.BackImageSource = ImageButton.ChangeImage("Image/LoudSoundOff.png");
            }
        }

        /// <summary>
        /// Switches the skin by reloading the first merged resource dictionary from normal.xaml
        /// (index 0) or black.xaml (index 1) in the current directory. The dictionary is cleared
        /// before its Source is set, and load errors are shown to the user.
        /// </summary>
        private void SkinComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            string startPath = Environment.CurrentDirectory;

            if (cbSkinSelect.SelectedIndex == 0)
            {
                try
                {
                    Uri uri_Skin = new Uri(startPath + "\\normal.xaml", System.UriKind.RelativeOrAbsolute);
                    ResourceDictionary ss = Application.Current.Resources.MergedDictionaries[0];
                    ss.Clear();
                    ss.Source = uri_Skin;
                }
                catch (Exception ex)
                {
                    Logger.ShowError("skin " + ex);
                }
            }
            if (cbSkinSelect.SelectedIndex == 1)
            {
                try
                {
                    Uri uri_Skin = new Uri(startPath + "\\black.xaml", System.UriKind.RelativeOrAbsolute);

                    ResourceDictionary ss = Application.Current.Resources.MergedDictionaries[0];
                    ss.Clear();
                    ss.Source = uri_Skin;
                }
                catch (Exception ex)
                {
                    Logger.ShowError("skin " + ex);
                }
            }
        }


        private void contentPreviewVideo_MouseWheel(object sender, MouseWheelEventArgs e)
        {

        }

        private void labelStatusReg_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed && e.ClickCount == 2)
            {
                if (phoneCore.ProfileStatus != SP_ProfileStatus.SP_PS_REGISTERED)
                {
                    LoginSIP();
                }
                else
                {
                    phoneCore.UnLogin();
                }
            }
        }


        private void buttonVoipReg_Click(object sender, RoutedEventArgs e)
        {
            if (phoneCore.ProfileStatus != SP_ProfileStatus.SP_PS_REGISTERED)
            {
                LoginSIP();
            }
            else
            {
                phoneCore.UnLogin();
            }
        }

        /// <summary>
        /// Menu toggle for messenger login. It logs out when authenticated; otherwise it logs in if
        /// the client is enabled and has a user name and a server. Unlike buttonMessageReg_Click,
        /// it does not refresh the account parameters first.
        /// </summary>
        private void menuItemMessagReg_Click(object sender, RoutedEventArgs e)
        {
            if (messenger != null)
            {
                if (messenger.State != XmppConnectionState.Authenticated)
                {
                    if (messenger.Enabled)
                    {
                        if (String.IsNullOrEmpty(messenger.UserName) || String.IsNullOrEmpty(messenger.Server))
                        {
                            Logger.ShowError(LocalizationLanguage.L.mes_IMAccauntEmpty);
                        }
                        else
                        {
                            messenger.Login();
                        }
                    }
                }
                else
                {
                    messenger.UnLogin();
                }
            }
        }

        private void textBoxFind_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Return)
            {
                FindContactAndView();
            }
        }

        /// <summary>
        /// Filters the contact list. Each match found by FindInList is added to a new list and
        /// moved to the top of the Notebook, with the first row selected; the list box then shows
        /// only the matches. An empty query restores the full Notebook.
        /// </summary>
        private void FindContactAndView()
        {
            if (!String.IsNullOrEmpty(textBoxFind.Text))
            {
                ObservableCollection<User> list = new ObservableCollection<User>();
                for (int i = 0; i < userManager.Notebook.Count; i++)
                {
                    User find = userManager.FindInList(userManager.Notebook, false, textBoxFind.Text, out i);
                    if (find != null)
                    {
                        list.Add(find);

                        int indexOf = userManager.Notebook.IndexOf(find);
                        userManager.Notebook.Move(indexOf, 0);
                        listBoxAbonent.SelectedIndex = 0;
                    }
                }
                listBoxAbonent.ItemsSource = list;
            }
            else
            {
                listBoxAbonent.ItemsSource = userManager.Notebook;
            }
        }
        /// <summary>
        /// Same toggle as menuItemMessagReg_Click, but SetMessengerParams runs first so a login
        /// uses the current config.
        /// </summary>
        private void buttonMessageReg_Click(object sender, RoutedEventArgs e)
        {
            if (messenger != null)
            {
                if (messenger.State != XmppConnectionState.Authenticated)
                {
                    if (messenger.Enabled)
                    {
                        SetMessengerParams();
                        if (String.IsNullOrEmpty(messenger.UserName) || String.IsNullOrEmpty(messenger.Server))
                        {
                            Logger.ShowError(LocalizationLanguage.L.mes_IMAccauntEmpty);
                        }
                        else
                        {
                            messenger.Login();
                        }
                    }
                }
                else
                {
                    messenger.UnLogin();
                }
            }
        }

        /// <summary>
        /// Closing the panel by hand also disarms the timer checks.
        /// </summary>
        private void buttonCloseConnectPanel_Click(object sender, RoutedEventArgs e)
        {
            enableStartHideConnectPanel = false;
            panelConnectProgress.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Each quality control calls SetQuality, with no arguments, whenever its value changes.
        /// </summary>
        private void sliderVideoBitRate_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (phoneCore != null)
            {
                phoneCore.SetQuality();
            }
        }



        private void sliderQuality_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (phoneCore != null)
            {
                phoneCore.SetQuality();
            }
        }

        private void sliderbitrate_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (phoneCore != null)
            {
                phoneCore.SetQuality();
            }
        }

        private void ComboBox_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
        {
            if (phoneCore != null)
            {
                phoneCore.SetQuality();
            }
        }



        /// <summary>
        /// The selected item's Tag holds the numeric video source. It is stored in the config as
        /// SP_MediaSourceType, and the camera is switched.
        /// </summary>
        private void cbSelectVideoSource_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (phoneCore != null && cbSelectVideoSource.SelectedItem != null)
            {
                ComboBoxItem si = (ComboBoxItem)cbSelectVideoSource.SelectedItem;
                if (si != null && si.Tag != null)
                {
                    int val = Convert.ToInt32(si.Tag);
                    phoneCore.Config.SourceVideo = (SP_MediaSourceType)val;
                    phoneCore.ChangeCamera();
                }
            }
        }

        private void buttonHDAudio_Click(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Sends the whole text of textBox1 as one DTMF string on the active call.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            if (phoneCore.ActiveSession != null && !String.IsNullOrEmpty(textBox1.Text))
            {
                phoneCore.ActiveSession.SendDTMF(textBox1.Text);
            }
        }

        private void controlAdditionaParams_MouseLeave(object sender, MouseEventArgs e)
        {
            if (sender != null && sender is FrameworkElement)
            {
                FrameworkElement el = (FrameworkElement)sender;
                el.Visibility = Visibility.Collapsed;
            }
        }

        private void controlAdditionaParams_LostFocus(object sender, RoutedEventArgs e)
        {
            if (sender != null && sender is FrameworkElement)
            {
                FrameworkElement el = (FrameworkElement)sender;
                el.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Shows or hides the extra quality panel, which also hides itself on mouse leave or focus
        /// loss.
        /// </summary>
        private void buttonViewSmartQuality_Click(object sender, RoutedEventArgs e)
        {
            if (controlAdditionaParams.Visibility != Visibility.Visible)
            {
                controlAdditionaParams.Visibility = Visibility.Visible;
            }
            else
            {
                controlAdditionaParams.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Each of these buttons sends one step command to the engine as a Lexem value.
        /// </summary>
        private void buttonVideoResPlus_Click(object sender, RoutedEventArgs e)
        {
            phoneCore.SendSmartCommand(Lexem.video_plus);
        }

        private void buttonVideoResMinus_Click(object sender, RoutedEventArgs e)
        {
            phoneCore.SendSmartCommand(Lexem.video_minus);
        }

        private void buttonVideoFPSPlus_Click(object sender, RoutedEventArgs e)
        {
            phoneCore.SendSmartCommand(Lexem.fps_plus);
        }

        private void buttonVideoFPSMinus_Click(object sender, RoutedEventArgs e)
        {
            phoneCore.SendSmartCommand(Lexem.fps_minus);
        }

        private void buttonVideoBitratePlus_Click(object sender, RoutedEventArgs e)
        {
            phoneCore.SendSmartCommand(Lexem.bitrate_plus);
        }

        private void buttonVideoBitrateMinus_Click(object sender, RoutedEventArgs e)
        {
            phoneCore.SendSmartCommand(Lexem.bitrate_minus);
        }

        private void buttonVideoQualityPlus_Click(object sender, RoutedEventArgs e)
        {
            phoneCore.SendSmartCommand(Lexem.videoQuality_plus);
        }

        private void buttonVideoQualityMinus_Click(object sender, RoutedEventArgs e)
        {
            phoneCore.SendSmartCommand(Lexem.videoQuality_minus);
        }

        private void buttonAudioQualityPlus_Click(object sender, RoutedEventArgs e)
        {
            phoneCore.SendSmartCommand(Lexem.soundRate_plus);
        }

        private void buttonAudioQualityMinus_Click(object sender, RoutedEventArgs e)
        {
            phoneCore.SendSmartCommand(Lexem.soundRate_minus);
        }

        /// <summary>
        /// Applies the HD audio level from the selected item's Tag, but only during a call. Any
        /// error, such as a missing selection, is ignored.
        /// </summary>
        private void comboBoxHDAudio_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (phoneCore != null)
            {
                if (phoneCore.ActiveSession != null)
                {
                    try
                    {
                        int val = 0;
                        ComboBoxItem si = (ComboBoxItem)comboBoxHDAudio.SelectedItem;
                        val = Convert.ToInt32(si.Tag);
                        phoneCore.SetHDAudio(val);
                    }
                    catch { }
                }
            }
        }

        /// <summary>
        /// Runs on every change of the number box, including changes made by code such as
        /// ButtonToIdle, and marks input as manual. With a handset, a non-empty number is sent to
        /// its display, the pause-dial timer is armed and restarted, and the state refreshed; an
        /// empty number clears the display. The engine's last SIP error code is cleared either way.
        /// </summary>
        private void textBoxNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            selectCall = SelectCall.manual;
            try
            {
                if (usbPhone != null)
                {
                    string number = textBoxNumber.Text;
                    if (!String.IsNullOrEmpty(number))
                    {
                        usbPhone.OnDialStringChanged(number);
                        IsInputNumber = true;
                        lastTimeInputKeyFromUSBPhone = System.DateTime.UtcNow;
                        RefreshUsbphoneStatus();
                    }
                    else
                    {
                        usbPhone.OnDialStringChanged(string.Empty);
                    }
                }
                phoneCore.SipErrorCode = string.Empty;
            }
            catch (Exception ex)
            {
                Logger.Log.Error(this + ".textBoxNumber_TextChanged usbphone error: " + ex.ToString());
            }
        }

        /// <summary>
        /// Window-wide shortcuts. Ctrl+R redials the newest history entry when idle, Esc ends all
        /// calls, and F11 toggles full screen together with the side panel. F2 flips double video,
        /// F4 the preview and F5 video sending. While the first tab is open and the number box
        /// lacks focus, typed keys also become characters in the number and are sent as DTMF when a
        /// call is answered.
        /// </summary>
        private void phoneW_KeyDown(object sender, KeyEventArgs e)
        {
            if (Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl) || Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl))
            {
                if (phoneCore.ActiveSession == null && e.Key == System.Windows.Input.Key.R)
                {
                    if (userManager.HistoryUsers.Count > 0)
                    {
                        User u = userManager.HistoryUsers[0];
                        if (u.EnableP2P && !String.IsNullOrEmpty(u.sipUri))
                        {
                            InviteCall(u.sipUri, "", u.EnableP2P);
                        }
                        else
                        {
                            InviteCall(u.SipNumber, "", false);
                        }
                    }
                }
            }

            if (e.Key == System.Windows.Input.Key.Escape)
            {
                buttonTerminate_Click(null, null);
            }
            if (e.Key == System.Windows.Input.Key.F11)
            {
                MaximazeWindow(true);
            }
            if (e.Key == System.Windows.Input.Key.F2)
            {
                phoneCore.EnableDubleVideo = !phoneCore.EnableDubleVideo;
                phoneCore.DoubleVideo();
            }
            if (e.Key == System.Windows.Input.Key.F4)
            {
                phoneCore.EnableVideoPreview = !phoneCore.EnableVideoPreview;
            }
            if (e.Key == System.Windows.Input.Key.F5)
            {
                buttonVideoSend_Click(null, null);
            }

            if (tabUserPanel.SelectedIndex == 0 && !textBoxNumber.IsFocused)
            {
                KeyConverter k = new KeyConverter();

                string numbers = textBoxNumber.Text;
                string character = "";
                // With Shift, digit keys give the symbols of a US layout, so Shift+3 gives #.
                // Other single-character key names, such as A, are added in upper case.
                if (Keyboard.IsKeyDown(System.Windows.Input.Key.LeftShift) || Keyboard.IsKeyDown(System.Windows.Input.Key.RightShift))
                {
                    character = "";
                    switch (e.Key)
                    {
                        case System.Windows.Input.Key.D1:
                            character = "!";
                            break;
                        case System.Windows.Input.Key.D2:
                            character = "@";
                            break;
                        case System.Windows.Input.Key.D3:
                            character = "#";
                            break;
                        case System.Windows.Input.Key.D4:
                            character = "$";
                            break;
                        case System.Windows.Input.Key.D5:
                            character = "%";
                            break;
                        case System.Windows.Input.Key.D6:
                            character = "^";
                            break;
                        case System.Windows.Input.Key.D7:
                            character = "&";
                            break;
                        case System.Windows.Input.Key.D8:
                            character = "*";
                            break;
                        case System.Windows.Input.Key.D9:
                            character = "(";
                            break;
                        case System.Windows.Input.Key.D0:
                            character = ")";
                            break;
                    }

                    if (character.Length == 1)
                    {
                        numbers += character;
                        textBoxNumber.Text = numbers;
                        SendDTMF(character);
                        return;
                    }

                    string s = k.ConvertToString(e.Key);
                    if (s.Length == 1)
                    {
                        character = s.ToUpper();
                        numbers += character;
                        textBoxNumber.Text = numbers;
                        SendDTMF(character);
                        return;
                    }
                }
                else
                {
                    // Without Shift, the key name from KeyConverter is lowercased, so the A key
                    // gives a. During a call, Enter becomes #.
                    string s = k.ConvertToString(e.Key);

                    character = s.ToLower();
                    if (phoneCore.ActiveSession != null && e.Key == System.Windows.Input.Key.Return)
                    {
                        character = "#";
                    }

                    //Буквы и спецсимволы на десятичной клавиатуре (В латинице)
                    if (character.Length == 1)
                    {
                        numbers += character;
                        textBoxNumber.Text = numbers;
                        SendDTMF(character);
                        return;
                    }

                    //Цыфры (кр. * ) (Х)
                    character = "";
                    // Numeric keypad keys have names like NumPad5, so the last character, 5, is
                    // taken.
                    if (System.Windows.Input.Key.NumPad0 <= e.Key && e.Key <= System.Windows.Input.Key.NumPad9)
                    {
                        if (s.Length > 1)
                        {
                            character = "";
                            character += s[s.Length - 1];

                            numbers += character;
                        }
                        textBoxNumber.Text = numbers;
                        SendDTMF(character);
                    }

                    //Специальные символы на командной клавиатуре
                    character = "";
                    // Keypad operator keys map to *, +, / and -.
                    switch (e.Key)
                    {
                        case System.Windows.Input.Key.Multiply:
                            character = "*";
                            break;
                        case System.Windows.Input.Key.Add:
                            character = "+";
                            break;
                        case System.Windows.Input.Key.Divide:
                            character = "/";
                            break;
                        case System.Windows.Input.Key.Subtract:
                            character = "-";
                            break;
                    }
                    if (character.Length == 1)
                    {
                        numbers += character;
                        textBoxNumber.Text = numbers;
                        SendDTMF(character);
                    }


                    //Editor
                    if (e.Key == System.Windows.Input.Key.Back)
                    {
                        if (numbers.Length > 0)
                        {
                            numbers = numbers.Remove(numbers.Length - 1);
                            textBoxNumber.Text = numbers;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns the preview off, then switches between drawing frames in the window and rendering
        /// by the engine. The button text shows the new value, for example RenderX True.
        /// </summary>
        private void butRenderX_Click(object sender, RoutedEventArgs e)
        {
            if (phoneCore != null)
            {
                phoneCore.EnableVideoPreview = false;
                phoneCore.Config.EnableCoreRendering = !phoneCore.Config.EnableCoreRendering;
                butRenderX.Content = "RenderX " + phoneCore.Config.EnableCoreRendering;
            }
        }

        /// <summary>
        /// Applies the configured microphone level whenever the slider moves. A double-click resets
        /// the config value to 50.
        /// </summary>
        private void sliderMic_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (phoneCore != null)
            {
                phoneCore.SetSoundValueIn(phoneCore.Config.SoundValueIn);
            }
        }

        private void sliderDinamic_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (phoneCore != null)
            {
                phoneCore.SetSoundValueOut(phoneCore.Config.SoundValueOut);
            }
        }

        private void sliderMic_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            phoneCore.Config.SoundValueIn = 50;
        }

        private void sliderDinamic_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            phoneCore.Config.SoundValueOut = 50;
        }


        void CloseVideoWindow()
        {
        }
        /// <summary>
        /// Keyboard hook procedure. A negative code is passed straight on; otherwise the key's name
        /// from wParam goes into the number box. The next hook is called either way.
        /// </summary>
        int MyCallbackFunction(Int32 code, IntPtr wParam, IntPtr lParam)
        {
            if (code < 0)
            {
                return (Int32)WinApi.CallNextHookEx(IntPtr.Zero, code, wParam, lParam);
            }
            else
            {
                System.Windows.Forms.Keys iKeyPressed = (System.Windows.Forms.Keys)wParam.ToInt32();
                textBoxNumber.Text = iKeyPressed.ToString();
                return (Int32)WinApi.CallNextHookEx(IntPtr.Zero, code, wParam, lParam);
            }
        }

        /// <summary>
        /// Встроим окно видео на свою позицию
        /// </summary>
        void SetVideoWindow()
        {
            // Embeds the engine's native video window in panelVideoX. Each new handle is
            // reparented once, given a fixed window style, sized to VideoWindow's rendered size
            // and moved to the panel's top-left corner. The same handle again is skipped, and
            // errors are shown to the user.
            try
            {
                if (phoneCore.WindowVideoHandle != IntPtr.Zero)
                {
                    if (phoneCore.WindowVideoHandle != WindowVideoHandle_Last)
                    {
                        WindowVideoHandle_Last = phoneCore.WindowVideoHandle;
                        Logger.Log.Debug("SetVideoWindow window handle = " + phoneCore.WindowVideoHandle);

                        Int32 style = 335544320;

                        WinApi.SetParent(phoneCore.WindowVideoHandle, panelVideoX.Handle);
                        WinApi.SetWindowLong(phoneCore.WindowVideoHandle, (-16), style);

                        panelVideoX.Width = (int)VideoWindow.RenderSize.Width;
                        panelVideoX.Height = (int)VideoWindow.RenderSize.Height;

                        if (phoneCore != null)
                        {
                            if (phoneCore.WindowVideoHandle != IntPtr.Zero)
                            {
                                int x = 0;
                                int y = 0;

                                WinApi.MoveWindow(phoneCore.WindowVideoHandle, x, y, panelVideoX.Width, panelVideoX.Height, false);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.ShowError(this + ".Setwin error: " + ex);
            }
        }

        /// <summary>
        /// Follows VideoWindow size changes. The host panel always takes the new size, and with
        /// core rendering on, the native window is moved to (0, 0) at that size.
        /// </summary>
        void NewSizeVideoWindow()
        {
            panelVideoX.Width = (int)VideoWindow.RenderSize.Width;
            panelVideoX.Height = (int)VideoWindow.RenderSize.Height;

            try
            {
                if (configManager.Config.EnableCoreRendering && phoneCore != null && phoneCore.WindowVideoHandle != IntPtr.Zero)
                {
                    int x = 0;
                    int y = 0;

                    WinApi.MoveWindow(phoneCore.WindowVideoHandle, x, y, panelVideoX.Width, panelVideoX.Height, false);
                }
            }
            catch (Exception ex)
            {
                Logger.Log.Error(this + ".VideoWindow_SizeChanged error: " + ex.ToString());
            }
        }


        /// <summary>
        /// Stores the echo setting from the check box in the config and applies it.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            if (phoneCore != null)
            {
                phoneCore.Config.EnableEchoMute = ((CheckBox)sender).IsChecked == true;
                phoneCore.EchoCancel();
            }
        }

        private void buttonCamChange_Click(object sender, RoutedEventArgs e)
        {
            if (phoneCore != null)
            {
                phoneCore.ChangeCamera();
            }
        }

        private void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {

        }

        /// <summary>
        /// Clears the search and shows the full contact list again.
        /// </summary>
        private void butDeleteFindFilter_Click(object sender, RoutedEventArgs e)
        {
            textBoxFind.Text = string.Empty;
            listBoxAbonent.ItemsSource = userManager.Notebook;
            butDeleteFindFilter.IsEnabled = false;
        }


        /// <summary>
        /// Typing filters at once. An empty box restores the full list and disables the clear
        /// button.
        /// </summary>
        private void textBoxFind_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (String.IsNullOrEmpty(textBoxFind.Text))
            {
                butDeleteFindFilter.IsEnabled = false;
                listBoxAbonent.ItemsSource = userManager.Notebook;
            }
            else
            {
                butDeleteFindFilter.IsEnabled = true;
                FindContactAndView();
            }
        }

        /// <summary>
        /// Saves the new position into the config and, outside full screen, remembers the window
        /// rectangle for later restores.
        /// </summary>
        private void phoneW_LocationChanged(object sender, EventArgs e)
        {
            if (configManager != null && configManager.Config != null)
            {
                configManager.Config.MainWindowLocationX = (int)Left;
                configManager.Config.MainWindowLocationY = (int)Top;
            }

            ScreenMode mode = screenModel.SMode;

            if (mode != ScreenMode.FullScreen)
            {
                ScreenModel.Rect r = new ScreenModel.Rect();
                r.Height = this.ActualHeight;
                r.Width = this.ActualWidth;
                r.X = Left;
                r.Y = Top;
                screenModel.LastSizemode = r;
            }
        }

        private void VideoWindow_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            NewSizeVideoWindow();
        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (phoneCore != null)
            {
                phoneCore.SetQuality();
            }
        }
    }
}
