/*
 * Dialog that edits SIP access settings in a Phone.Net.Configuration passed in by the caller. The
 * constructor prefills only the password from it and localizes the labels. On load the window
 * tries a glass look and falls back to a plain one. Pressing the access button writes the entered
 * values back into the same configuration object and closes with a true result, so the caller
 * reads the changes from its own instance after ShowDialog.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Telephone
{
    public partial class SipAccessWindow : Window
    {
        Phone.Net.Configuration config;

        public SipAccessWindow(Phone.Net.Configuration config)
        {
            this.config = config;

            InitializeComponent();

            // Must follow InitializeComponent, which creates the password box.
            tbPassword.Password = this.config.SipPassword;

            SetLenguage();
        }
        private void SetLenguage()
        {
            this.Title = Phone.Net.LocalizationLanguage.L.accessWindowTitle;
            labelName.Content = Phone.Net.LocalizationLanguage.L.labelDisplayName;
            labelSIP.Content = Phone.Net.LocalizationLanguage.L.labelSipNumber;
            labelLogin.Content = Phone.Net.LocalizationLanguage.L.labelLogin;
            labelPassword.Content = Phone.Net.LocalizationLanguage.L.labelPassword;
            butAccess.Content = Phone.Net.LocalizationLanguage.L.buttonLogin;
            butCancel.Content = Phone.Net.LocalizationLanguage.L.buttonCancel;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Any left press that reaches this handler starts a window drag, so the borderless
            // body itself can be used to move the window.
            if (e.LeftButton == System.Windows.Input.MouseButtonState.Pressed)
            {
                this.DragMove();
            }
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                labelName.Foreground = Brushes.White;
                labelSIP.Foreground = Brushes.White;
                cbConnectAutomat.Foreground = Brushes.White;
                labelLogin.Foreground = Brushes.White;
                labelPassword.Foreground = Brushes.White;

                this.Background = Brushes.Transparent;
                // Labels are turned white first to suit the transparent glass background; if any
                // step throws, the catch restores a white background with black text so the labels
                // stay readable.
                VistaGlass.ExtendGlass(this, -1, -1, -1, -1);
            }
            catch
            {
                this.Background = Brushes.White;
                labelName.Foreground = Brushes.Black;
                labelSIP.Foreground = Brushes.Black;
                cbConnectAutomat.Foreground = Brushes.Black;
                labelLogin.Foreground = Brushes.Black;
                labelPassword.Foreground = Brushes.Black;
            }
        }

        private void ParseLogin(string login, out string sipId, out string domain)
        {
            sipId = login;
            domain = null;
            if (login != null)
            {
                string[] parse = login.Split('$');
                if (parse != null && parse.Length == 2)
                {
                    sipId = parse[0];
                    domain = parse[1];
                }
            }
        }

        private void butAccess_Click(object sender, RoutedEventArgs e)
        {
            config.EnableConnectAutomat = cbConnectAutomat.IsChecked.Value;
            config.SipID = tbLogin.Text;
            // The user name is given the same value as the SIP ID taken from the login box.
            config.SipUserName = config.SipID;
            config.SipPassword = tbPassword.Password;

            // Setting DialogResult closes a window shown with ShowDialog and returns this value to
            // the caller.
            DialogResult = true;
        }

        private void butCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }

    }
}
