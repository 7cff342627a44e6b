/*
 * Keeps the phone book, call history, watched (BLF) users, calls seen on watched lines and
 * watchers as observable collections, and loads and saves them through the file paths in Config.
 * Run reloads only when the set of paths has changed since the last Run, and Save writes all three
 * files. The phone book and the watchers are stored as XML. The history is stored as
 * semicolon-separated lines, with CsvField and SplitCsv handling quoting in both directions.
 * FindInList keeps a cursor between calls, so repeated calls step through matches. Load and save
 * errors are logged and never thrown, so a failed read can leave a list partly filled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace Phone.Net
{
    /// <summary>
    /// Списки абонентов: телефонная книга, история звонков, наблюдаемые (BLF) абоненты, звонки на
    /// наблюдаемых линиях и наблюдатели. Run читает файлы из путей Config (*FileName), Save их
    /// пишет: книга и наблюдатели - XML, история - CSV (поля через ';').
    /// </summary>
    public class UserManager
    {
        /// <summary>
        /// Shared by CsvField and SplitCsv; writing and reading must use the same character or
        /// saved history lines stop splitting into their six fields.
        /// </summary>
        private const char Separator = ';';
        /// <summary>
        /// Used for writing with the invariant culture and for an exact parse on reading; if it
        /// changes, older history lines keep the default TimeStart.
        /// </summary>
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        /// <summary>
        /// The collections are readonly and the load methods Clear and refill them rather than
        /// replace them, so anything bound to these instances keeps seeing the current data.
        /// </summary>
        private readonly ObservableCollection<User> notebook = new ObservableCollection<User>();
        private readonly ObservableCollection<User> historyUsers = new ObservableCollection<User>();
        private readonly ObservableCollection<User> baseUsers = new ObservableCollection<User>();
        private readonly ObservableCollection<User> queueUsers = new ObservableCollection<User>();
        private readonly ObservableCollection<WatcherUser> watcherUserList = new ObservableCollection<WatcherUser>();

        /// <summary>
        /// Где продолжить FindInList, и для какого текста.
        /// </summary>
        private int findPosition;
        /// <summary>
        /// A call with a different text resets findPosition to 0, so one cursor serves only one
        /// search text at a time.
        /// </summary>
        private string findText;

        /// <summary>
        /// Файлы, прочитанные последним Run.
        /// </summary>
        private string runFiles;

        /// <summary>
        /// While null, Run and Save return without touching any list or file.
        /// </summary>
        public Configuration Config { get; set; }

        /// <summary>
        /// Телефонная книга.
        /// </summary>
        public ObservableCollection<User> Notebook
        {
            get { return notebook; }
        }

        /// <summary>
        /// История звонков, последний звонок первым ([0]).
        /// </summary>
        public ObservableCollection<User> HistoryUsers
        {
            get { return historyUsers; }
        }

        /// <summary>
        /// Абоненты книги, за состоянием которых следит Subscribe (те же объекты, что в Notebook).
        /// </summary>
        public ObservableCollection<User> BaseUsers
        {
            // LoadNotebook fills it with the same User references it adds to Notebook;
            // DeleteFromList and AddToList change only the list they are given.
            get { return baseUsers; }
        }

        /// <summary>
        /// Звонки, замеченные на наблюдаемых линиях (для перехвата), по одному на Call-ID.
        /// </summary>
        public ObservableCollection<User> QueueUsers
        {
            get { return queueUsers; }
        }

        public ObservableCollection<WatcherUser> WatcherUserList
        {
            get { return watcherUserList; }
        }

        #region Операции со списками

        /// <summary>
        /// A null list or user is ignored, and duplicates are not checked here.
        /// </summary>
        public void AddToList(ObservableCollection<User> list, User user)
        {
            if (list != null && user != null)
            {
                list.Add(user);
            }
        }

        /// <summary>
        /// Добавляет звонок, если в списке ещё нет записи с тем же Call-ID (без Call-ID - с тем же
        /// номером): повторное уведомление о том же звонке запись не дублирует.
        /// </summary>
        public void AddToListNotExist(ObservableCollection<User> list, User user)
        {
            if (list == null || user == null)
            {
                return;
            }
            // The Call-ID is the key when present, otherwise the number; a user with neither is
            // always added, because both finders return null for an empty key.
            User found = string.IsNullOrEmpty(user.CallId) ? FindUser(list, user.SipNumber) : FindUserCallId(list, user.CallId);
            if (found == null)
            {
                list.Add(user);
            }
        }

        /// <summary>
        /// Удаляет абонента; если в списке другой объект с тем же номером, удаляется он.
        /// </summary>
        public void DeleteFromList(ObservableCollection<User> list, User user)
        {
            if (list == null || user == null)
            {
                return;
            }
            // User does not override Equals, so Remove matches only this exact object; a different
            // object with the same number falls to FindUser, and only its first match is removed.
            if (!list.Remove(user))
            {
                User found = FindUser(list, user.SipNumber);
                if (found != null)
                {
                    list.Remove(found);
                }
            }
        }

        /// <summary>
        /// Удаляет все записи с этим Call-ID.
        /// </summary>
        public void DeleteFromListByCallId(ObservableCollection<User> list, string callId)
        {
            if (list == null || string.IsNullOrEmpty(callId))
            {
                return;
            }
            // Walking backwards keeps RemoveAt from shifting entries that have not been checked
            // yet.
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (list[i].CallId == callId)
                {
                    list.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Первый абонент с этим номером или null.
        /// </summary>
        public User FindUser(ObservableCollection<User> list, string sipNumber)
        {
            // An empty or null number matches nothing, even entries whose own number is empty.
            if (list != null && !string.IsNullOrEmpty(sipNumber))
            {
                foreach (User user in list)
                {
                    if (user.SipNumber == sipNumber)
                    {
                        return user;
                    }
                }
            }
            return null;
        }

        public User FindUserCallId(ObservableCollection<User> list, string callId)
        {
            if (list != null && !string.IsNullOrEmpty(callId))
            {
                foreach (User user in list)
                {
                    if (user.CallId == callId)
                    {
                        return user;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Поиск по части имени или номера без учёта регистра. Каждый вызов продолжает с места
        /// после предыдущей находки (fromStart или новый текст - с начала), index - позиция
        /// находки. Когда находок больше нет, возвращает null, index = list.Count, и следующий
        /// поиск начнётся с начала. Так PhoneWindow.FindContactAndView собирает все находки,
        /// перенося каждую в начало списка (это не сдвигает ещё не просмотренные записи).
        /// </summary>
        public User FindInList(ObservableCollection<User> list, bool fromStart, string text, out int index)
        {
            // Preset so that a miss reports list.Count, or 0 for a null list.
            index = list == null ? 0 : list.Count;
            if (list == null || string.IsNullOrEmpty(text))
            {
                return null;
            }
            // The cursor is reset only for fromStart or a new text; the same text continues from
            // the previous hit.
            if (fromStart || text != findText)
            {
                findPosition = 0;
                findText = text;
            }
            for (int i = findPosition; i < list.Count; i++)
            {
                if (Contains(list[i].Name, text) || Contains(list[i].SipNumber, text))
                {
                    index = i;
                    // A hit on the last entry wraps the cursor to 0. For example, with Count 5 and
                    // a hit at 4, the next call rescans from the start and can return earlier
                    // matches again.
                    findPosition = i + 1 < list.Count ? i + 1 : 0;
                    return list[i];
                }
            }
            // After a full miss the next call starts from the beginning, even with the same text.
            findPosition = 0;
            return null;
        }

        private static bool Contains(string value, string text)
        {
            // Null names or numbers never match; the comparison is ordinal and case-insensitive,
            // not culture-aware.
            return value != null && value.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        #endregion

        #region Файлы

        /// <summary>
        /// Читает книгу, историю и наблюдателей из файлов Config; абоненты книги с IsNotifyState
        /// попадают и в BaseUsers. Отсутствующий файл даёт пустой список. PhoneWindow вызывает Run
        /// и после окна настроек: те же файлы заново не читаются, чтобы не подменить объекты,
        /// которые уже подписаны в Subscribe (IncludeToBLF).
        /// </summary>
        public void Run()
        {
            if (Config == null)
            {
                return;
            }
            // Three paths joined by '|' form the key. For example, "book.xml|hist.csv|w.xml" equal
            // to the previous value means nothing is reloaded, which keeps the User objects
            // already subscribed.
            string files = Config.NotebookFileName + "|" + Config.HistoryFileName + "|" + Config.WatcherUserFileName;
            if (files == runFiles)
            {
                return;
            }
            // Set before loading, so a load that fails and is logged is not retried until a path
            // changes.
            runFiles = files;
            LoadNotebook(Config.NotebookFileName);
            LoadHistory(Config.HistoryFileName);
            LoadWatchers(Config.WatcherUserFileName);
        }

        /// <summary>
        /// Записывает книгу, историю и наблюдателей в файлы Config.
        /// </summary>
        public void Save()
        {
            if (Config == null)
            {
                return;
            }
            // Each save catches its own errors, so one failing file does not stop the other two.
            SaveNotebook(Config.NotebookFileName);
            SaveHistory(Config.HistoryFileName);
            SaveWatchers(Config.WatcherUserFileName);
        }

        /// <summary>
        /// При выходе из программы: сохраняет списки.
        /// </summary>
        public void Close()
        {
            Save();
        }

        private void LoadNotebook(string fileName)
        {
            // Both lists are cleared before the existence check, so a missing file leaves them
            // empty rather than stale.
            notebook.Clear();
            baseUsers.Clear();
            try
            {
                if (!File.Exists(fileName))
                {
                    return;
                }
                XmlDocument doc = new XmlDocument();
                // With no resolver, no external resources referenced by the document are fetched
                // while loading.
                doc.XmlResolver = null;
                doc.Load(fileName);
                // Only User elements directly under a PhoneBook root are read; other elements are
                // skipped.
                XmlNodeList nodes = doc.SelectNodes("PhoneBook/User");
                foreach (XmlNode node in nodes)
                {
                    User user = new User();
                    user.Name = Attribute(node, "Name");
                    user.SipNumber = Attribute(node, "SipNumber");
                    user.sipUri = Attribute(node, "sipUri");
                    user.Jid = Attribute(node, "Jid");
                    user.Group = Attribute(node, "Group");
                    // A missing Foto attribute gives null, and Foto then returns null because
                    // File.Exists is false for it.
                    user.SetFoto(Attribute(node, "Foto"));
                    // Convert.ToString(true) is "True", and the comparison is exact, so "true" or
                    // a missing attribute reads as false.
                    user.EnableP2P = Attribute(node, "EnableP2P") == Convert.ToString(true);
                    user.IsNotifyState = Attribute(node, "IsNotifyState") == Convert.ToString(true);
                    notebook.Add(user);
                    if (user.IsNotifyState)
                    {
                        // The same object goes into both lists, so state changes made through
                        // BaseUsers show up in Notebook.
                        baseUsers.Add(user);
                    }
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error(this + ". Load phone book " + fileName + " error: " + e.Message);
            }
        }

        private void SaveNotebook(string fileName)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlNode root = doc.CreateNode(XmlNodeType.Element, "PhoneBook", null);
                foreach (User user in notebook)
                {
                    XmlNode node = doc.CreateNode(XmlNodeType.Element, "User", null);
                    AddAttribute(doc, node, "Name", user.Name);
                    AddAttribute(doc, node, "SipNumber", user.SipNumber);
                    AddAttribute(doc, node, "sipUri", user.sipUri);
                    AddAttribute(doc, node, "Jid", user.Jid);
                    AddAttribute(doc, node, "Group", user.Group);
                    // AddAttribute skips null values, so missing fields round-trip back to null on
                    // load.
                    AddAttribute(doc, node, "Foto", user.FotoFile);
                    AddAttribute(doc, node, "EnableP2P", Convert.ToString(user.EnableP2P));
                    AddAttribute(doc, node, "IsNotifyState", Convert.ToString(user.IsNotifyState));
                    root.AppendChild(node);
                }
                doc.AppendChild(root);
                // Overwrites the whole file with the current book.
                doc.Save(fileName);
            }
            catch (Exception e)
            {
                Logger.Log.Error(this + ". Save phone book " + fileName + " error: " + e.Message);
            }
        }

        /// <summary>
        /// Строка истории: время;тип звонка;номер;имя;sipUri;P2P. Поле с ';' или '"' берётся в
        /// кавычки, кавычка внутри удваивается.
        /// </summary>
        private void LoadHistory(string fileName)
        {
            historyUsers.Clear();
            try
            {
                if (!File.Exists(fileName))
                {
                    return;
                }
                foreach (string line in File.ReadAllLines(fileName, Encoding.UTF8))
                {
                    // Lines with fewer than six fields are skipped, including empty lines, which
                    // split into one field. Extra fields are ignored.
                    List<string> fields = SplitCsv(line);
                    if (fields.Count < 6)
                    {
                        continue;
                    }
                    User user = new User();
                    DateTime time;
                    // A time that does not match TimeFormat leaves TimeStart at its default
                    // instead of failing the line.
                    if (DateTime.TryParseExact(fields[0], TimeFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out time))
                    {
                        user.TimeStart = time;
                    }
                    CallType type;
                    // If the name does not parse, CallType keeps its default value.
                    if (Enum.TryParse(fields[1], out type))
                    {
                        user.CallType = type;
                    }
                    user.SipNumber = fields[2];
                    user.Name = fields[3];
                    user.sipUri = fields[4];
                    user.EnableP2P = fields[5] == Convert.ToString(true);
                    historyUsers.Add(user);
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error(this + ". Load history " + fileName + " error: " + e.Message);
            }
        }

        private void SaveHistory(string fileName)
        {
            try
            {
                StringBuilder text = new StringBuilder();
                foreach (User user in historyUsers)
                {
                    // Each field goes through CsvField. For example, the name A;B is written as
                    // "A;B", so SplitCsv reads it back as one field.
                    text.Append(CsvField(user.TimeStart.ToString(TimeFormat, CultureInfo.InvariantCulture))).Append(Separator);
                    text.Append(CsvField(user.CallType.ToString())).Append(Separator);
                    text.Append(CsvField(user.SipNumber)).Append(Separator);
                    text.Append(CsvField(user.Name)).Append(Separator);
                    text.Append(CsvField(user.sipUri)).Append(Separator);
                    // The last field ends with \r\n, which File.ReadAllLines splits on when
                    // loading.
                    text.Append(CsvField(Convert.ToString(user.EnableP2P))).Append("\r\n");
                }
                File.WriteAllText(fileName, text.ToString(), Encoding.UTF8);
            }
            catch (Exception e)
            {
                Logger.Log.Error(this + ". Save history " + fileName + " error: " + e.Message);
            }
        }

        private void LoadWatchers(string fileName)
        {
            watcherUserList.Clear();
            try
            {
                if (!File.Exists(fileName))
                {
                    return;
                }
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(fileName);
                foreach (XmlNode node in doc.SelectNodes("WatcherUsers/WatcherUser"))
                {
                    // One new WatcherUser is added for each WatcherUser element.
                    watcherUserList.Add(new WatcherUser());
                }
            }
            catch (Exception e)
            {
                Logger.Log.Error(this + ". Load watchers " + fileName + " error: " + e.Message);
            }
        }

        private void SaveWatchers(string fileName)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                XmlNode root = doc.CreateNode(XmlNodeType.Element, "WatcherUsers", null);
                for (int i = 0; i < watcherUserList.Count; i++)
                {
                    // One WatcherUser element is written for each entry in watcherUserList.
                    root.AppendChild(doc.CreateNode(XmlNodeType.Element, "WatcherUser", null));
                }
                doc.AppendChild(root);
                doc.Save(fileName);
            }
            catch (Exception e)
            {
                Logger.Log.Error(this + ". Save watchers " + fileName + " error: " + e.Message);
            }
        }

        private static string Attribute(XmlNode node, string name)
        {
            // A missing attribute gives null rather than an empty string.
            XmlAttribute attribute = node.Attributes[name];
            return attribute == null ? null : attribute.Value;
        }

        private static void AddAttribute(XmlDocument doc, XmlNode node, string name, string value)
        {
            // A null value writes no attribute, while an empty string writes an empty attribute
            // that loads back as "".
            if (value != null)
            {
                XmlAttribute attribute = doc.CreateAttribute(name);
                attribute.Value = value;
                node.Attributes.Append(attribute);
            }
        }

        private static string CsvField(string value)
        {
            if (value == null)
            {
                return "";
            }
            // Quoting is used only when needed. For example, say "hi" becomes "say ""hi""", which
            // SplitCsv turns back into say "hi".
            if (value.IndexOf(Separator) >= 0 || value.IndexOf('"') >= 0)
            {
                return "\"" + value.Replace("\"", "\"\"") + "\"";
            }
            return value;
        }

        /// <summary>
        /// This is a character-by-character state machine: a quote starts or ends a quoted section,
        /// and separators inside quotes stay in the field. For example, a;"b;c"; splits into a, b;c
        /// and an empty last field.
        /// </summary>
        private static List<string> SplitCsv(string line)
        {
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    // Inside quotes a doubled quote stands for one quote character; i++ skips its
                    // second half.
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"') { field.Append('"'); i++; }
                    else if (c == '"') { quoted = false; }
                    else { field.Append(c); }
                }
                else if (c == '"') { quoted = true; }
                else if (c == Separator) { fields.Add(field.ToString()); field.Length = 0; }
                else { field.Append(c); }
            }
            // The text after the last separator is always added as a field, so n separators
            // outside quotes always give n+1 fields.
            fields.Add(field.ToString());
            return fields;
        }

        #endregion
    }
}
