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
			byte[] array = new byte[256];
			if (shiftPressed)
			{
				// Index 16 is the Shift virtual key, and its high bit marks it down. Every other
				// key, including Caps Lock, reads as up.
				array[16] = byte.MaxValue;
			}
			NativeWindowMethods.ToUnicode((uint)key, 0U, array, stringBuilder, 256, 0U);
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
