using System;
using System.Runtime.InteropServices;

namespace Telephone
{
    /// <summary>
    /// user32 calls of PhoneWindow: the keyboard hook chain and the embedding of the engine's
    /// native video window into the WinForms panel.
    /// </summary>
    public class WinApi
    {
        /// <summary>
        /// Hook procedure, as PhoneWindow.MyCallbackFunction.
        /// </summary>
        public delegate int HookProc(int code, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr CallNextHookEx(IntPtr hhk, int nCode, IntPtr wParam, IntPtr lParam);

        [DllImport("user32.dll")]
        public static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

        [DllImport("user32.dll")]
        public static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        [DllImport("user32.dll")]
        public static extern bool MoveWindow(IntPtr hWnd, int X, int Y, int nWidth, int nHeight, bool bRepaint);
    }
}
