using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Phone.Net;

namespace Telephone
{
    /// <summary>
    /// Диалоги драйвера веб-камеры. A hidden Video for Windows capture window, child of the owner,
    /// is connected to the capture driver at the camera's index; ShowDialog sends it one of the
    /// driver dialog messages: 1065 video format, 1066 video source, 1067 video display,
    /// 1070 video compression (WM_CAP_DLG_*). Dispose disconnects the driver and destroys the
    /// window.
    /// </summary>
    public class WebCameraDialog
    {
        private const int WM_CAP_START = 0x0400;
        private const int WM_CAP_DRIVER_CONNECT = WM_CAP_START + 10;
        private const int WM_CAP_DRIVER_DISCONNECT = WM_CAP_START + 11;
        private const int WS_CHILD = 0x40000000;

        IntPtr hWndCap;
        bool connected;

        [DllImport("avicap32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr capCreateCaptureWindowW(string lpszWindowName, int dwStyle, int x, int y, int nWidth, int nHeight, IntPtr hWndParent, int nID);

        [DllImport("user32.dll")]
        private static extern IntPtr SendMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hWnd);

        public WebCameraDialog(Window owner, int index)
        {
            IntPtr parent = new WindowInteropHelper(owner).Handle;
            hWndCap = capCreateCaptureWindowW("WebCameraDialog", WS_CHILD, 0, 0, 0, 0, parent, 0);
            if (hWndCap != IntPtr.Zero)
            {
                connected = SendMessage(hWndCap, WM_CAP_DRIVER_CONNECT, (IntPtr)index, IntPtr.Zero) != IntPtr.Zero;
            }
            if (!connected)
            {
                Logger.Log.Error(this + " camera driver " + index + " not connected");
            }
        }

        /// <summary>
        /// Shows the driver dialog with the given message number; modal to the owner. Nothing is
        /// shown when the driver could not be connected.
        /// </summary>
        public void ShowDialog(int id)
        {
            if (connected)
            {
                SendMessage(hWndCap, id, IntPtr.Zero, IntPtr.Zero);
            }
        }

        public void Dispose()
        {
            if (connected)
            {
                SendMessage(hWndCap, WM_CAP_DRIVER_DISCONNECT, IntPtr.Zero, IntPtr.Zero);
                connected = false;
            }
            if (hWndCap != IntPtr.Zero)
            {
                DestroyWindow(hWndCap);
                hWndCap = IntPtr.Zero;
            }
        }
    }
}
