using System;

namespace Seagull.Tests
{
    /// <summary>The addresses of the servers the tests use, read from the settings README documents.</summary>
    internal static class Settings
    {
        /// <summary>
        /// An environment variable overrides the fallback; an empty one counts as unset.
        /// </summary>
        public static string Get(string name, string fallback)
        {
            string value = Environment.GetEnvironmentVariable(name);
            return string.IsNullOrEmpty(value) ? fallback : value;
        }
    }
}
