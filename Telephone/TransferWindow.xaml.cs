/*
 * Collects a number from the user and sends it as DTMF tones on a Session to transfer a call,
 * showing progress in sendProgress. BeginTransfer must be called first: it attaches the session's
 * PropertyChanged handler, resets the state and shows the window. ButAccept_Click sends the digits
 * plus '#'. session_PropertyChanged closes the window once sending finishes after acceptance, or
 * when the session terminates. Closing clears the fields and, unless IsClose is set, only hides
 * the window so it can be reused.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.ComponentModel;
using System.Windows.Threading;
using Phone.Net;
using static Phone.Net.Library;

namespace Telephone
{
    /// <summary>
    /// Логика взаимодействия для TransferWindow.xaml
    /// </summary>

    public partial class TransferWindow : Window
    {
        bool isClose = false;

        public bool IsClose
        {
            get { return isClose; }
            set { isClose = value; }
        }

        /// <summary>
        /// Becomes true only after a non-empty number has been sent; it gates the automatic close
        /// on FinishSendTDMF.
        /// </summary>
        bool accept;

        public bool Accept
        {
            get { return accept; }
            set { accept = value; }
        }

        Core phone;
        Session session;

        public TransferWindow(Core phone)
        {
            this.phone = phone;
            InitializeComponent();
        }

        /// <summary>
        /// The progress and text fields are reset whether the window really closes or only hides.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            sendProgress.DataContext = null;

            sendProgress.Value = 0;
            sendProgress.Maximum = 1;

            textBoxName.Text = null;
            textBoxNumber.Text = null;

            if (isClose)
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
                try
                {
                    Hide();
                }
                catch
                {
                    // A failure to hide is reported through Logger.ShowError instead of being
                    // propagated.
                    Logger.ShowError("Update Microsoft.Net to version 3.5 SP1");
                }
            }
        }

        private void ButCancel_Click(object sender, RoutedEventArgs e)
        {
            accept = false;
            Close();
        }

        /// <summary>
        /// Queues DoWork on the UI thread; param is ignored, and the string passed to DoWork is not
        /// used by it.
        /// </summary>
        void Callback(Object param)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
            new Action<string>(DoWork), "DoWork");
        }


        void DoWork(string someArg)
        {
            if (accept && session != null)
            {
                // Uses the same close condition as session_PropertyChanged, but only when accept
                // is set and a session exists.
                if (session.FinishSendTDMF || session.Status == SP_SessionStatus.SP_SS_TERMINATED)
                {
                    Close();
                }
            }
        }

        public void BeginTransfer(Session Session)
        {
            if (phone.Config.LanguageSetOrGet)
            {
                GetLanguage();
            }
            else
            {
                SetLanguage();
            }

            // Detaches from the previous session so that its events can no longer close this
            // window.
            if (session != null)
            {
                session.PropertyChanged -= new PropertyChangedEventHandler(session_PropertyChanged);
            }

            session = Session;

            if (session != null)
            {
                session.PropertyChanged += new PropertyChangedEventHandler(session_PropertyChanged);
            }

            accept = false;

            butAccept.IsEnabled = true;
            butCancel.IsEnabled = true;

            textBoxName.Text = null;
            textBoxNumber.Text = null;

            if (session != null)
            {
                // Reset before the progress bar binds to the session, so the progress starts at
                // zero.
                session.ValueSendDTMF = 0;
                session.FinishSendTDMF = false;
            }

            sendProgress.DataContext = session;
            // Stays 1 until ButAccept_Click stretches it to the number of tones.
            sendProgress.Maximum = 1;

            Show();
            Activate();
            textBoxNumber.Focus();
        }

        void session_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (sender != null && sender is Session)
            {
                Session s = (Session)sender;

                // Termination closes the window even when accept is false, so a call that ends
                // before a number is sent also dismisses the dialog.
                if ((accept && session.FinishSendTDMF) || s.Status == SP_SessionStatus.SP_SS_TERMINATED)
                {
                    // PropertyChanged may be raised off the UI thread, so the Close call is queued
                    // through the Dispatcher.
                    Dispatcher.BeginInvoke(new Procedure(OnClose));
                }
            }
        }

        void OnClose()
        {
            Close();
        }

        public void ButAccept_Click(object sender, RoutedEventArgs e)
        {

            if (session != null && !string.IsNullOrEmpty(textBoxNumber.Text) && textBoxNumber.Text.Length > 0)
            {
                accept = true;

                // The '#' adds one tone: "123" becomes "123#", so four tones are sent and Maximum
                // becomes 4.
                string number = textBoxNumber.Text + "#";

                //сколько цифр, столько и dtmf посылок, и каждая посылка сопровождается прогресс баром (соответственно растягиваем максимальное значение под этот пролёт)
                int dtmfSendCount = number.Length;

                sendProgress.Maximum = dtmfSendCount;

                session.SendDTMF(number);

                // Both buttons stay disabled while the tones are sent; BeginTransfer enables them
                // again.
                butAccept.IsEnabled = false;
                butCancel.IsEnabled = false;


                // Reports the number as typed, without the appended '#'.
                phone.ReportDoTransfer(textBoxNumber.Text);
            }
            else
            {
                accept = false;
            }
        }

        void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // DragMove throws when the left button is not pressed, and that exception is
                // swallowed here.
                DragMove();
            }
            catch
            { }
        }


        #region SetLanguage ===================

        /// <summary>
        /// Copies the current control texts into the shared localization strings, storing null for
        /// null content; this is the reverse of SetLanguage.
        /// </summary>
        private void GetLanguage()
        {
            if (butAccept.Content != null)
            {
                LocalizationLanguage.L.buttonAswerCall_Idle = butAccept.Content.ToString();
            }
            else
            {
                LocalizationLanguage.L.buttonAswerCall_Idle = null;
            }

            if (butCancel.Content != null)
            {
                LocalizationLanguage.L.buttonCancel = butCancel.Content.ToString();
            }
            else
            {
                LocalizationLanguage.L.buttonCancel = null;
            }


            if (labelInfo.Text != null)
            {
                LocalizationLanguage.L.labelTransferInfo = labelInfo.Text.ToString();
            }
            else
            {
                LocalizationLanguage.L.labelTransferInfo = null;
            }

            if (Title != null)
            {
                LocalizationLanguage.L.transferCallWindowTitle = Title.ToString();
            }
            else
            { LocalizationLanguage.L.transferCallWindowTitle = null; }
        }

        private void SetLanguage()
        {
            butAccept.Content = LocalizationLanguage.L.buttonAswerCall_Idle;
            butCancel.Content = LocalizationLanguage.L.buttonCancel;
            labelInfo.Text = LocalizationLanguage.L.labelTransferInfo;

            this.Title = LocalizationLanguage.L.transferCallWindowTitle;
        }

        #endregion

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void textBoxNumber_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                // Enter takes the same path as the accept button; ButAccept_Click does not use its
                // sender or args, so passing null is fine.
                ButAccept_Click(null, null);
            }
        }

        
    }
}
