#define TRACE

using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Interop;
using System.Windows.Media.Effects;
using System.Security.Cryptography;
using static Phone.Net.Logger;
using System.Windows.Forms;

namespace Telephone
{
    /// <summary>
    /// Структура для описания режима экрана
    /// </summary>
    public class ScreenViewItem
    {
        /// <summary>
        /// Режим экрана
        /// </summary>
        public ScreenMode Mode { get; set; }


        /// <summary>
        /// Картинка режима
        /// </summary>
        public BitmapImage Image { get; set; }


        /// <summary>
        /// Название режима
        /// </summary>
        public string Comments { get; set; }


        /// <summary>
        /// конструктор
        /// </summary>
        public ScreenViewItem(ScreenMode SMode, string image, string comments)
        {
            // If the image URI fails to load, the exception is swallowed and Image stays null.
            Mode = SMode;
            Comments = comments;
            try
            {                
                Image = new BitmapImage(new Uri(image, UriKind.Relative));                
            }
            catch
            {
            }
        }
    }


    /// <summary>
    /// класс для управлением окна
    /// </summary>
    public class ScreenModel
    {
        public struct Rect
        {
            public double X;
            public double Y;
            public double Width;
            public double Height;
            public Rect(double X, double Y, double Width, double Height)
            {
                this.X = X;
                this.Y = Y;
                this.Width = Width;
                this.Height = Height;
            }

            public Rect(double Width, double Height)
            {
                this.X = 0;
                this.Y = 0;
                this.Width = Width;
                this.Height = Height;
            }
        };
        /// <summary>
        /// Stay at 96 until GetCurrentDPI runs, and fall back to 96 if it fails.
        /// </summary>
        public float DesktopDpiX = 96;
        public float DesktopDpiY = 96;


        /// <summary>
        /// размеры окон
        /// </summary>
        private const int minwidth = 242;
        private const int minHeight = 320;
        private Rect sizeCompact = new Rect(minwidth, minHeight);
        private Rect sizeCompactWithButton = new Rect(minwidth, 490);
        /// <summary>
        /// Both video presets are replaced in the constructor, so the values here are never used.
        /// </summary>
        private Rect sizeCompactVideo = new Rect(minwidth, minHeight);
        private Rect sizeCompactVideoWithButton = new Rect(minwidth, 490);
        /// <summary>
        /// конструктор
        /// </summary>
        public ScreenModel(  Window Window)
        {            
            window = Window;

            // The compact preset is the window's minimum, so no layout can be set smaller than
            // 242x320.
            window.MinWidth = sizeCompact.Width;
            window.MinHeight = sizeCompact.Height;


            // Gives 2 * 320 = 640 by 320.
            sizeCompactVideo.Width = 2 * sizeCompact.Height;
            sizeCompactVideo.Height = sizeCompact.Height;

            // Gives 1.78 * 490 = 872.2 by 490.
            sizeCompactVideoWithButton.Width = 1.78 * sizeCompactWithButton.Height;
            sizeCompactVideoWithButton.Height = sizeCompactWithButton.Height;
        }
        /// <summary>
        /// окно
        /// </summary>
        private Window window;

        /// <summary>
        /// размер, который был последним в режиме пользователя
        /// </summary>
        private Rect lastSizemode;
        /// <summary>
        /// Change reads this as the size to return to when leaving FullScreen, so setting it
        /// changes where the window comes back to.
        /// </summary>
        public Rect LastSizemode
        {
            get { return lastSizemode; }
            set { lastSizemode = value; }
        }

        /// <summary>
        /// The field keeps its value between calls. In User mode not entered from FullScreen, its
        /// width and height are the window's current ones.
        /// </summary>
        private Rect rect; // определяется здесь, чтобы не создавать каждый раз в методе Change

        private bool enablePreviewVideo = false;


        /// <summary>
        /// включение предпросмотра видео
        /// </summary>
        public bool EnablePreviewVideo
        {
            get { return enablePreviewVideo; }
        }

        /// <summary>
        /// режим в котором находтся телефон
        /// </summary>
        private ScreenMode mode = ScreenMode.Compact;
        /// <summary>
        /// Тип окна из compact full и т.д
        /// </summary>
        public ScreenMode SMode
        {
            get { return mode; }
            set { mode = value; }
        }



        /// <summary>
        /// Режим, который был установлен до последней смены режима
        /// </summary>
        private ScreenMode lastMode = ScreenMode.Compact;

        public ScreenMode LastMode
        {
            get { return lastMode; }
        }

        /// <summary>
        /// пременная для определения режима изменения ширины окна при изменении режима (Compact, Full и т.д.)
        /// </summary>
        public bool enablePositionChangeWidth = false;

