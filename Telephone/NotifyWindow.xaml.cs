/*
 * Lists the Core's UserManager.BaseUsers in listBoxNotify and lets the user remove entries through
 * the DeleteUser command. Closing only hides the window unless IsClose was set first, so a single
 * instance can be shown again with ShowW. ShowW places the window to the left of its owner.
 * Depending on config.LanguageSetOrGet, the constructor either calls GetLanguage or applies the
 * localized title.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Phone.Net;

namespace Telephone
{
    /// <summary>
    /// Логика взаимодействия для NotifyWindow.xaml
    /// </summary>
    
    public partial class NotifyWindow : Window
    {
        /// <summary>
        /// While false, Window_Closing cancels the close and hides the window instead.
        /// </summary>
        bool isClose = false;

        UserManager userManager;
        Configuration config;
        Core phone;

        public bool IsClose
        {
            get { return isClose; }
            set { isClose = value; }
        }

        /// <summary>
        /// phone must already have its UserManager and Config set. The list is bound to the
        /// BaseUsers collection itself, so removals through UserManager show up in it.
        /// </summary>
        public NotifyWindow(Core phone)
        {
            this.phone = phone;

            userManager = this.phone.UserManager;
            config = this.phone.Config;

            InitializeComponent();

            listBoxNotify.ItemsSource = userManager.BaseUsers;

            // GetLanguage is empty, so in this case the title from the XAML stays as it is.
            if (config.LanguageSetOrGet)
            {
                GetLanguage();
            }
            else
            {
                SetLanguage();
            }
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (isClose)
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;

                Hide();
            }
        }

        /// <summary>
        /// показывает окно
        /// </summary>
        public void ShowW()
        {
            // Does nothing without an Owner. Example: with Owner.Left 100 and Width 300, l is -200
            // and is clamped to 0, so the window overlaps the owner instead of starting
            // off-screen.
            if (Owner != null)
            {
                double l = Owner.Left - Width;
                if (l < 0)
                {
                    l = 0;
                }
                Left = l;
                Top = Owner.Top;

                Visibility = Visibility.Visible;
                if (WindowState == WindowState.Minimized)
                {
                    WindowState = WindowState.Normal;
                }

                Activate();
            }
        }

        #region SetLanguage ===================

        private void GetLanguage()
        {
        }

        private void SetLanguage()
        {
            this.Title = LocalizationLanguage.L.notifyWindowTitle;
        }
        #endregion
        //============================================================================
        // Window
        //============================================================================

        #region Window Event Handler

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The binding is added only once the window has loaded, so the command has no handler
            // here before that.
            AddCommand(PhoneCommands.DeleteUser, new ExecutedRoutedEventHandler(DeleteUser));
        }

        #endregion

        //============================================================================
        // Service Routines
        //============================================================================
        #region Service Routines

        public void AddCommand(ICommand command, ExecutedRoutedEventHandler method)
        {
            CommandBinding cb = new CommandBinding(command);
            cb.Executed += new ExecutedRoutedEventHandler(method);
            CommandBindings.Add(cb);
        }

        /// <summary>
        /// The command's original source must be a ContentControl, such as a list item, whose
        /// DataContext is a User; otherwise nothing happens.
        /// </summary>
        private void DeleteUser(object sender, ExecutedRoutedEventArgs e)
        {
            if (e.OriginalSource != null)
            {
                if (e.OriginalSource is ContentControl)
                {
                    ContentControl cc = (ContentControl)e.OriginalSource;

                    if (cc.DataContext != null)
                    {

                        if (cc.DataContext is Phone.Net.User)
                        {
                            Phone.Net.User u = (Phone.Net.User)cc.DataContext;

                            if (u != null)
                            {
                                // The notify flag is cleared and the contact is deleted through
                                // Subscribe with false before it is removed from BaseUsers, which
                                // also drops it from the bound list.
                                u.IsNotifyState = false;
                                phone.Subscribe.DeleteContact(u,false);

                                userManager.DeleteFromList(userManager.BaseUsers, u);
                            }
                        }
                    }
                }
            }
        }

        #endregion

        private void butAddUserToNotify_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
