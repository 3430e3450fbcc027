/*
 * Works out the background, border, light, dark and text colours and the font for a UI that should
 * match the Office theme of a given Excel version. The constructor stores the version and calls
 * Refresh. Refresh first resets every value to Windows Forms system defaults. For version 12 or
 * later, it then reads a theme number from the current user's Office Common registry key and swaps
 * in one of six fixed palettes. The setters are public, so a caller may override single values
 * after Refresh, but a later Refresh call replaces them again.
 */
using System;
using System.Drawing;
using Microsoft.Win32;
using System.Windows.Forms;

namespace JalbeVex.Common.Utilities
{
	public sealed class OfficeThemeUtility
	{
		/// <summary>
		/// Theme number read from the registry, or 0 when none was read; only 0 to 5 select a
		/// palette.
		/// </summary>
		private int themeIndex;

		private Color backColor;

		private Color borderColor;

		private Color lightColor;

		private Color darkColor;

		private Color textColor;

		private Font font;

		/// <summary>
		/// Fixed at construction; a value of 12.0 or higher turns on the registry lookup in
		/// Refresh.
		/// </summary>
		private readonly double excelVersion;

		public double ExcelVersion
		{
			get
			{
				return excelVersion;
			}
		}

		public int GetThemeIndex()
		{
			return themeIndex;
		}

		public void SetThemeIndex(int value)
		{
			themeIndex = value;
		}

		public void SetBackColor(Color color)
		{
			backColor = color;
		}

		public void SetBorderColor(Color color)
		{
			borderColor = color;
		}

		public void SetLightColor(Color color)
		{
			lightColor = color;
		}

		public void SetDarkColor(Color color)
		{
			darkColor = color;
		}

		public void SetTextColor(Color color)
		{
			textColor = color;
		}

		public void SetFont(Font value)
		{
			font = value;
		}

		public OfficeThemeUtility(int version)
		{
			excelVersion = version;
			// Runs here so that every colour and the font hold a value as soon as the object
			// exists.
			Refresh();
		}

		public void Refresh()
		{
			// Resetting first means a repeat Refresh never keeps values from an earlier theme;
			// below version 12 the index stays 0, but the colours remain system defaults, not the
			// case 0 palette.
			SetThemeIndex(0);
			SetBackColor(Control.DefaultBackColor);
			SetBorderColor(SystemColors.Control);
			SetLightColor(SystemColors.ControlLight);
			SetDarkColor(SystemColors.ControlDark);
			SetTextColor(SystemColors.ControlText);
			SetFont(Control.DefaultFont);
			if (ExcelVersion >= 12.0)
			{
				// The version is formatted with one decimal place and a point whatever the culture,
				// so 16 gives "Software\Microsoft\Office\16.0\Common".
				using (RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(string.Format(System.Globalization.CultureInfo.InvariantCulture, "Software\\Microsoft\\Office\\{0:0.0}\\Common", ExcelVersion), writable: false))
				{
					// A missing key leaves registryKey null, so GetValue throws; the int cast also
					// throws for a value not stored as a number, and both cases land in the catch
					// with index 0.
					try
					{
						object value = registryKey.GetValue("Theme");
						if (value == null)
						{
							value = registryKey.GetValue("UI Theme");
						}
						if (value != null)
						{
							SetThemeIndex((int)value);
						}
					}
					catch (Exception)
					{
						SetThemeIndex(0);
					}
					// Runs after the catch too; an index above 5 or below 0 matches no case and
					// keeps the system defaults set above.
					switch (GetThemeIndex())
					{
					case 0:
						SetBackColor(Color.FromArgb(255, 230, 230, 230));
						SetBorderColor(Color.FromArgb(255, 158, 162, 161));
						SetLightColor(Color.FromArgb(255, 200, 206, 205));
						SetDarkColor(Color.FromArgb(255, 128, 133, 131));
						SetTextColor(Color.FromArgb(255, 68, 68, 68));
						SetFont(new Font("Segoe UI", 8f, FontStyle.Regular, GraphicsUnit.Point, 0));
						break;
					case 1:
						SetBackColor(Color.FromArgb(255, 213, 228, 242));
						SetBorderColor(Color.FromArgb(255, 107, 160, 209));
						SetLightColor(Color.FromArgb(255, 185, 210, 234));
						SetDarkColor(Color.FromArgb(255, 87, 149, 204));
						SetTextColor(Color.FromArgb(255, 50, 108, 160));
						SetFont(new Font("Segoe UI", 8f, FontStyle.Regular, GraphicsUnit.Point, 0));
						break;
					case 2:
						SetBackColor(Color.FromArgb(255, 232, 236, 243));
						SetBorderColor(Color.FromArgb(255, 158, 162, 161));
						SetLightColor(Color.FromArgb(255, 200, 206, 205));
						SetDarkColor(Color.FromArgb(255, 128, 133, 131));
						SetTextColor(Color.FromArgb(255, 116, 118, 123));
						SetFont(new Font("Segoe UI", 8f, FontStyle.Regular, GraphicsUnit.Point, 0));
						break;
					case 3:
						SetBackColor(Color.FromArgb(255, 102, 102, 102));
						SetBorderColor(Color.FromArgb(255, 168, 170, 170));
						SetLightColor(Color.FromArgb(255, 188, 190, 190));
						SetDarkColor(Color.FromArgb(255, 148, 150, 150));
						SetTextColor(Color.FromArgb(255, 255, 255, 255));
						SetFont(new Font("Segoe UI", 8f, FontStyle.Regular, GraphicsUnit.Point, 0));
						break;
					case 4:
						SetBackColor(Color.FromArgb(255, 38, 38, 38));
						SetBorderColor(Color.FromArgb(255, 218, 218, 218));
						SetLightColor(Color.FromArgb(255, 188, 190, 190));
						SetDarkColor(Color.FromArgb(255, 148, 150, 150));
						SetTextColor(Color.FromArgb(255, 255, 255, 255));
						SetFont(new Font("Segoe UI", 8f, FontStyle.Regular, GraphicsUnit.Point, 0));
						break;
					case 5:
						SetBackColor(Color.FromArgb(255, 255, 255, 255));
						SetBorderColor(Color.FromArgb(255, 0, 0, 0));
						SetLightColor(Color.FromArgb(255, 188, 190, 190));
						SetDarkColor(Color.FromArgb(255, 148, 150, 150));
						SetTextColor(Color.FromArgb(255, 68, 68, 68));
						SetFont(new Font("Segoe UI", 8f, FontStyle.Regular, GraphicsUnit.Point, 0));
						break;
					}
				}
			}
		}
	}
}
