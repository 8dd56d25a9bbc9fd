using System;
using System.Collections.Generic;
using System.Globalization;

namespace Seagull.Data.Formatting
{
    /// <summary>
    /// This is the class which stores the data values of the date time settings.
    /// </summary>
    public class DateTimeTypeFormatterSettings
    {
        /// <summary>
        /// Gets or sets the Culture info i.e which culture info should be used to parse or print the data time. If
        /// culture is not set it will use the default culture info.
        /// </summary>
        private CultureInfo _culture;
        public CultureInfo Culture
        {
            get
            {
                // With no culture set, CurrentCulture is read on every access, so a later change
                // of thread culture is picked up.
                if (_culture == null)
                {
                    return CultureInfo.CurrentCulture;
                }
                return _culture;
            }
            set
            {
                _culture = value;
                // Keeps CultureID in step with Culture. Assigning null clears it to 0.
                _cultureID = (_culture != null) ? _culture.LCID : 0;
            }
        }

        /// <summary>
        /// Gets or sets the Calendar which should be used to print or parse the datetime value.
        /// </summary>
        private Calendar _calendar;
        public Calendar Calendar
        {
            get
            {
                // With no calendar set, the calendar of the effective culture is used.
                if (_calendar == null)
                {
                    return Culture.Calendar;
                }
                return _calendar;
            }
            set
            {
                _calendar = value;
            }
        }

        /// <summary>
        /// Gets or sets the patttern to be used to print the date time.
        /// </summary>
        public string Pattern { get; set; }

        /// <summary>
        /// Gets the short date pattern.
        /// </summary>
        /// <value>The short date pattern.</value>
        public string ShortDatePattern
        {
            get
            {
                if (Culture.DateTimeFormat == null)
                {
                    return string.Empty;
                }
                return Culture.DateTimeFormat.ShortDatePattern;
            }
        }

        /// <summary>
        /// Gets or sets the legacy pattern index.
        /// </summary>
        /// <value>The legacy pattern index.</value>
        public int LegacyPatternIndex { get; set; }

        /// <summary>
        /// Gets or sets the culture identifier.
        /// </summary>
        /// <value>The culture identifier.</value>
        /// <remarks>
        /// When no culture id is specified. 
        /// The culture with the default ID will be used as the CultureInfo for formatting.
        /// </remarks>
        private int _cultureID;
        public int CultureID
        {
            get
            {
                return _cultureID;
            }
            set
            {
                // The special custom ids all format with InvariantCulture but keep their own id in
                // CultureID.
                switch (value)
                {
                    case CustomCultureID.LegacyCultureID:
                    case CustomCultureID.ISO8601CultureID:
                    case CustomCultureID.GenericCultureID:
                    {
                        _culture = CultureInfo.InvariantCulture;
                        break;
                    }

                    // Zero means "current culture". The stored id becomes that culture's real
                    // LCID, so after setting 0 the getter returns the current LCID, not 0.
                    case 0:
                    {
                        _culture = CultureInfo.CurrentCulture;
                        value = _culture.LCID;
                        break;
                    }

                    // Unlike case 0, the custom id itself is stored, not the current culture's
                    // LCID.
                    case CustomCultureID.WindowsCultureID:
                    {
                        _culture = CultureInfo.CurrentCulture;
                        break;
                    }

                    default:
                    {
                        // Reuses the CurrentCulture instance when the id matches, so its settings
                        // are kept rather than replaced by a cached default.
                        if (CultureInfo.CurrentCulture.LCID == value)
                        {
                            _culture = CultureInfo.CurrentCulture;
                        }
                        else
                        {
                            // Throws for an id that is not a known culture. Nothing has been
                            // assigned yet, so _culture and _cultureID keep their old values.
                            _culture = CultureInfo.GetCultureInfo(value);
                        }
                        break;
                    }
                }

                // Holds the caller's value, except for 0, which was replaced above.
                _cultureID = value;
            }
        }

        public bool TimeZoneUTC { get; set; }

        public bool UsingPrinterClock { get; set; }

        
        /// <summary>
        /// Gets the date format info.
        /// </summary>
        /// <value>The date time format info.</value>
        public DateTimeFormatInfo DateTimeFormatInfo
        {
            get
            {
                // Works on a clone because the culture's DateTimeFormat may be read-only or
                // shared. Setting Calendar on the original would throw or change every user of
                // that culture.
                DateTimeFormatInfo info = (DateTimeFormatInfo)Culture.DateTimeFormat.Clone();
                // Throws ArgumentOutOfRangeException if the calendar is not one that the culture
                // supports.
                info.Calendar = this.Calendar;
                return info;
            }
        }

