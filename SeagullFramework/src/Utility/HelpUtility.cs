using System.Globalization;
using System.IO;

namespace Seagull.Framework.Utility
{
	/// <summary>
	/// Finds help files.
	/// </summary>
	public static class HelpUtility
	{
		/// <summary>
		/// Gives the help file of the user's language: the file of the same name in a folder beside it named for the
		/// culture (e.g. "de-DE", then "de"), else the path given.
		/// </summary>
		public static string GetLocalizedHelpFilePath(string helpFilePath)
		{
			CultureInfo culture = CultureInfo.CurrentUICulture;
			string folder = Path.GetDirectoryName(helpFilePath) ?? string.Empty;
			string fileName = Path.GetFileName(helpFilePath);
			foreach (string name in new[] { culture.Name, culture.TwoLetterISOLanguageName })
			{
				string localized = Path.Combine(Path.Combine(folder, name), fileName);
				if (name.Length > 0 && File.Exists(localized))
					return localized;
			}
			return helpFilePath;
		}
	}
}
