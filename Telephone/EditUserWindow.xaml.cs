/*
 * Dialog for adding or editing a contact. The User is bound to the UserInfo panel, and Save puts
 * it into the Notebook list and keeps BaseUsers in step with the BLF check box, subscribing or
 * unsubscribing through phone.Subscribe. isNewUser sets the title and decides whether the first
 * save adds the user to Notebook; it is cleared after that save. Every edit handler re-enables
 * Save, and saving disables it again. Delete asks for confirmation, removes the contact from both
 * lists and closes the window.
 */
namespace Telephone
{
    using System.Windows;
    using Phone.Net;
    using System.Windows.Controls;
    using System.ComponentModel;
    using System.Windows.Forms;

    /// <summary>
    /// Interaction logic for EditUserWindow.xaml
    /// </summary>
    public partial class EditUserWindow : Window
    {
        /// <summary>
        /// Default delete prompt. SetLanguage replaces it with the localized text, and GetLanguage
        /// copies it into LocalizationLanguage.L.
        /// </summary>
        private string infoDelete = "Вы точно хотите удалить абонента из своего списка контактов?";
        private User user;
        /// <summary>
        /// True while the next save must still add the user to Notebook.
        /// </summary>
        private bool isNewUser;
        UserManager userManager;
        Configuration config;
        Core phone;

        public EditUserWindow(Core phone ,User User, bool IsNewUser)
        {
            this.phone = phone;
            this.user = User;
            // userManager and config are taken from phone, so this window works on the lists and
            // settings that phone holds.
            this.userManager = phone.UserManager;
            isNewUser = IsNewUser;
            this.config = phone.Config;
            InitializeComponent();
            this.UserInfo.DataContext = user;

            if (config.LanguageSetOrGet) GetLanguage();
            else SetLanguage();



            // Delete is shown only when a user was passed in. This runs before a blank User is
            // created below, so a new empty contact gets no Delete button.
            if (user != null) this.butDel.Visibility = Visibility.Visible; 
            else this.butDel.Visibility = Visibility.Collapsed;

            if (isNewUser)
            {
                // With no user given, a blank User is created and bound instead, and Save stays
                // disabled until a field changes.
                if (user == null) { user = new User(); this.butSave.IsEnabled = false; }
                else
                    this.butSave.IsEnabled = true;
                this.UserInfo.DataContext = user;

                this.Title = LocalizationLanguage.L.editWindowTitle_Add;
                this.butSave.Visibility = Visibility.Visible;
            }
            else
            {
                // SetLanguage assigned the Add title earlier; it is overwritten here with the Add
                // or Edit title.
                this.Title =  LocalizationLanguage.L.editWindowTitle_Edit;
                this.butSave.Visibility = Visibility.Visible;
                // An existing contact starts with Save disabled until something is edited.
                this.butSave.IsEnabled = false;
            }        
        }

        private void butSave_Click(object sender, RoutedEventArgs e)
        {
            // Disabled first, so a second click does nothing until another edit re-enables it.
            butSave.IsEnabled = false;
            Options.ApplyChangeProperty1(grid1); 

            if (isNewUser == true)
            { 
                // Only the first save of a new contact adds it to Notebook; clearing isNewUser
                // stops repeated adds on later saves.
                userManager.AddToList(userManager.Notebook, user);
                isNewUser = false;
            }
            // An existing entry opened without a user has nothing to save.
            if (user == null) return;

            // With BLF checked, the user is marked to resend its subscription and is added to
            // BaseUsers unless an entry with the same SipNumber is already there, so the number
            // never appears twice.
            if (chBoxBLF.IsChecked.Value)
            {
                user.ReSendSubscribe = true;
                User FindUser; //Ищем нет ли в основном списке пользователя.
                FindUser = userManager.FindUser(userManager.BaseUsers, user.SipNumber);
                if (FindUser == null) userManager.AddToList(userManager.BaseUsers, user);
            }
            else
            {
                // With BLF unchecked, if BaseUsers has an entry with this SipNumber, DeleteContact
                // is called on that entry and the user is removed from BaseUsers; otherwise
                // nothing changes.
                User FindUser;
                FindUser = userManager.FindUser(userManager.BaseUsers, user.SipNumber);
                if (FindUser != null)
                {
                    phone.Subscribe.DeleteContact(FindUser, false);
                    userManager.DeleteFromList(userManager.BaseUsers, user);
                }
            }
        }

