/*
 * Declares two user32 functions for platform invoke: ToUnicode turns a virtual key and keyboard
 * state into text, and GetDC gets a window's device context.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace AppSupport
{
	internal static class NativeWindowMethods
	{
		[DllImport("user32.dll")]
		public static extern int ToUnicode(uint virtualKeyCode, uint scanCode, byte[] keyboardState, [Out, MarshalAs(UnmanagedType.LPWStr, SizeConst = 64)] StringBuilder receivingBuffer, int bufferSize, uint flags);

		[DllImport("user32.dll")]
		public static extern IntPtr GetDC(IntPtr windowHandle);
	}
}
