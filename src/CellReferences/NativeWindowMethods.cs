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

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern int GetClassName(IntPtr windowHandle, StringBuilder className, int maxCount);

        /// <summary>
        /// The window's class name.
        /// </summary>
        public static string smethod_6(IntPtr windowHandle)
        {
            StringBuilder className = new StringBuilder(256);
            GetClassName(windowHandle, className, className.Capacity);
            return className.ToString();
        }
    }
}
