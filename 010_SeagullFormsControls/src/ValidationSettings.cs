namespace Seagull.Forms.Controls
{
    using System;
    using Seagull.Forms.Controls.Properties;

    /// <summary>
    /// Validation settings
    /// </summary>
    public class ValidationSettings
    {
        #region Public members

        /// <summary>
        /// Constructor
        /// </summary>
        public ValidationSettings()
        {
            // Zero disables the length limits, because the constraint properties require values
            // above zero.
            MinLength = 0;
            MaxLength = 0;
            // Must be non-empty whenever MinLength is above zero, since the constraint properties
            // read its first character.
            PadCharacter = "0";
            PadAlignment = PadAlignment.Left;
            ShowMinimumWarning = true;
            ConvertToLowerCase = false;
            ConvertToUpperCase = false;
            CharacterFilterRemoveLiteral = false;
            CharacterFilterRightToLeft = false;
        }

        /// <summary>
        /// Minimum length
        /// </summary>
        public int MinLength { get; set; }

        /// <summary>
        /// Maximum length
        /// </summary>
        public int MaxLength { get; set; }

        /// <summary>
        /// Pad character to apply if minimum length has not been provided
        /// </summary>
        public string PadCharacter { get; set; }

        /// <summary>
        /// Pad character alignment
        /// </summary>
        public PadAlignment PadAlignment { get; set; }

        /// <summary>
        /// True if a message should appear if minimum length has not been provided; false if minimum should be padded
        /// </summary>
        public bool ShowMinimumWarning { get; set; }

        /// <summary>
        /// True if input should be converted to uppercase automatically
        /// </summary>
        public bool ConvertToUpperCase { get; set; }

        /// <summary>
        /// True if input should be converted to lowercase automatically
        /// </summary>
        public bool ConvertToLowerCase { get; set; }

        /// <summary>
        /// Character filter mask type
        /// </summary>
        public String CharacterFilterMaskType { get; set; }

        /// <summary>
        /// Character filter custom characters
        /// </summary>
        public String CharacterFilterCustomCharacters { get; set; }

        /// <summary>
        /// Character filter input mask
        /// </summary>
        public String CharacterFilterInputMask { get; set; }

        /// <summary>
        /// Character filter place holder
        /// </summary>
        public String CharacterFilterPlaceHolder { get; set; }

        /// <summary>
        /// True if literal input is removed
        /// </summary>
        public bool CharacterFilterRemoveLiteral { get; set; }

        /// <summary>
        /// True is value type from right to left
        /// </summary>
        public bool CharacterFilterRightToLeft { get; set; }

        /// <summary>
        /// Character filter regular expression
        /// </summary>
        public String CharacterFilterRegularExpression { get; set; }

        /// <summary>
        /// Last error message
        /// </summary>
        public String ErrorMessage { get; set; }

        /// <summary>
        /// True if minimum length constraint should be enforced
        /// </summary>
        public bool EnforceMinimumConstraint
        {
            // Padding applies only when warnings are off and the pad character is a letter or
            // digit.
            get { return MinLength > 0 && !ShowMinimumWarning && Char.IsLetterOrDigit(PadCharacter[0]); }
        }

        /// <summary>
        /// True if maximum length constraint should be enforced
        /// </summary>
        public bool EnforceMaximumConstraint
        {
            get { return MaxLength > 0; }
        }

        /// <summary>
        /// True if warning if minimum length has not been provided; false if minimum should be padded automatically
        /// </summary>
        public bool WarnMinimumConstraint
        {
            // When MinLength is above zero and the pad character is a letter or digit, exactly one
            // of this and EnforceMinimumConstraint holds; otherwise neither does.
            get { return MinLength > 0 && ShowMinimumWarning && Char.IsLetterOrDigit(PadCharacter[0]); }
        }

        /// <summary>
        /// Validate the supplied value and correct if necessary
        /// </summary>
        /// <param name="value">Reference to supplied value</param>
        /// <returns>True if string was corrected</returns>
        public bool ValidateAndFix(ref String value)
        {
            string result = value;

            if (value != null)
            {
                // Line breaks count as one character while lengths are checked. For example,
                // "ab\r\ncd" with MaxLength 4 becomes "ab\ncd", then "ab\nc", then "ab\r\nc", so
                // the result can exceed MaxLength by one per line break.
                result = result.Replace("\r\n", "\n");

                if (EnforceMinimumConstraint && result.Length < MinLength)
                {
                    result = StringManipulations.PadToMinimum(result, MinLength, PadCharacter, PadAlignment);
                }

                if (EnforceMaximumConstraint && result.Length > MaxLength)
                {
                    result = result.Substring(0, MaxLength);
                }
                // Any bare "\n" also becomes "\r\n", so such input reports a change even when no
                // limit applies.
                result = result.Replace("\n", "\r\n");
            }

            // A null value is left null and returns false.
            if (value != result)
            {
                value = result;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Validate supplied value and report error if required
        /// </summary>
        /// <param name="value">Value</param>
        /// <returns>True if error condition was found</returns>
        public bool ValidateAndReportError(String value)
        {
            if (WarnMinimumConstraint)
            {
                // The value must be non-null whenever WarnMinimumConstraint holds.
                if (value.Length < MinLength)
                {
                    // With a minimum of one, any non-empty value passes, so the message only asks
                    // for a value.
                    if (MinLength == 1)
                    {
                        ErrorMessage = Resources.SpecifyValue;
                    }
                    else
                    {
                        ErrorMessage = String.Format(Resources.NumberOfCharactersRequired, MinLength);
                    }
                    // ErrorMessage is never cleared when validation passes.
                    return true;
                }
            }
            return false;
        }
        #endregion
    }
}
