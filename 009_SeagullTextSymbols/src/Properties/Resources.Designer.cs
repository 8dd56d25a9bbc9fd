namespace Seagull.Text.Symbols.Properties
{
	using System.Globalization;
	using System.Resources;

	/// <summary>
	/// Localized strings of Seagull.Text.Symbols (Properties/Resources.resx).
	/// </summary>
	internal class Resources
	{
		private static ResourceManager _resourceManager;

		internal static ResourceManager ResourceManager
		{
			get
			{
				if (_resourceManager == null)
				{
					_resourceManager = new ResourceManager("Seagull.Text.Symbols.Properties.Resources", typeof(Resources).Assembly);
				}
				return _resourceManager;
			}
		}

		internal static CultureInfo Culture { get; set; }

		/// <summary>Looks up a localized string similar to Auto.</summary>
		internal static string fontSizeAuto
		{
			get { return ResourceManager.GetString("fontSizeAuto", Culture); }
		}

		/// <summary>Looks up a localized string similar to Small.</summary>
		internal static string fontSizeSmall
		{
			get { return ResourceManager.GetString("fontSizeSmall", Culture); }
		}

		/// <summary>Looks up a localized string similar to Medium.</summary>
		internal static string fontSizeMedium
		{
			get { return ResourceManager.GetString("fontSizeMedium", Culture); }
		}

		/// <summary>Looks up a localized string similar to Large.</summary>
		internal static string fontSizeLarge
		{
			get { return ResourceManager.GetString("fontSizeLarge", Culture); }
		}

		/// <summary>Looks up a localized string similar to Cancel.</summary>
		internal static string cancelButtonText
		{
			get { return ResourceManager.GetString("cancelButtonText", Culture); }
		}

		/// <summary>Looks up a localized string similar to Symbols.</summary>
		internal static string symbolsString
		{
			get { return ResourceManager.GetString("symbolsString", Culture); }
		}
	}
}
