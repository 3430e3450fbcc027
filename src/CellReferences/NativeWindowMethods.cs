using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CellReferences
{
    internal static class NativeWindowMethods
    {
        [DllImport("user32.dll")]
        public static extern IntPtr GetFocus();

        [DllImport("user32.dll")]
        public static extern IntPtr SetFocus(IntPtr windowHandle);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowEx(IntPtr parentHandle, IntPtr childAfter, string className, string windowTitle);

        [DllImport("user32.dll")]
        public static extern bool IsIconic(IntPtr windowHandle);

        /// <summary>
        /// Flashes the window's caption once; invert false gives the caption back its own state.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern bool FlashWindow(IntPtr windowHandle, bool invert);

        [DllImport("user32.dll")]
        public static extern bool ShowWindow(IntPtr windowHandle, WindowShowStyle command);

        /// <summary>
        /// The SW_ commands of ShowWindow that the add-in uses.
        /// </summary>
        public enum WindowShowStyle
        {
            Restore = 9
        }

        [DllImport("user32.dll")]
        private static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr windowHandle);

        [DllImport("user32.dll")]
        private static extern uint GetWindowThreadProcessId(IntPtr windowHandle, IntPtr processId);

        [DllImport("user32.dll")]
        private static extern bool AttachThreadInput(uint attachThread, uint attachToThread, bool attach);

        [DllImport("kernel32.dll")]
        private static extern uint GetCurrentThreadId();

        /// <summary>
        /// Brings the window to the foreground even while another thread's window has it:
        /// for the moment of the call this thread shares input with the foreground window's.
        /// With restoreIfMinimized, a minimised window is restored first.
        /// </summary>
        public static void ForceForegroundWindow(IntPtr windowHandle, bool restoreIfMinimized)
        {
            if (restoreIfMinimized && IsIconic(windowHandle))
                ShowWindow(windowHandle, WindowShowStyle.Restore);
            uint foregroundThread = GetWindowThreadProcessId(GetForegroundWindow(), IntPtr.Zero);
            uint thisThread = GetCurrentThreadId();
            bool attached = foregroundThread != thisThread && AttachThreadInput(thisThread, foregroundThread, true);
            SetForegroundWindow(windowHandle);
            if (attached)
                AttachThreadInput(thisThread, foregroundThread, false);
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr windowHandle, StringBuilder className, int maxCount);

        /// <summary>
        /// The window's class name.
        /// </summary>
        public static string GetWindowClassName(IntPtr windowHandle)
        {
            StringBuilder className = new StringBuilder(256);
            GetClassName(windowHandle, className, className.Capacity);
            return className.ToString();
        }
    }
}
