/*
 * Holds the program's user-interface texts as public string properties on one shared instance,
 * which the constructor fills with built-in Russian defaults. ApplyLanguage can replace them from
 * a language file. It builds the file path and calls LoadPropertyValue, which reads every line and
 * asks GetValue for each property name, then assigns any value found through reflection. If
 * loading fails, ApplyLanguage restores the defaults. SaveProperty writes the current values in
 * the same `Name = "value";` line format that GetValue parses, so its output can be loaded back.
 * The property names are the keys in the file, so renaming a property stops existing files from
 * setting it.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace Phone.Net
{
    /// <summary>
    /// Only its public instance properties take part in saving and loading. Reflection finds them
    /// by name, so each new text must be a public string property with a setter and a default in
    /// SetStdLanguage.
    /// </summary>
    public sealed class LocalizationLanguage
    {
        /// <summary>
        /// A static field, not a property, so GetProperties never returns it and it is neither
        /// saved nor loaded. It is built when the type initializes, so the defaults are in place
        /// before any caller reads it.
        /// </summary>
        public static LocalizationLanguage L = new LocalizationLanguage();
        /// <summary>
        /// Defaults are set here so that a language file that lacks some keys still leaves those
        /// properties with text rather than null.
        /// </summary>
        public LocalizationLanguage()
        {
            SetStdLanguage();
        }


        /// <summary>
        /// The file is resolved against the current directory, not the Language folder that
        /// ApplyLanguage reads from. A null property is written as an empty quoted value, because
        /// string concatenation turns null into "".
        /// </summary>
        internal void SaveProperty()
        {
            PropertyInfo[] prop = this.GetType().GetProperties();
            if (prop != null && prop.Length > 0)
            {
                // FileInfo.FullName turns the relative name into an absolute path under
                // Environment.CurrentDirectory.
                FileInfo fi = new FileInfo("language.txt");
                // The StreamWriter(string) overload overwrites any existing file and writes UTF-8,
                // which StreamReader in LoadPropertyValue reads back by default.
                using (StreamWriter s = new StreamWriter(fi.FullName))
                {
                    for (int i = 0; i < prop.Length; i++)
                    {
                        var val = prop[i].GetValue(this, null);
                        // For example, labelPort with value Порт produces the line labelPort =
                        // "Порт"; which GetValue returns as Порт. A value that itself contains =
                        // or its own quote character would not come back unchanged.
                        s.WriteLine(prop[i].Name + " = \"" + val + "\";");
                    }
                }
            }
        }

        #region LOADING LANGUAGE 
        /// <summary>
        /// Returns the value of the first line whose key equals key, or null when no line matches.
        /// The caller reads null as "leave the property as it is", so an empty quoted value ("") is
        /// different from a missing key and clears the text.
        /// </summary>
        private string GetValue(string[] lines, string key)
        {

            if (lines == null || lines.Length < 1)
                return null;

            string v = null;
            // The v == null condition stops the scan at the first matching line, so later
            // duplicates of a key are ignored. A matched line always yields a non-null string.
            for (int i = 0; i < lines.Length && v == null; i++)
            {
                // The content was split on '\n' only, so CRLF files leave '\r' at each line end.
                // Turning it into a space lets Trim and the space removal below discard it.
                string s = lines[i].Replace('\r', ' ');

                // Only lines with exactly one '=' can match. A value containing '=' splits into
                // three or more parts, and that line is skipped.
                string[] param = s.Split('=');

                if (param.Length == 2)
                {
                    // Trim allows spaces around the key, as in the lines SaveProperty writes
                    // ("Name = ...").
                    string p1 = param[0].Trim();

                    // The comparison is ordinal and case-sensitive, so the key must match the
                    // property name exactly.
                    if (key == p1)
                    {
                        // Quoted form: only the characters between quotes of the kind that comes
                        // first, double or single, are kept. For example, labelLogin = "Логин";
                        // yields Логин, and the trailing ; is outside the quotes and dropped.
                        if (param[1].Contains("\"") || param[1].Contains("'"))
                        {
                            string res = "";
                            bool flg = false;
                            int lastSymb = 0;
                            // The quote kind is fixed by whichever of " or ' appears first. The
                            // other kind is kept as ordinary text: in k = 'say "hi"'; the result
                            // is say "hi".
                            char quote = param[1][param[1].IndexOfAny(new[] { '\"', '\'' })];

                            // flg is true while inside a quoted run. lastSymb holds the index of
                            // the quote that opened the current run.
                            for (int j = 0; j < param[1].Length; j++)
                            {
                                // An opening quote only starts a run. The lastSymb checks below
                                // keep that same character from being treated as a closing quote
                                // or appended.
                                if (param[1][j] == quote && flg == false)
                                {
                                    flg = true;
                                    lastSymb = j;
                                }

                                // A second quote ends the run. Any later pair of quotes
                                // opens a new run, and its text is appended to res as well.
                                if (lastSymb != j)
                                    if (flg && param[1][j] == quote) // если встретили вторую кавычку 
                                    {
                                        flg = false;
                                    }

                                // Characters are kept only while inside a run. The closing quote
                                // has already reset flg, so it is not appended. If the closing
                                // quote is missing, everything to the end of the line is kept,
                                // including the space left by a replaced '\r'.
                                if (lastSymb != j)
                                    if (flg)
                                        res += param[1][j];
                            }
                            // Any matched quoted line gives a string, possibly empty, so the loop
                            // ends here.
                            v = res;
                        }
                        else
                        {
                            // Without quotes, every space is removed and everything else is kept.
                            // For example, labelPort = Port ; gives "Port;" with the semicolon
                            // included. Tabs are not removed.
                            v = param[1].Replace(" ", "");
                        }
                    }
                    else
                        v = null;
                }
                else
                    v = null;
            }
            // v is null when lines is empty or no line had this key with exactly one '='.
            return v;
        }

        /// <summary>
        /// Returns true when the file was read without an exception, even if no key matched.
        /// Returns false when the file is missing or any step throws. Properties not present in the
        /// file keep their current values, which may come from a language applied earlier rather
        /// than from the defaults.
        /// </summary>
        public bool LoadPropertyValue(string FileName)
        {
            bool result = false;
            // All properties are strings, which the SetValue call below relies on. A property of
            // another type would make SetValue throw, which is caught and turned into false.
            PropertyInfo[] prop = this.GetType().GetProperties();
            if (prop != null && prop.Length > 0)
            {
                // A missing file skips the try block, so result stays false and ApplyLanguage
                // falls back to the defaults.
                if (File.Exists(FileName))
                {
                    try
                    {
                        using (StreamReader s = new StreamReader(FileName))
                        {
                            // StreamReader detects a byte order mark and otherwise reads UTF-8,
                            // matching what SaveProperty writes.
                            string content = s.ReadToEnd();
                            string[] param = content.Split('\n');
                            // An empty file passes through without assigning anything and still
                            // returns true.
                            if (content != null && content.Length > 0)
                            {
                                // Each property rescans all lines in GetValue, so the cost is the
                                // number of properties times the number of lines.
                                for (int i = 0; i < prop.Length; i++)
                                {
                                    // Null means the key is absent, so only found values overwrite
                                    // the current text.
                                    var val = GetValue(param, prop[i].Name);
                                    if (val != null)
                                        prop[i].SetValue(this, val, null);
                                }
                            }
                        }
                        // This is reached after the using block disposes the reader, whether or
                        // not any property changed.
                        result = true;
                    }
                    catch
                    {
                        // Properties assigned before the exception keep their new values.
                        // ApplyLanguage then resets all of them through SetStdLanguage.
                        result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// lan must not be null, because lan.Name is read directly. An empty Name leaves every
        /// current text untouched and reads no file.
        /// </summary>
        public void ApplyLanguage(LanguageDic lan)
        {
            if (!string.IsNullOrEmpty(lan.Name))
            {
                // The path is CurrentDirectory\Language\<lan.File>, so it depends on the process
                // working directory, not on the executable's location. On failure the defaults
                // replace everything, including any values the failed load had already set.
                if (!LoadPropertyValue(Environment.CurrentDirectory + "\\Language\\" + lan.File))
                    SetStdLanguage();
            }
        }
        #endregion

        /// <summary>
        /// Called by the constructor and by ApplyLanguage after a failed load. It assigns fixed
        /// text directly, with no file access, so it cannot fail. Several button texts are
        /// deliberately empty strings, which SaveProperty writes as "" and GetValue loads back as
        /// empty.
        /// </summary>
        private void SetStdLanguage()
        {
            mes_readFromFile = "Ошибка при чтении данных из файла: ";
            mes_writeToFile = "Ошибка при сохранении данных в файл: ";
            mes_channelOpen = "Открытие мультимедиа канала";
            mes_channelClose = "Закрытие мультимедиа канала";
            mes_dateToday = "Сегодня";
            mes_dateLastday = "Вчера";
            mes_dateVeryLast = "Давно";
            mes_SessionTerminateError = "Ошибка закрытия звонка";
            mes_soundInDevice = "записывающее звуковое устройство";
            mes_soundOutDevice = "воспроизводящее звуковое устройство";
            mes_videoDevice = "видеокамера";
            mes_init = "Инициализация устройств:";
            mes_pixelformat = "Установка формата пикселя";
            mes_videoFPS = "Установка частоты кадров для видеокамеры";
            mes_videoresolution = "Установка разрешения видео";
            mes_setup = "установка";
            mes_soundInValue = "Установка уровня звука для записывающего звукового устройства";
            mes_soundOutValue = "Установка уровня звука для воспроизводящего звукового устройства";
            mes_soundInMute = "Отключение/Включение звука для записывающего звукового устройства";
            mes_soundOutMute = "Отключение/Включение звука для воспроизводящего звукового устройства";
            mes_videoOnOff = "Отключение/Включение видеокамеры";
            mes_sessionRegisterError = "Ошибка регистрации вызова";
            mes_confirmSetting = "Проверьте настройки приложения";
            mes_profileNotCreate = "Профиль не создан";
            mes_profileNotActivate = "Профиль не активирован";
            mes_serverRegNotSet = "Не задан сервер авторизации";
            mes_loginRegNotSet = "Не задано имя авторизации";
            mes_registrationError = "Ошибка регистрации";
            PhoneWindowTitle = "Телефон";
            butHold_Idle = "Парковка звонка";
            butHold_Active = "Запаркован";
            buttonAswerCall_Idle = "Поднять трубку";
            buttonAswerCall_Active = "";
            buttonAutoCall_Idle = "Авто дозвон";
            buttonAutoCall_Active = "";
            butMenuAbout = "О программе";
            butMenuClose = "Закрыть";
            butMobileRequest = "Авторизация";
            butNewContact = "";
            butNewContactToolTip = "Новый контакт ";
            buttonClose = "Закрыть";
            buttonConference_Idle = "Конференция";
            buttonConfig = "Настройки";
            buttonMaximizeToolTip = "Развернуть";
            buttonTerminate = "Отбой";
            labelMyNumber = "мой номер: ";
            butReg_Idle = "Вход";
            butReg_Active = "Выход";
            buttonVideoPrev = "";
            buttonVideoPrevToolTip = "Включить показ локального видео";
            buttonVideoSend = "";
            buttonVideoSendToolTip = "Включить/Отключить оправку видео";
            butTransfer = "Перевод звонка";
            butTransfer_Active = "Отмена";
            butTransferToolTip = "";
            buttonMicMute = "";
            buttonMicMuteToolTip = "Включить/Отключить микрофон";
            buttonDinamicMute = "";
            buttonDinamicMuteToolTip = "Включить/Отключить динамик";
            checkBoxDinamToolTip = "Выключить/Включить динамик";
            checkBoxMicToolTip = "Выключить/Включить микрофон";
            tbConnectProgress = "Подождите. Идет процесс авторизации.";
            labelTabCalls = "Вызовы";
            labelTabContact = "Контакты";
            labelTabPhone = "Телефон";
            buttonHidePanel = "";
            buttonHidePanelToolTip = "Полноэкранный режим";
            displayBoxHeader = "поле ввода номера:";
            labelStatusReg_REGISTERED = "в сети";
            labelStatusReg_REGISTERING = "Регистрация...";
            labelStatusReg_UNREGISTERED = "Разрегистрован";
            labelStatusReg_UNREGISTERING = "Разрегистрация...";
            labelStatusReg_Disable = "Не в сети";
            labelLogin = "Логин";
            labelPassword = "Пароль";
            labelProvider = "Оператор";
            accessWindowTitle = "Авторизация";
            buttonLogin = "ВХОД";
            buttonCancel = "ОТМЕНА";
            butVideoCallAccept = "Видео вызов";
            labelIncoming = "Вас вызывает:";
            incomingCallWindowTitle = "Входящий вызов";
            transferCallWindowTitle = "Перевод вызова";
            labelTransferInfo = "Для перевода звонка введите номер или выберите его из списка номеров";
            editWindowTitle_Add = "Добавить новый контакт";
            editWindowTitle_Edit = "Редактировать данные контакта";
            labelAbonentName = "Имя:";
            labelSipNumber = "SIP:";
            buttonDelete = "Удалить";
            buttonSave = "Сохранить";
            infoDeleteAbonent = "Вы точно хотите удалить абонента из своего списка контактов?";
            MessageHeader_Question = "Вопрос";
            MessageHeader_Error = "Ошибка";
            MessageHeader_Info = "Информация";
            labelMainMenu = "Меню";
            ConfigWindowTitle = "Настройки";
            labelAutoDialer = "Номер сервиса автодозвона:";
            labelCamera = "Камера:";
            labelDisplayName = "Полное имя";
            labelDomain = "Домен";
            labelFPS = "Количество кадров в сек: ";
            labelIn = "Ввод:";
            labelOut = "Вывод:";
            labelLocation = "месторасположение";
            labelProxy = "Прокси";
            labelResolution = "Разрешение";
            labelServer = "Сервер регистрации";
            tabSettingBase = "Основные";
            tabSettingSIP = "Телефония";
            tabSettingDevice = "Устройства";
            butttonApply = "Принять";
            SP_R_OK = "Успешно";
            SP_R_INVARGS = "Недопустимые аргументы функции";
            SP_R_INVHANDLE = "Неправильный дескриптор";
            SP_R_INVMODE = "Неверный режим";
            SP_R_NOTFOUND = "Не найдено";
            SP_R_NOTREADY = "Объект не готов";
            SP_R_ALREADY = "Операция уже совершена";
            SP_R_NETWORK = "Ошибка сети";
            SP_R_AUDIODEV = "Ошибка в аудио устройстве";
            SP_R_VIDEODEV = "Ошибка в видео устройстве";
            SP_R_NOTEXISTS = "Не существует";
            SP_R_SIGNAL = "Ошибки SIP";
            SP_R_INVADDR = "Неправильный адрес";
            SP_R_ADDRNOTFOUND = "Адрес не найден";
            SP_R_DNS = "Ошибка DNS ";
            SP_R_TRANSPORT = "Ошибка сетевого транспорта";
            SP_R_SYNC = "Не удалось синхронизировать потоки";
            SP_R_TOOMANYENTRIES = "Слишком много записей";
            SP_R_INVPROFILE = "Неверные параметры профиля";
            SP_R_INVPROFILESTATE = "Неверное состояние профиля";
            SP_R_INVCALL = "Неверные параметры звонка";
            SP_R_INVCALLSTATE = "Неверное состояние звонка";
            SP_R_INVSIPURI = "Неверный SIP URI";
            SP_R_INVMEDIA = "Неверные параметры мультимедиа";
            SP_R_NOCODECS = "Кодеки отсутствуют";
            SP_R_ENCERR = "Ошибки кодировщика";
            SP_R_INVSDP = "Неправильный SDP";
            SP_R_NOTIMPLEMENTED = "Функция не реализована";
            SP_R_TOOMANYQUEUE = "Слишком большой размер очереди сообщений";
            SP_R_MEDIADEVERROR = "Ошибка драйвера мультимедиа";
            SP_R_NOMEDIADEVICE = "Устройство отсутствует";
            SP_R_MEDIALIB = "Внутренняя ошибка библиотеки мультимедиа";
            SP_R_INSUFFIENT = "Недостаточный размер буфера";
            SP_R_RTP = "Ошибки RTP";
            SP_R_MEDIADEVBUSY = "Мультимедиа устройство занято другим приложением";
            VisibleTaskBar = "Показывать на панели задач:";
            labelSaveSIP = "Сохранять настройки SIP:";
            panelAudioLoudHeader = "Громкая связь";
            tabSettingInterface = "Интерфейс";
            panelAudioHeader = "Аудио";
            panelVideoHeader = "Видео";
            screenModeUser = "пользовательский";
            screenModeFullScreen = "полноэкранный";
            screenCompactVideoWithButton = "средний с видео";
            screenCompactWithButton = "средний";
            screenCompactVideo = "компактный с видео";
            screenCompact = "компактный";
            buttonLoudSoundToolTip = "Включить/Отключить громкую связь";
            butControlPanelVisibleToolTipIdle = "Скрыть панель";
            butControlPanelVisibleToolTipActive = "Показать панель";
            butNotifyListToolTip = "Список наблюдения";
            cbSaveWebAccess = "Не спрашивать пароль";
            chbEnableProxyAut = "Использовать авторизацию прокси";
            expanderProxy = "Параметры подключения";
            mes_ErrorCloseAppl = "Ошибка закрытия приложения:";
            mes_numberEmpty = "Для совершения звонка введите номер телефона.";
            mes_numberAutoCallisNull = "Не задан номер сервиса автодозвона. Проверьте настройки";
            mes_callOnSelfError = "Позвонить на собственный номер нельзя. Введите другой номер";
            mes_callTerminateOnExit = "Перед выходом завершите все активные звонки.";
            labelBLF = "Наблюдать за статусом:";
            notifyWindowTitle = "Наблюдение за статусом";
            labelEditUser = "Редактировать";
            buttonAcceptAutorization = "Принять";
            buttonCancelAutorization = "Отклонить";
            MessagingWindowTitle = "Окно сообщений";
            headerWindowAutorization = "Запрос авторизации";
            buttonHistory = "История сообщений";
            tabSettingMessaging = "Сообщения";
            labelEnableSSL = "Использовать SSL";
            labelEnableMessaging = "Включить/Отключить клиент:";
            labelSettingXmpp = "Настройка Jabber клиента";
            buttonSend = "Отправить";
            mes_setCodec = "Установка кодеков";
            label_sounds = "Звуки:";
            label_soundIncomingCall = "Входящий звонок:";
            buttonMinToolTip = "Свернуть";
            cbScreenModeToolTip = "Режим интерфейса";
            butView = "Показать";
            labelLoginJid = "Учетная запись";
            labelPort = "Порт";
            labelQuality = "Качество";
            labelBitrate = "Битрейт кбит/с";
            mes_audioformat = "Установка формата звука";
            mes_IMAccauntEmpty = "Данные учетной записи IM клиента не введены. Проверьте параметры";
            mes_SwithPermite = "Подключение не возможно, не найден коммуникатор";
            mes_EmptyParam = "Введите свой";
            mes_serverNotAnswer = "Сервер не отвечает";
            commandCall = "Позвонить";
            commandCallWithVideo = "Видеозвонок";
            commandDeleteUser = "Удалить контакт";
            commandSendMessage = "Отправить сообщение";
        }

        /// <summary>
        /// Each property name below is the exact, case-sensitive key for its line in a language
        /// file.
        /// </summary>
        public string mes_readFromFile { get; set; }
        public string mes_writeToFile { get; set; }

        public string mes_channelOpen { get; set; }
        public string mes_channelClose { get; set; }
        public string mes_dateToday { get; set; }
        public string mes_dateLastday { get; set; }
        public string mes_dateVeryLast { get; set; }
        public string mes_SessionTerminateError { get; set; }
        public string mes_soundInDevice { get; set; }
        public string mes_soundOutDevice { get; set; }
        public string mes_videoDevice { get; set; }
        public string mes_init { get; set; }
        public string mes_pixelformat { get; set; }
        public string mes_videoFPS { get; set; }
        public string mes_videoresolution { get; set; }
        public string mes_setup { get; set; }
        public string mes_soundInValue { get; set; }
        public string mes_soundOutValue { get; set; }
        public string mes_soundInMute { get; set; }
        public string mes_soundOutMute { get; set; }
        public string mes_videoOnOff { get; set; }
        public string mes_sessionRegisterError { get; set; }
        public string mes_confirmSetting { get; set; }
        public string mes_profileNotCreate { get; set; }
        public string mes_profileNotActivate { get; set; }
        public string mes_serverRegNotSet { get; set; }
        public string mes_loginRegNotSet { get; set; }
        public string mes_registrationError { get; set; }

        /// <summary>
        /// Loading assigns only keys found in the file, so a property left out of a language file
        /// keeps its previous text.
        /// </summary>
        public string PhoneWindowTitle { get; set; }
        public string butHold_Idle { get; set; }
        public string butHold_Active { get; set; }
        public string buttonAswerCall_Idle { get; set; }
        public string buttonAswerCall_Active { get; set; }
        public string buttonAutoCall_Idle { get; set; }
        public string buttonAutoCall_Active { get; set; }
        public string butMenuAbout { get; set; }
        public string butMenuClose { get; set; }
        public string butMobileRequest { get; set; }
        public string butNewContact { get; set; }
        public string butNewContactToolTip { get; set; }
        public string buttonClose { get; set; }
        public string buttonConference_Idle { get; set; }
        public string buttonConfig { get; set; }
        public string buttonMaximizeToolTip { get; set; }
        public string buttonTerminate { get; set; }
        public string labelMyNumber { get; set; }
        public string butReg_Idle { get; set; }
        public string butReg_Active { get; set; }
        public string buttonVideoPrev { get; set; }
        public string buttonVideoPrevToolTip { get; set; }
        public string buttonVideoSend { get; set; }
        public string buttonVideoSendToolTip { get; set; }
        public string butTransfer { get; set; }
        public string butTransferToolTip { get; set; }
        public string buttonMicMute { get; set; }
        public string buttonMicMuteToolTip { get; set; }
        public string buttonDinamicMute { get; set; }
        public string buttonDinamicMuteToolTip { get; set; }
        public string checkBoxDinamToolTip { get; set; }
        public string checkBoxMicToolTip { get; set; }
        public string tbConnectProgress { get; set; }
        public string labelTabCalls { get; set; }
        public string labelTabContact { get; set; }
        public string labelTabPhone { get; set; }
        public string buttonHidePanel { get; set; }
        public string buttonHidePanelToolTip { get; set; }
        public string displayBoxHeader { get; set; }
        public string labelStatusReg_REGISTERED { get; set; }
        public string labelStatusReg_REGISTERING { get; set; }
        public string labelStatusReg_UNREGISTERED { get; set; }
        public string labelStatusReg_UNREGISTERING { get; set; }
        public string labelStatusReg_Disable { get; set; }

        /// <summary>
        /// All of these are plain auto-properties. Setting one only changes the stored string, and
        /// the class itself notifies no one of the change.
        /// </summary>
        public string labelLogin { get; set; }
        public string labelPassword { get; set; }
        public string labelProvider { get; set; }
        public string accessWindowTitle { get; set; }
        public string buttonLogin { get; set; }
        public string buttonCancel { get; set; }
        public string butVideoCallAccept { get; set; }
        public string labelIncoming { get; set; }
        public string incomingCallWindowTitle { get; set; }
        public string transferCallWindowTitle { get; set; }
        public string labelTransferInfo { get; set; }

        public string editWindowTitle_Add { get; set; }
        public string editWindowTitle_Edit { get; set; }
        public string labelAbonentName { get; set; }
        public string labelSipNumber { get; set; }
        public string buttonDelete { get; set; }
        public string buttonSave { get; set; }
        public string infoDeleteAbonent { get; set; }
        public string MessageHeader_Question { get; set; }
        public string MessageHeader_Error { get; set; }
        public string MessageHeader_Info { get; set; }

        public string labelMainMenu { get; set; }
        public string ConfigWindowTitle { get; set; }
        public string labelAutoDialer { get; set; }
        public string labelCamera { get; set; }
        public string labelDisplayName { get; set; }
        public string labelDomain { get; set; }
        public string labelFPS { get; set; }
        public string labelIn { get; set; }
        public string labelOut { get; set; }
        public string labelLocation { get; set; }
        public string labelProxy { get; set; }
        public string labelResolution { get; set; }
        public string labelServer { get; set; }

        public string tabSettingBase { get; set; }
        public string tabSettingSIP { get; set; }
        public string tabSettingDevice { get; set; }
        public string butttonApply { get; set; }

        /// <summary>
        /// The SP_R_ names are used as they stand, as file keys. Their defaults are set in
        /// SetStdLanguage like every other text.
        /// </summary>
        public string SP_R_OK { get; set; }
        public string SP_R_INVARGS { get; set; }
        public string SP_R_INVHANDLE { get; set; }
        public string SP_R_INVMODE { get; set; }
        public string SP_R_NOTFOUND { get; set; }
        public string SP_R_NOTREADY { get; set; }
        public string SP_R_ALREADY { get; set; }
        public string SP_R_NETWORK { get; set; }
        public string SP_R_AUDIODEV { get; set; }
        public string SP_R_VIDEODEV { get; set; }
        public string SP_R_NOTEXISTS { get; set; }
        public string SP_R_SIGNAL { get; set; }
        public string SP_R_INVADDR { get; set; }
        public string SP_R_ADDRNOTFOUND { get; set; }
        public string SP_R_DNS { get; set; }
        public string SP_R_TRANSPORT { get; set; }
        public string SP_R_SYNC { get; set; }
        public string SP_R_TOOMANYENTRIES { get; set; }
        public string SP_R_INVPROFILE { get; set; }
        public string SP_R_INVPROFILESTATE { get; set; }
        public string SP_R_INVCALL { get; set; }
        public string SP_R_INVCALLSTATE { get; set; }
        public string SP_R_INVSIPURI { get; set; }
        public string SP_R_INVMEDIA { get; set; }
        public string SP_R_NOCODECS { get; set; }
        public string SP_R_ENCERR { get; set; }
        public string SP_R_INVSDP { get; set; }
        public string SP_R_NOTIMPLEMENTED { get; set; }
        public string SP_R_TOOMANYQUEUE { get; set; }
        public string SP_R_MEDIADEVERROR { get; set; }
        public string SP_R_NOMEDIADEVICE { get; set; }
        public string SP_R_MEDIALIB { get; set; }
        public string SP_R_INSUFFIENT { get; set; }
        public string SP_R_RTP { get; set; }
        public string SP_R_MEDIADEVBUSY { get; set; }

        /// <summary>
        /// The order of declaration does not matter to loading, because GetValue looks each name up
        /// by key. It does set the line order that SaveProperty writes, which follows the order
        /// reflection returns.
        /// </summary>
        public string VisibleTaskBar { get; set; }
        public string labelSaveSIP { get; set; }
        public string panelAudioLoudHeader { get; set; }
        public string tabSettingInterface { get; set; }
        public string panelAudioHeader { get; set; }
        public string panelVideoHeader { get; set; }
        public string screenModeUser { get; set; }
        public string screenModeFullScreen { get; set; }
        public string screenCompactVideoWithButton { get; set; }
        public string screenCompactWithButton { get; set; }
        public string screenCompactVideo { get; set; }
        public string screenCompact { get; set; }
        public string buttonLoudSoundToolTip { get; set; }
        public string butControlPanelVisibleToolTipActive { get; set; }
        public string butControlPanelVisibleToolTipIdle { get; set; }
        public string butNotifyListToolTip { get; set; }
        public string cbSaveWebAccess { get; set; }
        public string chbEnableProxyAut { get; set; }
        public string expanderProxy { get; set; }

        /// <summary>
        /// A new property declared here also needs an assignment in SetStdLanguage. Without one it
        /// stays null until a language file sets it, and SaveProperty writes it as "".
        /// </summary>
        public string mes_ErrorCloseAppl { get; set; }
        public string mes_numberEmpty { get; set; }
        public string mes_numberAutoCallisNull { get; set; }
        public string mes_callOnSelfError { get; set; }
        public string mes_callTerminateOnExit { get; set; }
        public string labelBLF { get; set; }
        public string notifyWindowTitle { get; set; }
        public string labelEditUser { get; set; }
        public string butTransfer_Active { get; set; }
        public string buttonAcceptAutorization { get; set; }
        public string buttonCancelAutorization { get; set; }
        public string MessagingWindowTitle { get; set; }
        public string headerWindowAutorization { get; set; }
        public string buttonHistory { get; set; }
        public string tabSettingMessaging { get; set; }
        public string labelEnableSSL { get; set; }
        public string labelEnableMessaging { get; set; }
        public string labelSettingXmpp { get; set; }
        public string buttonSend { get; set; }
        public string mes_setCodec { get; set; }
        public string label_sounds { get; set; }
        public string label_soundIncomingCall { get; set; }
        public string buttonMinToolTip { get; set; }
        public string cbScreenModeToolTip { get; set; }
        public string butView { get; set; }
        public string labelLoginJid { get; set; }
        public string labelPort { get; set; }
        public string labelQuality { get; set; }
        public string labelBitrate { get; set; }
        public string mes_audioformat { get; set; }
        public string mes_IMAccauntEmpty { get; set; }
        public string mes_SwithPermite { get; set; }
        public string mes_EmptyParam { get; set; }
        public string mes_serverNotAnswer { get; set; }
        public string commandCall { get; set; }
        public string commandCallWithVideo { get; set; }
        public string commandDeleteUser { get; set; }
        /// <summary>
        /// Reflection picks up this last property just like the others, so it is saved and loaded
        /// under the key commandSendMessage.
        /// </summary>
        public string commandSendMessage { get; set; }
    }
}
