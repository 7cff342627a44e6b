/*
 * Reads and writes the phone's settings as an XML file whose root is "configuration", with
 * sections Global, Sip, Xmpp, Device, one section per codec channel type, and providers. Most
 * settings are child elements carrying a single "value" attribute, written by AddNode and read
 * back through the GetValue family. Codec and provider entries keep their data in attributes
 * instead. Loading reads Global first, because the Sip section and the selected provider depend on
 * values found there. The static Path field is set at the start of each load and later used to
 * place the history, phone book and watcher files next to the configuration file.
 */
using System;
using System.Xml;
using System.IO;
using static Phone.Net.Library;
using System.Collections.ObjectModel;

namespace Phone.Net
{
    public static class ConfigManager
    {
        /// <summary>
        /// Directory of the configuration file most recently passed to LoadConfiguration or
        /// LoadConfiguration2. GetGlobalAtribute and the fallback paths in LoadConfiguration build
        /// file names from it, so it must be set before they run.
        /// </summary>
        private static string Path;

        /// <summary>
        /// Name is an XPath relative to root, and only the first matching element is used. Returns
        /// null when no element matches. When the element exists, the named attribute is
        /// dereferenced without a check.
        /// </summary>
        public static string GetValue(XmlNode root, string Name, string atribute)
        {
            string ret = null;
            XmlNode value = root.SelectSingleNode(Name);
            if (value != null)
            {
                ret = value.Attributes[atribute].Value;
            }
            return ret;
        }

        /// <summary>
        /// Returns null when the element is missing, has no attributes, or has attributes but no
        /// "value" one. The missing attribute case is caught as an exception rather than tested.
        /// </summary>
        public static string GetValue(XmlNode root, string Name)
        {
            string ret = null;
            XmlNode value = root.SelectSingleNode(Name);
            if (value != null && value.Attributes.Count > 0)
            {
                try
                {
                    ret = value.Attributes["value"].Value;
                }
                catch { ret = null; }
            }
            return ret;
        }

        /// <summary>
        /// Falls back to defValue when the element or its "value" is missing or not a number.
        /// </summary>
        public static int GetValueInt(XmlNode root, string Name, int defValue)
        {
            int val = defValue;
            string ret = null;
            XmlNode value = root.SelectSingleNode(Name);
            if (value != null && value.Attributes.Count > 0)
            {
                try
                {
                    ret = value.Attributes["value"].Value;
                }
                catch { ret = null; }
            }
            // A missing or empty string skips parsing, so val still holds defValue.
            if (!string.IsNullOrEmpty(ret))
            {
                // TryParse writes 0 to val on failure, so the default is put back. For example,
                // "abc" gives 0 from TryParse and then defValue.
                if (!int.TryParse(ret, out val))
                {
                    val = defValue;
                }
            }
            return val;
        }

        /// <summary>
        /// Any value outside min..max is replaced by defValue; with min 1, max 30, default 15, a
        /// stored 45 yields 15.
        /// </summary>
        public static int GetValueInt(XmlNode root, string Name, int defValue, int min, int max)
        {
            int val = GetValueInt(root, Name, defValue);
            // The bounds are inclusive. With the Log_Level call (default 6, range 0..6), a stored
            // 7 gives 6 and a stored 0 stays 0.
            if (min > val || val > max)
            { val = defValue; }
            return val;
        }

