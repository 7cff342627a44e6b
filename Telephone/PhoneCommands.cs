using System.Windows.Input;
using Phone.Net;

namespace Telephone
{
    /// <summary>
    /// Команды телефона. PhoneWindow and NotifyWindow bind them with AddCommand; the buttons and
    /// menu items take them through x:Static. The first texts are the built-in language texts;
    /// the windows' SetLanguage replaces them.
    /// </summary>
    public static class PhoneCommands
    {
        public static readonly RoutedUICommand Hold = new RoutedUICommand(LocalizationLanguage.L.butHold_Idle, "Hold", typeof(PhoneCommands));
        public static readonly RoutedUICommand Transfer = new RoutedUICommand(LocalizationLanguage.L.butTransfer, "Transfer", typeof(PhoneCommands));
        public static readonly RoutedUICommand Conference = new RoutedUICommand(LocalizationLanguage.L.buttonConference_Idle, "Conference", typeof(PhoneCommands));
        public static readonly RoutedUICommand EditUser = new RoutedUICommand(LocalizationLanguage.L.labelEditUser, "EditUser", typeof(PhoneCommands));
        public static readonly RoutedUICommand AddUser = new RoutedUICommand(LocalizationLanguage.L.butNewContactToolTip, "AddUser", typeof(PhoneCommands));
        public static readonly RoutedUICommand DeleteUser = new RoutedUICommand(LocalizationLanguage.L.commandDeleteUser, "DeleteUser", typeof(PhoneCommands));
        public static readonly RoutedUICommand MessagerShow = new RoutedUICommand(LocalizationLanguage.L.commandSendMessage, "MessagerShow", typeof(PhoneCommands));
        public static readonly RoutedUICommand Call = new RoutedUICommand(LocalizationLanguage.L.commandCall, "Call", typeof(PhoneCommands));
        public static readonly RoutedUICommand CallWithVideo = new RoutedUICommand(LocalizationLanguage.L.commandCallWithVideo, "CallWithVideo", typeof(PhoneCommands));
    }
}
