using System;
using System.Collections.Concurrent;

namespace Seagull.Framework.Collections
{
    /// <summary>
    /// A thread-safe dictionary of named values of any type (e.g. the variables a print job substitutes),
    /// keyed without regard to case.
    /// </summary>
    public class DynamicConcurrentDictionary : ConcurrentDictionary<string, object>
    {
        public DynamicConcurrentDictionary() : base(StringComparer.OrdinalIgnoreCase)
        {
        }
    }
}
