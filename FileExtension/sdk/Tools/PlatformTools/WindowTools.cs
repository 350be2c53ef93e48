/*
 * Minimizes the process's active window through user32 on Windows and does nothing on other
 * platforms.
 */
using System;
using System.Runtime.InteropServices;

namespace FileExtension.sdk.Tools.PlatformTools
{
    public static class WindowTools
    {
        /// <summary>
        /// 6 is the ShowWindow command that minimizes a window.
        /// </summary>
        private const int SwMinimize = 6;

        [DllImport("user32.dll")]
        private static extern IntPtr GetActiveWindow();

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);

        public static void MinimizedWindow()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                ShowWindow(GetActiveWindow(), SwMinimize);
            }
        }
    }
}
