using System.Windows;
using Messenger;

namespace Telephone
{
    /// <summary>
    /// Запрос авторизации: asks whether a contact may subscribe to this account's presence.
    /// Accept approves the request and returns true (PhoneWindow then adds the contact); Cancel
    /// or Esc refuses it and returns false.
    /// </summary>
    public partial class AutorizJIDWindow : Window
    {
        XmppClient client;
        string jid;

        public AutorizJIDWindow(XmppClient client, string jid)
        {
            this.client = client;
            this.jid = jid;

            InitializeComponent();

            SetLanguage();
        }

        private void SetLanguage()
        {
            Title = Phone.Net.LocalizationLanguage.L.headerWindowAutorization;
            textBlockJid.Text = jid;
            butAccept.Content = Phone.Net.LocalizationLanguage.L.buttonAcceptAutorization;
            butCancel.Content = Phone.Net.LocalizationLanguage.L.buttonCancelAutorization;
        }

        private void butAccept_Click(object sender, RoutedEventArgs e)
        {
            client.ApproveSubscribeRequest(jid);
            DialogResult = true;
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            client.RefuseSubscribeRequest(jid);
            DialogResult = false;
        }
    }
}
