/*
 * Shows a messenger control bound to the XMPP client passed in, and hides the window instead of
 * closing it unless IsClose is set.
 */
using System.Windows;
using Phone.Net;
using static Phone.Net.LocalizationLanguage;

namespace Telephone
{
    /// <summary>
    /// Логика взаимодействия для MessengerWindow.xaml
    /// </summary>
    public partial class MessengerWindow : Window
    {
        /// <summary>
        /// Set this to true before calling Close; while it is false, closing only hides the window.
        /// </summary>
        public bool IsClose = false;
        private Messenger.XmppClient client;
        public MessengerWindow(Messenger.XmppClient client)
        {
            this.client = client;
            InitializeComponent();
            // Assigned after InitializeComponent, because the control exists only once that call
            // has run.
            this.messengerControl1.Client = client;
            SetLanguage();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (IsClose)
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;
                Hide();
            }
        }

        public void ActivateContact(User user)
        {
            if (user != null)
            {
                user.ReceiveMessage = false;
                this.messengerControl1.AddContact(user.Jid, user.Name, user);
            }
       
            // Runs even when user is null, so the window is shown again after Window_Closing hid
            // it.
            this.Visibility = Visibility.Visible;
            this.Activate();
        }

        public void SetLanguage()
        {
            Title = L.MessagingWindowTitle;
            this.messengerControl1.SetLanguage();
        }
    }
}
