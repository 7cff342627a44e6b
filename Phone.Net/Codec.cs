using System.ComponentModel;

namespace Phone.Net
{
    /// <summary>
    /// Кодек движка в списке настроек. Enable и Priority меняет окно настроек; изменённый кодек
    /// помечается isModif, и Device.SetCodecs передаёт в движок только такие кодеки.
    /// </summary>
    public class Codec : INotifyPropertyChanged
    {
        private Library.SP_Codec codec;
        private bool enable;
        private int priority;
        private bool modif;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Кодек из перечисления движка (SP_PhoneEnumCodecs): состояние совпадает с движком, поэтому
        /// он не помечен изменённым.
        /// </summary>
        public Codec(Library.SP_Codec codec)
        {
            this.codec = codec;
            this.enable = codec.Enabled;
            this.priority = codec.iPriority;
            this.modif = false;
        }

        /// <summary>
        /// Кодек из файла настроек; modif - нужно ли передать его состояние в движок.
        /// </summary>
        public Codec(Library.SP_MediaChannelType channelType, Library.SP_CodecType type, bool enable, int priority, bool modif)
        {
            this.codec = new Library.SP_Codec();
            this.codec.iCodec = type;
            this.codec.iType = channelType;
            this.codec.ShortName = type.ToString();
            this.codec.LongName = type.ToString();
            this.enable = enable;
            this.priority = priority;
            this.modif = modif;
        }

        public Library.SP_MediaChannelType ChannelType
        {
            get { return codec.iType; }
        }

        public Library.SP_CodecType CodecType
        {
            get { return codec.iCodec; }
        }

        public int IMode
        {
            get { return codec.iMode; }
        }

        public string LongName
        {
            get { return codec.LongName; }
        }

        public bool Enable
        {
            get { return enable; }
            set
            {
                if (enable != value)
                {
                    enable = value;
                    modif = true;
                    OnPropertyChanged("Enable");
                }
            }
        }

        public int Priority
        {
            get { return priority; }
            set
            {
                if (priority != value)
                {
                    priority = value;
                    modif = true;
                    OnPropertyChanged("Priority");
                }
            }
        }

        /// <summary>
        /// Состояние (Enable/Priority) отличается от того, что знает движок.
        /// </summary>
        public bool isModif
        {
            get { return modif; }
        }

        /// <summary>
        /// Структура движка с текущими Enable и Priority.
        /// </summary>
        public Library.SP_Codec SP_Codec()
        {
            Library.SP_Codec result = codec;
            result.Enabled = enable;
            result.iPriority = priority;
            return result;
        }

        private void OnPropertyChanged(string name)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(name));
            }
        }

        public override string ToString()
        {
            return string.IsNullOrEmpty(LongName) ? CodecType.ToString() : LongName;
        }
    }
}
