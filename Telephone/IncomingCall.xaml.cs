using System;
using System.Windows;
using System.Security.Principal;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls;
using UsbPhoneInterface;

using Phone.Net;
using static Phone.Net.Library;
using static Phone.Net.LocalizationLanguage;

namespace Telephone
{
    /// <summary>
    /// Логика взаимодействия для IncomingCall.xaml
    /// </summary>
    public partial class IncomingCall : Window
    {
        private Core phone;
        private bool isClose = false;
        private PhoneWindow phoneWindow = null;
        private bool acceptCall = false;
        private bool declineCall = false;
        private double x = 0, y = 0;

        public bool IsClose
        {
            get { return isClose; }
            set { isClose = value; }
        }

        public static readonly DependencyProperty CallProperty = DependencyProperty.Register("Call", typeof(Session), typeof(IncomingCall));
        public Session Call
        {
            get { return (Session)this.GetValue(CallProperty); }
            set
            {
                if (Call != null)
                {
                    Call.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(Call_PropertyChanged);
                }
                this.SetValue(CallProperty, value);
                if (Call != null)
                {
                    Call.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Call_PropertyChanged);
                }
            }
        }

        public bool AcceptCall
        {
            get { return acceptCall; }
            set { acceptCall = value; }
        }

        public bool DeclineCall
        {
            get { return declineCall; }
            set { declineCall = value; }
        }

        public IncomingCall(Core Core, PhoneWindow win)
        {
            phone = Core;
            phoneWindow = win;
            InitializeComponent();
            // Запоминаем координаты окна до того как оно станет невидимым (для правильной коррекции позиции при следующей посылке события)
            x = Left; y = Top;
            // When the flag is true, captions flow from the XAML into L (for example,
            // L.buttonCancel becomes "Decline"). Otherwise the strings in L overwrite the XAML
            // captions.
            if (phone.Config.LanguageSetOrGet == true)
                GetLanguage();
                else  SetLanguage();
        }

        /// <summary>
        /// Показывает входящий звонок в окне
        /// </summary>
        /// <param name="session"></param>
        public void AddIncCall(Session session)
        {
            /// Если происходит новый звонок после события "Return call", нужно чтобы workerThread корректно срабатывал (т.е. acceptCall = false)
            acceptCall = false;
            declineCall = false;
            // Hidden keeps the button's layout space, so the other buttons do not shift when video
            // is off.
            if (phone.Config.EnableVideo == false) butVideoCallAccept.Visibility = Visibility.Hidden;
            else butVideoCallAccept.Visibility = Visibility.Visible;
            Call = session;
            // Загружаем фото в окно
            mainGrid.DataContext = Call;

            User user = phone.UserManager.FindUser(phone.UserManager.Notebook, Call.Number);

            // The photo is cleared when there is no contact or no photo, so the previous caller's
            // picture never stays in the reused window.
            if (user != null && user.Foto != null)
                imageContactPhoto.Source = user.Foto;
            else imageContactPhoto.Source = null;

            // This restores the position captured in the constructor before the window was first
            // hidden.
            Left = x; Top = y;
            Activate();
        }

        /// <summary>
        /// Решение пользователя: отклонить звонок
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void butDecline_Click(object sender, RoutedEventArgs e)
        {
           // This handler does not close the window; Call_PropertyChanged closes it once the
           // session reaches SP_SS_TERMINATED.
           declineCall = true;
           if (Call != null)
            {  
                phone.TerminateCall(Call.Id);
            }
            
        } 

        /// <summary>
        /// Закрыть (скрыть) окно, отключить рингтоны вызова IncomingCall
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            phoneWindow.StopSound(PhoneWindow.SoundType.rington);
            imageContactPhoto.Source = null;

