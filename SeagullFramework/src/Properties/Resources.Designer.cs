namespace Seagull.Framework.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Localized strings of Seagull.Framework (Properties/Resources.resx).
    /// </summary>
    public class Resources
    {
        private static ResourceManager _resourceManager;

        public static ResourceManager ResourceManager
        {
            get
            {
                if (_resourceManager == null)
                {
                    _resourceManager = new ResourceManager("Seagull.Framework.Properties.Resources", typeof(Resources).Assembly);
                }
                return _resourceManager;
            }
        }

        public static CultureInfo Culture { get; set; }

        /// <summary>Looks up a localized string similar to Field.</summary>
        public static string AutoGenColumnNamePrefix
        {
            get { return ResourceManager.GetString("AutoGenColumnNamePrefix", Culture); }
        }
    }
}
