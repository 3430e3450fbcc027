using System.Security.Principal;
using System.Text;
using System.Windows.Forms;
using AppSupport;

namespace TextBoxBehaviors
{
	internal static class InputHelper
	{
		public static string KeyToText(Keys key, bool shiftPressed)
		{
			StringBuilder stringBuilder = new StringBuilder(256);
			byte[] keyboardState = new byte[256];
			if (shiftPressed)
			{
				// The Shift key's high bit marks it down. Every other key, including
				// Caps Lock, reads as up.
				keyboardState[(int)Keys.ShiftKey] = byte.MaxValue;
			}
			NativeWindowMethods.ToUnicode((uint)key, 0U, keyboardState, stringBuilder, 256, 0U);
			return stringBuilder.ToString();
		}

		public static bool IsRunningAsAdmin()
		{
			bool result;
			using (WindowsIdentity current = WindowsIdentity.GetCurrent())
			{
				result = new WindowsPrincipal(current).IsInRole(WindowsBuiltInRole.Administrator);
			}
			return result;
		}
	}
}