        public DateTimeTypeFormatterSettings()
        {
            // New settings start as a non-legacy pattern, in local time, without the printer
            // clock.
            this.LegacyPatternIndex = DateTimePatternListItem.NonLegacyPattern;
            this.TimeZoneUTC = false;
            this.UsingPrinterClock = false;
        }
    }

    public class DateTimePatternListItem
    {
        /// <summary>
        /// Sentinel indexes. Any index of 0 or more names a legacy pattern; -1 is a normal pattern
        /// and -2 is a custom pattern.
        /// </summary>
        public const int NonLegacyPattern = -1;
        public const int CustomPattern = -2;

        private String _displayName;
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
        }

        private String _pattern;
        public string Pattern
        {
            get
            {
                return _pattern;
            }
            set
            {
                _pattern = value;
            }
        }

        public int LegacyPatternIndex
        {
            get
            {
                return this._legacyPatternIndex;
            }
        }
        private int _legacyPatternIndex = NonLegacyPattern;

        public DateTimePatternListItem(String displayName, String pattern)
        {
            this._displayName = displayName;
            this._pattern = pattern;
            this._legacyPatternIndex = NonLegacyPattern;
        }

        public DateTimePatternListItem(String displayName, String pattern,int legacyPatternIndex)
        {
            this._displayName = displayName;
            this._pattern = pattern;
            this._legacyPatternIndex = legacyPatternIndex;
        }

        public override string ToString()
        {
            return DisplayName;
        }

        /// <summary>
        /// Orders by display name, like CalendarListItem; a null obj throws.
        /// </summary>
        public int CompareTo(object obj)
        {
            return this.ToString().CompareTo(obj.ToString());
        }

        public bool IsCustom()
        {
            return (_legacyPatternIndex == CustomPattern);
        }

        public bool IsLegacyFormat()
        {
            // Only non-negative indexes count, so both -1 and -2 are excluded.
            return (_legacyPatternIndex >= 0);
        }
    }

    public class DateTimePatternList : System.Collections.Generic.List<Seagull.Data.Formatting.DateTimePatternListItem>
    {
        
    }

    /// <summary>
    /// A list of CultureListItems
    /// </summary>
    public class CultureList :
        System.Collections.Generic.List<Seagull.Data.Formatting.CultureListItem>
    {
        public CultureList()
        {
        }
    }

    /// <summary>
    /// This is a data object class to provide a list box item.
    /// </summary>
    public class CultureListItem : System.IComparable
    {
        /// <summary>
        /// The culture info for this list item.
        /// This value can be null for special cultures such as 
        /// the ISO8601 culture.
        /// </summary>
        private System.Globalization.CultureInfo _culture;
        public System.Globalization.CultureInfo Culture
        {
            get
            {
                return _culture;
            }
        }

        /// <summary>
        /// The id for this culture info.
        /// </summary>
        public virtual int ID
        {
            get
            {
                // Dereferences the culture, so an item built with a null culture has to override
                // this, as CustomCultureListItem does.
                return _culture.LCID;
            }
        }

        /// <summary>
        /// Create a CultureListItem from a culture.
        /// </summary>
        /// <param name="culture"></param>
        public CultureListItem(System.Globalization.CultureInfo culture)
        {
            _culture = culture;
        }

        /// <summary>
        /// Return the display string which is culture display name.
        /// </summary>
        /// <returns>Returns the culture display name.</returns>
        public override string ToString()
        {
            // Same null rule as ID; subclasses built on a null culture override it.
            return _culture.DisplayName;
        }

        public int CompareTo(object obj)
        {
            // If obj is not a CultureListItem, "as" yields null and the next line throws
            // NullReferenceException.
            CultureListItem cultureListItem = obj as CultureListItem;
            return this.ToString().CompareTo(cultureListItem.ToString());
        }
    }

    /// <summary>
    /// A custom culture item which is not based on a standard CulutureInfo.
    /// </summary>
    public class CustomCultureListItem : Seagull.Data.Formatting.CultureListItem
    {
        private String _name;
        private int _id;

        /// <summary>
        /// Return the display string which is culture display name.
        /// </summary>
        /// <returns>Returns the culture display name.</returns>
        public override string ToString()
        {
            return _name;
        }


        /// <summary>
        /// The id for this culture info.
        /// </summary>
        public override int ID
        {
            get
            {
                return _id;
            }
        }

        /// <summary>
        /// The base gets a null culture, so Culture returns null for this item. ID and ToString are
        /// overridden so that the base members that dereference the culture are never reached.
        /// </summary>
        public CustomCultureListItem(String name, int id)
            : base(null)
        {

            _name = name;
            _id = id;
        }

        public CustomCultureListItem(String name, int id,
            System.Globalization.CultureInfo culture) : base(culture)
        {
            _name = name;
            _id = id;
        }
    }
}
