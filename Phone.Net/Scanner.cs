/*
 * Splits a command string into lexems by matching three-character codes. The reader supplies one
 * character at a time into ch, which always holds the next unconsumed character. Scan skips spaces
 * and, on a letter or digit, lets Ident collect characters into buffer until its last three form a
 * known code, which is then mapped to a lexem. Any other character, including the (char)0 the
 * reader returns at end of input, yields EOS.
 */
namespace Phone.Net
{
    using System;
    using System.Collections.Generic;
    using System.Text;
    /// <summary>
    /// Сканер - конечный автомат для распознавании лексем
    /// </summary>
    internal struct Scanner
    {
        private Reader reader;
        private char ch;
        private StringBuilder buffer;

        public int Position
        {
            get { return reader.Position; }
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="source">Исходный код</param>
        public Scanner(string source)
        {
            buffer = new StringBuilder();
            reader = new Reader(source);
            ch = (char)0;
            // Primes ch with the first character so Scan can look at it before consuming anything.
            Read();
        }
        /// <summary>
        /// Читать очередной символ
        /// </summary>
        private void Read()
        {
            this.reader.Read(); ch = reader.ch;
        }

        /// <summary>
        /// Является ли символ идентификатором
        /// </summary>
        /// <returns>Признак результата прверки</returns>
        private bool IsIdentChar()
        {
            return 'A' <= ch && ch <= 'Z' || 'a' <= ch && ch <= 'z' || '0' <= ch && ch <= '9';
        }
       
        /// <summary>
        /// Выделение очередной лексемы
        /// </summary>
        /// <param name="lexem">Очередная лексема</param>
        public void Scan(out Lexem lexem)
        {
            while (ch == ' ')
                Read();

            if (IsIdentChar())
                Ident(out lexem);
            else
                lexem = Lexem.EOS;
        }

        /// <summary>
        /// Returns the last length characters of buffer, or null while buffer is shorter; for
        /// buffer "xB12" and length 3 it gives "B12".
        /// </summary>
        private string ExtractStr(int length)
        {
            string result = null;
            int i = buffer.Length;
            if (i >= length)
            {
                for (int k = 0; k < length; k++)
                {
                    result += Convert.ToString(buffer[i - length + k]);
                }
            }
                
            return result;   
        }

        /// <summary>
        /// True means keep reading: either fewer than count characters are buffered, or their tail
        /// is not one of the known codes. The same codes appear again in Ident's switch, so the two
        /// lists must stay in step.
        /// </summary>
        private bool IsIdentCommand(int count)
        {
            bool result = true;
            string commnd = ExtractStr(count);
            if (commnd != null)
            {
                result = commnd != "011" && commnd != "A11" && commnd != "A12" && commnd != "B11" &&
                         commnd != "B12" && commnd != "B21" && commnd != "B22" && commnd != "B31" &&
                         commnd != "B32" && commnd != "B41" && commnd != "B42" && commnd != "0CA" &&
                         commnd != "1CA" && commnd != "2CA" && commnd != "3CA" && commnd != "4CA" &&
                         commnd != "5CA" && commnd != "6CA" && commnd != "7CA" && commnd != "8CA" && commnd != "9CA";
            }
            return result;
        }
        /// <summary>
        /// Распознавание идентификатора
        /// </summary>
        /// <param name="lexem">Очередная лексема</param>
        public void Ident(out Lexem lexem)
        {
            lexem = Lexem.none;
            buffer.Remove(0, buffer.Length);
            // The loop does not check the character kind, so once started it takes spaces and any
            // other characters too. Tracing "xB12 011": buffer goes "x", then "xB" (tail null),
            // then "xB1" (no code), then "xB12", whose tail "B12" stops it with ch on the space.
            // The next Scan skips that space and matches "011".
            do
            {
                buffer.Append(ch);
                Read();
            }
            while (IsIdentCommand(3) && ch != (char)0);
                      
            // If input ends before a code appears, as with "AB", the tail is null or unmatched, no
            // case applies and lexem stays Lexem.none. Matching is case-sensitive, so "b12" never
            // matches.
            string commnd = ExtractStr(3);
            switch (commnd)
            {
                case "011":
                    lexem = Lexem.notifyIncomingCall;
                    break;
                case "A11":
                    lexem = Lexem.soundRate_minus;
                    break;
                case "A12":
                    lexem = Lexem.soundRate_plus;
                    break;
                case "B11":
                    lexem = Lexem.fps_minus;
                    break;
                case "B12":
                    lexem = Lexem.fps_plus;
                    break;
                case "B21":
                    lexem = Lexem.video_minus;
                    break;
                case "B22":
                    lexem = Lexem.video_plus;
                    break;
                case "B31":
                    lexem = Lexem.videoQuality_minus;
                    break;
                case "B32":
                    lexem = Lexem.videoQuality_plus;
                    break;
                case "B41":
                    lexem = Lexem.bitrate_minus;
                    break;
                case "B42":
                    lexem = Lexem.bitrate_plus;
                    break;
                case "0CA":
                    lexem = Lexem.camera0;
                    break;
                case "1CA":
                    lexem = Lexem.camera1;
                    break;
                case "2CA":
                    lexem = Lexem.camera2;
                    break;
                case "3CA":
                    lexem = Lexem.camera3;
                    break;
                case "4CA":
                    lexem = Lexem.camera4;
                    break;
                case "5CA":
                    lexem = Lexem.camera5;
                    break;
                case "6CA":
                    lexem = Lexem.camera6;
                    break;
                case "7CA":
                    lexem = Lexem.camera7;
                    break;
                case "8CA":
                    lexem = Lexem.camera8;
                    break;
                case "9CA":
                    lexem = Lexem.camera9;
                    break;
                    
                    
            } 
        }
    }
   
    
}
