/*
 * Hosts one chat tab per contact in usersTab and feeds it from an XmppClient's incoming-message
 * event. Setting Client removes the handler from the old client, and Init subscribes the new one.
 * Because the event may arrive off the UI thread, the handler queues it through the Dispatcher to
 * AddMessage. AddMessage looks up a matching User in UserManager.Notebook. AddContact then finds
 * or creates the tab keyed by the jid's local part and selects it, and the message is appended to
 * that tab's TalkUserControl. Closing the last tab through ApplicationCommands.Close sets isClose.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Messenger;
using System.Windows.Threading;
using Phone.Net;

namespace Telephone
{
    public partial class MessengerControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Stays null until Client is assigned; AddContact reads client.UserName, so creating a tab
        /// before assignment throws, and the exception is logged.
        /// </summary>
        private XmppClient client =null;

        public XmppClient Client
        {
            get { return client; }
            // Assigning null only unsubscribes; assigning the same client again removes and
            // re-adds the handler, so it is not doubled.
            set 
            { 
                if (client != null)
                {
                    client.OnMessageReceive -= new XmppClient.MessageReceiveHandler(client_OnMessageReceive);
                }
                client = value;
                Init();
            }
        }


        public UserManager UserManager
        {
            get;
            set;
        }

        /// <summary>
        /// Set by CloseTab when the last tab is removed and never reset in this class.
        /// </summary>
        public bool isClose = false;

    
        public MessengerControl()
        {
            InitializeComponent();
            AddCommand(ApplicationCommands.Close, CloseTab);
        }

        /// <summary>
        /// Created in Init and invoked by the Dispatcher with the jid, nick and message of each
        /// incoming message.
        /// </summary>
        private XmppClient.MessageReceiveHandler delegateMessageReceive;

        private void Init()
        {
            if (client != null)
            {
                delegateMessageReceive = new XmppClient.MessageReceiveHandler(Invokeclient_OnMessageReceive);
                client.OnMessageReceive += new XmppClient.MessageReceiveHandler(client_OnMessageReceive);
            }
        }

        void client_OnMessageReceive(string jid, string nick, string message)
        {

            // BeginInvoke queues the call instead of waiting, so the receiving thread is not
            // blocked and AddMessage always runs on the UI thread.
            Dispatcher.BeginInvoke(delegateMessageReceive, jid, nick, message);
        }

        private void Invokeclient_OnMessageReceive(string jid, string nick, string message)
        {
            AddMessage(jid, nick, message);
        }


        /// <summary>
        /// Acts only when the Close command's source is a TabItem; that tab's content must be a
        /// TalkUserControl, or the cast throws.
        /// </summary>
        private void CloseTab(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.Source != null)
            {
                if (e.Source is TabItem)
                {
                    TabItem sTab = (TabItem)e.Source;

                    if (sTab != null)
                    {
                        TalkUserControl talkUserControl = (TalkUserControl)sTab.Content;
                        talkUserControl.Close();
                        usersTab.Items.Remove(sTab);
                    }

                    // isClose is set only when this close empties the tab list.
                    if (usersTab.Items.Count == 0)
                    {
                        isClose = true;
                    }
                }
            }

        }

        /// <summary>
        /// Returns the index of the tab for jid, creating the tab if needed, and selects it.
        /// Returns -1 for a null or empty jid, or when an exception is caught and logged.
        /// </summary>
        public int AddContact(string jid, string nick, User user)
        {
            int returnValue = -1;

            string tabId = "tabId";
            try
            {

                if (!string.IsNullOrEmpty(jid))
                {
                    // Tabs are keyed only by the part before '@', so "bob@a/home" and "bob@b"
                    // share one tab. A jid without '@' keeps the plain "tabId" Tag, so all such
                    // jids share a single tab.
                    string[] j = jid.Split('@');

                    if (j != null && j.Length > 1)
                    {
                        tabId = "tabId" + j[0];
                    }

                    int i = 0;
                    bool find = false;
                    // Linear scan that stops at the first tab whose Tag matches; an existing tab
                    // keeps its original header nick and User.
                    while (i < usersTab.Items.Count && !find)
                    {
                        TabItem sTab = (TabItem)usersTab.Items[i];

                        if ((sTab.Tag as string) == tabId)
                        {
                            find = true;
                            returnValue = i;
                        }
                        i++;
                    }


                    if (!find)
                    {
                        TabItem tabItem = new TabItem();
                        Label label = new Label();

                        label.Content = nick;
                        label.ToolTip = jid;
                        label.Padding = new Thickness(2);

                        tabItem.Header = label;
                        tabItem.Tag = tabId;

                        tabItem.DataContext = user;
                        TalkUserControl talkUserControl = new TalkUserControl(jid, nick, client.UserName, client);
                        talkUserControl.SetLanguage();
                        talkUserControl.User = user;

                        tabItem.Content = talkUserControl;
                        // Focus is requested on the new talk control before its tab is added and
                        // selected.
                        talkUserControl.textSendMessage.Focus();
                        
                        usersTab.Items.Add(tabItem);
                        // A new tab is appended, so its index is the last position.
                        returnValue = usersTab.Items.Count - 1;

                    }

                    // Changing the selection also raises usersTab_SelectionChanged.
                    usersTab.SelectedIndex = returnValue;

                }
            }
            catch (Exception e)
            {
                Logger.Log.Error(this + ".AddContact error " + e.Message);
            }

            return returnValue;
        }

        /// <summary>
        /// Entry point for incoming messages, reached through the Dispatcher from
        /// client_OnMessageReceive.
        /// </summary>
        public void AddMessage(string jid, string nick, string message)
        {
            try
            {
                User u = null;

                if (UserManager != null)
                {
                    int i;

                    for (i = 0; i < UserManager.Notebook.Count && u == null; i++)
                    {
                        // Uses Contains, not equality: a notebook jid "bob@a" matches an incoming
                        // "bob@a/home", and the first match in Notebook order wins. Empty notebook
                        // jids are skipped because every string contains "".
                        if (!string.IsNullOrEmpty(UserManager.Notebook[i].Jid) && jid.Contains(UserManager.Notebook[i].Jid))
                        {
                            u = UserManager.Notebook[i];
                        }
                    }
                }

                // Runs even when the message is empty, so an empty message still opens and selects
                // the contact's tab.
                int returnValue = AddContact(jid, nick, u);

                if (returnValue > -1 && !string.IsNullOrEmpty(message))
                {
                    TabItem tabItem = (TabItem)usersTab.Items[returnValue];

                    TalkUserControl talkUserControl = (TalkUserControl)tabItem.Content;

                    if (talkUserControl != null)
                    {
                        // Overwrites the talk control's jid and nick with this message's values,
                        // since one tab can serve several jids that share a local part.
                        talkUserControl.jid = jid;
                        talkUserControl.nick = nick;

                        talkUserControl.AddMessage(message, false);
                        
                        talkUserControl.textSendMessage.Focus();
                    }
                }

            }
            catch (Exception e)
            {
                Logger.Log.Error(this + ".AddMessage error " + e.Message);
            }

        }

        private void AddCommand(ICommand command, ExecutedRoutedEventHandler method)
        {
            CommandBinding cb = new CommandBinding(command);
            cb.Executed += new ExecutedRoutedEventHandler(method);
            CommandBindings.Add(cb);
        }

        private void usersTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (usersTab.SelectedItem != null) 
            {
                if (usersTab.SelectedItem is TabItem)
                {
                    TabItem tabItem = (TabItem)usersTab.SelectedItem;

                    if (tabItem.DataContext != null && tabItem.DataContext is Phone.Net.User)
                    {
                        Phone.Net.User u = (Phone.Net.User)tabItem.DataContext;
                    }
                }
            }

        }

        /// <summary>
        /// Reapplies the language to every open tab; each tab's content must be a TalkUserControl.
        /// </summary>
        public void SetLanguage()
        {
            for (int i = 0; i < usersTab.Items.Count; i++)
            {
                TabItem tabItem = (TabItem)usersTab.Items[i];

                TalkUserControl talkUserControl = (TalkUserControl)tabItem.Content;

                talkUserControl.SetLanguage();
            }

        }
    }
}
