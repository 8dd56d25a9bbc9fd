namespace Seagull.Framework.Utility
{
	/// <summary>
	/// Text helpers of the application.
	/// </summary>
	public static partial class StringUtility
	{
		/// <summary>
		/// Gives a resource text in the product's branding. An OEM build puts its own product names in the
		/// text; this build carries no OEM branding, so the text stands as written (null stays null).
		/// </summary>
		public static string FormatStringForOEMString(string text)
		{
			// The argument comes back as the same reference, so null and empty text pass through
			// unchanged.
			return text;
		}
	}
}
