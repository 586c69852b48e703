using System;
using System.Runtime.InteropServices;

namespace SelfUI.Utilities
{
    /// <summary>
    /// Hides and shows the Windows taskbar, so the kiosk's full-screen window is all the customer sees.
    /// </summary>
    public static class Taskbar
    {
        [DllImport("user32.dll")]
        private static extern IntPtr FindWindow(string className, string windowText);

        [DllImport("user32.dll")]
        private static extern int ShowWindow(IntPtr hwnd, int command);

        private const int SW_HIDE = 0;
        private const int SW_SHOW = 1;

        public static void Hide() { ShowWindow(FindWindow("Shell_TrayWnd", ""), SW_HIDE); }

        public static void Show() { ShowWindow(FindWindow("Shell_TrayWnd", ""), SW_SHOW); }
    }
}
