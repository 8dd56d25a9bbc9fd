using System.Globalization;
using System.Threading;

namespace Seagull.Framework.Utility
{
	/// <summary>
	/// The culture the application's user interface runs in, and what a locale asks of number formats.
	/// </summary>
	public static partial class CultureSupport
	{
		private static readonly CultureInfo _currentCulture = Thread.CurrentThread.CurrentUICulture;

		/// <summary>The user-interface culture of the application (that of the thread that started it).</summary>
		public static CultureInfo CurrentCulture
		{
			get { return _currentCulture; }
		}

		/// <summary>Puts the calling thread (worker threads too) in the application's user-interface culture.</summary>
		public static void UpdateCurrentUICulture()
		{
			if (!Equals(Thread.CurrentThread.CurrentUICulture, _currentCulture))
			{
				Thread.CurrentThread.CurrentUICulture = _currentCulture;
			}
		}

		/// <summary>Whether the locale writes a zero before the decimal separator of a number below one (0.5, not .5).</summary>
		public static bool ShowLeadingZero(int lcid)
		{
			CultureInfo culture;
			try
			{
				culture = CultureInfo.GetCultureInfo(lcid);
			}
			catch (CultureNotFoundException)
			{
				culture = CultureInfo.CurrentCulture;
			}
			return 0.5.ToString("N1", culture)[0] == '0';
		}
	}
}