        public ScreenMode GetModeIfVideo(bool EnableVideo)
        {
            ScreenMode sMode = mode;

            // Compact maps to CompactVideo and CompactWithButton to CompactVideoWithButton. Any
            // other mode is returned unchanged.
            if (mode == ScreenMode.Compact)
            {
                sMode = ScreenMode.CompactVideo;
            }
            else if (mode == ScreenMode.CompactWithButton)
            {
                sMode = ScreenMode.CompactVideoWithButton;
            }
            else if (mode == ScreenMode.FullScreen)
            {
                sMode = ScreenMode.FullScreen;
            }
            return sMode;
        }
        
        public void GetCurrentDPI()
        {
            try
            {
                IntPtr windowHandle = IntPtr.Zero;
                windowHandle = (new System.Windows.Interop.WindowInteropHelper(window)).Handle;

                using (System.Drawing.Graphics formGraphics = System.Drawing.Graphics.FromHwnd(windowHandle))
                {
                    DesktopDpiX = formGraphics.DpiX;
                    DesktopDpiY = formGraphics.DpiY;
                }
            }
            catch (Exception ex)
            {
                // On any failure the defaults are restored, so callers always get a usable DPI.
                DesktopDpiX = 96;
                DesktopDpiY = 96;
                Phone.Net.Logger.Log.Error(this + ".GetCurrentDPI error " + ex.Message);
            }
        }

        /// <summary>
        /// метод, устанавливающий режимы размещения окон
        /// </summary>
        public void Change( ScreenMode mode)
        {
            WindowState state = WindowState.Normal;
            Screen currentScreen;
            IntPtr windowHandle = IntPtr.Zero;
            windowHandle = (new System.Windows.Interop.WindowInteropHelper(window)).Handle;
            currentScreen = Screen.FromHandle(windowHandle);
            Screen mainScreen = Screen.PrimaryScreen;
            // lastMode must be taken before mode is overwritten, because every branch below tests
            // it.
            this.lastMode = this.mode; //запоминаем режим который стоял до режима который мы устанавливаем
            this.mode = mode;           
            // запоминаем предыдущий размер при разворачивании, дд только при разворачивании, потом его запоминаем а если пользователь развернул, свернул, его размеры не менялись, то lastsize = rect, и это даст, что у свернувшегося также разворачивающегося окна будет одинаковый размер
            if (lastMode == ScreenMode.FullScreen)
            {
                rect.X = lastSizemode.X;
                rect.Y = lastSizemode.Y;
                rect.Width = lastSizemode.Width;
                rect.Height = lastSizemode.Height;
            }
            else
            {  // если мы не на разворот, то запоминаем, не определяя его режим, т.к он нам,тут не нужен, прошлое наше значение,чтобы мы, при возрощении режима на любой другой, кроме разворота система знала, к какому размеру стремится
                rect.X = window.Left;
                rect.Y = window.Top;
                rect.Width = window.Width;
                rect.Height = window.Height;
            }
            //запоминаем значение окна, перед его изменением(восстанавливаем если мы поулчаем режим из разворота, и не меняем его,если мы получаем режим с любого другого режима
            //но в любом случае этот размер, будет хранить последний размер окна который мы не использовали, после смены режима, в него мы записываем в любом случае
            lastSizemode = new Rect(rect.X, rect.Y, rect.Width, rect.Height);
            switch (mode)
            {  
                case ScreenMode.Compact: rect.Width = sizeCompact.Width; rect.Height = sizeCompact.Height; state = WindowState.Normal; this.enablePreviewVideo = false;  break;
                case ScreenMode.CompactWithButton: rect.Width = sizeCompactWithButton.Width; rect.Height = sizeCompactWithButton.Height; state = WindowState.Normal; this.enablePreviewVideo = false; break;
                case ScreenMode.CompactVideo: rect.Width = sizeCompactVideo.Width; rect.Height = sizeCompactVideo.Height; state = WindowState.Normal; this.enablePreviewVideo = true; break;
                case ScreenMode.CompactVideoWithButton: rect.Width = sizeCompactVideoWithButton.Width; rect.Height = sizeCompactVideoWithButton.Height; state = WindowState.Normal; this.enablePreviewVideo = true; break;                                                      
                // Position is reset to 0,0 and the size is taken from the screen the window is on,
                // not the primary one.
                case ScreenMode.FullScreen: rect.X = 0; rect.Y = 0; rect.Width = currentScreen.Bounds.Width; rect.Height = currentScreen.Bounds.Height; state = WindowState.Maximized; this.enablePreviewVideo = true; break;
                case ScreenMode.User:
                    if (this.lastMode == ScreenMode.FullScreen)// тогда мы восстанавливаем(если мы не разворачивались -> замешательство)
                    {// если мы выходим не выходим за пределы экрана наш то берем размер нашего окна,
                        // The restored size is clipped so the right and bottom edges stay inside
                        // the screen. Example: X 1500 and width 600 on a 1920 wide screen gives
                        // 2100 > 1920, so the width becomes 420.
                        double lastWidth = lastSizemode.X + lastSizemode.Width;
                        if (lastWidth > currentScreen.Bounds.Width)
                        {
                            lastWidth = currentScreen.Bounds.Width - lastSizemode.X;
                        }
                        else
                        {
                            lastWidth = lastSizemode.Width;
                        }


                        double lastHeight = lastSizemode.Y + lastSizemode.Height;
                        if (lastHeight > currentScreen.Bounds.Height)
                        {
                            lastHeight = currentScreen.Bounds.Height - lastSizemode.Y;
                        }
                        else
                        {
                            lastHeight = lastSizemode.Height;
                        }

                        this.rect.Width = lastWidth;

                        this.rect.Height = lastHeight;                        
                    }
                    state = WindowState.Normal; this.enablePreviewVideo = true;
                    
                    break;
            }

            


            bool breset = false;// это решение проблемы, при сжатии окна (развернутого) во время ожидания, чтобы не он меняло значение свое, а только при нажатии на какую-либо клавишу
            // When the new size is smaller in both dimensions, the size is applied before the
            // move. Otherwise it is applied after the move. The closing note ties this order to
            // the window jumping between sizes.
            if (this.lastSizemode.Width > rect.Width && this.lastSizemode.Height > rect.Height)
            {
                breset = true;
            }



            
            if (breset)
            {

                window.Width = rect.Width;
                window.Height = rect.Height;
            }

            // The left edge shifts by the width change so the right edge stays put. Example: X
            // 1000, old width 640, new width 242 gives Left 1398, and the right edge stays at
            // 1640.
            if (enablePositionChangeWidth && lastMode != ScreenMode.FullScreen)
            {
               
                
                    double DifferenceWidthLast = lastSizemode.Width - rect.Width;

                    double d = rect.X + DifferenceWidthLast;
                    if (d < 0)
                    {
                        d = 0;
                    }


                    // On a non-primary screen past the primary's width, an overflowing position is
                    // right-aligned to primary width plus current screen width. Otherwise it is
                    // right-aligned to the current screen's width.
                    if (rect.X > mainScreen.Bounds.Width && (!currentScreen.Primary))
                    {
                        if (d > mainScreen.Bounds.Width)
                        {
                            d = mainScreen.Bounds.Width + currentScreen.Bounds.Width - rect.Width;
                        }
                    }
                    else
                    {
                        if (d > mainScreen.Bounds.Width)
                        {
                            d = currentScreen.Bounds.Width - rect.Width;
                        }
                    }
                window.Left = d;
                


            }
            else window.Left = rect.X;


            window.Top = rect.Y;
            if (!breset)
            {
                window.Width = rect.Width;
                window.Height = rect.Height;
            }

            
            // The state is set only after the bounds, so Maximized is applied last.
            window.WindowState = state;



            // это всё для того если мы пользовались окном после развертывания и мы опять заходим в режим развертывания, он у нас И из последнего размера рамоер окна берет, и перемещение устанавливается, а после этого он применяет размер полноэкранный и мы видим, присутствие тряски окна и мгновенного показа сначала одного окна, потом полноэкранного, и тут можем сделать так, если это условие соблюдается, качаем обратный размер сижу, и так как мы пользуемся, к примеру 190x100, опять заходим в развернутый вид(который мы закрывали и делевали также в меньший размер) он нам показывает 600x400 края достигла, начинается тряска, подергивание, мы это убираем, если выполняются эти 2 условия
        }


