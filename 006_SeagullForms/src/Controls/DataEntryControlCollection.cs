using System.Collections.Generic;
using System.Windows.Forms;
using Seagull.Data.Core;
using Seagull.Forms;
using Seagull.Forms.Controls;

namespace Seagull.Forms.Controls
{
    /// <summary>
    /// Stores a list of data entry controls for a DataEntryForm.
    /// </summary>
    public class DataEntryControlCollection : System.Collections.IEnumerable
    {
        /// <summary>
        /// Stores the names of the controls.
        /// </summary>
        public IEnumerable<string> Names { get { return _dictionary.Keys; } }

        /// <summary>
        /// Stores the actual controls.
        /// </summary>
        public IEnumerable<Control> Controls { get { return _dictionary.Values; } }

        /// <summary>
        /// Stores the controls, indexed by the control name.
        /// </summary>
        private Dictionary<string, Control> _dictionary = new Dictionary<string, Control>();

        /// <summary>
        /// Gets the control at the specified index.
        /// </summary>
        public Control this[string key]
        {
            // Throws KeyNotFoundException for an unknown name; TryGetValue is the lookup that does
            // not throw.
            get { return _dictionary[key]; }
            // Adds the control, or replaces the one already stored under that name.
            set { _dictionary[key] = value; }
        }

        /// <summary>
        /// Returns true if the control name exists.
        /// </summary>
        public bool TryGetValue(string key, out Control value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            // Enumerates the controls, not the names.
            return _dictionary.Values.GetEnumerator();
        }

        /// <summary>
        /// Returns the name of the specified control.
        /// </summary>
        public string GetControlName(Control control)
        {
            // Linear search by reference. Returns the first matching name, or null when the
            // control is not stored.
            foreach (KeyValuePair<string, Control> pair in _dictionary)
            {
                if (control == pair.Value) 
                {
                    return pair.Key;
                }
            }
            return null;
        }
    }
}
