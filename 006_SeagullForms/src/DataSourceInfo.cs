/*
 * Holds a data source's settings as plain get/set properties with no logic of its own. The
 * settings cover an identifier, character-count limits and padding, numeric ranges, offsets and
 * display options, date and time patterns, ranges and offsets, culture choices, and
 * character-filter options. Most settings use nullable types, so null can mark one that was never
 * assigned, while the few plain value types start at their defaults.
 */
using System;
using Seagull.Data.Formatting;

namespace Seagull.Forms
{
    public class DataSourceInfo
    {
        public Guid ID { get; set; }
        public int? MaximumNumberOfCharacters { get; set; }
        public int? MinimumNumberOfCharacters { get; set; }
        /// <summary>
        /// Stored as a string rather than a char, so nothing here limits it to a single character.
        /// </summary>
        public string PadCharacter { get; set; }
        public string PadAlignment { get; set; }
        /// <summary>
        /// A plain bool, so it reads false until set and has no unset state like the nullable
        /// flags.
        /// </summary>
        public bool ShowMinimumWarning { get; set; }
        public decimal? MinimumNumericValue { get; set; }
        public decimal? MaximumNumericValue { get; set; }
        /// <summary>
        /// Unlike the nullable range limits beside it, this is not nullable, so an unset offset
        /// reads as zero.
        /// </summary>
        public decimal NumericOffset { get; set; }
        public string DateFormatPattern { get; set; }
        public DateTime? MinimumDateValue { get; set; }
        public DateTime? MaximumDateValue { get; set; }
        public DateTimeDelta DateOffset { get; set; }
        public string TimeFormatPattern { get; set; }
        public NumericType? NumberDataType { get; set; }
        public bool? UseGroupSeparator { get; set; }
        public bool? ShowLeadingZeros { get; set; }
        public bool? UseNativeDigits { get; set; }
        public int? DecimalPlaces { get; set; }
        public int? PositivePattern { get; set; }
        public int? NegativePattern { get; set; }
        public bool? UseLowerCase { get; set; }
        public int? HexLength { get; set; }
        public string PrecisionType { get; set; }
        public bool? UseCompositeCharacters { get; set; }
        public int? FractionPrecisionType { get; set; }
        public int? ImproperFractionType { get; set; }
        public bool? PadWithZeros { get; set; }
        public int? CultureID { get; set; }
        public int? TypeConversion { get; set; }
        public int? InputCultureID { get; set; }
        public bool? IsQueryPrompt { get; set; }
        public string CharacterFilterMaskType { get; set; }
        public string CharacterFilterCustomCharacters { get; set; }
        public string CharacterFilterInputMask { get; set; }
        public string CharacterFilterPlaceHolder { get; set; }
        public bool? CharacterFilterRemoveLiteral { get; set; }
        public bool? CharacterFilterRightToLeft { get; set; }
        public bool? CharacterFilterUpperCase { get; set; }
        public bool? CharacterFilterLowerCase { get; set; }
        public string CharacterFilterRegularExpression { get; set; }
    }
}
