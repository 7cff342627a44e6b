/*
 * Login dialog in which the user picks a provider from cbProviders, enters web credentials and
 * proxy settings, and writes them into the shared Configuration when the access button is pressed.
 * The constructor either copies the XAML captions into LocalizationLanguage.L or applies captions
 * from it, depending on config.LanguageSetOrGet. On load the saved provider index is selected
 * again and Fill copies that provider's stored login and password into the fields, as it does on
 * every later selection change. butAccess_Click validates the input, stores the values and closes
 * the dialog with a true result.
 */
namespace Telephone
{
    using System;
    using System.Windows;
    using System.Windows.Input;
    using Phone.Net;
    using System.Windows.Media;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for AccessWindow.xaml
    /// </summary>
    public partial class AccessWindow : Window
    {
        /// <summary>
        /// Configuration supplied by the caller, which this window both reads and writes.
        /// </summary>
        private Configuration config=null;
        public AccessWindow(Configuration config)
        {
            this.config = config;
            InitializeComponent();

            if (config.LanguageSetOrGet)
                GetLanguage();
            else
                SetLanguage();
        }

        /// <summary>
        /// Copies the captions defined in XAML into LocalizationLanguage.L, storing null wherever a
        /// caption is null; only six strings are read back here.
        /// </summary>
        private void GetLanguage()
        {
            
            if (labelLogin.Content == null) { LocalizationLanguage.L.labelLogin = null; } else { LocalizationLanguage.L.labelLogin = labelLogin.Content.ToString(); }
            if (labelPassword.Content == null) { LocalizationLanguage.L.labelPassword = null; } else { LocalizationLanguage.L.labelPassword = labelPassword.Content.ToString(); }
            if (labelProvider.Content == null) { LocalizationLanguage.L.labelProvider = null; } else { LocalizationLanguage.L.labelProvider = labelProvider.Content.ToString(); }
            if (Title == null) { LocalizationLanguage.L.accessWindowTitle = null; } else { LocalizationLanguage.L.accessWindowTitle = Title.ToString(); }
            if (butAccess.Content == null) { LocalizationLanguage.L.buttonLogin = null; } else { LocalizationLanguage.L.buttonLogin = butAccess.Content.ToString(); }
            if (butCancel.Content == null) { LocalizationLanguage.L.buttonCancel = null; } else { LocalizationLanguage.L.buttonCancel = butCancel.Content.ToString(); }
        }

        private void SetLanguage()
        {
            this.labelLogin.Content = Phone.Net.LocalizationLanguage.L.labelLogin;
            this.labelPassword.Content = Phone.Net.LocalizationLanguage.L.labelPassword;
            this.labelProvider.Content = Phone.Net.LocalizationLanguage.L.labelProvider;
            this.Title = Phone.Net.LocalizationLanguage.L.accessWindowTitle;
            this.butAccess.Content = Phone.Net.LocalizationLanguage.L.buttonLogin;
            this.butCancel.Content = Phone.Net.LocalizationLanguage.L.buttonCancel;
            // The proxy login and password labels reuse the labelLogin and labelPassword strings
            // of the main fields.
            this.labelLogin1.Text = Phone.Net.LocalizationLanguage.L.labelLogin;
            this.labelPasw1.Text = Phone.Net.LocalizationLanguage.L.labelPassword;
            this.cbSaveWebAccess.Content = Phone.Net.LocalizationLanguage.L.cbSaveWebAccess;
            this.chbEnableProxyAut.Content = Phone.Net.LocalizationLanguage.L.chbEnableProxyAut;
            this.expanderProxy.Header = Phone.Net.LocalizationLanguage.L.expanderProxy;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // If extending the glass frame throws, the window falls back to a white background
            // with black foreground on its labels and check boxes.
            try { VistaGlass.ExtendGlass(this, -1, -1, -1, -1); }
            catch //старая ОС
            { 
                Background = Brushes.White;
                expanderProxy.Foreground = Brushes.Black ;
                labelLogin.Foreground = Brushes.Black;
                labelPassword.Foreground = Brushes.Black;
                labelProvider.Foreground = Brushes.Black;
                chbEnableProxyAut.Foreground = Brushes.Black;
                labelLogin1.Foreground = Brushes.Black;
                labelPasw1.Foreground = Brushes.Black;
                cbSaveWebAccess.Foreground = Brushes.Black;
            }
            // The saved index is applied only when providers exist and it is below the combo's
            // item count. Fill is also called directly, so the fields are filled even if the
            // assignment leaves the selection unchanged and raises no SelectionChanged.
            if (config.Providers.Count > 0 && config.SelectIndexProvider < cbProviders.Items.Count)
            {
                cbProviders.SelectedIndex = config.SelectIndexProvider;
                Fill();
            }
        }

        private void butAccess_Click(object sender, RoutedEventArgs e)
        {
            // Checks run in the order provider, login, password; the first empty one shows an
            // error built from the window title, mes_EmptyParam and that field's label, and the
            // dialog stays open.
            if (cbProviders.SelectedIndex < 0) { Logger.ShowError(Title + ". " + LocalizationLanguage.L.mes_EmptyParam + " " + labelProvider.Content); return; }
            if (String.IsNullOrEmpty(tbLogin.Text)) { Logger.ShowError(Title + ". " + LocalizationLanguage.L.mes_EmptyParam + " " + labelLogin.Content); return; }
            if (String.IsNullOrEmpty(tbPassword.Password)) { Logger.ShowError(Title + ". " + LocalizationLanguage.L.mes_EmptyParam + " " + labelPassword.Content); return; }
            config.EnableSaveWebAccess = cbSaveWebAccess.IsChecked.Value;
            config.Prox_password = tbProxyPasw.Password;
            // One check box sets both the proxy flag and the proxy-authorization flag.
            config.EnableProxy = config.EnableProxyAutorization = chbEnableProxyAut.IsChecked.Value;
            config.Proxy_username = tbProxyLogin.Text;

            // The combo index is reused to address config.Providers, so both must list providers
            // in the same order.
            int index = cbProviders.SelectedIndex;

            config.SelectProvider = (Provider)cbProviders.SelectedItem;
            config.SelectIndexProvider = index;


            config.Providers[index].Web_login = tbLogin.Text;
            config.Providers[index].Web_password = tbPassword.Password;
            
            // Setting DialogResult closes the window and makes ShowDialog return true.
            this.DialogResult = true;
        }

        
        private void cbProviders_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Fill();
        }

        private void Fill()
        {
            // tbLogin can still be null if SelectionChanged fires while InitializeComponent is
            // building the controls.
            if (cbProviders.SelectedItem != null && tbLogin != null)
            {

                // config.SelectProvider changes as soon as the selection does, before any
                // validation in butAccess_Click.
                config.SelectProvider = (Provider)cbProviders.SelectedItem;
                
                // Null stored credentials clear the fields instead of leaving the previous
                // provider's values in place.
                if (config.SelectProvider.Web_login != null)
                    tbLogin.Text = config.SelectProvider.Web_login;
                else
                    tbLogin.Text = "";

                if (config.SelectProvider.Web_password != null)
                    tbPassword.Password = config.SelectProvider.Web_password;
                else
                    tbPassword.Password = "";
            }
         }


        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is called only while the left button is down, since it throws otherwise.
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                DragMove();
            }
        }
    }
}
