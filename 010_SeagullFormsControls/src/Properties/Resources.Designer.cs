namespace Seagull.Forms.Controls.Properties {
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    internal class Resources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        internal static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    resourceMan = new global::System.Resources.ResourceManager("Seagull.Forms.Controls.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to A value is required..
        /// </summary>
        internal static string SpecifyValue {
            get {
                return ResourceManager.GetString("SpecifyValue");
            }
        }
        
        /// <summary>
        ///   Looks up a localized string similar to {0} characters are required..
        /// </summary>
        internal static string NumberOfCharactersRequired {
            get {
                return ResourceManager.GetString("NumberOfCharactersRequired");
            }
        }
    }
}
