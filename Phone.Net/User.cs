using System;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Phone.Net
{
    /// <summary>
    /// Абонент: запись телефонной книги, истории звонков или звонок на наблюдаемой линии (BLF).
    /// Окна привязаны к его свойствам, поэтому изменения сообщаются через PropertyChanged
    /// (состояние BLF приходит из потока движка, флаг сообщения - из мессенджера).
    /// </summary>
    public class User : INotifyPropertyChanged
    {
        /// <summary>
        /// Состояние диалога абонента по уведомлениям BLF.
        /// </summary>
        public enum NotifyResult
        {
            none,
            early,
            confirmed,
            terminated
        }

        private string name;
        private string sipNumber;
        private string sipuri;
        private string jid;
        private string group;
        private NotifyResult state = NotifyResult.none;
        private bool receiveMessage;
        private bool enableMessaging;
        private bool enableP2P;
        private bool isNotifyState;
        /// <summary>
        /// Путь к файлу фотографии; картинка строится только в Foto, поля WPF-типа в классе нет.
        /// </summary>
        private string fotoFile;

        public event PropertyChangedEventHandler PropertyChanged;

        public User()
        {
            // Новый абонент ещё не подписан, поэтому Subscribe.AddContact должен его добавить.
            ReSendSubscribe = true;
        }

        public string Name
        {
            get { return name; }
            set { name = value; OnPropertyChanged("Name"); OnPropertyChanged("DisplayName"); }
        }

        public string SipNumber
        {
            get { return sipNumber; }
            set { sipNumber = value; OnPropertyChanged("SipNumber"); OnPropertyChanged("DisplayName"); }
        }

        /// <summary>
        /// Прямой адрес для звонка P2P (user@host).
        /// </summary>
        public string sipUri
        {
            get { return sipuri; }
            set { sipuri = value; OnPropertyChanged("sipUri"); }
        }

        public string Jid
        {
            get { return jid; }
            set { jid = value; OnPropertyChanged("Jid"); }
        }

        public string Group
        {
            get { return group; }
            set { group = value; OnPropertyChanged("Group"); }
        }

        /// <summary>
        /// Имя для списка наблюдаемых абонентов: имя, а без имени - номер.
        /// </summary>
        public string DisplayName
        {
            get { return string.IsNullOrEmpty(name) ? sipNumber : name; }
        }

        public bool EnableP2P
        {
            get { return enableP2P; }
            set { enableP2P = value; OnPropertyChanged("EnableP2P"); }
        }

        /// <summary>
        /// Абонент наблюдается через BLF (при загрузке попадает в UserManager.BaseUsers).
        /// </summary>
        public bool IsNotifyState
        {
            get { return isNotifyState; }
            set { isNotifyState = value; OnPropertyChanged("IsNotifyState"); }
        }

        public NotifyResult State
        {
            get { return state; }
            set { state = value; OnPropertyChanged("State"); }
        }

        /// <summary>
        /// Есть непрочитанное сообщение от абонента.
        /// </summary>
        public bool ReceiveMessage
        {
            get { return receiveMessage; }
            set { receiveMessage = value; OnPropertyChanged("ReceiveMessage"); }
        }

        public bool EnableMessaging
        {
            get { return enableMessaging; }
            set { enableMessaging = value; OnPropertyChanged("EnableMessaging"); }
        }

        /// <summary>
        /// Абонент сейчас в подписке движка.
        /// </summary>
        public bool IncludeToBLF { get; set; }

        /// <summary>
        /// Подписку нужно (повторно) отправить при следующем Subscribe.Restart.
        /// </summary>
        public bool ReSendSubscribe { get; set; }

        public Library.SP_ProfileBlfStateArgs BlfStateArgs { get; set; }

        public CallType CallType { get; set; }

        public DateTime TimeStart { get; set; }

        /// <summary>
        /// Call-ID звонка, замеченного на наблюдаемой линии.
        /// </summary>
        public string CallId { get; set; }

        /// <summary>
        /// Фотография абонента или null, если файла нет или его не прочесть.
        /// </summary>
        public ImageSource Foto
        {
            get
            {
                if (!File.Exists(fotoFile))
                {
                    return null;
                }
                try
                {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.CacheOption = BitmapCacheOption.OnLoad;
                    image.UriSource = new Uri(Path.GetFullPath(fotoFile));
                    image.EndInit();
                    image.Freeze();
                    return image;
                }
                catch (Exception e)
                {
                    Logger.Log.Error(this + ". Foto " + fotoFile + " error: " + e.Message);
                    return null;
                }
            }
        }

        internal string FotoFile
        {
            get { return fotoFile; }
        }

        public void SetFoto(string fileName)
        {
            fotoFile = fileName;
            OnPropertyChanged("Foto");
        }

        public void ClearFoto()
        {
            fotoFile = null;
            OnPropertyChanged("Foto");
        }

        private void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
