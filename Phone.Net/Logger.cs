/*
 * Buffers log lines in a queue and writes them to a text file on a background thread, and shows
 * error messages either through subscribed handlers or a message box. Debug, Info and Error format
 * each entry as a Message and deposit it in saveMessaging. StartSave overwrites the file with a
 * header line, logs system details and starts ActivityThread, which appends queued lines one at a
 * time until Close clears workSave, then drains the rest and writes a closing line. The queue and
 * the workSave flag are shared between calling threads and the writer thread, and ProgramVersion
 * must be set before StartSave to appear in the header.
 */
using static Phone.Net.Library;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Windows;

namespace Phone.Net
{
    //============================================================================

    //----------------------------------------------------------------  Logger  --
    public class Logger
    {
        //v  LogLevel  ------------------------------------------------------  v
        public enum LogLevel
		{
			debug,
			error,
			inf,
			/// <summary>
			/// Selects an empty level tag in Message, so the printed line then starts with a space.
			/// </summary>
			non
		}

        public sealed class StdLogger
        {
            //b  Message  -------------------------------------------------  b
            //----------  Message  ---------------------------------------  --
            public class Message
            {
                public LogLevel logLevel;
                public string message;
                public string time;
                public string level;
                public string PrintString;

                public Message(LogLevel LogLevel, string Mes)
                {
                    logLevel = LogLevel;
                    message = Mes;
                    time = DateTime.Now.ToString(dateFormat);
                    switch (logLevel)
                    {
                        case LogLevel.debug: level = "DBG"; break;
                        case LogLevel.error: level = "ERR"; break;
                        case LogLevel.inf: level = "INF"; break;
                        case LogLevel.non: level = ""; break;
                    }
                    // Builds the final file line: tag, timestamp, then the creating thread's id
                    // padded to four digits, so thread 7 gives "0007"; an error "x" reads "ERR
                    // <time> 0007 x".
                    PrintString = level + " " + time + " " + Thread.CurrentThread.ManagedThreadId.ToString("0000") + " " + message;
                }
            }
            //e  Message  -------------------------------------------------  e
            private const string dateFormat = "yyyy.MM.dd HH:mm:ss.fff";
            private string programVersion;
            private string fileName;
            private bool enableLog = true;
            private QueueExt<Message> saveMessaging = new QueueExt<Message>();
            private bool workSave = false;
            private bool enableDeb = true;
            private bool enableErr = true;
            private bool enableInf = true;

            public string ProgramVersion { get { return programVersion; } set { programVersion = value; } }
            /// <summary>
            /// Setting this empties the queue whether logging is turned on or off, so pending
            /// unsaved lines are dropped.
            /// </summary>
            public bool EnableLog { get { return enableLog; } set { enableLog = value; saveMessaging.Clear(); } }
            public int Count { get { return saveMessaging.Count; } }
            public bool EnableDeb { get { return enableDeb; } }
            public bool EnableInf { get { return enableInf; } }
            public bool EnableErr { get { return enableErr; } }
            /// <summary>
            /// These flags are stored for callers to read; Debug, Info and Error only check
            /// enableLog, while ShowError checks EnableErr.
            /// </summary>
            public void EnableLevel(bool debug, bool error, bool information) { enableDeb = debug; enableErr = error; enableInf = information; }

            //  Log message  ---------------------------------------------  v
            public void Debug(string mes)
            {
                // Messages are queued even before StartSave runs; they sit in the queue until the
                // writer thread starts or Clear is called.
                if (enableLog) saveMessaging.Deposit(new Message(LogLevel.debug, mes));
            }

            public void Info(string mes)
            {
                if (enableLog) saveMessaging.Deposit(new Message(LogLevel.inf, mes));
            }

            public void Error(string mes)
            {
                if (enableLog) saveMessaging.Deposit(new Message(LogLevel.error, mes));
            }
            //  Log message  ---------------------------------------------  ^

            public Message GetMessaging
            {
                get
                {
                    Message mes = null;
                    // Takes one message from the same queue the writer thread reads, so anything
                    // fetched here is never written to the file.
                    if (saveMessaging.Fetch(out mes)) return mes;
                    else return null;
                }
            }

            public void Clear() { saveMessaging.Clear(); }

            private void SystemInformation()
            {
                try
                {
                    Info("OS version: " + Environment.OSVersion.ToString());
                    Info("Processor Count: " + Environment.ProcessorCount);
                    Info("Environment version: " + Environment.Version.ToString());
                }
                catch { }
            }
            // StartSave
            //=  j  =============================================================================  j
            public void StartSave(string fileName)
            {
                bool startWritten = false;

                this.fileName = fileName;
                // Does nothing when logging is disabled or no file name is given, so no writer
                // thread exists and messages only accumulate.
                if (enableLog && !String.IsNullOrEmpty(this.fileName))
                {
                    try
                    {
                        // Opening with append false creates or truncates the file, so each run
                        // starts a fresh log with the header line.
                        using (StreamWriter file = new StreamWriter(this.fileName, false))
                        {
                            if (file != null)
                            {
                                file.WriteLine(DateTime.Now.ToString(dateFormat) + ": Start program: version = " + programVersion);
                            }
                        }
                        startWritten = true;
                    }
                    catch { startWritten = false; }
                    // The writer thread starts only if the header was written, so an unwritable
                    // path leaves logging in memory only.
                    if (startWritten)
                    {
                        // Runs before the thread starts, so these three Info lines are queued
                        // first and follow the header in the file.
                        SystemInformation();
                        Thread activityWorkThread = new Thread(ActivityThread);
                        workSave = true;
                        activityWorkThread.Start();
                    }
                }
            }

