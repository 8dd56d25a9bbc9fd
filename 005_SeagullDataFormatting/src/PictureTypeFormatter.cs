namespace Seagull.Data.Formatting
{
    /// <summary>
    /// This class is a helper class for masked edit box.
    /// It handles :
    /// 1. Provide formatter for a specific value type.
    /// </summary>
    public class PictureTypeFormatter
    {
        public PictureTypeFormatterSettings Settings
        {
            get 
            {
                return _settings;
            }
            set
            {
                _settings = value;
            }
        }
        /// <summary>
        /// Starts with a default settings object, so Settings is never null unless a caller assigns
        /// null.
        /// </summary>
        private PictureTypeFormatterSettings _settings = new PictureTypeFormatterSettings();
    }
}
