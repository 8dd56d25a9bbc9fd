/*
 * Reads and writes named values under a registry key that CreateKey opens from a root path and a
 * "Hive:Sub" location. Each Load method leaves the caller's ref value as it was and returns false
 * when the key is null or the value is missing or of another type, so callers preset a default
 * before the call. The Save methods write the string, DWord and multi-string kinds that the
 * matching Load methods read back.
 */
using System;
using Microsoft.Win32;

namespace Seagull.Framework.Utility
{
	/// <summary>
	/// Reads and writes the application's settings in the registry.
	/// </summary>
	public static class RegistryUtility
	{
		/// <summary>
		/// Opens (creating it if needed) the key under a root path; the location "UserRoot:Sub" names HKEY_CURRENT_USER\rootPath\Sub
		/// ("MachineRoot:" HKEY_LOCAL_MACHINE).
		/// </summary>
		public static RegistryKey CreateKey(string rootPath, string location)
		{
			// Splitting into at most two parts keeps any later colons in the subkey:
			// "UserRoot:A:B" gives subkey "A:B". A prefix other than "MachineRoot", or no colon at
			// all, goes to HKEY_CURRENT_USER, and "UserRoot:" or a bare name opens rootPath
			// itself.
			string[] parts = location.Split(new[] { ':' }, 2);
			RegistryKey hive = parts[0] == "MachineRoot" ? Registry.LocalMachine : Registry.CurrentUser;
			string path = parts.Length > 1 && parts[1].Length > 0 ? rootPath + "\\" + parts[1] : rootPath;
			return hive.CreateSubKey(path);
		}

		public static bool LoadString(RegistryKey key, string name, ref string value)
		{
			string stored = key == null ? null : key.GetValue(name) as string;
			if (stored == null)
				return false;
			value = stored;
			return true;
		}

		public static bool LoadInt(RegistryKey key, string name, ref int value)
		{
			object stored = key == null ? null : key.GetValue(name);
			if (stored == null)
				return false;
			// A stored value that does not convert, such as a non-numeric string, makes
			// Convert.ToInt32 throw instead of returning false.
			value = Convert.ToInt32(stored);
			return true;
		}

		public static bool LoadStringArray(RegistryKey key, string name, ref string[] value)
		{
			string[] stored = key == null ? null : key.GetValue(name) as string[];
			if (stored == null)
				return false;
			value = stored;
			return true;
		}

		public static void SaveString(RegistryKey key, string name, string value)
		{
			// A null is written as an empty string, so a later LoadString returns "" and true
			// rather than false.
			key.SetValue(name, value ?? string.Empty, RegistryValueKind.String);
		}

		public static void SaveInt(RegistryKey key, string name, int value)
		{
			key.SetValue(name, value, RegistryValueKind.DWord);
		}

		public static void SaveStringArray(RegistryKey key, string name, string[] value)
		{
			key.SetValue(name, value, RegistryValueKind.MultiString);
		}
	}
}
