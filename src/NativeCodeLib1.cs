using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace NativeCodeLibrary
{
    public static class NativeCodeLib1
    {
        private const int LOGPIXELSX = 88, DESKTOPHORZRES = 118;
        private const uint SWP_NOSIZE = 0x0001, SWP_NOZORDER = 0x0004, SWP_NOACTIVATE = 0x0010;

        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int Left, Top, Right, Bottom;
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hWnd, IntPtr hDC);

        [DllImport("gdi32.dll")]
        private static extern int GetDeviceCaps(IntPtr hdc, int nIndex);

        [DllImport("user32.dll")]
        private static extern bool GetWindowRect(IntPtr hWnd, out RECT lpRect);

        [DllImport("user32.dll")]
        private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

        /// <summary>
        /// The screen's logical DPI.
        /// </summary>
        public static int GetSystemDPI()
        {
            return GetScreenCaps(LOGPIXELSX);
        }

        /// <summary>
        /// The screen's width in physical pixels.
        /// </summary>
        public static int GetPhysicalScreenResolutionWidth()
        {
            return GetScreenCaps(DESKTOPHORZRES);
        }

        /// <summary>
        /// Centres the window on the work area of its screen.
        /// </summary>
        public static void SetWindowPositionToCenter(IntPtr hwnd)
        {
            RECT window;
            GetWindowRect(hwnd, out window);
            System.Drawing.Rectangle area = Screen.FromHandle(hwnd).WorkingArea;
            int x = area.Left + (area.Width - (window.Right - window.Left)) / 2;
            int y = area.Top + (area.Height - (window.Bottom - window.Top)) / 2;
            SetWindowPos(hwnd, IntPtr.Zero, x, y, 0, 0, SWP_NOSIZE | SWP_NOZORDER | SWP_NOACTIVATE);
        }

        private static int GetScreenCaps(int index)
        {
            IntPtr hdc = GetDC(IntPtr.Zero);
            int value = GetDeviceCaps(hdc, index);
            ReleaseDC(IntPtr.Zero, hdc);
            return value;
        }
    }
}
