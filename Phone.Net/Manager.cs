/*
 * Holds the active Configuration and the configuration file name as WPF dependency properties, so
 * bound UI sees them change. Load picks a file: the standard file when the main file is missing
 * but the standard file exists, and otherwise the main file, which yields defaults when it is
 * absent too. It then adds providers from a separate file when none were loaded, and applies the
 * language. LoadStd instead reads the standard file into the current Config object in place.
 */
using System;
using System.Windows;
using System.IO;

namespace Phone.Net
{
    //============================================================Manager===========================================
    public class Manager : DependencyObject
    {
        /// <summary>
        /// Default value of the ConfigFile property. Like the other names, it is relative, so it
        /// resolves against the process's current directory.
        /// </summary>
        private static string filename = "config.xml";
        public string stdfilename = "stdconfig.xml";

        private static string filenameProviders = "providers.xml";

        /// <summary>
        /// Registered as "ConfigFile" with config.xml as its default, so Load and Save work before
        /// anything sets ConfigFile.
        /// </summary>
        public static readonly DependencyProperty ConfigFileNameSourceProperty = DependencyProperty.Register("ConfigFile", typeof(string), typeof(Manager), new PropertyMetadata(filename));
        public static readonly DependencyProperty ConfigSourceProperty = DependencyProperty.Register("Config", typeof(Configuration), typeof(Manager));


        public string ConfigFile
        {
            get { return (string)GetValue(ConfigFileNameSourceProperty); }
            set { SetValue(ConfigFileNameSourceProperty, value); }
        }

        public Configuration Config
        {
            get { return (Configuration)GetValue(ConfigSourceProperty); }
            set { SetValue(ConfigSourceProperty, value); }
        }

        /// <summary>
        /// Starts with a default Configuration, so Config is never null until someone assigns null
        /// to it.
        /// </summary>
        public Manager()
        {
            Config = new Configuration();
        }

        public void Save()
        {
            ConfigManager.SaveConfiguration(Config, ConfigFile);
        }

        public void Load()
        {
            // The standard file serves as the starting point only while the user's own file does
            // not exist. Save later writes to ConfigFile, not to the standard file.
            if (!File.Exists(ConfigFile))
            {
                if (File.Exists(stdfilename))
                {
                    Config = ConfigManager.LoadConfiguration(stdfilename);
                }
                else
                {
                    Config = ConfigManager.LoadConfiguration(ConfigFile);
                }
            }
            else
            {
                Config = ConfigManager.LoadConfiguration(ConfigFile);
            }
            // Runs after every load path, so an empty provider list can still be filled from the
            // separate providers file.
            LoadOtherProviders();
            SetLanguage();
        }

        public bool LoadStd()
        {
            bool f = false;
            if (System.IO.File.Exists(stdfilename))
            {
                // Reads into the existing object, so settings the standard file lacks keep their
                // current values. Codecs already known are updated rather than replaced.
                f = ConfigManager.LoadConfiguration2(stdfilename, Config);
                SetLanguage();
            }
            else
            {
                Logger.ShowError("Стандартный файл конфигурации не найден.");
            }
            return f;
        }

        private void LoadOtherProviders()
        {
            // Only fills an empty list. The providers file is looked up in the current directory,
            // whatever directory ConfigFile is in.
            if (Config != null && Config.Providers.Count == 0)
            {
                string fileprv = Environment.CurrentDirectory + "\\" + filenameProviders;
                ConfigManager.LoadProviders(fileprv, Config);
            }
        }

        public void SetLanguage()
        {
            if (Config != null)
            {
                LocalizationLanguage.L.ApplyLanguage(Config.Language);
            }
        }
    }
}
