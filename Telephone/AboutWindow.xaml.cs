using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.IO;
using System.Reflection;

namespace Telephone
{
    /// <summary>
    /// Логика взаимодействия для AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        /// <summary>
        /// enableLogo alone is not enough: with a null logo the special panel stays hidden, and
        /// title and text are never applied to it.
        /// </summary>
        public AboutWindow(bool enableLogo, ImageSource logo, string title, string text)
        {
            // Must run before the assignments below, because the named controls they set are
            // created by it.
            InitializeComponent();

            this.labelProductName.Text = AssemblyProduct;
            this.labelVersion.Text = String.Format("Version {0}", AssemblyVersion);
            this.labelCopyright.Text = AssemblyCopyright;
            this.labelCompanyName.Text = AssemblyCompany;
            this.textBoxDescription.Text = AssemblyDescription;

            // Hidden rather than Collapsed, so the logo panel keeps its layout space even when it
            // is not shown.
            textBlockSpecial.Visibility = Visibility.Hidden;
            imageLogo.Visibility = Visibility.Hidden;
            borderSpecially.Visibility = Visibility.Hidden;
            textBlockSpecialText.Visibility = Visibility.Hidden;

            if (enableLogo && logo != null)
            {
                textBlockSpecial.Text = title;
                textBlockSpecialText.Text = text;
                
                textBlockSpecial.Visibility = Visibility.Visible;
                textBlockSpecialText.Visibility = Visibility.Visible;
                
                imageLogo.Visibility = Visibility.Visible;
                borderSpecially.Visibility = Visibility.Visible;

                imageLogo.Source = logo;
            }
        }

        #region Assembly Attribute Accessors

        public string AssemblyTitle
        {
            get
            {
                // The false argument skips inherited attributes; only the first matching attribute
                // is used.
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyTitleAttribute), false);
                if (attributes.Length > 0)
                {
                    AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)attributes[0];
                    // An empty or missing Title falls through to the file name of the assembly's
                    // CodeBase without its extension, so a code base ending in "Telephone.exe"
                    // yields "Telephone".
                    if (titleAttribute.Title != "")
                    {
                        return titleAttribute.Title;
                    }
                }
                return System.IO.Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().CodeBase);
            }
        }

        public string AssemblyVersion
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        public string AssemblyDescription
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyDescriptionAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyDescriptionAttribute)attributes[0]).Description;
            }
        }

        public string AssemblyProduct
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyProductAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyProductAttribute)attributes[0]).Product;
            }
        }

        public string AssemblyCopyright
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCopyrightAttribute)attributes[0]).Copyright;
            }
        }

        public string AssemblyCompany
        {
            get
            {
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false);
                if (attributes.Length == 0)
                {
                    return "";
                }
                return ((AssemblyCompanyAttribute)attributes[0]).Company;
            }
        }
        #endregion

    }
}