            if (phone.Config.EnableWatcherRegime == true)
                phone.EnableDynamicMute = false;
            // Завершаем звонок с сервера, если пользователь закрыл это окно из-за времени ожидания/"DND"/... 
            if (acceptCall == false && Call != null) phone.TerminateCall(Call.Id);   
            // The window is reused between calls: unless IsClose is set, closing is cancelled and
            // the window is only hidden, so fields such as acceptCall carry over until AddIncCall
            // resets them.
            if (isClose)
            {
                e.Cancel = false;
            }
            else
            {
                e.Cancel = true;

                try { Hide(); }
                catch { Logger.ShowError("Error in Microsoft.Net. Please Update Microsoft .Net on version 3.5 SP1"); }
            }
        }

        private void Window_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // DragMove throws if the left button is no longer pressed, so that failure is ignored.
            try { DragMove(); }
            catch
            { }
        }
        private LinearColorKeyFrame ColorTime(System.Windows.Media.Color color, double time)
        {
            LinearColorKeyFrame frame = new LinearColorKeyFrame(color,
                                        KeyTime.FromTimeSpan(TimeSpan.FromSeconds(time)));
            return (frame);
        }
        private System.Windows.Media.SolidColorBrush animatedBrush 
                                            = new System.Windows.Media.SolidColorBrush();
        private Storyboard storyboard = new Storyboard();
        private void colorAnimation()
        {
            ColorAnimationUsingKeyFrames animation = new ColorAnimationUsingKeyFrames();
            animation.RepeatBehavior = RepeatBehavior.Forever;
            animation.AutoReverse = true;
            // The color goes from red to yellow by 0.4 s and holds until 0.8 s. AutoReverse then
            // plays it back, giving a 1.6 s cycle that repeats forever. Both colors use alpha 180.
            animation.Duration = TimeSpan.FromSeconds(0.8);
            System.Windows.Media.Color color1 = System.Windows.Media.Color.FromArgb(180, 255, 0, 0);
            System.Windows.Media.Color color2 = System.Windows.Media.Color.FromArgb(180, 255, 255, 0);
            animation.KeyFrames.Add(ColorTime(color1, 0.0));
            // With all control points at zero, the spline keyframe moves linearly.
            animation.KeyFrames.Add(new SplineColorKeyFrame(color2, KeyTime.FromTimeSpan
                                    (TimeSpan.FromSeconds(0.4)), new KeySpline(0.0, 0.0, 0.0, 0.0)));
            animatedBrush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
        }   
        /// <summary>
        /// Решение пользователя: принять звонок
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public void butAccept_Click(object sender, RoutedEventArgs e)
        {
            // A voice answer always turns video sending off, even if Call is null.
            phone.EnableVideoSend = false;
            
            if(Call != null)
            {
                if (Call.Answered())
                {                                                            
                    // This must be set before Close() below, because Window_Closing terminates any
                    // call whose acceptCall is still false. If Answered() returns false, the call
                    // is ended on close.
                    acceptCall = true;
                }
                      
            }
            this.Close();
        }

        /// <summary>
        /// Закрывает окно
        /// </summary>
        private void OnClose()
        {
            this.Close();
        }

        /// <summary>
        /// Закрыть окно, если звонок завершился/отменился/отклонен
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Call_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Close is queued on the window's Dispatcher rather than called directly, so it runs
            // on the window's thread.
            if (sender != null && sender is Session)
            {
                Session call = sender as Session;
                // Окно закрывается, когда звонок перешёл в состояние SP_SS_TERMINATED
                if (call != null && call.Status == SP_SessionStatus.SP_SS_TERMINATED)
                    this.Dispatcher.BeginInvoke(new Procedure(OnClose));
            }
        }

        /// <summary>
        /// Решение пользователя: открыть видеоокно и принять видеовызов
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void butVideoCallAccept_Click(object sender, RoutedEventArgs e)
        {
            if (Call != null)
            {             
                // This is set before Answered() so the video-send flag is already in place when
                // the call is answered.
                phone.EnableVideoSend = true;
                if (Call.Answered())
                {                    
                    // As with voice answer, acceptCall must be true before Close() so that
                    // Window_Closing does not terminate the call it just answered.
                    acceptCall = true;
                    if (phoneWindow != null)
                    {
                        phoneWindow.SetVideoMode();
                    }
                }

            }
            this.Close();
        }

        private void GetLanguage()
        {
            if (butAccept.Content != null)
                L.buttonAswerCall_Idle = butAccept.Content.ToString();
            else L.buttonAswerCall_Idle = null;
            if (butVideoCallAccept.Content != null)
                L.butVideoCallAccept = butVideoCallAccept.Content.ToString();
            else L.butVideoCallAccept = null;

            if (butDecline.Content != null)
                L.buttonCancel = butDecline.Content.ToString();
            else L.buttonCancel = null;

            if (labelIncoming.Text != null)
                L.labelIncoming = labelIncoming.Text.ToString();
            else L.labelIncoming = null;

            if (this.Title != null)
                L.incomingCallWindowTitle = this.Title.ToString();
            else L.incomingCallWindowTitle = null;
        }
        private void SetLanguage()
        {
            butAccept.Content = L.buttonAswerCall_Idle;
            butVideoCallAccept.Content = L.butVideoCallAccept;
            butDecline.Content = L.buttonCancel;
            labelIncoming.Text = L.labelIncoming;
            this.Title = L.incomingCallWindowTitle;
        }
    }
}
