namespace Seagull.Forms
{
    using System;
    using System.Drawing;
    using System.Globalization;
    using System.Windows.Forms;
    using System.Xml.Linq;
    using Seagull.Forms.Controls;

    /// <summary>
    /// Defines extensions to the <see cref="System.Xml.Linq.XElement"/> to simplify the code required to parse elements and attributes into common data types used by the Seagull APIs.
    /// </summary>
    public static class XElementExtensions
    {
        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a string or <i>null</i> if the attribute is missing.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <returns>A <i>string</i> containing the value of the attribute if found; otherwise, <i>null</i>.</returns>
        public static string AttributeAsString(this XElement element, string attributeName)
        {
            return AttributeAsString(element, attributeName, null);
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a string or the provided default value if the attribute is missing.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <param name="defaultValue">The value to be returned if the attribute is not found.</param>
        /// <returns>A <i>string</i> containing the value of the attribute if found; otherwise, <paramref name="defaultValue"/>.</returns>
        public static string AttributeAsString(this XElement element, string attributeName, string defaultValue)
        {
            // Returns the attribute text as written, and an empty string when it is present but
            // blank. The default applies only when the attribute is absent.
            XAttribute attribute = element.Attribute(attributeName);
            if (attribute != null)
            {
                return attribute.Value;
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a <i>boolean</i> or <i>false</i> if the attribute is missing.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <returns>A <i>boolean</i> value containing the value of the attribute if found; otherwise, <i>false</i>.</returns>
        public static bool AttributeAsBool(this XElement element, string attributeName)
        {
            return AttributeAsBool(element, attributeName, false);
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a <i>boolean</i> or the provided default value if the attribute is missing.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <param name="defaultValue">The value to be returned if the attribute is not found.</param>
        /// <returns>A <i>boolean</i> value containing the value of the attribute if found; otherwise, <paramref name="defaultValue"/>.</returns>
        public static bool AttributeAsBool(this XElement element, string attributeName, bool defaultValue)
        {
            XAttribute attribute = element.Attribute(attributeName);
            if (attribute != null)
            {
                // bool.Parse accepts "true" or "false" in any case, with surrounding whitespace.
                // Values such as "1" or "yes" throw FormatException. The default is not used for
                // values that fail to parse.
                return bool.Parse(attribute.Value);
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a <i>boolean</i> or <i>null</i> if the attribute is missing.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <returns>A <i>boolean</i> value containing the value of the attribute if found; otherwise, <i>null</i>.</returns>
        public static bool? AttributeAsNullableBool(this XElement element, string attributeName)
        {
            XAttribute attribute = element.Attribute(attributeName);
            if (attribute != null)
            {
                // A present but invalid value throws rather than returning null. Null means only
                // that the attribute is absent.
                return bool.Parse(attribute.Value);
            }

            return null;
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as an <i>integer</i> or <c>0</c> if the attribute is missing.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <returns>An <i>integer</i> containing the value of the attribute if found; otherwise, <c>0</c>.</returns>
        public static int AttributeAsInt(this XElement element, string attributeName)
        {
            return AttributeAsInt(element, attributeName, 0);
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as an <i>integer</i> or the provided default value if the attribute is missing.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <param name="defaultValue">The value to be returned if the attribute is not found.</param>
        /// <returns>An <i>integer</i> containing the value of the attribute if found; otherwise, <paramref name="defaultValue"/>.</returns>
        public static int AttributeAsInt(this XElement element, string attributeName, int defaultValue)
        {
            XAttribute attribute = element.Attribute(attributeName);
            if (attribute != null)
            {
                // No culture is passed, so the current culture's number format applies. Invalid or
                // out-of-range text throws instead of returning the default.
                return int.Parse(attribute.Value);
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as an <i>integer</i> or <i>null</i> if the attribute is missing.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <returns>An <i>integer</i> containing the value of the attribute if found; otherwise, <i>null</i>.</returns>
        public static int? AttributeAsNullableInt(this XElement element, string attributeName)
        {
            XAttribute attribute = element.Attribute(attributeName);
            if (attribute != null)
            {
                // As with AttributeAsInt, bad text throws FormatException or OverflowException.
                // Null comes only from an absent attribute.
                return int.Parse(attribute.Value);
            }

            return null;
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a <i>float</i> or <c>0</c> if the attribute is missing.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <returns>A <i>float</i> containing the value of the attribute if found; otherwise, <c>0</c>.</returns>
        public static float AttributeAsFloat(this XElement element, string attributeName)
        {
            return AttributeAsFloat(element, attributeName, 0f);
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a <i>float</i> or the provided default value if the attribute is missing.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <param name="defaultValue">The value to be returned if the attribute is not found.</param>
        /// <returns>A <i>float</i> containing the value of the attribute if found; otherwise, <paramref name="defaultValue"/>.</returns>
        public static float AttributeAsFloat(this XElement element, string attributeName, float defaultValue)
        {
            XAttribute attribute = element.Attribute(attributeName);
            if (attribute != null)
            {
                // The invariant culture makes "1.5" parse the same on every machine, whatever the
                // local decimal separator.
                return float.Parse(attribute.Value, CultureInfo.InvariantCulture);
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a <i>float</i> or <i>null</i> if the attribute is missing.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <returns>A <i>float</i> containing the value of the attribute if found; otherwise, <i>null</i>.</returns>
        public static float? AttributeAsNullableFloat(this XElement element, string attributeName)
        {
            XAttribute attribute = element.Attribute(attributeName);
            if (attribute != null)
            {
                return float.Parse(attribute.Value, CultureInfo.InvariantCulture);
            }

            return null;
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a <i>decimal</i> or <c>0</c> if the attribute is missing.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <returns>A <i>decimal</i> containing the value of the attribute if found; otherwise, <c>0</c>.</returns>
        public static decimal AttributeAsDecimal(this XElement element, string attributeName)
        {
            return AttributeAsDecimal(element, attributeName, 0M);
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a <i>decimal</i> or the provided default value if the attribute is missing.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <param name="defaultValue">The value to be returned if the attribute is not found.</param>
        /// <returns>A <i>decimal</i> containing the value of the attribute if found; otherwise, <paramref name="defaultValue"/>.</returns>
        public static decimal AttributeAsDecimal(this XElement element, string attributeName, decimal defaultValue)
        {
            XAttribute attribute = element.Attribute(attributeName);
            if (attribute != null)
            {
                // The invariant culture means "12.50" is always read as twelve and a half. Bad
                // text throws instead of returning the default.
                return decimal.Parse(attribute.Value, CultureInfo.InvariantCulture);
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a <i>decimal</i> or <i>null</i> if the attribute is missing.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <returns>A <i>decimal</i> containing the value of the attribute if found; otherwise, <i>null</i>.</returns>
        public static decimal? AttributeAsNullableDecimal(this XElement element, string attributeName)
        {
            XAttribute attribute = element.Attribute(attributeName);
            if (attribute != null)
            {
                // Null means absent. A present value that cannot be parsed throws.
                return decimal.Parse(attribute.Value, CultureInfo.InvariantCulture);
            }

            return null;
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a <see cref="DateTime"/> or <i>MinValue</i> if the attribute is missing or cannot be parsed.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <returns>A <see cref="DateTime"/> containing the value of the attribute if found; otherwise, <i>MinValue</i>.</returns>
        public static DateTime AttributeAsDateTime(this XElement element, string attributeName)
        {
            return AttributeAsDateTime(element, attributeName, DateTime.MinValue);
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a <see cref="DateTime"/> or the provided default value if the attribute is missing or cannot be parsed.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <param name="defaultValue">The value to be returned if the attribute is not found or cannot be parsed.</param>
        /// <returns>A <see cref="DateTime"/> containing the value of the attribute if found; otherwise, <paramref name="defaultValue"/>.</returns>
        public static DateTime AttributeAsDateTime(this XElement element, string attributeName, DateTime defaultValue)
        {
            XAttribute attribute = element.Attribute(attributeName);
            DateTime result;
            // Only the universal sortable pattern "yyyy-MM-dd HH:mm:ssZ" is accepted. Any other
            // form falls back to the default instead of throwing, unlike the numeric readers.
            if (attribute != null && DateTime.TryParseExact(attribute.Value, "u", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result;
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a <see cref="DateTime"/> or <i>null</i> if the attribute is missing or cannot be parsed.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <returns>A <see cref="DateTime"/> containing the value of the attribute if found; otherwise, <i>null</i>.</returns>
        public static DateTime? AttributeAsNullableDateTime(this XElement element, string attributeName)
        {
            XAttribute attribute = element.Attribute(attributeName);
            DateTime result;
            // As in AttributeAsDateTime, a value that does not match the "u" pattern gives null,
            // the same as a missing attribute.
            if (attribute != null && DateTime.TryParseExact(attribute.Value, "u", CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a <see cref="Guid"/> or <see cref="Guid.Empty"/> if the attribute is missing.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <returns>A <see cref="Guid"/> containing the value of the attribute if found; otherwise, <see cref="Guid.Empty"/>.</returns>
        public static Guid AttributeAsGuid(this XElement element, string attributeName)
        {
            return AttributeAsGuid(element, attributeName, Guid.Empty);
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a <see cref="Guid"/> or the provided default value if the attribute is missing.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <param name="defaultValue">The value to be returned if the attribute is not found.</param>
        /// <returns>A <see cref="Guid"/> containing the value of the attribute if found; otherwise, <paramref name="defaultValue"/>.</returns>
        public static Guid AttributeAsGuid(this XElement element, string attributeName, Guid defaultValue)
        {
            XAttribute attribute = element.Attribute(attributeName);
            if (attribute != null)
            {
                // Guid.Parse throws on malformed text. The default is returned only when the
                // attribute is absent.
                return Guid.Parse(attribute.Value);
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a <i>measurement</i> or <c>0</c> if the attribute is missing.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <returns>A <i>measurement</i> containing the value of the attribute if found; otherwise, <c>0</c>.</returns>
        public static int AttributeAsMeasurement(this XElement element, string attributeName)
        {
            return AttributeAsMeasurement(element, attributeName, 0);
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a <i>measurement</i> or the provided default value if the attribute is missing.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <param name="defaultValue">The value to be returned if the attribute is not found.</param>
        /// <returns>A <i>measurement</i> containing the value of the attribute if found; otherwise, <paramref name="defaultValue"/>.</returns>
        public static int AttributeAsMeasurement(this XElement element, string attributeName, int defaultValue)
        {
            XAttribute attribute = element.Attribute(attributeName);
            if (attribute != null)
            {
                // The value is expected as a number followed by " in", such as "1.5 in", and is
                // converted to pixels at the display DPI. For example, 1.5 inches at 96 DPI gives
                // 144.
                string measure = attribute.Value;
                // If " in" is not present, IndexOf returns -1 and Substring throws
                // ArgumentOutOfRangeException. Text before the first " in" is kept, so "0.25 in"
                // becomes "0.25".
                measure = measure.Substring(0, measure.IndexOf(" in"));
                float measureValue = float.Parse(measure, CultureInfo.InvariantCulture);
                int dpi = DataEntryControlUtility.GetDisplayDPI();
                // Math.Round uses banker's rounding, so an exact .5 pixel goes to the even
                // neighbour: 2.5 becomes 2 and 3.5 becomes 4.
                return (int)Math.Round(measureValue * dpi);
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a <see cref="Color"/> or <see cref="Color.Empty"/> if the attribute is missing or cannot be parsed.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <returns>A <see cref="Color"/> containing the value of the attribute if found; otherwise, <see cref="Color.Empty"/>.</returns>
        public static Color AttributeAsColor(this XElement element, string attributeName)
        {
            return AttributeAsColor(element, attributeName, Color.Empty);
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a <see cref="Color"/> or the provided default value if the attribute is missing or cannot be parsed.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <param name="defaultValue">The value to be returned if the attribute is not found or cannot be parsed.</param>
        /// <returns>A <see cref="Color"/> containing the value of the attribute if found; otherwise, <paramref name="defaultValue"/>.</returns>
        public static Color AttributeAsColor(this XElement element, string attributeName, Color defaultValue)
        {
            XAttribute attribute = element.Attribute(attributeName);
            string value;
            if (attribute != null)
            {
                value = attribute.Value;
                // A present but empty attribute is treated the same as a missing one.
                if (string.IsNullOrEmpty(value))
                {
                    return defaultValue;
                }

                try
                {
                    // The hex text is read as a Win32 COLORREF laid out as 0x00BBGGRR. "FF" gives
                    // pure red and "FF0000" gives pure blue. Any parse failure returns the
                    // default.
                    int intValue = int.Parse(value, NumberStyles.HexNumber);
                    return ColorTranslator.FromWin32(intValue);
                }
                catch (Exception)
                {
                    return defaultValue;
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a <see cref="RightToLeft"/>value of <see cref="RightToLeft.Inherit"/> if the attribute is missing or cannot be parsed.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <returns>A <see cref="RightToLeft"/> value containing the value of the attribute if found; otherwise, <see cref="RightToLeft.Inherit"/>.</returns>
        public static RightToLeft AttributeAsRightToLeft(this XElement element, string attributeName)
        {
            return AttributeAsRightToLeft(element, attributeName, RightToLeft.Inherit);
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a <see cref="RightToLeft"/> value or the provided default value if the attribute cannot be parsed.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <param name="defaultValue">The value to be returned if the attribute cannot be parsed.</param>
        /// <returns>A <see cref="RightToLeft"/> value containing the value of the attribute if recognized; otherwise, <paramref name="defaultValue"/>.</returns>
        public static RightToLeft AttributeAsRightToLeft(this XElement element, string attributeName, RightToLeft defaultValue)
        {
            // A missing attribute is read as "Auto" and gives Inherit, so defaultValue applies
            // only to unrecognized text. Matching is case-sensitive, so "auto" falls through to
            // the default.
            string value = element.AttributeAsString(attributeName, "Auto");
            switch (value)
            {
                case "Auto":
                    return RightToLeft.Inherit;
                case "LeftToRight":
                    return RightToLeft.No;
                case "RightToLeft":
                    return RightToLeft.Yes;
            }

            return defaultValue;
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a <see cref="ScrollBars"/> value of <see cref="ScrollBars.None"/> if the attribute is missing or cannot be parsed.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <returns>A <see cref="ScrollBars"/> value containing the value of the attribute if found; otherwise, <see cref="ScrollBars.None"/>.</returns>
        public static ScrollBars AttributeAsScrollBars(this XElement element, string attributeName)
        {
            return AttributeAsScrollBars(element, attributeName, ScrollBars.None);
        }

        /// <summary>
        /// Gets the value of the named <see cref="XAttribute"/> as a <see cref="ScrollBars"/> value or the provided default value if the attribute cannot be parsed.
        /// </summary>
        /// <param name="element">The <see cref="System.Xml.Linq.XElement"/> to query.</param>
        /// <param name="attributeName">The name of the attribute to return.</param>
        /// <param name="defaultValue">The value to be returned if the attribute cannot be parsed.</param>
        /// <returns>A <see cref="ScrollBars"/> value containing the value of the attribute if recognized; otherwise, <paramref name="defaultValue"/>.</returns>
        public static ScrollBars AttributeAsScrollBars(this XElement element, string attributeName, ScrollBars defaultValue)
        {
            // A missing attribute is read as "None" and gives ScrollBars.None whatever
            // defaultValue is. Only the four exact, case-sensitive names are recognized.
            string value = element.AttributeAsString(attributeName, "None");
            switch (value)
            {
                case "Both":
                    return ScrollBars.Both;
                case "Horizontal":
                    return ScrollBars.Horizontal;
                case "None":
                    return ScrollBars.None;
                case "Vertical":
                    return ScrollBars.Vertical;
            }

            return defaultValue;
        }
    }
}
