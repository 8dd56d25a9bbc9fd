using System;
using System.Collections.Generic;
using System.Linq;

namespace Seagull.Framework.Extensions
{
    public static partial class EnumerableExtensions
    {
        /// <summary>True when the sequence holds the text, compared with or without regard to case.</summary>
        public static bool Contains(this IEnumerable<string> source, string value, bool ignoreCase)
        {
            return source.Contains(value, ignoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);
        }
    }
}
