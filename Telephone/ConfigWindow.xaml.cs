/*
 * Runs the settings dialog for a phone application that handles SIP, XMPP messaging, audio, video
 * and camera settings. The constructor looks up two shared objects in application resources: a
 * configuration manager and a phone core. It then copies the stored passwords into the password
 * boxes and either captures or applies localized UI text. Button handlers change shared state in
 * place: they pick sound files, reorder codec lists, add or remove watcher users, reset to
 * defaults and open camera dialogs. Apply writes the password boxes and SIP identity back into the
 * configuration object passed in, and closes with a true dialog result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace Telephone
{
    public partial class ConfigWindow : Window
    {
        /// <summary>
        /// Taken from the "ManagerDataSource" application resource. It stays null if that resource
        /// is missing or has another type. OpenFile checks it for null before use.
        /// </summary>
        Phone.Net.Manager configManager;
        /// <summary>
        /// The configuration object the caller passes in. Passwords and SIP identity are read from
        /// it when the window opens and written back to it on Apply.
        /// </summary>
        Phone.Net.Configuration config;

        /// <summary>
        /// Taken from the "PhoneCoreDataSource" application resource, and null if not found. It
        /// supplies the device refresh and the watcher user list.
        /// </summary>
        Phone.Net.Core phoneCore;

        /// <summary>
        /// The most recently opened camera dialog. It is kept so the next camera button press, or
        /// closing this window, can dispose it first.
        /// </summary>
        WebCameraDialog cam;

        /// <summary>
        /// pageIndex chooses the tab shown first. A negative or too-large value is ignored, so the
        /// tab selected in the XAML stays.
        /// </summary>
        public ConfigWindow(Phone.Net.Configuration config, int pageIndex)
        {
            this.config = config;

            // Must run before any control field is touched, because the named controls only exist
            // after the XAML is loaded.
            InitializeComponent();

            string strResourceName = "ManagerDataSource";
            // Application.Current can be null when the window is hosted outside a WPF application.
            // In that case both lookups are skipped and the fields stay null.
            if (null != Application.Current)
            {
                // TryFindResource returns null instead of throwing when the key is absent, so a
                // missing resource just leaves the field unset.
                object resource = Application.Current.TryFindResource(strResourceName);
                if ((null != resource) && (resource is Phone.Net.Manager))
                {
                    configManager = (Phone.Net.Manager)resource;
                }
            }

            strResourceName = "PhoneCoreDataSource";
            if (null != Application.Current)
            {
                object resource = Application.Current.TryFindResource(strResourceName);
                if ((null != resource) && (resource is Phone.Net.Core))
                {
                    phoneCore = (Phone.Net.Core)resource;
                }
            }


            // PasswordBox.Password is set in code rather than bound, so the passwords are copied
            // in here and copied back out in buttonApply_Click.
            this.passwordBoxXmpp.Password = this.config.XmppUserPassword;
            this.passwordBoxSip.Password = this.config.SipPassword;

            // The flag picks the direction of the text transfer. When true, the text already in
            // the controls is saved into the shared localization object. When false, the controls
            // are filled from that object.
            if (this.config.LanguageSetOrGet)
            {
                this.GetLanguage();
            }
            else
            {
                this.SetLanguage();
            }


            // Example: with three tabs, pageIndex 2 selects the third tab, while 3 or -1 leaves
            // the selection unchanged.
            if (0 <= pageIndex && pageIndex < this.tabControl1.Items.Count)
            {
                this.tabControl1.SelectedIndex = pageIndex;
            }
        }

        private void buttonApply_Click(object sender, RoutedEventArgs e)
        {
            // Runs before the passwords are copied, so whatever ApplyChangeProperty does to the
            // grid's controls happens first.
            Options.ApplyChangeProperty(this.mainGrid);

            if (null != this.config)
            {
                this.config.XmppUserPassword = this.passwordBoxXmpp.Password;
                this.config.SipPassword = this.passwordBoxSip.Password;

                // Fills in whichever of SipID and SipUserName is empty from the other. For
                // example, SipID "" with SipUserName "100" sets SipID to "100". If both are set or
                // both are empty, neither changes.
                if (string.IsNullOrEmpty(this.config.SipID) && !string.IsNullOrEmpty(this.config.SipUserName))
                {
                    this.config.SipID = this.config.SipUserName;
                }
                else if (!string.IsNullOrEmpty(this.config.SipID) && string.IsNullOrEmpty(this.config.SipUserName))
                {
                    this.config.SipUserName = this.config.SipID;
                }

            }

            // For a window opened with ShowDialog, setting DialogResult closes it and returns true
            // to the caller.
            this.DialogResult = true;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets a left-button press anywhere on the window move it. It may only be
            // called while the left button is down, which this handler guarantees.
            this.DragMove();
        }

        private void butHistory_Click(object sender, RoutedEventArgs e)
        {
            OpenFile(0);
        }

        /// <summary>
        /// Index 0 stores the chosen file as the ringtone sound and index 1 as the message sound.
        /// The path goes into configManager.Config, not into the config field. Cancelling the
        /// dialog, or a null manager, leaves everything unchanged.
        /// </summary>
        private void OpenFile(int index)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            // Starts browsing in the application's base directory. RestoreDirectory puts the
            // process working directory back after the dialog closes.
            openFileDialog.InitialDirectory = System.AppDomain.CurrentDomain.BaseDirectory;
            openFileDialog.RestoreDirectory = true;

            // Only .wav files are listed.
            openFileDialog.Filter = "wav media|*.wav";

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (null != this.configManager)
                {
                    if (index == 0)
                    {
                        this.configManager.Config.SoundFileRington = openFileDialog.FileName;
                    }
                    if (index == 1)
                    {
                        this.configManager.Config.SoundFileMessage = openFileDialog.FileName;
                    }
                }
            }
        }

        private void butBase_Click(object sender, RoutedEventArgs e)
        {
            OpenFile(1);
        }

        private void butSpeed_Click(object sender, RoutedEventArgs e)
        {
            OpenFile(2);
        }

        private void butNotebook_Click(object sender, RoutedEventArgs e)
        {
            OpenFile(3);
        }

        /// <summary>
        /// Opens Explorer on the folder that holds the configuration file. Any exception is
        /// swallowed and nothing is shown, including a null manager or a path with no directory
        /// part.
        /// </summary>
        private void TextBlock_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                string dir = System.IO.Path.GetDirectoryName(this.configManager.ConfigFile);
                System.Diagnostics.Process.Start("explorer.exe", dir);
            }
            catch
            { }
        }









        /// <summary>
        /// Copies the current text of a set of labels, three tab item headers, the window title and
        /// the two buttons into the shared localization object. A null value is stored as null
        /// instead of calling ToString on it.
        /// </summary>
        private void GetLanguage()
        {
            if (null != Title)
            {
                Phone.Net.LocalizationLanguage.L.ConfigWindowTitle = Title.ToString();
            }
            else
            {
                // Title is a string property, so this branch covers a window with no title set.
                Phone.Net.LocalizationLanguage.L.ConfigWindowTitle = null;
            }


            if (null != labelAutoDialer.Text)
            {
                Phone.Net.LocalizationLanguage.L.labelAutoDialer = labelAutoDialer.Text.ToString();
            }
            else
            {
                Phone.Net.LocalizationLanguage.L.labelAutoDialer = null;
            }


            if (null != labelCamera.Text)
            {
                Phone.Net.LocalizationLanguage.L.labelCamera = labelCamera.Text.ToString();
            }
            else
            {
                Phone.Net.LocalizationLanguage.L.labelCamera = null;
            }


            if (null != labelDiaplayName.Text)
            {
                Phone.Net.LocalizationLanguage.L.labelDisplayName = labelDiaplayName.Text.ToString();
            }
            else
            {
                Phone.Net.LocalizationLanguage.L.labelDisplayName = null;
            }


            if (null != labelDomain.Text)
            {
                Phone.Net.LocalizationLanguage.L.labelDomain = labelDomain.Text.ToString();
            }
            else
            {
                Phone.Net.LocalizationLanguage.L.labelDomain = null;
            }


            if (null != labelFPS.Text)
            {
                Phone.Net.LocalizationLanguage.L.labelFPS = labelFPS.Text.ToString();
            }
            else
            {
                Phone.Net.LocalizationLanguage.L.labelFPS = null;
            }


            if (null != labelIn.Text)
            {
                Phone.Net.LocalizationLanguage.L.labelIn = labelIn.Text.ToString();
            }
            else
            {
                Phone.Net.LocalizationLanguage.L.labelIn = null;
            }


            if (null != labelLocation.Text)
            {
                Phone.Net.LocalizationLanguage.L.labelLocation = labelLocation.Text.ToString();
            }
            else
            {
                Phone.Net.LocalizationLanguage.L.labelLocation = null;
            }


            if (null != labelLogin.Text)
            {
                Phone.Net.LocalizationLanguage.L.labelLogin = labelLogin.Text.ToString();
            }
            else
            {
                Phone.Net.LocalizationLanguage.L.labelLogin = null;
            }


            if (null != labelOut.Text)
            {
                Phone.Net.LocalizationLanguage.L.labelOut = labelOut.Text.ToString();
            }
            else
            {
                Phone.Net.LocalizationLanguage.L.labelOut = null;
            }


            if (null != labelPassword.Text)
            {
                Phone.Net.LocalizationLanguage.L.labelPassword = labelPassword.Text.ToString();
            }
            else
            {
                Phone.Net.LocalizationLanguage.L.labelPassword = null;
            }


            if (null != labelProxy.Text)
            {
                Phone.Net.LocalizationLanguage.L.labelProxy = labelProxy.Text.ToString();
            }
            else
            {
                Phone.Net.LocalizationLanguage.L.labelProxy = null;
            }


            if (null != labelResolution.Text)
            {
                Phone.Net.LocalizationLanguage.L.labelResolution = labelResolution.Text.ToString();
            }
            else
            {
                Phone.Net.LocalizationLanguage.L.labelResolution = null;
            }


            if (null != labelServer.Text)
            {
                Phone.Net.LocalizationLanguage.L.labelServer = labelServer.Text.ToString();
            }
            else
            {
                Phone.Net.LocalizationLanguage.L.labelServer = null;
            }



            if (null != labelSip.Text)
            {
                Phone.Net.LocalizationLanguage.L.labelSipNumber = labelSip.Text.ToString();
            }
            else
            {
                Phone.Net.LocalizationLanguage.L.labelSipNumber = null;
            }



            // Headers are objects, so ToString turns whatever content the XAML holds into the
            // stored string.
            if (null != tabItem1.Header)
            {
                Phone.Net.LocalizationLanguage.L.tabSettingBase = tabItem1.Header.ToString();
            }
            else
            {
                Phone.Net.LocalizationLanguage.L.tabSettingBase = null;
            }


            if (null != tabItem2.Header)
            {
                Phone.Net.LocalizationLanguage.L.tabSettingSIP = tabItem2.Header.ToString();
            }
            else
            {
                Phone.Net.LocalizationLanguage.L.tabSettingSIP = null;
            }


            if (null != tabItem4.Header)
            {
                Phone.Net.LocalizationLanguage.L.tabSettingDevice = tabItem4.Header.ToString();
            }
            else
            {
                Phone.Net.LocalizationLanguage.L.tabSettingDevice = null;
            }



            // Button Content is an object too, and is converted the same way as the tab headers.
            if (null != buttonApply.Content)
            {
                Phone.Net.LocalizationLanguage.L.butttonApply = buttonApply.Content.ToString();
            }
            else
            {
                Phone.Net.LocalizationLanguage.L.butttonApply = null;
            }

            if (null != buttonClose.Content)
            {
                Phone.Net.LocalizationLanguage.L.butMenuClose = buttonClose.Content.ToString();
            }
            else
            {
                Phone.Net.LocalizationLanguage.L.butMenuClose = null;
            }



        }


        /// <summary>
        /// The reverse of GetLanguage: it pushes strings from the shared localization object into
        /// the window. It covers more controls than GetLanguage captures, including panel headers,
        /// tab header text blocks and the messaging and sound labels.
        /// </summary>
        private void SetLanguage()
        {
            this.Title = Phone.Net.LocalizationLanguage.L.ConfigWindowTitle;


            this.panelAudioLoud.Header = Phone.Net.LocalizationLanguage.L.panelAudioLoudHeader;

            this.panelAudio.Header = Phone.Net.LocalizationLanguage.L.panelAudioHeader;

            this.panelVideo.Header = Phone.Net.LocalizationLanguage.L.panelVideoHeader;

            this.labelAutoDialer.Text = Phone.Net.LocalizationLanguage.L.labelAutoDialer;

            this.labelCamera.Text = Phone.Net.LocalizationLanguage.L.labelCamera;

            this.labelDiaplayName.Text = Phone.Net.LocalizationLanguage.L.labelDisplayName;

            this.labelDomain.Text = Phone.Net.LocalizationLanguage.L.labelDomain;

            this.labelFPS.Text = Phone.Net.LocalizationLanguage.L.labelFPS;

            // labelIn1 and labelOut1 get the same strings as labelIn and labelOut, so the two
            // pairs always show identical text.
            this.labelIn1.Text = Phone.Net.LocalizationLanguage.L.labelIn;

            this.labelOut1.Text = Phone.Net.LocalizationLanguage.L.labelOut;

            this.labelIn.Text = Phone.Net.LocalizationLanguage.L.labelIn;

            this.labelLocation.Text = Phone.Net.LocalizationLanguage.L.labelLocation;

            this.labelLogin.Text = Phone.Net.LocalizationLanguage.L.labelLogin;

            this.labelOut.Text = Phone.Net.LocalizationLanguage.L.labelOut;

            this.labelPassword.Text = Phone.Net.LocalizationLanguage.L.labelPassword;

            this.labelProxy.Text = Phone.Net.LocalizationLanguage.L.labelProxy;

            this.labelResolution.Text = Phone.Net.LocalizationLanguage.L.labelResolution;

            this.labelServer.Text = Phone.Net.LocalizationLanguage.L.labelServer;

            this.labelSip.Text = Phone.Net.LocalizationLanguage.L.labelSipNumber;

            this.tabBaseHeader.Text = Phone.Net.LocalizationLanguage.L.tabSettingBase;

            this.tabPhoneHeader.Text = Phone.Net.LocalizationLanguage.L.tabSettingSIP;

            this.tabInterfaceHeader.Text = Phone.Net.LocalizationLanguage.L.tabSettingInterface;

            this.tabDeviceHeader.Text = Phone.Net.LocalizationLanguage.L.tabSettingDevice;

            this.tabIMHeader.Text = Phone.Net.LocalizationLanguage.L.tabSettingMessaging;

            this.buttonApply.Content = Phone.Net.LocalizationLanguage.L.butttonApply;

            this.buttonClose.Content = Phone.Net.LocalizationLanguage.L.butMenuClose;

            this.labelVisibleTaskBar.Text = Phone.Net.LocalizationLanguage.L.VisibleTaskBar;

            this.labelSaveSIP.Text = Phone.Net.LocalizationLanguage.L.labelSaveSIP;

            this.labelBLF.Text = Phone.Net.LocalizationLanguage.L.labelBLF;


            this.labelXmppLogin.Text = Phone.Net.LocalizationLanguage.L.labelLoginJid;

            // The XMPP password label reuses the general password string rather than a separate
            // entry.
            this.labelXmppPassword.Text = Phone.Net.LocalizationLanguage.L.labelPassword;

            this.labelXport.Text = Phone.Net.LocalizationLanguage.L.labelPort;

            this.labelEnableMessaging.Text = Phone.Net.LocalizationLanguage.L.labelEnableMessaging;

            this.labelXmpp.Text = Phone.Net.LocalizationLanguage.L.labelSettingXmpp;

            this.labelSound.Text = Phone.Net.LocalizationLanguage.L.label_sounds;

            this.labelSoundRington.Text = Phone.Net.LocalizationLanguage.L.label_soundIncomingCall;

            this.labelQuality.Text = Phone.Net.LocalizationLanguage.L.labelQuality;

            this.labelBitrate.Text = Phone.Net.LocalizationLanguage.L.labelBitrate;


        }

        private void ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        /// <summary>
        /// Does the same thing as butHistory_Click: it picks the ringtone file.
        /// </summary>
        private void butLoadSoundRington_Click(object sender, RoutedEventArgs e)
        {
            OpenFile(0);
        }

        /// <summary>
        /// Asks for confirmation and then lets the manager load default settings. Only when LoadStd
        /// reports success does it refresh devices, reload the password boxes and reapply the
        /// language, in the same order as the constructor.
        /// </summary>
        private void buttonStd_Click(object sender, RoutedEventArgs e)
        {
            MessageBoxResult result = MessageBox.Show("You want reset parameters to default?", "Question", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (MessageBoxResult.Yes == result)
            {
                if (this.configManager.LoadStd())
                {
                    // Devices are fetched again so device choices reflect the reset settings.
                    this.phoneCore.GetDevices();
                    this.passwordBoxXmpp.Password = this.config.XmppUserPassword;
                    this.passwordBoxSip.Password = this.config.SipPassword;

                    if (this.config.LanguageSetOrGet)
                    {
                        this.GetLanguage();
                    }
                    else
                    {
                        this.SetLanguage();
                    }

                    
                }
            }
        }

        /// <summary>
        /// Appends a new empty watcher user to the phone core's list. If the phone core was not
        /// found, nothing is added.
        /// </summary>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            if(null!=this.phoneCore)
            {
                Phone.Net.WatcherUser wUser = new Phone.Net.WatcherUser();
                this.phoneCore.UserManager.WatcherUserList.Add(wUser);
            }
        }

        /// <summary>
        /// Each delete button is bound to one watcher user through its DataContext, so the clicked
        /// button identifies which entry to remove.
        /// </summary>
        private void buttonDeleteUser_Click(object sender, RoutedEventArgs e)
        {
            if (sender is ImageButton)
            {
                ImageButton iButton = (ImageButton)sender;
                Phone.Net.WatcherUser wUser = (Phone.Net.WatcherUser)iButton.DataContext;
                if (null != wUser)
                {
                    this.phoneCore.UserManager.WatcherUserList.Remove(wUser);
                }
            }
        }

        /// <summary>
        /// Moves the selected audio codec one place toward the front and renumbers every codec's
        /// Priority to match its new index. Example: with [A, B, C] and C selected, C moves from 2
        /// to 1, giving [A, C, B] with priorities 0, 1, 2. A codec already at index 0 gives
        /// newIndex -1 and nothing moves.
        /// </summary>
        private void buttonAudioCodecPriorityInc_Click(object sender, RoutedEventArgs e)
        {
            if (null != this.listAudioCodecs.SelectedItem && this.listAudioCodecs.SelectedItem is Phone.Net.Codec)
            {
                Phone.Net.Codec codec = (Phone.Net.Codec)this.listAudioCodecs.SelectedItem;
                if (null != codec)
                {
                    int oldIndex = this.config.AudioCodecs.IndexOf(codec);
                    int newIndex = oldIndex;
                    newIndex = newIndex - 1;
                    if (-1 < newIndex)
                    {
                        this.config.AudioCodecs.Move(oldIndex, newIndex);

                        // Renumbers the whole list, not just the two swapped items, so Priority
                        // always equals the list position after a move.
                        for (int i = 0; i < this.config.AudioCodecs.Count; i++)
                        {
                            this.config.AudioCodecs[i].Priority = i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Moves the selected audio codec one place toward the end. The last codec stays put
        /// because newIndex would equal Count. Priorities are then rewritten from the list order.
        /// </summary>
        private void buttonAudioCodecPriorityDec_Click(object sender, RoutedEventArgs e)
        {
            if (null != this.listAudioCodecs.SelectedItem && this.listAudioCodecs.SelectedItem is Phone.Net.Codec)
            {
                Phone.Net.Codec codec = (Phone.Net.Codec)this.listAudioCodecs.SelectedItem;
                if (null != codec)
                {
                    int oldIndex = this.config.AudioCodecs.IndexOf(codec);
                    int newIndex = oldIndex;
                    newIndex = newIndex + 1;
                    if (newIndex < this.config.AudioCodecs.Count)
                    {
                        this.config.AudioCodecs.Move(oldIndex, newIndex);

                        for (int i = 0; i < this.config.AudioCodecs.Count; i++)
                        {
                            this.config.AudioCodecs[i].Priority = i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works the same as the audio version but on the video codec list and its selection.
        /// </summary>
        private void buttonVideoCodecPriorityInc_Click(object sender, RoutedEventArgs e)
        {
            if (null != this.listVideoCodecs.SelectedItem && this.listVideoCodecs.SelectedItem is Phone.Net.Codec)
            {
                Phone.Net.Codec codec = (Phone.Net.Codec)this.listVideoCodecs.SelectedItem;
                if (null != codec)
                {
                    int oldIndex = this.config.VideoCodecs.IndexOf(codec);
                    int newIndex = oldIndex;
                    newIndex = newIndex - 1;
                    if (-1 < newIndex)
                    {
                        this.config.VideoCodecs.Move(oldIndex, newIndex);

                        for (int i = 0; i < this.config.VideoCodecs.Count; i++)
                        {
                            this.config.VideoCodecs[i].Priority = i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Works the same as the audio decrease handler but on the video codec list. Example: with
        /// [A, B] and A selected, the result is [B, A] with priorities 0 and 1.
        /// </summary>
        private void buttonVideoCodecPriorityDec_Click(object sender, RoutedEventArgs e)
        {
            if (null != this.listVideoCodecs.SelectedItem && this.listVideoCodecs.SelectedItem is Phone.Net.Codec)
            {
                Phone.Net.Codec codec = (Phone.Net.Codec)this.listVideoCodecs.SelectedItem;
                if (null != codec)
                {
                    int oldIndex = this.config.VideoCodecs.IndexOf(codec);
                    int newIndex = oldIndex;
                    newIndex = newIndex + 1;
                    if (newIndex < this.config.VideoCodecs.Count)
                    {
                        this.config.VideoCodecs.Move(oldIndex, newIndex);

                        for (int i = 0; i < this.config.VideoCodecs.Count; i++)
                        {
                            this.config.VideoCodecs[i].Priority = i;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Needs a selected camera. Any dialog opened earlier is disposed before a new one is built
        /// for the selected camera index, so only one instance is held at a time.
        /// </summary>
        private void butCamDialog_Click(object sender, RoutedEventArgs e)
        {
            if(this.comboBoxCam.SelectedIndex>-1)
            {
                if(null!=this.cam)
                {
                    this.cam.Dispose();
                }

                cam = new WebCameraDialog(this, this.comboBoxCam.SelectedIndex);
                // The integer passed here is the only difference between this handler and the
                // other three camera button handlers.
                cam.ShowDialog(1066);
            }
        }

        /// <summary>
        /// Disposes the last camera dialog when this window closes, because the field still refers
        /// to it after ShowDialog returns.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if(null!=this.cam)
            {
                this.cam.Dispose();
            }
        }

        /// <summary>
        /// Same steps as butCamDialog_Click, with a different integer passed to ShowDialog.
        /// </summary>
        private void butCamDialog2_Click(object sender, RoutedEventArgs e)
        {
            if(this.comboBoxCam.SelectedIndex>-1)
            {
                if(null!=this.cam)
                {
                    this.cam.Dispose();
                }
                
                this.cam = new WebCameraDialog(this, this.comboBoxCam.SelectedIndex);
                this.cam.ShowDialog(1067);
            }

        }

        /// <summary>
        /// Same steps as the other camera buttons, with its own integer argument.
        /// </summary>
        private void butCamDialog3_Click(object sender, RoutedEventArgs e)
        {
            if(this.comboBoxCam.SelectedIndex>-1)
            {
                if(null!=this.cam)
                {
                    this.cam.Dispose();
                }
                
                this.cam = new WebCameraDialog(this, this.comboBoxCam.SelectedIndex);
                this.cam.ShowDialog(1065);
            }

        }

        /// <summary>
        /// Same steps as the other camera buttons, with its own integer argument.
        /// </summary>
        private void butCamDialog4_Click(object sender, RoutedEventArgs e)
        {
            if (this.comboBoxCam.SelectedIndex > -1)
            {
                if (null != this.cam)
                {
                    this.cam.Dispose();
                }

                this.cam = new WebCameraDialog(this, this.comboBoxCam.SelectedIndex);
                this.cam.ShowDialog(1070);
            }
        }

    }
}
