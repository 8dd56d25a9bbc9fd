/*
 * Prompt-variable replacer for SQL text. Each key is stored with a leading \x01, which replaces a
 * leading '?' or is prepended to a name without one. DoReplacements temporarily turns every '?' in
 * the target into \x01 so it can meet those keys, then turns any left over back. Single quotes in
 * values are doubled: in bulk on the first DoReplacements call, and in Add after that; Clear
 * resets this.
 */
using System;
using System.Text;
using Seagull.Framework.Utility;

namespace Seagull.Data.Core
{
    /// <summary>
    /// Overriding string [key] and Add() because we need to ignore "?" in "advanced" SQL Pro statements
    /// </summary>
    public class FilterVariables : MultiStringReplacer
    {
        #region Indexers

        public override string this[string key]
        {
            get
            {
                if ((key == null) || (!ContainsKey(key)))
                {
                    return string.Empty;
                }
                var search = (key [0] == '?') ? (char) 0x01 + key.Substring(1) : key;
                return _stringReplacements [search] as string;
            }
            set
            {
                Add(key, value);
            }
        }


        /// <summary>
        /// Before the first DoReplacements the value is stored raw, because the bulk pass there
        /// escapes it; afterwards it is escaped here, so each value is escaped once. Example:
        /// O'Brien becomes O''Brien.
        /// </summary>
        public override void Add (string search, string replace)
        {
            if (_escapementCompleted && (replace != null))
            {
                replace = replace.Replace("'", "''");
            }
            if (search [0] == '?')
            {
                base.Add((char) 0x01 + search.Substring(1), replace);
            }
            else
            {
                base.Add((char) 0x01 + search, replace);
            }
        }

        public override bool ContainsKey (string key)
        {
            var searchString = key.Replace("?", "\x01");
            return _stringReplacements.Contains(searchString);
        }

        #endregion Indexers

        #region Data members

        private bool _escapementCompleted;

        #endregion Data members

        #region Methods

        /// <summary>
        /// The bulk escape runs only once per fill; without the flag a second call would double
        /// quotes again, turning O''Brien into O''''Brien.
        /// </summary>
        public override void DoReplacements (ref string targetString)
        {
            if (_escapementCompleted == false)
            {
                for (var ndx = 0; ndx < Count; ndx++)
                {
                    // SQL uses ' to delimit literals, and '' means an embedded '
                    // ...there is a chance that a user typed something in that contained a '
                    // ...it should be escaped
                    this [ndx] = this [ndx].Replace("'", "''");
                }

                _escapementCompleted = true;
            }
            // Each '?' becomes \x01 so it can match a stored key, and those left unreplaced are
            // restored to '?' afterwards.
            targetString = targetString.Replace("?", "\x01");
            base.DoReplacements(ref targetString);
            targetString = targetString.Replace("\x01", "?");
        }

        public override void Clear()
        {
            base.Clear();
            _escapementCompleted = false;
        }

        /// <summary>
        /// Applies the replacements in key order to a copy. Returns true as soon as a key whose
        /// value is null or empty actually changed the text, meaning some variable in the statement
        /// would be blanked out.
        /// </summary>
        public bool WillReplaceWithEmptyStringOccur (string targetString)
        {
            // Used for "advanced" SQL Pro statements
            targetString = targetString.Replace("?", "\x01");
            var searchBuffer = new StringBuilder(targetString);
            foreach (var search in _stringReplacements.Keys)
            {
                var checkString = searchBuffer.ToString();
                searchBuffer.Replace((string) search, _stringReplacements [search] as string);
                if (((string.IsNullOrEmpty(_stringReplacements [search] as string))) &&
                    (checkString != searchBuffer.ToString()))
                {
                    return true;
                }
            }

            return false;
        }

        #endregion Methods
    }
}
