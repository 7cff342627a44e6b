/*
 * Holds every phone setting as one bindable object. Each settable property writes its backing
 * field through Set, which raises PropertyChanged only when the value actually changes, so windows
 * bound to the object refresh when the settings manager refills the same instance. Fields marked
 * readonly have getters only and keep their initial values for the object's lifetime. The
 * collection fields are fixed instances that callers fill in place: AddCodec merges the codec
 * lists with the engine's enumeration and SortCodecP keeps them in priority order, GetLanguages
 * fills the language list, and UpdateDevice clamps the selected device indexes to the device name
 * lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;

namespace Phone.Net
{
    /// <summary>
    /// Настройки телефона. Начальные значения - те, к которым ConfigManager возвращается, когда
    /// значения нет в файле. Окна привязаны к свойствам (Config.SoundValueIn, Config.AudioCodecs),
    /// а Manager.LoadStd заполняет этот же объект заново, поэтому каждое изменение сообщается
    /// через PropertyChanged.
    /// </summary>
    public class Configuration : INotifyPropertyChanged
    {
        /// <summary>
        /// Разрешения в порядке Library.SP_VideoSize: позиция в списке равна Index, на это
        /// рассчитывает SmartQuality, который шагает по списку от CurrentVideoResolution.Index.
        /// H263 допускает только 1..5 (SQCIF..16CIF), см. Channel.SetVideoProperty.
        /// </summary>
        private readonly VideoResolution[] videoResolutionsList = new VideoResolution[]
        {
            new VideoResolution(Library.SP_VideoSize.SP_VS_NONE, "none"),
            new VideoResolution(Library.SP_VideoSize.SP_VS_SUB_QCIF, "SQCIF 128x96"),
            new VideoResolution(Library.SP_VideoSize.SP_VS_QCIF, "QCIF 176x144"),
            new VideoResolution(Library.SP_VideoSize.SP_VS_CIF, "CIF 352x288"),
            new VideoResolution(Library.SP_VideoSize.SP_VS_4CIF, "4CIF 704x576"),
            new VideoResolution(Library.SP_VideoSize.SP_VS_16CIF, "16CIF 1408x1152"),
            new VideoResolution(Library.SP_VideoSize.SP_VS_CGA, "CGA 320x200"),
            new VideoResolution(Library.SP_VideoSize.SP_VS_QVGA, "QVGA 320x240"),
            new VideoResolution(Library.SP_VideoSize.SP_VS_VGA, "VGA 640x480"),
            new VideoResolution(Library.SP_VideoSize.SP_VS_WVGA, "WVGA 800x480"),
            new VideoResolution(Library.SP_VideoSize.SP_VS_WGA, "WGA"),
            new VideoResolution(Library.SP_VideoSize.SP_VS_SVGA, "SVGA 800x600"),
            new VideoResolution(Library.SP_VideoSize.SP_VS_XGA, "XGA 1024x768"),
            new VideoResolution(Library.SP_VideoSize.SP_VS_HD720, "HD720 1280x720"),
            new VideoResolution(Library.SP_VideoSize.SP_VS_WXGA, "WXGA 1280x800"),
            new VideoResolution(Library.SP_VideoSize.SP_VS_UVGA, "UVGA 1280x960"),
            new VideoResolution(Library.SP_VideoSize.SP_VS_SXGA, "SXGA 1280x1024"),
        };
        /// <summary>
        /// Not initialised here because an instance field initializer cannot read another instance
        /// field such as videoResolutionsList, so the constructor assigns it instead.
        /// </summary>
        private VideoResolution currentVideoResolution;

        /// <summary>
        /// Форматы звука; SelectAudioFormat - индекс в этом массиве, по умолчанию 1.
        /// </summary>
        private readonly Library.SP_AudioFormat[] audioFormats = new Library.SP_AudioFormat[]
        {
            NewAudioFormat(Library.SP_AudioSampleRate.Hz_8000),
            NewAudioFormat(Library.SP_AudioSampleRate.Hz_16000),
        };

        /// <summary>
        /// The three device name lists are readonly references, so their instances never change;
        /// callers clear and refill them, and UpdateDevice compares the selected indexes against
        /// their current Count.
        /// </summary>
        private readonly List<string> systemAudioInputDeviceName = new List<string>();
        private readonly List<string> systemAudioOutDeviceName = new List<string>();
        private readonly List<string> systemVideoDeviceName = new List<string>();
        /// <summary>
        /// These are ObservableCollection so that adding, replacing or moving a codec notifies
        /// bound lists without a separate PropertyChanged; AddCodec chooses between them by channel
        /// type.
        /// </summary>
        private readonly ObservableCollection<Codec> audioCodecs = new ObservableCollection<Codec>();
        private readonly ObservableCollection<Codec> videoCodecs = new ObservableCollection<Codec>();
        /// <summary>
        /// These are plain lists, so changes to their contents raise no notification, which is why
        /// GetLanguages raises Languages itself after refilling languages.
        /// </summary>
        private readonly List<Provider> providers = new List<Provider>();
        private readonly List<LanguageDic> languages = new List<LanguageDic>();

        /// <summary>
        /// With the default rate of 15 frames per second, a group of 15 frames gives one key frame
        /// in every second of video.
        /// </summary>
        private readonly int videoGopsize = 15;
        /// <summary>
        /// The default of 512000 lies inside the 128000..8192000 range set by the two readonly
        /// limits below, which have no setters.
        /// </summary>
        private int videoBitrate = 512000;
        private readonly int videoBitrateMin = 128000;
        private readonly int videoBitrateMax = 8192000;
        private int videoFps = 15;
        private int videoQuality = 5;
        private bool enableVideo = true;
        /// <summary>
        /// Defaults are sound rate step 0 and audio format index 1, which selects the 16000 Hz
        /// entry of audioFormats.
        /// </summary>
        private int currentSoundRate = 0;
        private int selectAudioFormat = 1;
        /// <summary>
        /// Both volumes start at the middle of the 0..100 range.
        /// </summary>
        private int soundValueIn = 50;
        private int soundValueOut = 50;
        private bool enableEchoMute = false;
        private bool enableAutoAnswer = false;
        /// <summary>
        /// Device indexes start at 0, the first device in each list, which is also the value
        /// ValidDevice falls back to.
        /// </summary>
        private int deviceAudioIn = 0;
        private int deviceAudioOut = 0;
        private int deviceLoudAudioIn = 0;
        private int deviceLoudAudioOut = 0;
        private int deviceVideo = 0;
        private Library.SP_MediaSourceType sourceVideo = Library.SP_MediaSourceType.SP_MST_CAMERA;
        /// <summary>
        /// Initialised through the static DefaultLanguage because an instance field initializer may
        /// only call static members.
        /// </summary>
        private LanguageDic language = DefaultLanguage();
        /// <summary>
        /// This field and the other readonly flags, paths and counts keep these initial values: the
        /// constructor does not set them and their properties have no setters.
        /// </summary>
        private readonly bool languageSetOrGet = false;
        private int mainWindowLocationX = 100;
        private int mainWindowLocationY = 100;
        /// <summary>
        /// Width 242 and height 490 match the compact size of screen mode 3 noted on ScreenMode.
        /// </summary>
        private int mainWindowWidth = 242;
        private int mainWindowHeigth = 490;
        private int screenMode = 3;
        private bool showInTaskbar = true;
        private readonly bool controlPanelLeft = false;
        private bool enableCoreRendering = false;
        private readonly string logoImageFile = "";
        /// <summary>
        /// Starts at 6, the highest level of the engine's 0..6 log range.
        /// </summary>
        private int log_Level = 6;
        private string autoRingingNumber = "";
        private bool enableSubcribe = false;
        /// <summary>
        /// 30000 milliseconds, so subscriptions are renewed every 30 seconds.
        /// </summary>
        private readonly int blfTimeOutMilisecond = 30000;
        private bool enableXmpp = false;
        private bool enableWebRequest = false;
        private bool enableViewSIPConfig = true;
        private bool enableSaveSipConfig = true;
        private bool enabledSIPRegistration = true;
        private bool enableSaveWebAccess = true;
        /// <summary>
        /// An empty server or a port of 0 leaves EnableRepotSend false, so reports are off by
        /// default.
        /// </summary>
        private string reportServer = "";
        private int reportServerPort = 0;
        private bool enableUSBTube = true;
        private readonly int selectUSBTube = 0;
        private readonly bool enableWatcherRegime = false;
        private string historyFileName = "History.csv";
        private string notebookFileName = "PhoneBook.xml";
        private string watcherUserFileName = "WatcherUsers.xml";
        private string jabberPathOfHistory = "";
        private string soundFileRington = "";
        private string soundFileMessage = "";
        private int selectIndexProvider = 0;
        /// <summary>
        /// Null until a provider is chosen; selectIndexProvider is held separately and is not
        /// checked against the providers list here.
        /// </summary>
        private Provider selectProvider = null;
        private bool enableProxy = false;
        private bool enableProxyAutorization = false;
        private readonly string proxy_address = "";
        private string proxy_username = "";
        private string prox_password = "";
        private bool enableConnectAutomat = false;
        private string sipDisplayName = "";
        private string sipDomain = "";
        private string sipID = "";
        private string sipUserName = "";
        private string sipPassword = "";
        private string sipServerRegistrar = "";
        private string sipProxy = "";
        private string xmppDomain = "";
        private string xmppServerRegistrar = "";
        private string xmppUserName = "";
        private string xmppUserPassword = "";
        /// <summary>
        /// 5222 is the standard XMPP client port.
        /// </summary>
        private int xmppRegistrarPort = 5222;

        #region Видео

        /// <summary>
        /// Интервал опорных кадров видео.
        /// </summary>
        public int VideoGopsize
        {
            get { return videoGopsize; }
        }

        public int VideoBitrate
        {
            get { return videoBitrate; }
            // Set assigns and notifies only when the value differs, so writing the current value
            // again raises no event.
            set { Set(ref videoBitrate, value, "VideoBitrate"); }
        }

        /// <summary>
        /// Пределы VideoBitrate (ConfigManager ограничивает ими значение из файла); те же, что у шкалы SmartQuality.
        /// </summary>
        public int VideoBitrateMin
        {
            get { return videoBitrateMin; }
        }

        public int VideoBitrateMax
        {
            get { return videoBitrateMax; }
        }

        public int VideoFps
        {
            get { return videoFps; }
            set { Set(ref videoFps, value, "VideoFps"); }
        }

        /// <summary>
        /// Качество видео 0..10.
        /// </summary>
        public int VideoQuality
        {
            get { return videoQuality; }
            // Set stores any int, so keeping the value within 0..10 is left to the caller.
            set { Set(ref videoQuality, value, "VideoQuality"); }
        }

        /// <summary>
        /// Сбрасывается, если движок не нашёл камеры.
        /// </summary>
        public bool EnableVideo
        {
            get { return enableVideo; }
            set { Set(ref enableVideo, value, "EnableVideo"); }
        }

        #endregion

        #region Звук и устройства

        /// <summary>
        /// Индекс шага частоты звука в SmartQuality.
        /// </summary>
        public int CurrentSoundRate
        {
            get { return currentSoundRate; }
            set { Set(ref currentSoundRate, value, "CurrentSoundRate"); }
        }

        /// <summary>
        /// Индекс в AudioFormats.
        /// </summary>
        public int SelectAudioFormat
        {
            get { return selectAudioFormat; }
            // Callers must keep this to 0 or 1, the indexes of the two entries in AudioFormats.
            set { Set(ref selectAudioFormat, value, "SelectAudioFormat"); }
        }

        /// <summary>
        /// Громкость 0..100.
        /// </summary>
        public int SoundValueIn
        {
            get { return soundValueIn; }
            set { Set(ref soundValueIn, value, "SoundValueIn"); }
        }

        public int SoundValueOut
        {
            get { return soundValueOut; }
            set { Set(ref soundValueOut, value, "SoundValueOut"); }
        }

        public bool EnableEchoMute
        {
            get { return enableEchoMute; }
            set { Set(ref enableEchoMute, value, "EnableEchoMute"); }
        }

        public bool EnableAutoAnswer
        {
            get { return enableAutoAnswer; }
            set { Set(ref enableAutoAnswer, value, "EnableAutoAnswer"); }
        }

        /// <summary>
        /// Индексы выбранных устройств в списках System*DeviceName.
        /// </summary>
        public int DeviceAudioIn
        {
            get { return deviceAudioIn; }
            set { Set(ref deviceAudioIn, value, "DeviceAudioIn"); }
        }

        public int DeviceAudioOut
        {
            get { return deviceAudioOut; }
            set { Set(ref deviceAudioOut, value, "DeviceAudioOut"); }
        }

        public int DeviceLoudAudioIn
        {
            get { return deviceLoudAudioIn; }
            set { Set(ref deviceLoudAudioIn, value, "DeviceLoudAudioIn"); }
        }

        public int DeviceLoudAudioOut
        {
            get { return deviceLoudAudioOut; }
            set { Set(ref deviceLoudAudioOut, value, "DeviceLoudAudioOut"); }
        }

        public int DeviceVideo
        {
            get { return deviceVideo; }
            set { Set(ref deviceVideo, value, "DeviceVideo"); }
        }

        /// <summary>
        /// Источник видео для отправки.
        /// </summary>
        public Library.SP_MediaSourceType SourceVideo
        {
            get { return sourceVideo; }
            set { Set(ref sourceVideo, value, "SourceVideo"); }
        }

        #endregion

        #region Интерфейс

        public LanguageDic Language
        {
            get { return language; }
            // Set compares values with EqualityComparer<LanguageDic>.Default, so assigning an
            // entry that counts as equal to the current one raises nothing.
            set { Set(ref language, value, "Language"); }
        }

        /// <summary>
        /// Режим разработчика: окна записывают свои подписи из XAML в LocalizationLanguage.L.
        /// </summary>
        public bool LanguageSetOrGet
        {
            get { return languageSetOrGet; }
        }

        public int MainWindowLocationX
        {
            get { return mainWindowLocationX; }
            set { Set(ref mainWindowLocationX, value, "MainWindowLocationX"); }
        }

        public int MainWindowLocationY
        {
            get { return mainWindowLocationY; }
            set { Set(ref mainWindowLocationY, value, "MainWindowLocationY"); }
        }

        public int MainWindowWidth
        {
            get { return mainWindowWidth; }
            set { Set(ref mainWindowWidth, value, "MainWindowWidth"); }
        }

        public int MainWindowHeigth
        {
            get { return mainWindowHeigth; }
            set { Set(ref mainWindowHeigth, value, "MainWindowHeigth"); }
        }

        /// <summary>
        /// Значение Telephone.ScreenMode; 3 - CompactWithButton (242x490).
        /// </summary>
        public int ScreenMode
        {
            get { return screenMode; }
            set { Set(ref screenMode, value, "ScreenMode"); }
        }

        public bool ShowInTaskbar
        {
            get { return showInTaskbar; }
            set { Set(ref showInTaskbar, value, "ShowInTaskbar"); }
        }

        public bool ControlPanelLeft
        {
            get { return controlPanelLeft; }
        }

        /// <summary>
        /// Видео рисует окно движка, а не элементы Image.
        /// </summary>
        public bool EnableCoreRendering
        {
            get { return enableCoreRendering; }
            set { Set(ref enableCoreRendering, value, "EnableCoreRendering"); }
        }

        public string LogoImageFile
        {
            get { return logoImageFile; }
        }

        #endregion

        #region Общие

        /// <summary>
        /// Уровень журнала движка 0..6.
        /// </summary>
        public int Log_Level
        {
            get { return log_Level; }
            set { Set(ref log_Level, value, "Log_Level"); }
        }

        public string AutoRingingNumber
        {
            get { return autoRingingNumber; }
            set { Set(ref autoRingingNumber, value, "AutoRingingNumber"); }
        }

        /// <summary>
        /// Подписка на состояние абонентов (BLF).
        /// </summary>
        public bool EnableSubcribe
        {
            get { return enableSubcribe; }
            set { Set(ref enableSubcribe, value, "EnableSubcribe"); }
        }

        /// <summary>
        /// Период повторной подписки абонентов в Subscribe.Restart.
        /// </summary>
        public int BlfTimeOutMilisecond
        {
            get { return blfTimeOutMilisecond; }
        }

        public bool EnableXmpp
        {
            get { return enableXmpp; }
            set { Set(ref enableXmpp, value, "EnableXmpp"); }
        }

        /// <summary>
        /// Учётная запись SIP берётся с сервера провайдера (web-регистрация).
        /// </summary>
        public bool EnableWebRequest
        {
            get { return enableWebRequest; }
            set { Set(ref enableWebRequest, value, "EnableWebRequest"); }
        }

        public bool EnableViewSIPConfig
        {
            get { return enableViewSIPConfig; }
            set { Set(ref enableViewSIPConfig, value, "EnableViewSIPConfig"); }
        }

        public bool EnabledSIPRegistration
        {
            get { return enabledSIPRegistration; }
            set { Set(ref enabledSIPRegistration, value, "EnabledSIPRegistration"); }
        }

        /// <summary>
        /// Сохранять пароли web-регистрации в файле настроек.
        /// </summary>
        public bool EnableSaveWebAccess
        {
            get { return enableSaveWebAccess; }
            set { Set(ref enableSaveWebAccess, value, "EnableSaveWebAccess"); }
        }

        /// <summary>
        /// Сервер отчётов агента (UDP).
        /// </summary>
        public string ReportServer
        {
            get { return reportServer; }
            set { Set(ref reportServer, value, "ReportServer"); }
        }

        public int ReportServerPort
        {
            get { return reportServerPort; }
            set { Set(ref reportServerPort, value, "ReportServerPort"); }
        }

        public bool EnableUSBTube
        {
            get { return enableUSBTube; }
            set { Set(ref enableUSBTube, value, "EnableUSBTube"); }
        }

        public int SelectUSBTube
        {
            get { return selectUSBTube; }
        }

        public bool EnableWatcherRegime
        {
            get { return enableWatcherRegime; }
        }

        #endregion

        #region Файлы

        /// <summary>
        /// Файлы абонентов; ConfigManager ставит их рядом с файлом настроек.
        /// </summary>
        public string HistoryFileName
        {
            get { return historyFileName; }
            set { Set(ref historyFileName, value, "HistoryFileName"); }
        }

        public string NotebookFileName
        {
            get { return notebookFileName; }
            set { Set(ref notebookFileName, value, "NotebookFileName"); }
        }

        public string WatcherUserFileName
        {
            get { return watcherUserFileName; }
            set { Set(ref watcherUserFileName, value, "WatcherUserFileName"); }
        }

        public string JabberPathOfHistory
        {
            get { return jabberPathOfHistory; }
            set { Set(ref jabberPathOfHistory, value, "JabberPathOfHistory"); }
        }

        public string SoundFileRington
        {
            get { return soundFileRington; }
            set { Set(ref soundFileRington, value, "SoundFileRington"); }
        }

        public string SoundFileMessage
        {
            get { return soundFileMessage; }
            set { Set(ref soundFileMessage, value, "SoundFileMessage"); }
        }

        #endregion

        #region Провайдеры и прокси

        /// <summary>
        /// This is an index into Providers and is stored without being checked against the list's
        /// Count.
        /// </summary>
        public int SelectIndexProvider
        {
            get { return selectIndexProvider; }
            set { Set(ref selectIndexProvider, value, "SelectIndexProvider"); }
        }

        public Provider SelectProvider
        {
            get { return selectProvider; }
            set { Set(ref selectProvider, value, "SelectProvider"); }
        }

        public bool EnableProxy
        {
            get { return enableProxy; }
            set { Set(ref enableProxy, value, "EnableProxy"); }
        }

        public bool EnableProxyAutorization
        {
            get { return enableProxyAutorization; }
            set { Set(ref enableProxyAutorization, value, "EnableProxyAutorization"); }
        }

        public string Proxy_address
        {
            get { return proxy_address; }
        }

        public string Proxy_username
        {
            get { return proxy_username; }
            set { Set(ref proxy_username, value, "Proxy_username"); }
        }

        public string Prox_password
        {
            get { return prox_password; }
            set { Set(ref prox_password, value, "Prox_password"); }
        }

        #endregion

        #region SIP

        /// <summary>
        /// Входить без диалога при запуске.
        /// </summary>
        public bool EnableConnectAutomat
        {
            get { return enableConnectAutomat; }
            set { Set(ref enableConnectAutomat, value, "EnableConnectAutomat"); }
        }

        public string SipDisplayName
        {
            get { return sipDisplayName; }
            set { Set(ref sipDisplayName, value, "SipDisplayName"); }
        }

        public string SipDomain
        {
            get { return sipDomain; }
            set { Set(ref sipDomain, value, "SipDomain"); }
        }

        public string SipID
        {
            get { return sipID; }
            set { Set(ref sipID, value, "SipID"); }
        }

        public string SipUserName
        {
            get { return sipUserName; }
            set { Set(ref sipUserName, value, "SipUserName"); }
        }

        public string SipPassword
        {
            get { return sipPassword; }
            set { Set(ref sipPassword, value, "SipPassword"); }
        }

        public string SipServerRegistrar
        {
            get { return sipServerRegistrar; }
            set { Set(ref sipServerRegistrar, value, "SipServerRegistrar"); }
        }

        public string SipProxy
        {
            get { return sipProxy; }
            set { Set(ref sipProxy, value, "SipProxy"); }
        }

        #endregion

        #region XMPP

        public string XmppDomain
        {
            get { return xmppDomain; }
            set { Set(ref xmppDomain, value, "XmppDomain"); }
        }

        public string XmppServerRegistrar
        {
            get { return xmppServerRegistrar; }
            set { Set(ref xmppServerRegistrar, value, "XmppServerRegistrar"); }
        }

        public string XmppUserName
        {
            get { return xmppUserName; }
            set { Set(ref xmppUserName, value, "XmppUserName"); }
        }

        public string XmppUserPassword
        {
            get { return xmppUserPassword; }
            set { Set(ref xmppUserPassword, value, "XmppUserPassword"); }
        }

        public int XmppRegistrarPort
        {
            get { return xmppRegistrarPort; }
            set { Set(ref xmppRegistrarPort, value, "XmppRegistrarPort"); }
        }
        #endregion

        #region Списки

        public VideoResolution[] VideoResolutionsList
        {
            get { return videoResolutionsList; }
        }

        /// <summary>
        /// Элемент VideoResolutionsList; по умолчанию [2], как в ConfigManager.
        /// </summary>
        public VideoResolution CurrentVideoResolution
        {
            get { return currentVideoResolution; }
            set { Set(ref currentVideoResolution, value, "CurrentVideoResolution"); }
        }

        public Library.SP_AudioFormat[] AudioFormats
        {
            get { return audioFormats; }
        }

        /// <summary>
        /// Устройства, найденные движком (Device.GetDevices).
        /// </summary>
        public List<string> SystemAudioInputDeviceName
        {
            get { return systemAudioInputDeviceName; }
        }

        public List<string> SystemAudioOutDeviceName
        {
            get { return systemAudioOutDeviceName; }
        }

        public List<string> SystemVideoDeviceName
        {
            get { return systemVideoDeviceName; }
        }

        /// <summary>
        /// Кодеки в порядке приоритета (0 - высший).
        /// </summary>
        public ObservableCollection<Codec> AudioCodecs
        {
            get { return audioCodecs; }
        }

        public ObservableCollection<Codec> VideoCodecs
        {
            get { return videoCodecs; }
        }

        public List<Provider> Providers
        {
            get { return providers; }
        }

        /// <summary>
        /// Языки, найденные GetLanguages (файлы Language\*.ln), для выбора в окне настроек.
        /// </summary>
        public List<LanguageDic> Languages
        {
            get { return languages; }
        }

        /// <summary>
        /// Раздел Sip читается, пока включено (по умолчанию): учётная запись хранится в файле настроек.
        /// </summary>
        public bool EnableSaveSipConfig
        {
            get { return enableSaveSipConfig; }
            set { Set(ref enableSaveSipConfig, value, "EnableSaveSipConfig"); }
        }

        /// <summary>
        /// Отчёты отправляются, когда задан сервер отчётов.
        /// </summary>
        public bool EnableRepotSend
        {
            // Computed on each read, with no PropertyChanged of its own: changing ReportServer or
            // ReportServerPort raises only those names. For example, a server name with port 0
            // gives false.
            get { return !string.IsNullOrEmpty(reportServer) && reportServerPort > 0; }
        }

        #endregion

        /// <summary>
        /// Raised with the property name from Set, and with "Languages" from GetLanguages.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        public Configuration()
        {
            // Runs after the field initializers, so the list already exists; entry 2 is QCIF
            // 176x144.
            currentVideoResolution = videoResolutionsList[2];
        }

        /// <summary>
        /// Добавляет кодек из перечисления движка в список его типа канала. Кодек, уже
        /// прочитанный из файла настроек, заменяется описанием движка с сохранёнными Enable и
        /// Priority; если они отличаются от движка, кодек помечается изменённым.
        /// </summary>
        public void AddCodec(Library.SP_MediaChannelType type, Codec codec)
        {
            // Channel types other than audio and video leave codecs null, so the codec is dropped
            // without being added.
            ObservableCollection<Codec> codecs = null;
            if (type == Library.SP_MediaChannelType.SP_MCT_AUDIO)
            {
                codecs = audioCodecs;
            }
            if (type == Library.SP_MediaChannelType.SP_MCT_VIDEO)
            {
                codecs = videoCodecs;
            }
            if (codecs == null)
            {
                return;
            }

            int index = 0;
            // This is a linear search by CodecType only, because the chosen list already fixes the
            // channel type. When nothing matches, index ends at Count.
            while (index < codecs.Count && codecs[index].CodecType != codec.CodecType)
            {
                index++;
            }
            if (index < codecs.Count)
            {
                // The new codec starts with the engine's values and is not marked as modified.
                // Copying the file's values through the setters marks it modified only if they
                // differ. For example, if the engine reports a codec enabled with priority 0 while
                // the file held it disabled with priority 2, both setters fire and isModif becomes
                // true.
                codec.Enable = codecs[index].Enable;
                codec.Priority = codecs[index].Priority;
                // Replacing in place keeps the slot the file's order gave it, and the copied
                // priority is the one that slot already had, so no re-sort is needed; the
                // collection raises a Replace notification.
                codecs[index] = codec;
            }
            else
            {
                // A codec that the file did not list is appended and then moved into place
                // according to its engine priority.
                codecs.Add(codec);
                SortCodecP(codecs);
            }
        }

        /// <summary>
        /// Упорядочивает список по возрастанию Priority; при равных приоритетах порядок
        /// сохраняется.
        /// </summary>
        public void SortCodecP(ObservableCollection<Codec> codecs)
        {
            // This is an insertion sort: before step i, items 0..i-1 are already in order. Lists
            // with 0 or 1 items skip the loop.
            for (int i = 1; i < codecs.Count; i++)
            {
                int j = i;
                // codecs[i] stays the same item during this scan because nothing moves until Move
                // below. The strict > stops before an equal priority, which keeps equal items in
                // their existing order.
                while (j > 0 && codecs[j - 1].Priority > codecs[i].Priority)
                {
                    j--;
                }
                if (j != i)
                {
                    // Move takes the item at i and shifts the items from j to i-1 right by one.
                    // Example with priorities 1, 3, 2: at i = 2 the scan passes 3 and stops at 1
                    // with j = 1, so the list becomes 1, 2, 3.
                    codecs.Move(i, j);
                }
            }
        }

        /// <summary>
        /// Заполняет Languages файлами Language\*.ln из текущего каталога - там же их ищет
        /// LocalizationLanguage.ApplyLanguage.
        /// </summary>
        public void GetLanguages()
        {
            // The list is cleared first, so after an error it holds only the languages added
            // before that error.
            languages.Clear();
            try
            {
                // The path is relative to the process's current directory, so the result depends
                // on the working directory at the time of the call.
                string dir = Path.Combine(Environment.CurrentDirectory, "Language");
                if (Directory.Exists(dir))
                {
                    // Directory.GetFiles does not guarantee an order, so the case-insensitive
                    // ordinal sort gives a stable alphabetical list.
                    string[] files = Directory.GetFiles(dir, "*.ln");
                    Array.Sort(files, StringComparer.OrdinalIgnoreCase);
                    foreach (string file in files)
                    {
                        LanguageDic ld = new LanguageDic();
                        // Name is the file name without .ln and File keeps the extension, the same
                        // shape DefaultLanguage builds for English.ln.
                        ld.Name = Path.GetFileNameWithoutExtension(file);
                        ld.File = Path.GetFileName(file);
                        languages.Add(ld);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is only logged, so the method does not throw.
                Logger.Log.Error("GetLanguages error: " + e.Message);
            }
            // This is raised in every case, even after an error, because a List gives bound
            // controls no change notice of its own.
            OnPropertyChanged("Languages");
        }

        /// <summary>
        /// Есть ли всё, что нужно для регистрации: сервер, логин и пароль (см. PhoneWindow.LoginSIP).
        /// </summary>
        public bool IsSipConfig()
        {
            // Requires the ID rather than SipUserName, together with the registrar and password;
            // values that contain only whitespace count as present.
            return !string.IsNullOrEmpty(sipServerRegistrar) && !string.IsNullOrEmpty(sipID) && !string.IsNullOrEmpty(sipPassword);
        }

        /// <summary>
        /// Очищает учётную запись SIP перед web-регистрацией, которая заполнит её заново.
        /// </summary>
        public void ClearSipAccaunt()
        {
            // Assigning through the properties rather than the fields raises PropertyChanged for
            // every value that was not already empty.
            SipDisplayName = "";
            SipDomain = "";
            SipID = "";
            SipUserName = "";
            SipPassword = "";
            SipServerRegistrar = "";
            SipProxy = "";
        }

        /// <summary>
        /// Сверяет выбранные устройства со списками, найденными движком (Device.GetDevices), перед
        /// регистрацией: индекс устройства, которого больше нет, заменяется первым устройством (0).
        /// Пустой список (устройства не перечислялись или их нет) выбор не меняет.
        /// </summary>
        public void UpdateDevice()
        {
            // The loud input device is checked against the same input list as the normal one, and
            // the loud output device likewise shares the output list.
            DeviceAudioIn = ValidDevice(deviceAudioIn, systemAudioInputDeviceName);
            DeviceLoudAudioIn = ValidDevice(deviceLoudAudioIn, systemAudioInputDeviceName);
            DeviceAudioOut = ValidDevice(deviceAudioOut, systemAudioOutDeviceName);
            DeviceLoudAudioOut = ValidDevice(deviceLoudAudioOut, systemAudioOutDeviceName);
            DeviceVideo = ValidDevice(deviceVideo, systemVideoDeviceName);
        }

        private static int ValidDevice(int index, List<string> devices)
        {
            // Example: index 3 with two devices gives 0, index 1 stays 1, and a negative index
            // with a non-empty list also gives 0.
            if (devices.Count == 0 || (0 <= index && index < devices.Count))
            {
                return index;
            }
            return 0;
        }

        /// <summary>
        /// This is static so that the audioFormats field initializer can call it. Both formats are
        /// mono at 16 bits per sample and differ only in sample rate.
        /// </summary>
        private static Library.SP_AudioFormat NewAudioFormat(Library.SP_AudioSampleRate rate)
        {
            Library.SP_AudioFormat format = new Library.SP_AudioFormat();
            format.iChannels = Library.SP_AudioChannelsCount.MONO;
            format.iSampleRate = rate;
            format.iBitsPerSample = Library.SP_AudioBitsPerSample.SP_ABPS_16;
            return format;
        }

        /// <summary>
        /// This is static for the same reason as NewAudioFormat, and it matches the entry
        /// GetLanguages would build from a file named English.ln.
        /// </summary>
        private static LanguageDic DefaultLanguage()
        {
            LanguageDic ld = new LanguageDic();
            ld.Name = "English";
            ld.File = "English.ln";
            return ld;
        }

        /// <summary>
        /// Uses EqualityComparer&lt;T&gt;.Default, so strings compare by value and types without
        /// their own Equals compare by reference. PropertyChanged is raised only after the field
        /// holds the new value, so handlers read the updated value.
        /// </summary>
        private void Set<T>(ref T field, T value, string name)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                OnPropertyChanged(name);
            }
        }

        private void OnPropertyChanged(string name)
        {
            // Copying the handler to a local means that a handler removed on another thread
            // between the null check and the call cannot cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }
    }
}
