/*
 * Opens a registry subkey with a chosen permission check, creating the whole path first when it is
 * missing.
 */
using System;
using Microsoft.Win32;

namespace TextBoxBehaviors
{
	internal static class RegistryHelper
	{
		public static RegistryKey OpenSubKeyWithPermission(RegistryKey parentKey, string subKeyPath, RegistryKeyPermissionCheck permissionCheck)
		{
			return parentKey.OpenSubKey(subKeyPath, permissionCheck);
		}

		public static RegistryKey OpenOrCreateSubKey(RegistryKey parentKey, string subKeyPath, RegistryKeyPermissionCheck permissionCheck)
		{
			RegistryKey registryKey = parentKey.OpenSubKey(subKeyPath, permissionCheck);
			if (registryKey != null)
			{
				return registryKey;
			}
			string[] parts = subKeyPath.Split(new char[]
			{
				'\\'
			});
			// Runs once per path segment, but each pass uses the full path: the first pass creates
			// it, since CreateSubKey also makes missing parent keys, and later passes only open
			// and close it.
			for (int i = 0; i < parts.Length; i++)
			{
				registryKey = parentKey.OpenSubKey(subKeyPath, permissionCheck);
				if (registryKey == null)
				{
					parentKey.CreateSubKey(subKeyPath)?.Close();
				}
				else
				{
					registryKey.Close();
				}
			}
			// Reopens with the requested permission check, because the handle from CreateSubKey
			// was closed.
			return parentKey.OpenSubKey(subKeyPath, permissionCheck);
		}
	}
}
