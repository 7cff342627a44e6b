namespace Phone.Net
{
    /// <summary>
    /// Разрешение видео: Index - значение Library.SP_VideoSize, которое передаётся в движок
    /// (SP_S_VIDEOSIZE) и хранится в настройках, Name - подпись для пользователя.
    /// </summary>
    public class VideoResolution
    {
        public int Index { get; private set; }

        public string Name { get; private set; }

        public VideoResolution(Library.SP_VideoSize size, string name)
        {
            Index = (int)size;
            Name = name;
        }
    }
}
