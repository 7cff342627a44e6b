/*
 * Turns a command string into the array of lexems found by Scanner. TryParse makes a new Scanner
 * over the text and pulls lexems one at a time until the scanner reports EOS. Position then gives
 * how far the reader got.
 */
namespace Phone.Net
{
    using System;
    using System.Collections.Generic;
    /// <summary>
    /// Структура для обработки входящих команд
    /// </summary>
    internal struct Parser
    {
        private Scanner scanner;
        private Lexem lex;

        public int Position
        {
            get { return scanner.Position; }
        }

        /// <summary>
        /// Метод обработки входящей команды
        /// </summary>
        /// <param name="source">Команда типа string</param>
        /// <param name="types">out лексема</param>
        /// <returns>result bool</returns>
        public bool TryParse(string source, out Lexem[] types)
        {
            // A null source skips parsing and still returns true with types null, as does text
            // that yields no lexems. False is returned only when scanning throws, and that error
            // is logged with the errorName prefix.
            types = null;
            bool result = true;
            const string errorName = "Norriro.TypeParser error: ";

            if (source != null)
            {
                try
                {
                    List<Lexem> list = new List<Lexem>();
                    this.scanner = new Scanner(source);
                    Scan();
                    // EOS is never added, so the array holds only the lexems before it, which may
                    // include Lexem.none for a trailing run that matched no code.
                    while (lex != Lexem.EOS)
                    {
                        list.Add(lex);
                        Scan();
                    }
                    if (list != null && list.Count > 0)
                    {
                       types = list.ToArray(); 
                    }
                    else
                    {
                       types = null; 
                    }
                    
                }
                catch (Exception ex)
                {
                    result = false;
                    Logger.Log.Error(errorName + ex);
                }
            }
            return result;
        }

        /// <summary>
        /// Выделить очередную лексему
        /// </summary>
        private void Scan()
        {
            scanner.Scan(out lex);
        }
    }
}
