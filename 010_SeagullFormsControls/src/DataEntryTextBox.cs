/*
 * ValidationSettings is turned into MaxLength, a per-character regex that OnKeyPress applies, a
 * whole-value input-mask regex that OnValidating applies, and the character casing. Values
 * assigned through BoundValue are run through ValidateAndFix first. When focus leaves,
 * OnValidating fixes the text, then reports any error beside the box and keeps the focus there.
 * List items become the auto-complete suggestions.
 */
namespace Seagull.Forms.Controls
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Windows.Forms;
    using Seagull.Data.Formatting;

    /// <summary>
    /// A text input box: its validation settings filter the characters typed, change their case, limit the length,
    /// pad a short value or warn about it; its list items are the suggestions of its auto-completion.
    /// </summary>
    public class DataEntryTextBox : TextBox, IDataEntrySingleBinding, IDataEntryListControl, IFocusControl
    {
        private readonly ErrorProvider _errorProvider = new ErrorProvider();
        private ValidationSettings _validationSettings;
        private DataEntryControlAlignment _alignment;
        private Regex _characterFilter;
        private Regex _inputMask;
        private int _numberOfLines;

        public DataEntryTextBox()
        {
            // The error icon stays still instead of blinking.
            _errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
        }

        public event EventHandler BoundValueChanged;

        public string BoundValue
        {
            get { return Text; }
            set
            {
                // The value may be changed through the ref parameter before it is shown.
                if (_validationSettings != null)
                    _validationSettings.ValidateAndFix(ref value);
                Text = value;
            }
        }

        public DataEntryControlAlignment Alignment
        {
            get { return _alignment; }
            set
            {
                _alignment = value;
                TextAlign = value == DataEntryControlAlignment.Center ? HorizontalAlignment.Center
                    : value == DataEntryControlAlignment.Right ? HorizontalAlignment.Right : HorizontalAlignment.Left;
            }
        }

        public char PasswordCharacter
        {
            get { return PasswordChar; }
            set { PasswordChar = value; }
        }

        /// <summary>The number of text lines the box shows (more than one makes it multiline).</summary>
        public int NumberOfLines
        {
            get { return _numberOfLines; }
            set
            {
                _numberOfLines = value;
                // Zero or one line keeps the box single-line.
                Multiline = value > 1;
            }
        }

        public ValidationSettings ValidationSettings
        {
            get { return _validationSettings; }
            set
            {
                _validationSettings = value;
                // The old filter and mask are cleared so they don't outlive the settings that made
                // them. Null settings leave MaxLength and CharacterCasing as they were.
                _characterFilter = null;
                _inputMask = null;
                if (value == null)
                    return;
                // Zero or less means no limit of its own, so 32767 is used.
                MaxLength = value.MaxLength > 0 ? value.MaxLength : 32767;
                switch (value.CharacterFilterMaskType)
                {
                    case "NumericOnly": _characterFilter = new Regex("[0-9]"); break;
                    case "CurrencyOnly": _characterFilter = new Regex(@"[$0-9,\.¢]"); break;
                    case "AlphaOnly": _characterFilter = new Regex("[a-zA-Z]"); break;
                    case "AlphanumericOnly": _characterFilter = new Regex("[0-9a-zA-Z]"); break;
                    case "HexadecimalOnly": _characterFilter = new Regex("[0-9a-fA-F]"); break;
                    case "ISO646Invariant": _characterFilter = new Regex(@"[%&'()*+,\-./0-9:;<=>?!""A-Z_a-z]"); break;
                    case "Custom":
                        if (!string.IsNullOrEmpty(value.CharacterFilterCustomCharacters))
                            _characterFilter = new Regex("[" + Regex.Escape(value.CharacterFilterCustomCharacters).Replace("]", @"\]").Replace("-", @"\-") + "]");
                        break;
                    case "InputMask":
                        string mask = value.CharacterFilterInputMask ?? string.Empty;
                        // The mask is anchored to the whole value and checked only in
                        // OnValidating, not on each key.
                        _inputMask = new Regex("^(" + MaskHelper.ConvertSimpleMaskToRegEx(MaskHelper.ConvertToDevExpressMask(mask)) + ")$");
                        // A leading > or < in the mask sets the casing flags on the settings
                        // object itself, so they remain set on it afterwards.
                        value.ConvertToUpperCase |= mask.StartsWith(">");
                        value.ConvertToLowerCase |= mask.StartsWith("<");
                        break;
                }
                // Upper case wins when both flags are set.
                CharacterCasing = value.ConvertToUpperCase ? CharacterCasing.Upper : value.ConvertToLowerCase ? CharacterCasing.Lower : CharacterCasing.Normal;
            }
        }

        public bool ChangeFocusByArrowKeys { get; set; }
        public bool ChangeFocusAtMaxLength { get; set; }
        public bool ChangeFocusAfterScan { get; set; }
        public FocusController FocusController { get; set; }

        public void AttachFocusController()
        {
            // A controller is created only once; an assigned one is kept.
            if (FocusController == null)
                FocusController = new FocusController(this, this);
        }

        public void SetItems(IEnumerable<DataEntryListItem> items)
        {
            AutoCompleteCustomSource.Clear();
            // Only the item values are suggested; captions are not.
            AutoCompleteCustomSource.AddRange(items.Select(i => i.Value).ToArray());
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            if (BoundValueChanged != null)
                BoundValueChanged(this, e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // Control characters such as Backspace always pass; setting Handled drops the typed
            // character.
            if (_characterFilter != null && !char.IsControl(e.KeyChar) && !_characterFilter.IsMatch(e.KeyChar.ToString()))
                e.Handled = true;
            base.OnKeyPress(e);
        }

        protected override void OnValidating(CancelEventArgs e)
        {
            base.OnValidating(e);
            // The previous error is cleared first, so a corrected value loses its icon.
            _errorProvider.SetError(this, string.Empty);
            if (_validationSettings == null)
                return;
            string text = Text;
            if (_validationSettings.ValidateAndFix(ref text))
                Text = text;
            string error = null;
            // A true result means the value is invalid, and the settings' message wins. Otherwise
            // a non-empty value that fails the mask reports the mask text itself as the error.
            if (_validationSettings.ValidateAndReportError(Text))
                error = _validationSettings.ErrorMessage;
            else if (_inputMask != null && Text.Length > 0 && !_inputMask.IsMatch(Text))
                error = _validationSettings.CharacterFilterInputMask;
            if (error != null)
            {
                _errorProvider.SetError(this, error);
                // Cancel keeps the focus in the box until the value is corrected.
                e.Cancel = true;
            }
        }
    }
}
