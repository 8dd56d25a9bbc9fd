using System.Collections.Specialized;
using System.Text;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// A list of search strings, each with its replacement, applied together to a text.
    /// </summary>
    public class MultiStringReplacer
    {
        /// <summary>Search string → replacement, in the order added.</summary>
        protected OrderedDictionary _stringReplacements = new OrderedDictionary();

        public virtual string this[string key]
        {
            get { return _stringReplacements[key] as string; }
            set { Add(key, value); }
        }

        /// <summary>The replacement at the given position.</summary>
        public string this[int index]
        {
            get { return _stringReplacements[index] as string; }
            set { _stringReplacements[index] = value; }
        }

        public int Count
        {
            get { return _stringReplacements.Count; }
        }

        /// <summary>Adds the pair, or sets the replacement of a search string already there.</summary>
        public virtual void Add(string search, string replace)
        {
            _stringReplacements[search] = replace;
        }

        public virtual bool ContainsKey(string key)
        {
            return _stringReplacements.Contains(key);
        }

        public virtual void Clear()
        {
            _stringReplacements.Clear();
        }

        /// <summary>Replaces every search string in turn, in the order added.</summary>
        public virtual void DoReplacements(ref string targetString)
        {
            StringBuilder sb = new StringBuilder(targetString);
            foreach (System.Collections.DictionaryEntry entry in _stringReplacements)
            {
                if (!string.IsNullOrEmpty((string)entry.Key))
                {
                    sb.Replace((string)entry.Key, (string)entry.Value ?? string.Empty);
                }
            }
            targetString = sb.ToString();
        }

        /// <summary>
        /// Replaces the search strings found in the original text in one pass, so that text put in by a
        /// replacement is never searched again.
        /// </summary>
        public virtual void DoReplacementsOriginalTextOnly(ref string targetString)
        {
            StringBuilder sb = new StringBuilder(targetString.Length);
            int index = 0;
            while (index < targetString.Length)
            {
                string found = null;
                foreach (string search in _stringReplacements.Keys)
                {
                    if (!string.IsNullOrEmpty(search) && (found == null || search.Length > found.Length) &&
                        string.CompareOrdinal(targetString, index, search, 0, search.Length) == 0)
                    {
                        found = search;
                    }
                }
                if (found == null)
                {
                    sb.Append(targetString[index++]);
                }
                else
                {
                    sb.Append(_stringReplacements[found] as string);
                    index += found.Length;
                }
            }
            targetString = sb.ToString();
        }
    }
}
