/*
 * Deletes values under the current user's Excel Resiliency DisabledItems registry key whose binary
 * data, read as lowercased UTF-8 text, contains the add-in name or "personal".
 */
using System;
using System.Text;
using JalbeVex.Common.Services.Enums;
using Microsoft.Win32;

namespace AppSupport
{
	internal sealed class ExcelResiliencyCleaner
	{
		public static bool RemoveDisabledItems(string addInName, ExcelVersions excelVersion)
		{
			int version = (int)excelVersion;
			addInName = addInName.ToLower();
			// The enum's integer value becomes the Office version in the path; 16 gives
			// "Software\Microsoft\Office\16.0\Excel\Resiliency\DisabledItems".
			string name = string.Format("Software\\Microsoft\\Office\\{0}.0\\Excel\\Resiliency\\DisabledItems", version);
			using RegistryKey registryKey = Registry.CurrentUser.OpenSubKey(name, RegistryKeyPermissionCheck.ReadWriteSubTree);
			if (registryKey != null)
			{
				string[] valueNames = registryKey.GetValueNames();
				for (int i = 0; i < valueNames.Length; i++)
				{
					string valueName = valueNames[i];
					object value = registryKey.GetValue(valueName);
					if (value is byte[])
					{
						byte[] bytes = (byte[])value;
						string firstText = Encoding.UTF8.GetString(bytes).ToLower();
						string secondText = Encoding.UTF8.GetString(bytes).ToLower();
						string combined = firstText + secondText;
						// Stripping NUL characters lets two-byte text, which decodes with a zero
						// between letters, still match the name.
						combined = combined.Replace("\0", "");
						if (combined.Contains(addInName) || combined.Contains("personal"))
						{
							try
							{
								registryKey.DeleteValue(valueName);
							}
							catch
							{
								// A failed delete ends the scan and returns false; values deleted
								// earlier stay deleted.
								return false;
							}
						}
					}
				}
				return true;
			}
			// A missing key counts as success.
			return true;
		}
	}
}
