/*
 * Holds per-session state and computes a display scale factor for a window. GetDpiScale finds a
 * monitor DPI scale once and caches it. On every call it multiplies that cached value by a GDI
 * ratio of physical to logical screen height and rounds the result to two decimals.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using AppSupport;
using Colors;

namespace TextBoxBehaviors
{
	internal static class SessionBootstrap
	{
		static SessionBootstrap()
		{
			initialized = false;
			excelInfo = null;
			monitorScale = 0f;
			Entries = new List<SessionBootstrap.DpiEntry>();
			Handle = IntPtr.Zero;
		}

		public static void Init(IExcelInfo info)
		{
			SessionBootstrap.excelInfo = info;
		}

		public static float GetDpiScale(IntPtr hwnd)
		{
			float graphicsScale = 0f;
			// Zero means not yet measured; after the first call the cached value is reused for any
			// window handle.
			if (SessionBootstrap.monitorScale == 0f)
			{
				try
				{
					uint dpiX;
					uint dpiY;
					SessionBootstrap.NativeDpi.GetDpiForMonitor(SessionBootstrap.NativeDpi.MonitorFromWindow(hwnd, SessionBootstrap.NativeDpi.MonitorFlags.MonitorDefaultToPrimary), SessionBootstrap.NativeDpi.DpiType.EffectiveDpi, out dpiX, out dpiY);
					// Only the horizontal DPI is used; 144 dpi gives 1.5.
					SessionBootstrap.monitorScale = dpiX / 96f;
				}
				catch
				{
					// If the Shcore call throws, reads LOGPIXELSX (88) from the screen device
					// context instead.
					SessionBootstrap.monitorScale = SessionBootstrap.GdiDeviceCaps.GetDeviceCaps(NativeWindowMethods.GetDC(new IntPtr(0)), 88) / 96f;
				}
			}
			graphicsScale = SessionBootstrap.GdiDeviceCaps.GetGraphicsScale(IntPtr.Zero);
			// Example: a monitor scale of 1.25 times a graphics scale of 1.2 gives 1.5 after
			// rounding to two places.
			return (float)Math.Round(SessionBootstrap.monitorScale * graphicsScale, 2);
		}

		private static bool initialized;

		private static IExcelInfo excelInfo;

		private static float monitorScale;

		public static List<SessionBootstrap.DpiEntry> Entries;

		public static IntPtr Handle;

		public sealed class DpiEntry
		{
		}

		public static class GdiDeviceCaps
		{
			[DllImport("gdi32.dll", EntryPoint = "GetDeviceCaps")]
			internal static extern int GetDeviceCaps(IntPtr hdc, int index);

			public static float GetGraphicsScale(IntPtr hwnd)
			{
				float result;
				using (Graphics graphics = Graphics.FromHwnd(hwnd))
				{
					IntPtr hdc = graphics.GetHdc();
					int deviceCaps = SessionBootstrap.GdiDeviceCaps.GetDeviceCaps(hdc, 10);
					// Index 117 is DESKTOPVERTRES and 10 is VERTRES, so 1080 physical rows seen as
					// 720 logical rows give 1.5; a window handle of zero measures the screen.
					result = SessionBootstrap.GdiDeviceCaps.GetDeviceCaps(hdc, 117) / (float)deviceCaps;
				}
				return result;
			}
		}

		public static class NativeDpi
		{
			[DllImport("Shcore.dll", EntryPoint = "GetDpiForMonitor")]
			public static extern IntPtr GetDpiForMonitor([In] IntPtr hmonitor, [In] SessionBootstrap.NativeDpi.DpiType dpiType, out uint dpiX, out uint dpiY);

			[DllImport("User32.dll", EntryPoint = "MonitorFromWindow", SetLastError = true)]
			internal static extern IntPtr MonitorFromWindow(IntPtr hwnd, SessionBootstrap.NativeDpi.MonitorFlags flags);

			public enum DpiType
			{
				EffectiveDpi = 0,
				AngularDpi = 1,
				RawDpi = 2
			}

			internal enum MonitorFlags : uint
			{
				MonitorDefaultToNull = 0u,
				MonitorDefaultToPrimary = 1u,
				MonitorDefaultToNearest = 2u
			}
		}
	}
}