        private void butClose_Click(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }

        private void butDel_Click(object sender, RoutedEventArgs e)
        {

            // The prompt shows the contact's name in quotes. Delete is visible only when a user
            // was passed in, so user is set here.
            if (System.Windows.MessageBox.Show(infoDelete + " '"+ user.Name +"'", LocalizationLanguage.L.MessageHeader_Question, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
            {
                // The contact is unsubscribed and removed from both BaseUsers and Notebook before
                // DialogResult false closes the window.
                phone.Subscribe.DeleteContact(user, false);
                userManager.DeleteFromList(userManager.BaseUsers, user);
                userManager.DeleteFromList(userManager.Notebook, user);
                this.DialogResult = false;
            }
        }

        private void textAbonentName_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit to the name, pickup or BLF controls re-enables Save.
            this.butSave.IsEnabled = true;
        }



        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
         
        }



        private void checkPickup_Checked(object sender, RoutedEventArgs e)
        {
            this.butSave.IsEnabled = true;
        }

        private void checkPickup_Unchecked(object sender, RoutedEventArgs e)
        {
            this.butSave.IsEnabled = true;
        }

        /// <summary>
        /// Stores the XAML captions and the default delete prompt in LocalizationLanguage.L, saving
        /// the window title as the Add title.
        /// </summary>
        private void GetLanguage()
        {
            if (Title == null) { LocalizationLanguage.L.editWindowTitle_Add = null; } else { LocalizationLanguage.L.editWindowTitle_Add = Title.ToString(); }
            if (labelName.Text == null) { LocalizationLanguage.L.labelAbonentName = null; } else { LocalizationLanguage.L.labelAbonentName = labelName.Text.ToString(); }
            if (labelSipNumber.Text == null) { LocalizationLanguage.L.labelSipNumber = null; } else { LocalizationLanguage.L.labelSipNumber = labelSipNumber.Text.ToString(); }
            if (butClose.Content == null) { LocalizationLanguage.L.butMenuClose = null; } else { LocalizationLanguage.L.butMenuClose = butClose.Content.ToString(); }
            if (butDel.Content == null) { LocalizationLanguage.L.buttonDelete = null; } else { LocalizationLanguage.L.buttonDelete = butDel.Content.ToString(); }
            if (butSave.Content == null) { LocalizationLanguage.L.buttonSave = null; } else { LocalizationLanguage.L.buttonSave = butSave.Content.ToString(); }
            if (infoDelete == null) { LocalizationLanguage.L.infoDeleteAbonent = null; } else { LocalizationLanguage.L.infoDeleteAbonent = infoDelete.ToString(); }
        }

        private void SetLanguage()
        {
            this.Title = Phone.Net.LocalizationLanguage.L.editWindowTitle_Add;
            this.labelName.Text = Phone.Net.LocalizationLanguage.L.labelAbonentName;
            this.labelSipNumber.Text = Phone.Net.LocalizationLanguage.L.labelSipNumber;
            this.butClose.Content = Phone.Net.LocalizationLanguage.L.butMenuClose;
            this.butDel.Content = Phone.Net.LocalizationLanguage.L.buttonDelete;
            this.butSave.Content = Phone.Net.LocalizationLanguage.L.buttonSave;
            this.infoDelete = Phone.Net.LocalizationLanguage.L.infoDeleteAbonent;
            this.labelBLF.Text = Phone.Net.LocalizationLanguage.L.labelBLF;
        }

        private void chBoxBLF_Checked(object sender, RoutedEventArgs e)
        {
            this.butSave.IsEnabled = true;
        }

        private void chBoxBLF_Unchecked(object sender, RoutedEventArgs e)
        {
            this.butSave.IsEnabled = true;
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            // WinForms dialog limited to png, jpg and bmp files; RestoreDirectory puts the working
            // directory back after the dialog closes.
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "image|*.png;*.jpg;*.bmp";
            openFileDialog.RestoreDirectory = true;
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // The chosen path is passed to user.SetFoto only when a user is present.
                if (!string.IsNullOrEmpty(openFileDialog.FileName))
                {
                    if(this.user!=null)
                        this.user.SetFoto(openFileDialog.FileName);
                }
            }
        }

        private void buttonClearImage_Click(object sender, RoutedEventArgs e)
        {
            if (this.user != null) this.user.ClearFoto();
        }

    }
}
