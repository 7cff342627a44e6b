using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;

namespace Telephone
{
    /// <summary>
    /// Стекло Aero. Extends the DWM glass frame into the client area of a shown window; margins of
    /// -1 make the whole window glass. Where glass cannot be had it throws (no dwmapi.dll before
    /// Vista, or desktop composition off), and the callers give the window an opaque background.
    /// </summary>
    public static class VistaGlass
    {
        [StructLayout(LayoutKind.Sequential)]
        struct MARGINS
        {
            public int cxLeftWidth;
            public int cxRightWidth;
            public int cyTopHeight;
            public int cyBottomHeight;
        }

        [DllImport("dwmapi.dll", PreserveSig = false)]
        static extern void DwmExtendFrameIntoClientArea(IntPtr hWnd, ref MARGINS pMarInset);

        [DllImport("dwmapi.dll", PreserveSig = false)]
        [return: MarshalAs(UnmanagedType.Bool)]
        static extern bool DwmIsCompositionEnabled();

        public static void ExtendGlass(Window window, int left, int right, int top, int bottom)
        {
            if (!DwmIsCompositionEnabled())
            {
                throw new InvalidOperationException("Desktop composition is off");
            }

            IntPtr hwnd = new WindowInteropHelper(window).Handle;
            // The WPF surface must be transparent too, or it paints over the glass.
            HwndSource.FromHwnd(hwnd).CompositionTarget.BackgroundColor = Colors.Transparent;

            MARGINS margins = new MARGINS();
            margins.cxLeftWidth = left;
            margins.cxRightWidth = right;
            margins.cyTopHeight = top;
            margins.cyBottomHeight = bottom;
            DwmExtendFrameIntoClientArea(hwnd, ref margins);
        }
    }
}
