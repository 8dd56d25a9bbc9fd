using System;
using System.Collections.Generic;
using System.Linq;

namespace Seagull.Forms
{
    /// <summary>
    /// Stores control information (as of BS 9.4: control Frequency, DefaultValueSource, DefaultValue, RememberValue)
    /// with optional values keyed to a control id. Any name/value pairs (encoded as strings) can be added too, so the 
    /// same structure can be used to store non-control information as well. For example, date and time controls 
    /// implicitly know their format code to include in remember settings (the format code can be looked up via the 
    /// control id).
    /// </summary>
    public class DataEntryControlProperties
    {
        /// <summary>
        /// Stores key-value pairs. The keys are best implemented via a dictionary.
        /// </summary>
        private Dictionary<string, string> _properties = new Dictionary<string, string>();

        /// <summary>
        /// Clears all key-value paires.
        /// </summary>
        public void Clear()
        {
            _properties.Clear();
        }

        /// <summary>
        /// Sets the value of a property.
        /// </summary>
        public void SetProperty(string controlName, string propertyName, string value)
        {
            // Keys have the form "controlName.propertyName", e.g. "Name1" and "Frequency" give
            // "Name1.Frequency".
            string key = controlName + "." + propertyName;
            _properties[key] = value;
        }

        /// <summary>
        /// Gets the value of a property.
        /// </summary>
        public string GetProperty(string controlName, string propertyName)
        {
            string key = controlName + "." + propertyName;
            // A missing key gives null rather than throwing; the typed getters below treat null as
            // "use the default".
            if (!_properties.Keys.Contains(key))
                return null;
            return _properties[key];
        }

        /// <summary>
        /// Stores the key exactly as given, so GetProperty finds it only if it already has the
        /// "controlName.propertyName" form.
        /// </summary>
        public void ImportKeyValuePair(string key, string value)
        {
            _properties[key] = value;
        }

        /// <summary>
        /// Gets the frequency that applies to a control.
        /// </summary>
        public ControlFrequency GetFrequency(string controlName)
        {
            // Enum.Parse throws on null or on an unrecognised name, so a missing or unreadable
            // value falls back to StartOfJob.
            try
            {
                string valueString = GetProperty(controlName, "Frequency");
                return (ControlFrequency)Enum.Parse(typeof(ControlFrequency), valueString);
            }
            catch (Exception)
            {
                return ControlFrequency.StartOfJob;
            }
        }

        /// <summary>
        /// Gets the source of default values.
        /// </summary>
        public ControlDefaultValueSource GetDefaultValueSource(string controlName)
        {
            // A missing or unreadable value falls back to UseDataSource.
            try
            {
                string valueString = GetProperty(controlName, "DefaultValueSource");
                return (ControlDefaultValueSource)Enum.Parse(typeof(ControlDefaultValueSource), valueString);
            }
            catch (Exception)
            {
                return ControlDefaultValueSource.UseDataSource;
            }
        }

        /// <summary>
        /// Gets the specified default value.
        /// </summary>
        public string GetDefaultValue(string controlName)
        {
            return GetProperty(controlName, "DefaultValue");
        }

        /// <summary>
        /// Gets whether to remember the value.
        /// </summary>
        public bool GetRememberValue(string controlName)
        {
            // bool.Parse accepts "True" or "false" in any case; null or any other text gives
            // false.
            try
            {
                string valueString = GetProperty(controlName, "RememberValue");
                return bool.Parse(valueString);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Same parsing as GetRememberValue: a missing or unreadable value gives false.
        /// </summary>
        public bool GetUpdateAfterPrint(string controlName)
        {
            try
            {
                string valueString = GetProperty(controlName, "UpdateAfterPrint");
                return bool.Parse(valueString);
            }
            catch (Exception)
            {
                return false;
            }
        }

        public Dictionary<string, string> GetItems(string controlName)
        {
            // Null means the control has no Items property. An empty list instead gives an empty
            // dictionary.
            string valueString = GetProperty(controlName, "Items");
            if (valueString == null) return null;
            return ItemListToDictionary(valueString);
        }

        /// <summary>
        /// Converts a control's item list to Values (key) and Captions (value).
        /// </summary>
        public static Dictionary<string, string> ItemListToDictionary(string itemList)
        {
            // Split items into an array.
            Dictionary<string, string> itemsArray = new Dictionary<string, string>();
            // Items are separated by CRLF only; a bare "\n" does not start a new item.
            string[] itemsSplit = itemList.Split(new string[] { "\r\n" },StringSplitOptions.None);

            // Split each item into a key and a value.
            foreach (string item in itemsSplit)
            {
                string key = item;
                string value = item;
                // The first tab separates value from caption. For example, "A\tApple" gives key
                // "A" and caption "Apple". Without a tab, the whole line is both.
                int tabIndex = item.IndexOf('\t');
                if (tabIndex >= 0)
                {
                    key = item.Substring(0, tabIndex);
                    value = item.Substring(tabIndex + 1);
                }
                // Empty keys are dropped, and a duplicate key keeps its first occurrence.
                if (!string.IsNullOrEmpty(key) && !itemsArray.ContainsKey(key))
                    itemsArray.Add(key, value);
            }
            return itemsArray;
        }
    }
}
