/*
 * Keypad control that scales its own font to its rendered height, so the digit text grows and
 * shrinks with the control.
 */
using System.Windows;
using System.Windows.Controls;

namespace Telephone
{
    /// <summary>
    /// Interaction logic for KeyPadDigitalControl.xaml
    /// </summary>
    public partial class KeyPadDigitalControl : UserControl
    {
        private static double defaultCoefficient = 6;

        /// <summary>
        /// Registered with the default of 6; a larger coefficient gives smaller text for the same
        /// height.
        /// </summary>
        public static readonly System.Windows.DependencyProperty FontSizeCoefficientProperty =
          System.Windows.DependencyProperty.Register(
                "FontSizeCoefficient",
                typeof(double), typeof(KeyPadDigitalControl), new PropertyMetadata(defaultCoefficient));

        public double FontSizeCoefficient
        {
            get { return (double)this.GetValue(FontSizeCoefficientProperty); }
            set { this.SetValue(FontSizeCoefficientProperty, value); }
        }

        public KeyPadDigitalControl()
        {
            InitializeComponent();
        }



        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);

            double h = sizeInfo.NewSize.Height;
            // Font size is the height divided by the coefficient, with a floor of 5: a height of
            // 60 with coefficient 6 gives 10, while a height of 24 gives 4 and is raised to 5.
            double em = h / (FontSizeCoefficient);
            if (em < 5)
            {
                em = 5;
            }
            FontSize = em;
        }
    }
}
