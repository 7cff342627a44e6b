/*
 * Window whose behavior comes entirely from its markup, which the constructor loads.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telephone
{
    public partial class ContactWindow : Window
    {
        public ContactWindow()
        {
            InitializeComponent();
        }
    }
}
