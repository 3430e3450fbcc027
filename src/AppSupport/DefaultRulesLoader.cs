/*
 * Builds a new ItemRegistry and passes it two key combinations: Control with Home, then Control
 * and Shift with End.
 */
using KeyInput;
using NativeInput;

namespace AppSupport
{
	internal static class DefaultRulesLoader
	{
		public static void SeedDefaultRules()
		{
			ItemRegistry registry = new ItemRegistry();
			registry.vmethod_0().imethod_1(VirtualKey.ControlKey, VirtualKey.Home);
			registry.vmethod_0().imethod_0(new VirtualKey[]
			{
				VirtualKey.ControlKey,
				VirtualKey.ShiftKey
			}, VirtualKey.End);
		}
	}
}
