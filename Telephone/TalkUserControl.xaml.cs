/*
 * Chat panel for one XMPP contact, identified by jid and shown under nick. Sent text is added to
 * the local history first and then passed to the shared XmppClient; incoming text reaches the
 * history through AddMessage called from outside. The constructor subscribes to the client's
 * subscription requests, and a request from this contact reveals the authorization panel, whose
 * buttons approve or refuse it. Close detaches that handler and sets isClose; until it runs, the
 * client keeps a reference to this control.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.IO;
using Phone.Net;
using System.Diagnostics;
using Messenger;
using System.Windows.Interop;

namespace Telephone
{
    public partial class TalkUserControl : UserControl
    {
        Messenger.XmppClient xmppClient;

        Phone.Net.User user;

        public Phone.Net.User User { get { return user; } set { user = value; } }

        /// <summary>
        /// Counts every non-empty message added and is never reset; AddMessage compares it with
        /// maxhistoryCount to trim the history.
        /// </summary>
        int countMessage = 0;

        /// <summary>
        /// Максимальное горизонтальное количество сообщений в окне истории
        /// </summary>
        int maxhistoryCount = 40;

        public string myName;

        public bool isClose;

        /// <summary>
        /// Jabber ID
        /// </summary>
        public string jid;

        /// <summary>
        /// Имя для отображение в окне
        /// </summary>
        public string nick;

        public TalkUserControl(string Contact, string contactName, string myName, XmppClient Client)
        {
            xmppClient = Client;
            nick = contactName;
            this.myName = myName;
            jid = Contact;
            this.InitializeComponent();

            xmppClient.OnUserSubscribeRequest += new XmppClient.UserSubscribeRequestHandler(xmppClient_OnUserSubscribeRequest);
        }

        void xmppClient_OnUserSubscribeRequest(string jid)
        {
            // The request is queued on this control's Dispatcher, so the panel is changed
            // asynchronously on the thread that owns the control.
            this.Dispatcher.BeginInvoke(new XmppClient.UserSubscribeRequestHandler(InvokexmppClient_OnUserSubscribeRequest),jid);
        }

        void InvokexmppClient_OnUserSubscribeRequest(string jid)
        {
            // The client raises this for any contact; only a request from this panel's own contact
            // shows the panel.
            if (jid == this.jid)
            {
                ViewAutorizationpanel();
            }
        }

        private void ViewAutorizationpanel()
        {
            panelAutoring.Visibility = Visibility.Visible;
        }

        public void AddMessage(string message, bool local)
        {
            try
            {
                if (!string.IsNullOrEmpty(message))
                {
                    countMessage++;

                    // Each message gets a header: local ones read "<- myName (client user name)"
                    // in blue, and remote ones read "-> nick (jid)" in red, each followed by the
                    // time as HH:mm:ss dd/MM/yyyy.
                    string timeMessage = "  (" + DateTime.Now.ToString("HH:mm:ss dd/MM/yyyy") + ")";

                    Run HeaderText = new Run();
                    if (local)
                    {
                        HeaderText.Text = "<- " + myName + " (" + xmppClient.UserName + ") " + timeMessage;
                        HeaderText.Foreground = Brushes.Blue;
                    }
                    else
                    {
                        HeaderText.Text = "-> " + nick + " (" + jid + ") " + timeMessage;
                        HeaderText.Foreground = Brushes.Red;
                    }

                    // The body starts on a new line, so the header and the text share one
                    // paragraph.
                    Run NewMessageText = new Run(Environment.NewLine + message);
                    Paragraph p = new Paragraph();
                    p.Inlines.Add(HeaderText);
                    p.LineHeight = 2;
                    p.Inlines.Add(NewMessageText);

                    textIncomMessage.Document.Blocks.Add(p);

                    // From the 41st message on, each new paragraph is matched by removing the
                    // first block, so the history stops growing.
                    if (countMessage > maxhistoryCount)
                    {
                        textIncomMessage.Document.Blocks.Remove(textIncomMessage.Document.Blocks.FirstBlock);
                    }

                    textIncomMessage.ScrollToEnd();
                }
            }
            catch (Exception ex)
            {
                // Any failure is shown to the user instead of being thrown to the caller.
                MessageBox.Show("AddMessage error: " + ex.Message);
            }
        }

        private void buttonSend_Click(object sender, RoutedEventArgs e)
        {
            Send();
        }

        private void Send()
        {
            if (!string.IsNullOrEmpty(textSendMessage.Text))
            {
                // The text is shown locally before sending, and the box is cleared only after
                // SendMessage returns.
                AddMessage(textSendMessage.Text, true);
                xmppClient.SendMessage(jid, textSendMessage.Text);
                textSendMessage.Text = "";
            }
        }

        private void textSendMessage_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Plain Enter does not send here, and the equality test also rejects Ctrl combined
            // with any other modifier.
            if (Keyboard.Modifiers == ModifierKeys.Control && e.Key == Key.Return)
            {
                Send();
            }
        }

        private void buttonClose_Click(object sender, RoutedEventArgs e)
        {
            // The tab that holds this control is the target, so MessengerControl.CloseTab gets it
            // as the source.
            ApplicationCommands.Close.Execute(null, Parent as IInputElement);
        }

        /// <summary>
        /// Sets the flag and stops listening for the client's subscription requests; the window is
        /// left as it is.
        /// </summary>
        public void Close()
        {
            isClose = true;
            // A new delegate built from the same method and target compares equal to the one added
            // in the constructor, so this removes that subscription.
            xmppClient.OnUserSubscribeRequest -= new XmppClient.UserSubscribeRequestHandler(xmppClient_OnUserSubscribeRequest);
        }

        private void butCancelAutoring_Click(object sender, RoutedEventArgs e)
        {
            // Both answers hide the panel first and then send the refusal or the approval for this
            // panel's jid.
            panelAutoring.Visibility = Visibility.Hidden;
            xmppClient.RefuseSubscribeRequest(jid);
        }

        private void butAcceptAutoring_Click(object sender, RoutedEventArgs e)
        {
            panelAutoring.Visibility = Visibility.Hidden;
            xmppClient.ApproveSubscribeRequest(jid);
        }

        private void buttonAutorize_Click(object sender, RoutedEventArgs e)
        {
            // Sends a contact add for this jid, with the displayed nick as its name.
            xmppClient.AddContact(jid, nick);    
        }

        private void buttonHistory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                string filename = xmppClient.path + jid + ".txt";
                if (File.Exists(filename))
                {
                    Process p = new Process();
                    p.StartInfo.FileName = filename;

                    // A missing file does nothing; errors while starting it are reported through
                    // Logger.ShowError.
                    p.Start();
                }
            }
            catch (Exception ex)
            {
                Logger.ShowError("View message history error:  " + ex.Message);
            }
        }

        public void SetLanguage()
        {
            // Captions are assigned once per call, so this must run again after the language
            // changes for them to update.
            textBlockRequestAutorization.Text = Phone.Net.LocalizationLanguage.L.headerWindowAutorization;
            butAcceptAutoring.Content = Phone.Net.LocalizationLanguage.L.buttonAcceptAutorization;
            butCancelAutoring.Content = Phone.Net.LocalizationLanguage.L.buttonCancelAutorization;
            mainMenuHeader.Header = Phone.Net.LocalizationLanguage.L.labelMainMenu;
            buttonAutorize.Header = Phone.Net.LocalizationLanguage.L.headerWindowAutorization;
            buttonHistory.Header = Phone.Net.LocalizationLanguage.L.buttonHistory;
            buttonSend.Content = Phone.Net.LocalizationLanguage.L.buttonSend;
        }
       
    }
}