        /// <summary>
        /// Creates the file in the process's current directory only when it does not already exist.
        /// Any error, such as a bad name or no write access, is swallowed.
        /// </summary>
        private static void CreateFile(string file)
        {
            try
            {
                if (!string.IsNullOrEmpty(file))
                {
                    string filePath = Environment.CurrentDirectory;
                    if (!File.Exists(filePath + "\\" + file))
                    {
                        File.Create(filePath + "\\" + file);
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes one setting in the shape the GetValue readers expect: an element called Name with
        /// its text in a "value" attribute, appended to root.
        /// </summary>
        public static void AddNode(XmlDocument doc, XmlNode root, string Name, string value)
        {
            XmlNode Nobj = doc.CreateNode(XmlNodeType.Element, Name, null);
            XmlAttribute valueNode = doc.CreateAttribute("value");
            valueNode.Value = value;
            Nobj.Attributes.Append(valueNode);
            root.AppendChild(Nobj);
        }

        /// <summary>
        /// GetValue returns null for a missing setting. bool.TryParse fails on null, so
        /// defaultValue is returned. Parsing ignores case, so the "True" or "False" written by
        /// Convert.ToString reads back correctly.
        /// </summary>
        public static bool GetValueBool(XmlNode node, string Name, bool defaultValue)
        {
            bool retval = defaultValue;
            if (node != null)
            {
                if (!bool.TryParse(GetValue(node, Name), out retval))
                {
                    retval = defaultValue;
                }
            }
            return retval;
        }

        /// <summary>
        /// Builds a new document on every call and overwrites fileName with it. Any exception,
        /// including one from a null Language or CurrentVideoResolution read in SetGlobalAtribute,
        /// is shown to the user, and the file is then left unwritten.
        /// </summary>
        public static void SaveConfiguration(Configuration config, string fileName)
        {
            if (Logger.Log.EnableDeb)
                Logger.Log.Debug("SaveConfiguration");

            try
            {
                XmlDocument doc = new XmlDocument();
                XmlNode root = doc.CreateNode(XmlNodeType.Element, "configuration", null);

                // Global is written first and always. Its EnableSaveSipConfig flag decides, at
                // load time, whether the Sip section is read at all.
                SetGlobalAtribute(config, doc, root);
                if (config.EnableSaveSipConfig)
                {
                    // With the flag off the Sip section is left out of the file. Loading then sees
                    // the flag as false and skips Sip, so the Sip values keep whatever the
                    // Configuration already held.
                    SetSipAtribute(config, doc, root);
                }
                SetXMPPAtribute(config, doc, root);
                SetDeviceAtribute(config, doc, root);
                // Each collection becomes a section named after its channel type. An empty
                // collection writes nothing, and GetCodecs then leaves that list as it was.
                SetCodecAtribute(config, doc, root, config.AudioCodecs);
                SetCodecAtribute(config, doc, root, config.VideoCodecs);
                
                SetProviders(config, doc, root);

                // The root is attached only after all sections are built, so a failure part-way
                // leaves nothing to save.
                doc.AppendChild(root);
                doc.Save(fileName);
            }
            catch (Exception ex)
            {
                Phone.Net.Logger.ShowError(LocalizationLanguage.L.mes_writeToFile + ex.Message);
            }
        }

        /// <summary>
        /// Receives reader validation messages and sends them to the error log, prefixed with the
        /// localized read-error text.
        /// </summary>
        private static void ValidationCallback(Object sender, System.Xml.Schema.ValidationEventArgs args)
        {
            Phone.Net.Logger.Log.Error(LocalizationLanguage.L.mes_readFromFile + " " + args.Message);
        }

        /// <summary>
        /// Always returns a Configuration. It is filled from the file when the file exists and
        /// parses. It is a fresh default when the file is missing or any section throws, in which
        /// case a partly read object is discarded and the error is shown.
        /// </summary>
        public static Configuration LoadConfiguration(string fileName)
        {
            Configuration result = null;
             if (Logger.Log.EnableDeb) 
            { 
                Logger.Log.Debug("LoadConfiguration"); 
            }
            // Set before parsing because GetGlobalAtribute derives HistoryFileName,
            // NotebookFileName and WatcherUserFileName from it.
            Path = System.IO.Path.GetDirectoryName(fileName);
            if (File.Exists(fileName))
            {
                //проверка файла
                System.Xml.Schema.ValidationEventHandler eventHandler = new System.Xml.Schema.ValidationEventHandler(ValidationCallback);
                XmlReaderSettings xs = new XmlReaderSettings();
                // DTDs are allowed in the file, but with no XmlResolver, external entities and
                // DTDs referenced by the file are not fetched.
                xs.ProhibitDtd = false;
                xs.XmlResolver = null;
                xs.ValidationType = ValidationType.None;
                xs.ValidationEventHandler += eventHandler;
                XmlReader reader = XmlReader.Create(fileName, xs);
                try
                {
                    result = new Configuration();
                    XmlDocument doc = new XmlDocument();
                    doc.Load(reader);

                    // Called on the new object before the Global section assigns Language.
                    result.GetLanguages();
                    GetGlobalAtribute(result, doc);
                    // EnableSaveSipConfig is read by GetGlobalAtribute, so with it off in the file
                    // the Sip section is skipped.
                    if (result.EnableSaveSipConfig)
                    {
                        GetSipAtribute(result, doc);
                    }
                    GetXmppAtribute(result, doc);
                    // Audio Codecs
                    GetCodecs(result, doc, SP_MediaChannelType.SP_MCT_AUDIO);
                    // Video Codecs
                    GetCodecs(result, doc, SP_MediaChannelType.SP_MCT_VIDEO);
                    // Providers come last. GetProviders picks the selected provider using
                    // SelectIndexProvider, which GetGlobalAtribute has already read.
                    GetDeviceAtribute(result, doc);
                    GetProviders(result, doc);
                }
                catch (Exception ex)
                {
                    // A FormatException from a non-numeric Convert.ToInt32 field in Global or
                    // Device lands here too, so one bad number resets every setting to its
                    // default.
                    result = new Configuration();
                    // The default NotebookFileName is made relative to the configuration file's
                    // directory, as GetGlobalAtribute would have done on success.
                    result.NotebookFileName = Path + "\\" + result.NotebookFileName;
                    Phone.Net.Logger.ShowError(LocalizationLanguage.L.mes_readFromFile + fileName + " " + ex.Message);
                }
                finally
                {
                    // Closing in finally releases the file handle whether parsing succeeded or
                    // not.
                    reader.Close();
                }
            }  
            else
            {
                // A missing file is not an error: defaults are returned without any message.
                result = new Configuration();
                result.NotebookFileName = Path + "\\" + result.NotebookFileName;
            }
            return result;
        }

        /// <summary>
        /// Reads into the caller's existing object instead of creating one. Returns false when the
        /// file is missing, with no message, or when reading throws. On failure, sections read
        /// before the exception stay applied, so config may be partly updated.
        /// </summary>
        public static bool LoadConfiguration2(string fileName,Configuration config)
        {
            bool f = false;
            if (Logger.Log.EnableDeb)
            {
                Logger.Log.Debug("LoadConfiguration");
            }
            Path = System.IO.Path.GetDirectoryName(fileName);
            if (File.Exists(fileName))
            {
                //проверка файла
                System.Xml.Schema.ValidationEventHandler eventHandler = new System.Xml.Schema.ValidationEventHandler(ValidationCallback);
                XmlReaderSettings xs = new XmlReaderSettings();
                xs.ProhibitDtd = false;
                xs.XmlResolver = null;
                xs.ValidationType = ValidationType.None;
                xs.ValidationEventHandler += eventHandler;
                XmlReader reader = XmlReader.Create(fileName, xs);
                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(reader);

                    config.GetLanguages();
                    GetGlobalAtribute(config, doc);
                    // EnableSaveSipConfig has just been overwritten from this file's Global
                    // section, so this file's own flag decides whether Sip is read.
                    if (config.EnableSaveSipConfig)
                    {
                        GetSipAtribute(config, doc);
                    }
                    GetXmppAtribute(config, doc);
                    // Audio Codecs
                    GetCodecs(config, doc, SP_MediaChannelType.SP_MCT_AUDIO);
                    // Video Codecs
                    GetCodecs(config, doc, SP_MediaChannelType.SP_MCT_VIDEO);
                    GetDeviceAtribute(config, doc);
                    GetProviders(config, doc);
                    f = true;
                }
                catch (Exception ex)
                {
                    f = false;
                    Phone.Net.Logger.ShowError(LocalizationLanguage.L.mes_readFromFile + fileName + " " + ex.Message);
                }
                finally
                {
                    reader.Close();
                }
            }
            return f;
        }

        /// <summary>
        /// Replaces only the provider list and the selected provider, using a separate file that
        /// has the same configuration/providers layout. A missing file or a null config does
        /// nothing. Read errors are shown, not thrown.
        /// </summary>
        public static void LoadProviders(string fileName, Configuration config)
        {
            try
            {
                if (config != null && File.Exists(fileName))
                {
                    XmlDocument doc = new XmlDocument();
                    // With no resolver, external resources referenced by the file are not fetched
                    // during load.
                    doc.XmlResolver = null;
                    doc.Load(fileName);
                    GetProviders(config, doc);
                }
            }
            catch (Exception ex)
            {
                Phone.Net.Logger.ShowError("LoadProviders "+LocalizationLanguage.L.mes_readFromFile + ex.Message);
            }
        }


        /// <summary>
        /// Leaves every Xmpp field unchanged when the section is absent. When it is present, a
        /// missing string setting becomes null.
        /// </summary>
        private static void GetXmppAtribute(Configuration result, XmlDocument doc)
        {
            XmlNode Node = doc.SelectSingleNode("configuration/Xmpp");
            if (Node != null)
            {
                result.XmppDomain = GetValue(Node, "XmppDomain");
                result.XmppServerRegistrar = GetValue(Node, "XmppServerRegistrar");
                result.XmppUserName = GetValue(Node, "XmppUserName");
                result.XmppUserPassword = GetValue(Node, "XmppUserPassword");
                string value = GetValue(Node, "XmppRegistrarPort");
                int 
                    val = 0;

                // TryParse on a missing or non-numeric port fails, so 5222 is used. For example,
                // "abc" gives 5222 and "5060" gives 5060.
                if (int.TryParse(value, out val))
                { 
                    result.XmppRegistrarPort=val;
                }
                else
                {
                    result.XmppRegistrarPort = 5222;
                }
            }
        }

        private static void SetXMPPAtribute(Configuration config, XmlDocument doc, XmlNode root)
        {
            XmlNode Node = doc.CreateNode(XmlNodeType.Element, "Xmpp", null);
            AddNode(doc, Node, "XmppUserName", config.XmppUserName);
            AddNode(doc, Node, "XmppUserPassword", config.XmppUserPassword);
            AddNode(doc, Node, "XmppDomain", config.XmppDomain);
            AddNode(doc, Node, "XmppServerRegistrar", config.XmppServerRegistrar);
            AddNode(doc, Node, "XmppRegistrarPort", Convert.ToString(config.XmppRegistrarPort));
            root.AppendChild(Node);
        }

        /// <summary>
        /// Only called when EnableSaveSipConfig is true. Missing settings become null, except
        /// EnableConnectAutomat, which falls back to false.
        /// </summary>
        private static void GetSipAtribute(Configuration result, XmlDocument doc)
        {
            XmlNode Node = doc.SelectSingleNode("configuration/Sip");
            if (Node != null)
            {
                result.EnableConnectAutomat = GetValueBool(Node, "EnableConnectAutomat", false);
                result.SipDisplayName = GetValue(Node, "SipDisplayName");
                result.SipDomain = GetValue(Node, "SipDomain");
                result.SipID = GetValue(Node, "SipID");
                result.SipUserName = GetValue(Node, "SipUserName");
                result.SipPassword = GetValue(Node, "SipPassword");
                result.SipServerRegistrar = GetValue(Node, "SipServerRegistrar");
                result.SipProxy = GetValue(Node, "SipProxy");
                
            }
        }

        /// <summary>
        /// The child order here differs from the read order in GetSipAtribute, which does not
        /// matter because each setting is looked up by element name.
        /// </summary>
        private static void SetSipAtribute(Configuration config, XmlDocument doc, XmlNode root)
        {
            XmlNode Node = doc.CreateNode(XmlNodeType.Element, "Sip", null);
            AddNode(doc, Node, "EnableConnectAutomat", Convert.ToString(config.EnableConnectAutomat));
            AddNode(doc, Node, "SipDisplayName", config.SipDisplayName);
            AddNode(doc, Node, "SipUserName", config.SipUserName);
            AddNode(doc, Node, "SipID", config.SipID);
            AddNode(doc, Node, "SipPassword", config.SipPassword);
            AddNode(doc, Node, "SipDomain", config.SipDomain);
            AddNode(doc, Node, "SipServerRegistrar", config.SipServerRegistrar);
            AddNode(doc, Node, "SipProxy", config.SipProxy);
            root.AppendChild(Node);
        }

        /// <summary>
        /// Device indexes use Convert.ToInt32. A missing value gives 0, but a non-numeric one
        /// throws and makes the whole load fall back.
        /// </summary>
        private static void GetDeviceAtribute(Configuration result, XmlDocument doc)
        {
            XmlNode Node = doc.SelectSingleNode("configuration/Device");
            if (Node != null)
            {
                result.DeviceAudioIn = Convert.ToInt32(GetValue(Node, "DeviceAudioIn"));
                result.DeviceAudioOut = Convert.ToInt32(GetValue(Node, "DeviceAudioOut"));
                result.DeviceLoudAudioIn = Convert.ToInt32(GetValue(Node, "DeviceLoudAudioIn"));
                result.DeviceLoudAudioOut = Convert.ToInt32(GetValue(Node, "DeviceLoudAudioOut"));
                result.DeviceVideo = Convert.ToInt32(GetValue(Node, "DeviceVideo"));
                int formatIndex = 0;
                // A missing or unparsable value leaves formatIndex at 0, since TryParse writes 0
                // on failure. It then passes the range check whenever AudioFormats is not empty.
                int.TryParse(GetValue(Node, "SelectAudioFormat"), out formatIndex);
                // For example, with three audio formats, a stored 2 is kept, while a stored 7 or
                // -1 is replaced by 1.
                if (0 <= formatIndex && formatIndex < result.AudioFormats.Length)
                {
                    result.SelectAudioFormat = formatIndex;
                }
                else
                {
                    result.SelectAudioFormat = 1;
                }
            }
        }

        /// <summary>
        /// Writes each device setting as a value element, matching the names read by
        /// GetDeviceAtribute.
        /// </summary>
        private static void SetDeviceAtribute(Configuration config, XmlDocument doc, XmlNode root)
        {
            XmlNode Node = doc.CreateNode(XmlNodeType.Element, "Device", null);
            AddNode(doc, Node, "SelectAudioFormat", Convert.ToString(config.SelectAudioFormat));
            AddNode(doc, Node, "DeviceAudioIn", Convert.ToString(config.DeviceAudioIn));
            AddNode(doc, Node, "DeviceAudioOut", Convert.ToString(config.DeviceAudioOut));
            
            AddNode(doc, Node, "DeviceLoudAudioIn", Convert.ToString(config.DeviceLoudAudioIn));
            AddNode(doc, Node, "DeviceLoudAudioOut", Convert.ToString(config.DeviceLoudAudioOut));
            AddNode(doc, Node, "DeviceVideo", Convert.ToString(config.DeviceVideo));
            root.AppendChild(Node);
        }

        /// <summary>
        /// Merges the codec entries of one channel type from the file into the matching list of the
        /// Configuration. Any exception is only logged, so the rest of the load continues and
        /// entries applied before the error stay.
        /// </summary>
        private static void GetCodecs(Configuration config, XmlDocument doc, SP_MediaChannelType ChannelType)
        {
            try
            {
                // The section name is the enum member's name. SetCodecAtribute writes the same
                // name from Convert.ToString of the channel type, so saved files read back.
                XmlNode Node = doc.SelectSingleNode("configuration/" + ChannelType.ToString());
                if (Node != null)
                {

                    ObservableCollection<Codec> codes = null;
                    if (ChannelType == SP_MediaChannelType.SP_MCT_AUDIO)
                    {
                        codes = config.AudioCodecs;
                    }
                    if (ChannelType == SP_MediaChannelType.SP_MCT_VIDEO)
                    {
                        codes = config.VideoCodecs;
                    }
                    // Codecs already in the list (the engine's, when LoadStd reads into the current
                    // Config) are updated from the file and kept when the file lacks them.

                    XmlNodeList Nodes = Node.SelectNodes("codec");
                    if (Nodes != null)
                    {
                        for (int index_node = 0; index_node < Nodes.Count; index_node++)
                        {
                            int index_codec = 0;
                            // A codec element without CodecType is skipped; a missing Enable or
                            // Priority reads like an unparsable one.
                            string typeCodec = Nodes[index_node].Attributes["CodecType"]?.Value;
                            // Linear search comparing the file's CodecType text with each listed
                            // codec's enum name. A null typeCodec matches nothing.
                            while ((index_codec < codes.Count) && (typeCodec != codes[index_codec].CodecType.ToString())) 
                            { index_codec++; }
                            if (index_codec<codes.Count)
                            {
                                bool enable = true;
                                // TryParse sets enable to false when the attribute is missing or
                                // is not "true" or "false" in any letter case, so the initial true
                                // is overwritten. Likewise, priority becomes 0 when Priority is
                                // missing or non-numeric.
                                bool.TryParse(Nodes[index_node].Attributes["Enable"]?.Value, out enable);
                                int priority = 0;
                                int.TryParse(Nodes[index_node].Attributes["Priority"]?.Value, out priority);
                                codes[index_codec].Enable = enable;
                                codes[index_codec].Priority = priority;
                            }
                            else 
                            {
                                bool enable = true;
                                bool.TryParse(Nodes[index_node].Attributes["Enable"]?.Value, out enable);
                                int priority = 0;
                                int.TryParse(Nodes[index_node].Attributes["Priority"]?.Value, out priority);
                                    
                                // A codec with an unknown name is skipped.
                                SP_CodecType type;
                                // Only names that parse as an SP_CodecType are added, with the
                                // Enable and Priority just read. When two elements name the same
                                // new codec, the first adds it and the second finds and updates
                                // it.
                                if (Enum.TryParse(typeCodec, out type))
                                {
                                    Codec code = new Codec(ChannelType, type, enable, priority, true);
                                    codes.Add(code);
                                }
                            }
                        }
                        // Sorting happens once, after every entry from the file has been applied.
                        config.SortCodecP(codes);
                    }
                }
            }
            catch (Exception e)
            {
                // Only logged, not shown to the user.
                Phone.Net.Logger.Log.Error("Get codecs error: "+e.Message);
            }
        }

        /// <summary>
        /// The channel type of the first codec names the section, so every codec in the list is
        /// expected to share that type. LongName is written, but GetCodecs never reads it back.
        /// </summary>
        private static void SetCodecAtribute(Configuration config, XmlDocument doc, XmlNode root, ObservableCollection<Codec> codecs)
        {
            if (codecs.Count > 0)
            {
                XmlNode Node = doc.CreateNode(XmlNodeType.Element, Convert.ToString(codecs[0].ChannelType), null);

                for (int indexCodec = 0; indexCodec < codecs.Count; indexCodec++)
                {
                    XmlNode NodeCodec = doc.CreateNode(XmlNodeType.Element, "codec", null);
                    XmlAttribute atribute = doc.CreateAttribute("CodecType");
                    atribute.Value = Convert.ToString(codecs[indexCodec].CodecType);
                    NodeCodec.Attributes.Append(atribute);
                    atribute = doc.CreateAttribute("LongName");
                    atribute.Value = codecs[indexCodec].LongName;
                    NodeCodec.Attributes.Append(atribute);
                    atribute = doc.CreateAttribute("Enable");
                    atribute.Value = Convert.ToString(codecs[indexCodec].Enable);
                    NodeCodec.Attributes.Append(atribute);
                    atribute = doc.CreateAttribute("Priority");
                    atribute.Value = Convert.ToString(codecs[indexCodec].Priority);
                    NodeCodec.Attributes.Append(atribute);
                    Node.AppendChild(NodeCodec);
                }
                root.AppendChild(Node);
            }
        }

        /// <summary>
        /// Rebuilds the provider list from the providers section and picks the selected one by
        /// SelectIndexProvider. When the section is missing, the result is an empty list with no
        /// selection.
        /// </summary>
        private static void GetProviders(Configuration result, XmlDocument doc)
        {
            XmlNode xNodeProviders = doc.SelectSingleNode("configuration/providers");
            // Providers and the selected one are cleared even when the file has no providers
            // section, leaving an empty list.
            result.Providers.Clear();
            result.SelectProvider = null;
            if (xNodeProviders != null)
            {
                XmlNodeList xNodeProvider = xNodeProviders.SelectNodes("provider");
                if (xNodeProvider != null)
                {
                    for (int p_index = 0; p_index < xNodeProvider.Count; p_index++)
                    {
                        string name = null;
                        string url = null;
                        string web_login = null;
                        string web_password = null;
                        string logofile = null;
                        // Each attribute is optional, and a missing one is passed to Provider as
                        // null. A provider element with no attributes still adds an entry.
                        XmlNode node = xNodeProvider[p_index].Attributes["name"];
                        if (node != null)
                        {
                            name = node.Value;
                        }
                        node = xNodeProvider[p_index].Attributes["url"];
                        if (node != null)
                        {
                            url = node.Value;
                        }
                        node = xNodeProvider[p_index].Attributes["login"];
                        if (node != null)
                        {
                            web_login = node.Value;
                        }
                        node = xNodeProvider[p_index].Attributes["password"];
                        if (node != null)
                        {
                            web_password = node.Value;
                        }
                        node = xNodeProvider[p_index].Attributes["logo"];
                        if (node != null)
                        {
                            logofile = node.Value;
                        }

                        result.Providers.Add(new Provider(name, url, logofile, web_login, web_password));
                    }
                    // An index past the end leaves SelectProvider null. A negative index makes the
                    // indexer throw, which the catch also turns into null. For example, with 3
                    // providers, an index of 5 or -1 selects nothing, and 2 selects the last one.
                    try
                    {
                        if (result.Providers.Count > 0 && result.SelectIndexProvider < result.Providers.Count)
                        {
                            result.SelectProvider = result.Providers[result.SelectIndexProvider];
                        }
                    }
                    catch { result.SelectProvider = null; }
                }
            }
        }

        /// <summary>
        /// Always writes a providers section, even an empty one. Because of that, a reload clears
        /// the list instead of keeping the earlier providers.
        /// </summary>
        private static void SetProviders(Configuration config, XmlDocument doc, XmlNode root)
        {
            XmlNode Node = doc.CreateNode(XmlNodeType.Element, "providers", null);

            for (int p_index = 0; p_index < config.Providers.Count; p_index++)
            {
                XmlNode provider = doc.CreateNode(XmlNodeType.Element, "provider", null);

                XmlAttribute attribute = doc.CreateAttribute("name");
                attribute.Value = config.Providers[p_index].Name;
                provider.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("url");
                attribute.Value = config.Providers[p_index].Url;
                provider.Attributes.Append(attribute);

                attribute = doc.CreateAttribute("login");
                attribute.Value = config.Providers[p_index].Web_login;
                provider.Attributes.Append(attribute);

                // When EnableSaveWebAccess is off, no password attribute is written, so the
                // password reads back as null on the next load.
                if (config.EnableSaveWebAccess)
                {
                    attribute = doc.CreateAttribute("password");
                    attribute.Value = config.Providers[p_index].Web_password;
                    provider.Attributes.Append(attribute);
                }

                attribute = doc.CreateAttribute("logo");
                attribute.Value = config.Providers[p_index].LogoFile;
                provider.Attributes.Append(attribute);

                Node.AppendChild(provider);
            }
            root.AppendChild(Node);
        }

        /// <param name="config">ссылка на объект класса Config</param>
        /// <param name="doc">объект класса XmlDocument</param>
        private static void GetGlobalAtribute(Configuration config, XmlDocument doc)
        {
            int temp = 0;
            // When the Global section is missing, nothing in config is changed here. That includes
            // the history, phone book and watcher file paths, and the sound defaults.
            XmlNode Node = doc.SelectSingleNode("configuration/Global");
            LanguageDic ld = new LanguageDic();
            if (Node != null)
            {
                // A missing Language gives a null Name, and the language file name is built by
                // appending ".ln" to it.
                ld.Name = GetValue(Node, "Language");
                ld.File = ld.Name + ".ln";
                config.Language = ld;
                // Convert.ToInt32 turns a missing value into 0. Text that is not a number throws
                // FormatException, which reaches the caller's catch.
                config.MainWindowLocationX = Convert.ToInt32(GetValue(Node, "MainWindowLocationX"));
                config.MainWindowLocationY = Convert.ToInt32(GetValue(Node, "MainWindowLocationY"));
                config.MainWindowWidth = Convert.ToInt32(GetValue(Node, "MainWindowWidth"));
                config.MainWindowHeigth = Convert.ToInt32(GetValue(Node, "MainWindowHeigth"));
                config.ScreenMode = Convert.ToInt32(GetValue(Node, "ScreenMode"));
                config.EnableSaveWebAccess = GetValueBool(Node, "EnableSaveWebAccess", true);
                config.EnableSaveSipConfig = GetValueBool(Node, "EnableSaveSipConfig", true);
                // SelectIndexProvider must be read before GetProviders runs, because that method
                // uses it to pick the selected provider.
                config.SelectIndexProvider = GetValueInt(Node, "SelectIndexProvider", 0);
                // Log level is limited to 0..6 and defaults to 6, so a stored 9 becomes 6.
                config.Log_Level = GetValueInt(Node, "Log_Level", 6, 0,6);
                config.AutoRingingNumber = GetValue(Node, "AutoRingingNumber");
               
                config.ShowInTaskbar = GetValueBool(Node, "ShowInTaskbar", true);
                config.EnableSubcribe = GetValueBool(Node, "EnableSubcribe", false);
                config.EnableXmpp = GetValueBool(Node, "EnableXmpp", false);
                config.EnableWebRequest = GetValueBool(Node, "EnableWebRequest", false);
                config.EnableViewSIPConfig = GetValueBool(Node, "EnableViewSIPConfig", true);
                config.EnabledSIPRegistration = GetValueBool(Node, "EnabledSIPRegistration", true);

                config.ReportServer = GetValue(Node, "ReportServer");
                config.ReportServerPort = Convert.ToInt32(GetValue(Node, "ReportServerPort"));
                config.EnableUSBTube = GetValueBool(Node, "EnableUSBTube", true);
                // These three paths are not stored in the file. They are always rebuilt next to
                // the configuration file, from Path.
                config.HistoryFileName = Path + "\\History.csv";
                config.NotebookFileName = Path + "\\PhoneBook.xml";

                config.SoundFileRington =GetValue(Node, "SoundFileRington");
                config.SoundFileMessage =GetValue(Node, "SoundFileMessage");
                config.WatcherUserFileName = Path + "\\WatcherUsers.xml";

                // Sound defaults are looked up under the application's base directory, not under
                // Path. A default that does not exist is cleared rather than kept.
                string executedDir=System.AppDomain.CurrentDomain.BaseDirectory;
                if (string.IsNullOrEmpty(config.SoundFileRington))
                {
                    config.SoundFileRington = executedDir + "Sound\\ring1.mp3";
                    if (!File.Exists(config.SoundFileRington)) { config.SoundFileRington = ""; }
                }
                if (string.IsNullOrEmpty(config.SoundFileMessage))
                {
                    config.SoundFileMessage = executedDir + "Sound\\ring1.mp3";
                    if (!File.Exists(config.SoundFileMessage)) { config.SoundFileMessage = ""; }
                }
                //по умолчанию
                //значения из config
                if (int.TryParse(GetValue(Node, "VideoResolution"), out temp))
                {
                    // Matches the stored number against each resolution's Index field, not its
                    // position in the list, and stops at the first match. With no match,
                    // CurrentVideoResolution keeps its earlier value.
                    int i = 0;
                    bool find = false;
                    while (i < config.VideoResolutionsList.Length && !find)
                    {
                        if (temp == config.VideoResolutionsList[i].Index)
                        {
                            find = true;
                            config.CurrentVideoResolution = config.VideoResolutionsList[i];
                        }
                        i++;
                    }
                }

                // The third list entry is the fallback. This requires VideoResolutionsList to hold
                // at least three entries.
                if (config.CurrentVideoResolution == null)
                {
                    config.CurrentVideoResolution = config.VideoResolutionsList[2];
                }

                config.VideoFps = GetValueInt(Node, "VideoFps", 15, 1, 30);
                config.VideoQuality = GetValueInt(Node, "VideoQuality", 5, 0, 10);
                // The bitrate bounds come from the Configuration itself, so a stored bitrate
                // outside VideoBitrateMin..VideoBitrateMax reverts to 512000.
                config.VideoBitrate = GetValueInt(Node, "VideoBitrate", 512000, config.VideoBitrateMin, config.VideoBitrateMax);

                // Volumes are limited to 0..100 with a default of 50. For example, 150 gives 50,
                // and 0 stays 0.
                config.SoundValueIn = GetValueInt(Node, "SoundValueIn", 50, 0, 100);
                config.SoundValueOut =GetValueInt(Node, "SoundValueOut", 50, 0, 100);

                config.EnableEchoMute = GetValueBool(Node, "EnableEchoMute", false);
                config.EnableAutoAnswer = GetValueBool(Node, "EnableAutoAnswer", false);
            }
        }

        /// <summary>
        /// Writes the Global section in the shape GetGlobalAtribute reads. Derived file paths are
        /// left out, since loading rebuilds them.
        /// </summary>
        private static void SetGlobalAtribute(Configuration config, XmlDocument doc, XmlNode root)
        {
            XmlNode Node = doc.CreateNode(XmlNodeType.Element, "Global", null);
            // Language and CurrentVideoResolution are dereferenced, so both must be non-null, or
            // SaveConfiguration reports an error and writes nothing.
            AddNode(doc, Node, "Language", config.Language.Name);
            AddNode(doc, Node, "MainWindowLocationX", Convert.ToString(config.MainWindowLocationX));
            AddNode(doc, Node, "MainWindowLocationY", Convert.ToString(config.MainWindowLocationY));
            AddNode(doc, Node, "MainWindowWidth", Convert.ToString(config.MainWindowWidth));
            AddNode(doc, Node, "MainWindowHeigth", Convert.ToString(config.MainWindowHeigth));
            AddNode(doc, Node, "ShowInTaskbar", Convert.ToString(config.ShowInTaskbar));
            AddNode(doc, Node, "ScreenMode", Convert.ToString(config.ScreenMode));
            AddNode(doc, Node, "SelectIndexProvider", Convert.ToString(config.SelectIndexProvider));
            AddNode(doc, Node, "EnableWebRequest", Convert.ToString(config.EnableWebRequest));
            AddNode(doc, Node, "EnableSubcribe", Convert.ToString(config.EnableSubcribe));
            AddNode(doc, Node, "EnableViewSIPConfig", Convert.ToString(config.EnableViewSIPConfig));
            AddNode(doc, Node, "EnabledSIPRegistration", Convert.ToString(config.EnabledSIPRegistration));
            AddNode(doc, Node, "EnableXmpp", Convert.ToString(config.EnableXmpp));
            AddNode(doc, Node, "Log_Level", config.Log_Level.ToString());
            AddNode(doc, Node, "EnableSaveWebAccess", config.EnableSaveWebAccess.ToString());
            AddNode(doc, Node, "EnableSaveSipConfig", config.EnableSaveSipConfig.ToString());
            AddNode(doc, Node, "AutoRingingNumber", config.AutoRingingNumber);
            AddNode(doc, Node, "SoundFileRington", config.SoundFileRington);

            AddNode(doc, Node, "SoundFileMessage", config.SoundFileMessage);

            // Report settings are written only when EnableRepotSend is on. When they are absent,
            // loading gives a null ReportServer and a port of 0.
            if (config.EnableRepotSend)
            {
                AddNode(doc, Node, "ReportServer", config.ReportServer);

                AddNode(doc, Node, "ReportServerPort", config.ReportServerPort.ToString());
            }

            AddNode(doc, Node, "EnableUSBTube", Convert.ToString(config.EnableUSBTube));
            // Stores the resolution's Index, which GetGlobalAtribute matches by value when reading
            // back.
            AddNode(doc, Node, "VideoResolution", Convert.ToString(config.CurrentVideoResolution.Index));
            AddNode(doc, Node, "VideoQuality", Convert.ToString(config.VideoQuality));
            AddNode(doc, Node, "VideoBitrate", Convert.ToString(config.VideoBitrate));
            AddNode(doc, Node, "VideoFps", Convert.ToString(config.VideoFps));

            AddNode(doc, Node, "SoundValueIn", Convert.ToString(config.SoundValueIn));

            AddNode(doc, Node, "SoundValueOut", Convert.ToString(config.SoundValueOut));

            AddNode(doc, Node, "EnableEchoMute", Convert.ToString(config.EnableEchoMute));
            AddNode(doc, Node, "EnableAutoAnswer", Convert.ToString(config.EnableAutoAnswer));
            root.AppendChild(Node);
        }
    }
}