        private bool InInterval(double L, double x, double dx)
        {
            // Both ends are inclusive: L ± dx still matches.
            return (((x >= L - dx) && (x <= L + dx)));
        }


        /// <summary>
        /// проверка текущего окна на соответствие одному из 4 режимов
        /// </summary>
        public bool FittingSize(double width, double height, out ScreenMode m)
        {
            m = ScreenMode.User;
            bool b = false;
            // dy is the height tolerance and dx is the width tolerance.
            double dy = 10;
            double dx = 20;
            // Checks run in this order and the first match wins. With presets 242x320, 640x320,
            // 872.2x490 and 242x490 the tolerance ranges do not overlap. FullScreen is never
            // reported. With no match the result is false and User.
            if ((InInterval(sizeCompact.Width, width, dx)) && (InInterval(sizeCompact.Height, height, dy)))
            {
                b = true;
                m = ScreenMode.Compact;
            }
            else
                if ((InInterval(sizeCompactVideo.Width, width, dx)) && (InInterval(sizeCompactVideo.Height, height, dy)))
                {
                    b = true;
                    m = ScreenMode.CompactVideo;
                }
                else
                    if ((InInterval(sizeCompactVideoWithButton.Width, width, dx)) && (InInterval(sizeCompactVideoWithButton.Height, height, dy)))
                    {
                        b = true;
                        m = ScreenMode.CompactVideoWithButton;
                    }
                    else
                        if ((InInterval(sizeCompactWithButton.Width, width, dx)) && (InInterval(sizeCompactWithButton.Height, height, dy)))
                        {
                            b = true;
                            m = ScreenMode.CompactWithButton;
                        }


            return b;
        }

    }
}
