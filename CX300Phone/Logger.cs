/*
 * Appends log lines to usblog.txt, flushing after each one. It logs only when that file already
 * exists at type initialization.
 */
using System.IO;

namespace CX300Phone
{
    public class Logger
    {
        private static StreamWriter w;

        static Logger()
        {
            if (File.Exists("usblog.txt"))
            {
                // FileMode.Create truncates the existing file. FileShare.Read lets other readers
                // open it.
                w = new StreamWriter( File.Open("usblog.txt", FileMode.Create, FileAccess.Write, FileShare.Read) );
                if (w != null)
                {
                    w.WriteLine("Logger initialized");

                    w.Flush();
                }
            }
        }

        public static void Log(string log)
        {
            if (w != null)
            {
                w.WriteLine(log);
                w.Flush();
            }
        }
    }
}
