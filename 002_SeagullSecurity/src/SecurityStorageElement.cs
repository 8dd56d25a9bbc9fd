namespace Seagull.Security
{
    /// <summary>
    /// The SecurityStorage element: where the settings are kept and what to do when they can't be read.
    /// </summary>
    public class SecurityStorageElement
    {
        public enum MethodOption
        {
            Unspecified,
            Local,
            File,
            Database
        }

        public enum CacheOption
        {
            Cache,
            Deny
        }

        public MethodOption Method { get; set; }

        public CacheOption ErrorHandling { get; set; }

        /// <summary>The shared settings file (method File).</summary>
        public string FileName { get; set; } = string.Empty;
    }
}
