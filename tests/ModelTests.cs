/*
 * Tests the model classes without a running engine. UserManager is saved to and read back from
 * files in a per-test temp folder. Several ConfigManager readers and one writer, which are private
 * static, are invoked through reflection on XML documents. Language files are loaded into
 * LocalizationLanguage, and Configuration's codec sorting and merging are checked. URI parsing and
 * the UserManager list helpers used by Subscribe and the contact search are also covered. Shipped
 * reads the data files next to the test sources.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml;
using Phone.Net;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Settings, contacts and codec model, and the BLF lists of Subscribe.
    /// </summary>
    public class ModelTests : IDisposable
    {
        /// <summary>
        /// A fresh folder for each test class instance, so saved phone books and histories never
        /// mix between tests.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "ModelTests_" + Guid.NewGuid().ToString("N"));

        public ModelTests()
        {
            Directory.CreateDirectory(dir);
        }

        public void Dispose()
        {
            // Errors while deleting are swallowed, so a file still held open cannot fail the test.
            try { Directory.Delete(dir, true); } catch { }
        }

        // The shipped data files sit in Telephone beside this tests folder.
        static string Shipped(string name, [CallerFilePath] string source = "")
        {
            // CallerFilePath is filled at the call site with this source file's path. For
            // tests/ModelTests.cs, Shipped("stdconfig.xml") gives
            // tests/../Telephone/stdconfig.xml.
            return Path.Combine(Path.GetDirectoryName(source), "..", "Telephone", name);
        }

        /// <summary>
        /// The phone book, history and watcher files all point into dir, so Save and Run touch only
        /// this test's files.
        /// </summary>
        UserManager NewUserManager()
        {
            Configuration config = new Configuration();
            config.NotebookFileName = Path.Combine(dir, "PhoneBook.xml");
            config.HistoryFileName = Path.Combine(dir, "History.csv");
            config.WatcherUserFileName = Path.Combine(dir, "WatcherUsers.xml");
            UserManager manager = new UserManager();
            manager.Config = config;
            return manager;
        }

        [Fact]
        public void PhoneBook_SavedBySave_IsReadBackByRunWithBlfContactsInBaseUsers()
        {
            UserManager um = NewUserManager();
            // With no files yet, Run starts from empty lists.
            um.Run();
            User anna = new User { Name = "Anna", SipNumber = "101", sipUri = "anna@host", Jid = "anna@jabber", EnableP2P = true };
            // Quotes and angle brackets in the name check that the saved XML escapes and restores
            // them.
            User boris = new User { Name = "Boris \"B\" <x>", SipNumber = "102", IsNotifyState = true };
            boris.SetFoto(Path.Combine(dir, "boris.png"));
            um.AddToList(um.Notebook, anna);
            um.AddToList(um.Notebook, boris);
            um.WatcherUserList.Add(new WatcherUser());
            // Save writes the phone book, history and watcher files together; the second manager
            // then reads them through Run.
            um.Save();

            UserManager again = NewUserManager();
            again.Run();

            // Contacts come back in the order they were added, with the name's special characters
            // restored.
            Assert.Equal(new[] { "Anna", "Boris \"B\" <x>" }, again.Notebook.Select(u => u.Name));
            User a = again.Notebook[0];
            Assert.Equal("101", a.SipNumber);
            Assert.Equal("anna@host", a.sipUri);
            Assert.Equal("anna@jabber", a.Jid);
            Assert.True(a.EnableP2P);
            Assert.False(a.IsNotifyState);
            // Only the watched contact is under BLF, as the same object as in the phone book, so
            // the states Subscribe writes into Notebook show in the notify window.
            Assert.Same(again.Notebook[1], Assert.Single(again.BaseUsers));
            // Run also sets ReSendSubscribe on the watched contact, so it is subscribed on the
            // next registration.
            Assert.True(again.BaseUsers[0].ReSendSubscribe);
            Assert.Single(again.WatcherUserList);
        }

        [Fact]
        public void History_IsKeptInOrderAcrossSaveAndRun()
        {
            UserManager um = NewUserManager();
            // The exact time, to the second, is compared after the reload, so the history format
            // must keep seconds.
            DateTime t = new DateTime(2024, 3, 5, 14, 7, 9);
            // Insert at 0 keeps the newest call first; "Old" ends up at index 1.
            um.HistoryUsers.Insert(0, new User { Name = "Old", SipNumber = "200", CallType = CallType.Outgoing, TimeStart = t });
            // A semicolon and quotes in the name check that the history file quotes fields
            // correctly.
            um.HistoryUsers.Insert(0, new User { Name = "Last; \"quoted\"", SipNumber = "201", sipUri = "x@y", EnableP2P = true, CallType = CallType.Incoming, TimeStart = t.AddHours(1) });
            um.Save();

            UserManager again = NewUserManager();
            again.Run();

            Assert.Equal(2, again.HistoryUsers.Count);
            User last = again.HistoryUsers[0];
            Assert.Equal("Last; \"quoted\"", last.Name);
            Assert.Equal("201", last.SipNumber);
            Assert.Equal("x@y", last.sipUri);
            Assert.True(last.EnableP2P);
            Assert.Equal(CallType.Incoming, last.CallType);
            Assert.Equal(t.AddHours(1), last.TimeStart);
            Assert.Equal("200", again.HistoryUsers[1].SipNumber);
            Assert.Equal(CallType.Outgoing, again.HistoryUsers[1].CallType);
        }

        // ConfigManager.LoadConfiguration and Manager.Load/LoadStd call Logger.ShowError, which Mono
        // cannot compile, so the section readers they call are run directly, in the same order.
        static Configuration Load(string file, Configuration config = null)
        {
            // Every reader gets the same Configuration and document, so later sections can rely on
            // values set by earlier ones.
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            // A caller may pass a Configuration with changed starting values to see whether the
            // readers replace them.
            config = config ?? new Configuration();
            foreach (string reader in new[] { "GetGlobalAtribute", "GetSipAtribute", "GetXmppAtribute", "GetDeviceAtribute", "GetProviders" })
            {
                // The readers are private static methods, so they are invoked with a null target;
                // an exception inside one reaches the test wrapped in TargetInvocationException.
                typeof(ConfigManager).GetMethod(reader, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { config, doc });
            }
            return config;
        }

        [Fact]
        public void ShippedStdConfig_ReadsAsTheStandardSettings()
        {
            Configuration config = Load(Shipped("stdconfig.xml"));

            // The ring sounds are what the file sets unlike new Configuration(); the rest are its defaults.
            Assert.Equal("Sound\\ring1.wav", config.SoundFileRington);
            Assert.Equal("Sound\\ring1.wav", config.SoundFileMessage);
            Assert.Equal("English", config.Language.Name);
            // The standard resolution is the list item at index 2, compared by reference.
            Assert.Same(config.VideoResolutionsList[2], config.CurrentVideoResolution);
            Assert.Equal(1, config.SelectAudioFormat);
            Assert.Equal(15, config.VideoFps);
            Assert.Equal(512000, config.VideoBitrate);
            Assert.Equal(50, config.SoundValueIn);
            Assert.Equal(6, config.Log_Level);
            Assert.Equal(5222, config.XmppRegistrarPort);
            Assert.True(config.EnabledSIPRegistration);
            Assert.Equal("", config.SipID);
            // With an empty SipID, IsSipConfig reports that no SIP account is configured.
            Assert.False(config.IsSipConfig());
        }

        [Fact]
        public void ConfigFallbacks_FindAResolutionAndAudioFormat()
        {
            string file = Path.Combine(dir, "config.xml");
            // Resolution 99 and audio format 7 match nothing known, so the readers must fall back.
            File.WriteAllText(file, "<configuration><Global><VideoResolution value=\"99\"/></Global>"
                + "<Device><SelectAudioFormat value=\"7\"/></Device></configuration>");

            // Starting from a null resolution and format 0 proves the fallbacks set these values
            // rather than keep the defaults.
            Configuration config = Load(file, new Configuration { CurrentVideoResolution = null, SelectAudioFormat = 0 });

            // Unknown resolution and format: ConfigManager falls back to list item [2] and format 1.
            Assert.Same(config.VideoResolutionsList[2], config.CurrentVideoResolution);
            Assert.Equal(1, config.SelectAudioFormat);
            // The format list must be long enough for the fallback index 1 to exist.
            Assert.True(config.AudioFormats.Length >= 2);
            // The fallback H263 gets in Channel.SetVideoProperty must be an H263 size, and
            // SmartQuality steps through the list by Index.
            Assert.True(config.VideoResolutionsList[2].Index <= 5);
            // Each resolution's Index must equal its position in the list.
            for (int i = 0; i < config.VideoResolutionsList.Length; i++)
            {
                Assert.Equal(i, config.VideoResolutionsList[i].Index);
            }
        }

        [Fact]
        public void SaveSipConfigOff_SurvivesASaveAndALoad()
        {
            // SaveConfiguration calls Logger.ShowError, so its Global section is written directly.
            XmlDocument doc = new XmlDocument();
            // SetGlobalAtribute appends its Global section under this root, so the file matches
            // what the readers expect.
            XmlNode root = doc.AppendChild(doc.CreateElement("configuration"));
            typeof(ConfigManager).GetMethod("SetGlobalAtribute", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new Configuration { EnableSaveSipConfig = false }, doc, root });
            string file = Path.Combine(dir, "config.xml");
            doc.Save(file);

            // The flag is false, unlike what a fresh Configuration would hold, and must come back
            // false after the reload.
            Assert.False(Load(file).EnableSaveSipConfig);
        }

        [Fact]
        public void GetLanguages_FindsLnFilesInLanguageFolder()
        {
            // GetLanguages scans a Language folder under the current directory, so the file goes
            // there, not into dir. Only the file is removed afterwards; the folder stays.
            string languageDir = Path.Combine(Environment.CurrentDirectory, "Language");
            Directory.CreateDirectory(languageDir);
            // A Guid-based name cannot collide with a real language file.
            string name = "ModelTests" + Guid.NewGuid().ToString("N");
            string file = Path.Combine(languageDir, name + ".ln");
            File.WriteAllText(file, "labelLogin = \"Login\";");
            try
            {
                Configuration config = new Configuration();
                config.GetLanguages();

                // A language's Name is the file name without ".ln", and File keeps the extension.
                LanguageDic found = Assert.Single(config.Languages, l => l.Name == name);
                Assert.Equal(name + ".ln", found.File);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ShippedEnglishLn_SetsEveryText()
        {
            LocalizationLanguage language = new LocalizationLanguage();
            // The default texts are built into a new LocalizationLanguage, so this is the title
            // before any file is read.
            string russianTitle = language.PhoneWindowTitle;

            // LoadPropertyValue returns true when the file was read.
            Assert.True(language.LoadPropertyValue(Shipped(Path.Combine("Language", "English.ln"))));

            Assert.NotEqual(russianTitle, language.PhoneWindowTitle);
            Assert.Equal("Error reading data from file: ", language.mes_readFromFile);
            // No text may keep a Cyrillic default.
            foreach (var p in typeof(LocalizationLanguage).GetProperties())
            {
                string value = (string)p.GetValue(language, null);
                // U+0400 to U+04FF is the Unicode Cyrillic block; every property is read as a
                // string, so each must be set by the English file.
                Assert.False(value.Any(c => c >= '\u0400' && c <= '\u04FF'), p.Name + " = " + value);
            }
        }

        [Fact]
        public void ShippedRussianLn_GivesBackTheBuiltInTexts()
        {
            LocalizationLanguage language = new LocalizationLanguage();
            // Loading English first means the Russian file must really overwrite each text to get
            // the defaults back.
            Assert.True(language.LoadPropertyValue(Shipped(Path.Combine("Language", "English.ln"))));

            Assert.True(language.LoadPropertyValue(Shipped(Path.Combine("Language", "Russian.ln"))));

            foreach (var p in typeof(LocalizationLanguage).GetProperties())
            {
                // Each property must equal the value on a fresh instance.
                Assert.Equal(p.GetValue(new LocalizationLanguage(), null), p.GetValue(language, null));
            }
        }

        [Fact]
        public void SortCodecP_OrdersByPriorityKeepingEqualOnesInPlace()
        {
            Configuration config = new Configuration();
            // Priorities are 3, 1, 2, 1. Sorting must give G711A(1), G711U(1), Speex(2), GSM(3),
            // keeping the two priority-1 codecs in their input order.
            var codecs = new ObservableCollection<Codec>
            {
                new Codec(Library.SP_MediaChannelType.SP_MCT_AUDIO, Library.SP_CodecType.SP_CT_GSM, true, 3, false),
                new Codec(Library.SP_MediaChannelType.SP_MCT_AUDIO, Library.SP_CodecType.SP_CT_G711A, true, 1, false),
                new Codec(Library.SP_MediaChannelType.SP_MCT_AUDIO, Library.SP_CodecType.SP_CT_SPEEX, true, 2, false),
                new Codec(Library.SP_MediaChannelType.SP_MCT_AUDIO, Library.SP_CodecType.SP_CT_G711U, true, 1, false),
            };

            config.SortCodecP(codecs);

            Assert.Equal(new[] { Library.SP_CodecType.SP_CT_G711A, Library.SP_CodecType.SP_CT_G711U, Library.SP_CodecType.SP_CT_SPEEX, Library.SP_CodecType.SP_CT_GSM },
                codecs.Select(c => c.CodecType).ToArray());
        }

        [Fact]
        public void AddCodec_KeepsSavedSettingsAndMarksOnlyChangedCodecsForTheEngine()
        {
            Configuration config = new Configuration();
            // As read from config.xml by ConfigManager: G711A disabled.
            config.AudioCodecs.Add(new Codec(Library.SP_MediaChannelType.SP_MCT_AUDIO, Library.SP_CodecType.SP_CT_G711A, false, 0, true));

            // The engine reports G711A enabled with mode 7. The saved disabled setting is kept,
            // the mode comes from the engine, and isModif is set because the saved setting differs
            // from the engine's.
            config.AddCodec(Library.SP_MediaChannelType.SP_MCT_AUDIO, new Codec(EngineCodec(Library.SP_CodecType.SP_CT_G711A, Library.SP_MediaChannelType.SP_MCT_AUDIO, true, 0)));
            // GSM is new and matches what the engine reports, so it is added unmarked.
            config.AddCodec(Library.SP_MediaChannelType.SP_MCT_AUDIO, new Codec(EngineCodec(Library.SP_CodecType.SP_CT_GSM, Library.SP_MediaChannelType.SP_MCT_AUDIO, true, 1)));
            // Video codecs go to VideoCodecs, not to the audio list.
            config.AddCodec(Library.SP_MediaChannelType.SP_MCT_VIDEO, new Codec(EngineCodec(Library.SP_CodecType.SP_CT_H264, Library.SP_MediaChannelType.SP_MCT_VIDEO, true, 0)));
            // A second enumeration (the settings window calls GetDevices each time) adds nothing.
            config.AddCodec(Library.SP_MediaChannelType.SP_MCT_AUDIO, new Codec(EngineCodec(Library.SP_CodecType.SP_CT_GSM, Library.SP_MediaChannelType.SP_MCT_AUDIO, true, 1)));

            Assert.Equal(2, config.AudioCodecs.Count);
            Codec g711 = config.AudioCodecs[0];
            Assert.False(g711.Enable);
            Assert.True(g711.isModif);
            Assert.Equal(7, g711.IMode);
            Assert.False(config.AudioCodecs[1].isModif);
            Assert.Equal(Library.SP_CodecType.SP_CT_H264, Assert.Single(config.VideoCodecs).CodecType);

            // The settings window changes a priority: only then is the codec sent.
            config.AudioCodecs[1].Priority = 5;
            Assert.True(config.AudioCodecs[1].isModif);

            // LoadStd reads a file into this Config: G711A is updated, GSM, which the file lacks, stays.
            XmlDocument doc = new XmlDocument();
            doc.LoadXml("<configuration><SP_MCT_AUDIO><codec CodecType=\"SP_CT_G711A\" Enable=\"True\" Priority=\"0\" /></SP_MCT_AUDIO></configuration>");
            // GetCodecs reads one channel type's section. It updates matching codecs in place,
            // keeps their order, and leaves codecs missing from the file untouched.
            typeof(ConfigManager).GetMethod("GetCodecs", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { config, doc, Library.SP_MediaChannelType.SP_MCT_AUDIO });
            Assert.Equal(new[] { Library.SP_CodecType.SP_CT_G711A, Library.SP_CodecType.SP_CT_GSM }, config.AudioCodecs.Select(c => c.CodecType).ToArray());
            Assert.True(config.AudioCodecs[0].Enable);
        }

        [Fact]
        public void TryParseUri_StripsTheSchemeWhereverItStands()
        {
            string number, domain;
            // The "sip:" scheme is removed even after a leading '<'. The number is the text up to
            // '@', and the domain is everything after it, so "pbx>" keeps the '>'.
            Assert.True(Library.TryParseUri("<sip:101@pbx>", out number, out domain));
            Assert.Equal("101", number);
            Assert.Equal("pbx>", domain);
        }

        /// <summary>
        /// Builds a codec as the engine would report it. The fixed mode 7 lets a test see where
        /// IMode came from, and LongName is the enum name.
        /// </summary>
        static Library.SP_Codec EngineCodec(Library.SP_CodecType type, Library.SP_MediaChannelType channel, bool enabled, int priority)
        {
            Library.SP_Codec codec = new Library.SP_Codec();
            codec.iCodec = type;
            codec.iType = channel;
            codec.LongName = type.ToString();
            codec.iMode = 7;
            codec.Enabled = enabled;
            codec.iPriority = priority;
            return codec;
        }

        [Fact]
        public void QueueUsers_AddFindDeleteByCallId_AsSubscribeUsesThem()
        {
            UserManager um = new UserManager();
            // Two "early" notifications for one call, one for another call from the same number.
            um.AddToListNotExist(um.QueueUsers, new User { SipNumber = "300", CallId = "c1" });
            um.AddToListNotExist(um.QueueUsers, new User { SipNumber = "300", CallId = "c1" });
            um.AddToListNotExist(um.QueueUsers, new User { SipNumber = "300", CallId = "c2" });
            Assert.Equal(2, um.QueueUsers.Count);

            // FindUserCallId returns the entry with that CallId, or null when none has it.
            Assert.Equal("c2", um.FindUserCallId(um.QueueUsers, "c2").CallId);
            Assert.Null(um.FindUserCallId(um.QueueUsers, "c3"));

            // Deleting by CallId removes only that call's entry.
            um.DeleteFromListByCallId(um.QueueUsers, "c1");
            Assert.Equal("c2", Assert.Single(um.QueueUsers).CallId);
        }

        [Fact]
        public void FindInList_AsPhoneWindowSearchLoop_CollectsEveryMatchAndEnds()
        {
            UserManager um = new UserManager();
            // Three of the five names contain "anna" in some case: Anna, Hanna and Johanna.
            foreach (string name in new[] { "Anna", "Bob", "Hanna", "Carl", "Johanna" })
            {
                um.Notebook.Add(new User { Name = name, SipNumber = name.Length.ToString() });
            }

            // The search runs twice, because the first search reorders the Notebook through Move
            // and the second must still find all three.
            for (int search = 0; search < 2; search++)
            {
                // The loop of PhoneWindow.FindContactAndView, bounded here.
                var list = new ObservableCollection<User>();
                int steps = 0;
                // FindInList sets i through its out parameter, and steps caps the loop at 100 so
                // an endless loop fails instead of hanging.
                for (int i = 0; i < um.Notebook.Count && steps < 100; i++, steps++)
                {
                    User find = um.FindInList(um.Notebook, false, "ANNA", out i);
                    if (find != null)
                    {
                        list.Add(find);
                        // Each match is moved to the front, as the window does.
                        um.Notebook.Move(um.Notebook.IndexOf(find), 0);
                    }
                }

                Assert.True(steps < 100);
                // Names are sorted before comparing, since the moves change the order in which
                // matches are found.
                Assert.Equal(new[] { "Anna", "Hanna", "Johanna" }, list.Select(u => u.Name).OrderBy(n => n));
            }
        }
    }
}
