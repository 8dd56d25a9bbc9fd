namespace Seagull.Security
{
    /// <summary>
    /// The Security element: whether security is enabled and whether the local settings take precedence.
    /// </summary>
    public class SecurityElement
    {
        /// <summary>
        /// Both flags are false until set.
        /// </summary>
        public bool SecurityEnabled { get; set; }

        public bool AlwaysDeferToLocalSecurity { get; set; }
    }
}
