/*
 * Window whose close action hides it instead of closing it, unless IsClose was set first.
 */
namespace Telephone
{
    using System.Windows;
    using System.ComponentModel;

    /// <summary>
    /// Interaction logic for TrayWindow.xaml
    /// </summary>
    public partial class TrayWindow : Window
    {
        /// <summary>
        /// Must be true before Close for the window to actually close; otherwise Window_Closing
        /// cancels the close and hides the window.
        /// </summary>
        public bool IsClose;

        public TrayWindow()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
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
    }
}
