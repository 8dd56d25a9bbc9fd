namespace Seagull.Security
{
    /// <summary>
    /// The SecurityOptions element.
    /// </summary>
    public class SecurityOptionsElement
    {
        /// <summary>
        /// False until set.
        /// </summary>
        public bool AllowLoginOverride { get; set; }
    }
}
