using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace EvsaLix.Composition
{
    public static class ProcessExtensions
    {
        private const int SW_RESTORE = 9;

        /// <summary>
        /// Restores the process's main window if it is minimised and brings it to the front; a
        /// process without a window is left as it is.
        /// </summary>
        public static void BringToFront(this Process process)
        {
            if (process == null) throw new ArgumentNullException(nameof(process));
            var window = process.MainWindowHandle;
            if (window == IntPtr.Zero) return;
            if (IsIconic(window))
            {
                ShowWindow(window, SW_RESTORE);
            }

            SetForegroundWindow(window);
        }

        [DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr window);

        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr window, int command);

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr window);
    }
}
