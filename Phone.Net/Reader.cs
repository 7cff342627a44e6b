namespace Phone.Net
{
    /// <summary>
    /// Чтение исходного кода
    /// </summary>
    internal struct Reader
    {
        private string source;
        private int position;
        /// <summary>
        /// Holds the last character read; it stays (char)0 until Read is first called.
        /// </summary>
        public char ch;

        /// <summary>
        /// Позиция в исходном коде
        /// </summary>
        public int Position
        {
            get { return position; }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="source">Исходный код</param>
        public Reader(string source)
        {
            ch = (char)0;
            position = 0;
            this.source = source;
        }

        /// <summary>
        /// Читать очередной символ
        /// </summary>
        public void Read()
        {
            // Reaching the end, or a null or empty source, sets ch to (char)0; the scanner treats
            // that character as end of input, so a literal NUL in the source also ends reading.
            if (!string.IsNullOrEmpty(this.source) && position < this.source.Length)
                ch = this.source[position++];
            else
                ch = (char)0;
        }
    }
}