            private void DoSaveLog2()
            {
                try
                {
                    Message mes = null;
                    // The 20 ms timed fetch keeps the loop from spinning when the queue is empty
                    // and lets it recheck workSave regularly.
                    if (saveMessaging.Fetch(out mes, TimeSpan.FromMilliseconds(20)) && mes != null) // wait!!!
                    {
                        // The file is reopened in append mode for every message, so each line is
                        // flushed on its own and a write failure loses only that message.
                        using (StreamWriter file = new StreamWriter(fileName, true))
                        {
                            file.WriteLine(mes.PrintString);
                        }
                    }
                }
                catch { }
            }

            private void DoSaveLog()
            {
                try
                {
                    if (saveMessaging.Count > 0)
                    {
                        using (StreamWriter file = new StreamWriter(fileName, true))
                        {
                            // Drains everything still queued in one open file after the polling
                            // loop has stopped.
                            while (saveMessaging.Count > 0)
                            {
                                Message mes = null;
                                if (!saveMessaging.Fetch(out mes)) mes = null;
                                if (mes != null) file.WriteLine(mes.PrintString);
                            }
                            // workSave is false when called from ActivityThread after Close, so
                            // the closing line is written after the last drained message.
                            if (!workSave) file.WriteLine(DateTime.Now.ToString(dateFormat) + ": Programm close");
                        }
                    }
                    else if (!workSave)
                    {
                        using (StreamWriter file = new StreamWriter(fileName, true))
                        {
                            file.WriteLine(DateTime.Now.ToString(dateFormat) + ": Programm close");
                        }
                    }
                }
                catch { }

            }

            private void ActivityThread()
            {
                // Polls until Close clears workSave; then DoSaveLog writes whatever remained and
                // the closing line.
                while (workSave)
                {
                    DoSaveLog2();
                }
                DoSaveLog();
            }

            public void Close()
            {
                // Turning off enableLog first stops Debug, Info and Error from queuing new
                // messages during shutdown.
                enableLog = false;
                workSave = false;
                saveMessaging.Dispose();
            }
        }

        public bool EnableMessageBoxShow = true;
        static DelegateMessageShow messageShow;

        public static event DelegateMessageShow OnMessageShow
        {
            add    // подключение метода к событию
            {
                DelegateMessageShow newEventHandler;
                DelegateMessageShow oldEventHandler;
                // Lock-free subscribe: combine with the current list and publish it only if no
                // other thread changed messageShow in between; otherwise retry with the newer
                // value.
                do
                {
                    oldEventHandler = messageShow;
                    newEventHandler =
                  (DelegateMessageShow)Delegate.Combine(oldEventHandler, value);
                } while (Interlocked.CompareExchange(ref messageShow,
                newEventHandler, oldEventHandler) != oldEventHandler);
            }
            remove    // отключение метода от события
            {
                DelegateMessageShow newEventHandler;
                DelegateMessageShow oldEventHandler;
                // Same compare-and-retry loop as add, removing the handler from whichever list is
                // current at the moment of exchange.
                do
                {
                    oldEventHandler = messageShow;
                    newEventHandler =
                  (DelegateMessageShow)Delegate.Remove(oldEventHandler, value);
                } while (Interlocked.CompareExchange(ref messageShow,
                newEventHandler, oldEventHandler) != oldEventHandler);
            }
        }
        //-------------------------------------------------------  ShowError  --
        public static MessageBoxResult ShowError(string message)
        {
            // Error text is logged before it is shown, but only when the error flag set through
            // EnableLevel is on.
            if (Log.EnableErr) Log.Error(message);
            // A subscribed handler replaces the message box entirely, and the caller is told OK as
            // if the user had confirmed.
            if (messageShow != null)
            {
                messageShow(message);
                return MessageBoxResult.OK;
            }
            return MessageBox.Show(message, LocalizationLanguage.L.MessageHeader_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
        public static MessageBoxResult ShowError(Window owner, string message)
        {
            // Same flow as the single-argument overload; the owner window is used only for the
            // message box fallback.
            if (Log.EnableErr) Log.Error(message);
            if (messageShow != null)
            {
                messageShow(message);
                return MessageBoxResult.OK;
            }
            return MessageBox.Show(owner, message, LocalizationLanguage.L.MessageHeader_Error, MessageBoxButton.OK, MessageBoxImage.Hand);
        }
        //===================================================================  v
        public static readonly StdLogger Log = NewLogger();
        //-------------------------------------------------------------------------------  NewLogger()  --
        public static Logger.StdLogger NewLogger()
        {
            // Returns a new independent logger each call, with its own queue and file, separate
            // from Log.
            return new Logger.StdLogger();
        }
    }

    //----------------------------------------------------------------  Logger  --
    //============================================================================

    public struct LanguageDic
    {
        // имя языка
        private string name;
        /// <summary>
        /// Default instances hold null for both Name and File until they are set.
        /// </summary>
        public string Name { get { return name; } set { name = value; } }
        // имя файла
        private string file;
        public string File { get { return file; } set { file = value; } }
    }
}
