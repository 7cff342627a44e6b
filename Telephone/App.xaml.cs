using System;
using System.Reflection;
using System.Windows;
using Phone.Net;

namespace Telephone
{
    /// <summary>
    /// Приложение. Its resources hold the shared Manager and Core that the windows take by key,
    /// and the skin. The start opens the application log, then PhoneWindow, which loads the
    /// configuration; the log levels follow Global/Log_Level from then on.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Folder of config.xml and stdconfig.xml, without the closing separator: the program
        /// folder, where stdconfig.xml is shipped.
        /// </summary>
        public static string applicationConfigPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\', '/');

        /// <summary>
        /// Name of the application log in applicationConfigPath.
        /// </summary>
        const string logFileName = "Telephone.log";

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // The skins, the Language folder and providers.xml are read from the current
            // directory, and they are shipped beside the program.
            Environment.CurrentDirectory = applicationConfigPath;

            Logger.Log.ProgramVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            Logger.Log.StartSave(applicationConfigPath + "\\" + logFileName);

            PhoneWindow window = new PhoneWindow();

            // Log_Level uses the engine's levels (SP_LogLevel 0..6): errors from fatal up,
            // information from info up, debug from debug up; 0 logs nothing.
            Manager manager = Resources["ManagerDataSource"] as Manager;
            if (manager != null && manager.Config != null)
            {
                int level = manager.Config.Log_Level;
                Logger.Log.EnableLevel(level >= (int)Library.SP_LogLevel.SP_LL_DEBUG,
                                       level >= (int)Library.SP_LogLevel.SP_LL_FATAL,
                                       level >= (int)Library.SP_LogLevel.SP_LL_INFO);
            }

            MainWindow = window;
            window.Show();
        }

        /// <summary>
        /// PhoneWindow.PhoneClose closes the log on a normal exit; closing it again is harmless,
        /// and it ends the log's writer thread on any other way out.
        /// </summary>
        protected override void OnExit(ExitEventArgs e)
        {
            Logger.Log.Close();
            base.OnExit(e);
        }
    }
}
