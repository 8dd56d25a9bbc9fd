namespace Seagull.Forms.Controls
{
    using System;
    using System.Windows.Forms;
    using System.ComponentModel;
    using DevExpress.Utils;
    using DevExpress.XtraEditors;
    using DevExpress.XtraEditors.Repository;
    using DevExpress.XtraEditors.Popup;
    using DevExpress.XtraEditors.Mask;
    using System.Drawing;
    using Seagull.Data.Formatting;
    using System.Text.RegularExpressions;
    using System.Text;
    using DevExpress.XtraEditors.Controls;

    /// <summary>
    /// A combination edit control implementing the drop-down pattern - e.g. a combo box.
    /// The appreance can be a single line with a button as seen on ordinary combo boxes, or
    /// it can have a text area so the drop-down appears below the text area - or it can be
    /// both with the button to the right or left of the text area.
    /// <br/>
    /// This control also supports a simple masked text-pattern with letter, number, currency and
    /// other common sets of characters can be selected by using the SetSimpleMaskType method.
    /// </summary>
    public class DataEntryDropDownTextBox : MemoExEdit, IDataEntrySingleBinding, IAutoSizableDataEntryControl
    {
        /// <summary>
        /// -1 means no caret move is pending. EditValueChanging sets it and EditValueChanged
        /// consumes it.
        /// </summary>
        private int _newPosition = -1;
        /// <summary>
        /// Set by the popup memo's key-down handler and cleared once a masked, non-empty change has
        /// been filtered.
        /// </summary>
        private bool _isPasting;
        /// <summary>
        /// None disables all filtering. RegEx means _editMask holds a single-character class that
        /// is tested against each typed character.
        /// </summary>
        private MaskType _maskType;
        private string _editMask = string.Empty;
        private ValidationSettings _validationSettings;

        /// <summary>
        /// Standard constructor for the DataEntryDropDownTextBox class
        /// </summary>
        public DataEntryDropDownTextBox()
        {
            // TextChanged raises BoundValueChanged, and Validating applies ValidationSettings when
            // focus leaves.
            this.TextChanged += this.DataEntryDropDownTextBox_TextChanged;
            this.Validating += this.DataEntryDropDownTextBox_Validating;
            this.ErrorIconAlignment = ErrorIconAlignment.MiddleRight;
        }

        public ValidationSettings ValidationSettings
        {
            get
            {
                return _validationSettings;
            }
            set
            {
                _validationSettings = value;
                // Assigning null leaves the current MaxLength and mask in place.
                if (_validationSettings != null)
                {
                    this.Properties.MaxLength = _validationSettings.MaxLength;

                    var maskType = _validationSettings.CharacterFilterMaskType;

                    // A null or empty filter type also leaves the current mask untouched.
                    if (!string.IsNullOrEmpty(maskType))
                    {
                        switch (maskType)
                        {
                            default:
                                // Unrecognised names reach SetSimpleMaskType, which turns masking
                                // off.
                                this.SetSimpleMaskType(maskType);
                                break;

                            case "Custom":
                                this.SetCustomMaskType(_validationSettings.CharacterFilterCustomCharacters);
                                break;

                            case "InputMask":
                                var mask = _validationSettings.CharacterFilterInputMask;
                                // Only the first character of the placeholder string is used.
                                var placeHolder = _validationSettings.CharacterFilterPlaceHolder[0];
                                var rightToLeft = _validationSettings.CharacterFilterRightToLeft;
                                var removeLiteral = _validationSettings.CharacterFilterRemoveLiteral;
                                this.SetInputMaskType(mask, placeHolder, rightToLeft, removeLiteral);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets if the control shows its content from right to left.
        /// </summary>
        public override RightToLeft RightToLeft
        {
            get
            {
                return base.RightToLeft;
            }

            set
            {
                base.RightToLeft = value;
                try
                {
                    // Button 0 is placed on the left only in right-to-left mode. Any exception,
                    // such as there being no button at index 0, is ignored so the direction change
                    // itself still applies.
                    this.Properties.Buttons[0].IsLeft = (base.RightToLeft == RightToLeft.Yes);
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Specifies alignment for items in the drop-down list.
        /// </summary>
        /// <remarks>Alignment is enummerated in <see cref="T:DataEntryControlAlignment"/>.</remarks>
        public DataEntryControlAlignment Alignment
        {
            get
            {
                return DataEntryControlUtility.AlignmentFromDX(this.Properties.AppearanceDropDown.TextOptions.HAlignment, this.RightToLeft);
            }

            set
            {
                // The editor text is mapped as if left-to-right, except that Auto in right-to-left
                // mode is forced to Far. The drop-down list below uses the real direction, and the
                // getter reads back from the list.
                if (value == DataEntryControlAlignment.Auto && this.RightToLeft == System.Windows.Forms.RightToLeft.Yes)
                {
                    this.Properties.Appearance.TextOptions.HAlignment = HorzAlignment.Far;
                }
                else
                {
                    this.Properties.Appearance.TextOptions.HAlignment = DataEntryControlUtility.AlignmentToDX(value, RightToLeft.No);
                }

                this.Properties.AppearanceDropDown.TextOptions.HAlignment = DataEntryControlUtility.AlignmentToDX(value, this.RightToLeft);
            }
        }

        /// <summary>
        /// Whether the displayed drop-down list is resizeable.
        /// </summary>
        public bool DropdownResizable
        {
            get
            {
                return this.Properties.PopupSizeable;
            }

            set
            {
                this.Properties.PopupSizeable = value;
            }
        }

        /// <summary>
        /// The height at which the drop-down list is displayed.
        /// </summary>
        public int DropdownHeight
        {
            get
            {
                return this.Properties.PopupFormSize.Height;
            }

            set
            {
                // Only the height is replaced; the current popup width is kept. DropdownWidth does
                // the reverse.
                this.Properties.PopupFormSize = new Size(this.Properties.PopupFormSize.Width, value);
            }
        }

        /// <summary>
        /// The width at which the drop-down list is displayed.
        /// </summary>
        public int DropdownWidth
        {
            get
            {
                return this.Properties.PopupFormSize.Width;
            }

            set
            {
                this.Properties.PopupFormSize = new Size(value, this.Properties.PopupFormSize.Height);
            }
        }

        /// <summary>
        /// Specifies character to use in place of the actual text in the edit.
        /// </summary>
        public char PasswordCharacter
        {
            get
            {
                return this.Properties.PasswordChar;
            }

            set
            {
                this.Properties.PasswordChar = value;
            }
        }

        /// <summary>
        /// Specifies if the Edit value can be changed by the end-user.
        /// </summary>
        public bool ReadOnly
        {
            get
            {
                return this.Properties.ReadOnly;
            }

            set
            {
                this.Properties.ReadOnly = value;
            }
        }

        /// <summary>
        /// Determines if the Edit icon (Windows Vista style magnifying glass) should be displayed.
        /// The button is shown in the bottom right corner of the displayed drop-down list.
        /// </summary>
        public bool ShowIcon
        {
            get
            {
                return this.Properties.ShowIcon;
            }

            set
            {
                this.Properties.ShowIcon = value;
            }
        }

        /// <summary>
        /// Specifies whether the word wrap mode is turned on or off.
        /// </summary>
        public bool WordWrap
        {
            get
            {
                return this.Properties.WordWrap;
            }

            set
            {
                this.Properties.WordWrap = value;
            }
        }

        /// <summary>
        /// Specifies which scrollbars are available to an end-user.
        /// </summary>
        public ScrollBars ScrollBars
        {
            get
            {
                return this.Properties.ScrollBars;
            }

            set
            {
                this.Properties.ScrollBars = value;
            }
        }

        /// <summary>
        /// Sets the text-mask allow the input of values based on such simple pattern as
        /// numeric, currency, alpha, alpha numeric, hexadecimal or ISO646 Invariant.
        /// </summary>
        /// <param name="maskType">Text mask pattern specifying which characters to allow.</param>
        /// <remarks>The maskType is one of the strings listed here - they are all case-sensitive:
        /// <br/>NumericOnly
        /// <br/>CurrencyOnly
        /// <br/>AlphaOnly
        /// <br/>AlphanumericOnly
        /// <br/>HexadecimalOnly
        /// <br/>ISO646Invariant</remarks>
        public void SetSimpleMaskType(string maskType)
        {
            this.Properties.Mask.UseMaskAsDisplayFormat = true;
            // Each named pattern below is a single-character class, tested one typed character at
            // a time.
            _maskType = MaskType.RegEx;
            switch (maskType)
            {
                case "NumericOnly":
                    _editMask = @"[0-9]";
                    break;

                case "CurrencyOnly":
                    _editMask = @"[$0-9,\.¢]";
                    break;

                case "AlphaOnly":
                    _editMask = @"[a-zA-Z]";
                    break;

                case "AlphanumericOnly":
                    _editMask = @"[0-9a-zA-Z]";
                    break;

                case "HexadecimalOnly":
                    _editMask = @"[0-9a-fA-F]";
                    break;

                case "ISO646Invariant":
                    _editMask = @"[%&'()*+,\-./0-9:;<=>?!""A-Z_a-z]";
                    break;

                // Unknown names, including case variants such as "numericonly", switch masking
                // off.
                default:
                    _maskType = MaskType.None;
                    _editMask = string.Empty;
                    break;
            }
        }

        /// <summary>
        /// Sets the text-mask to allow the input of values based on a custom set of characters.
        /// </summary>
        /// <param name="customCharacters">Sequence of valid characters.</param>
        public void SetCustomMaskType(string customCharacters)
        {
            _maskType = MaskType.RegEx;
            var workString = customCharacters;
            // Escapes '[', ']' and '-' so they are literal inside the class. "A-Z" becomes
            // "[A\-Z]", which allows only those three characters.
            workString = workString.Replace("[", @"\[");
            workString = workString.Replace("]", @"\]");
            workString = workString.Replace("-", @"\-");
            if (!string.IsNullOrEmpty(workString))
            {
                _editMask = "[" + workString + "]";
            }
            else
            {
                // An empty character list yields ".", which matches any single character except a
                // newline.
                _editMask = ".";
            }
        }

        public void SetInputMaskType(string mask, char placeHolder, bool rightToLeft, bool removeLiterals)
        {
            _maskType = MaskType.RegEx;
            var devExpressMask = MaskHelper.ConvertToDevExpressMask(mask);
            _editMask = MaskHelper.ConvertSimpleMaskToRegEx(devExpressMask);

            // A mask that starts with '>' and contains no '<' turns on upper-case conversion. The
            // lower-case rule mirrors it, and mixed masks change neither flag. Both flags are only
            // ever set here, never cleared.
            if (mask.IndexOf('>') == 0 && mask.IndexOf('<') < 0)
            {
                this.ValidationSettings.ConvertToUpperCase = true;
            }

            if (mask.IndexOf('<') == 0 && mask.IndexOf('>') < 0)
            {
                this.ValidationSettings.ConvertToLowerCase = true;
            }
        }

        private bool CharacterAllowed(char character)
        {
            if (_maskType == MaskType.None)
            {
                return true;
            }

            // The input is one character, so IsMatch succeeds only when the class matches that
            // character.
            var workRegex = new Regex(CharacterMask);
            if (workRegex.IsMatch(character.ToString()))
            {
                return true;
            }

            return false;
        }

        private string CharacterMask
        {
            get
            {
                return _editMask;
            }
        }

        private string StringMask
        {
            get
            {
                if (_maskType == MaskType.Simple)
                {
                    return _editMask;
                }

                // The trailing "*" repeats the class so Matches can collect runs of allowed
                // characters from pasted text.
                return _editMask + "*";
            }
        }

        /// <summary>
        /// Returns the last MemoEdit child of the popup form, or null if there is none.
        /// </summary>
        private MemoEdit GetMemoEdit(object editor)
        {
            MemoEdit memoEdit = null;
            var edit = editor as MemoExEdit;
            var memoForm = edit.PopupWindow as MemoExPopupForm;
            foreach (Control childControl in memoForm.Controls)
            {
                if (childControl is MemoEdit)
                {
                    memoEdit = childControl as MemoEdit;
                }
            }

            return memoEdit;
        }

        #region IDataEntrySingleBinding

        #region Fields

        /// <summary>An event that fires when the BoundValue property changes.</summary>
        public event EventHandler BoundValueChanged;

        #endregion

        #region IDataEntrySingleBinding members

        /// <summary>
        /// Gets or sets the bound value of this control. All bound controls must define this.
        /// A control <see cref="T:DataEntryTextBox"/> is typically updated using data returned by a <see cref="SqlPickList"/> object.
        /// </summary>
        public string BoundValue
        {
            set
            {
                if (this.ValidationSettings != null)
                {
                    // ValidateAndFix may rewrite the value before it is assigned. The getter
                    // returns the displayed Text, not EditValue.
                    this.ValidationSettings.ValidateAndFix(ref value);
                }

                this.EditValue = value;
            }
            get
            {
                return base.Text;
            }
        }

        #endregion

        #endregion

        #region IAutoSizableDataEntryControl members

        /// <summary>
        /// Sets the size of the drop down area
        /// </summary>
        public void UpdateSize()
        {
            // The arrow width is included. The control only grows here; it is never shrunk.
            var minWidth = DataEntryControlUtility.GetInputControlMinimumWidth(this, true);
            
            if (this.Width < minWidth)
            {
                this.Width = minWidth;
            }
            
            // The popup is at least 144 by 72. A width of 100 gives 144x72, and a width of 200
            // gives 200x72.
            this.Properties.PopupFormMinSize = new Size(Math.Max(144, this.Width), 72);
        }

        #endregion

        /// <summary>Handle the opening of the popup displaying the drop-down list.</summary>
        protected override void OnPopupShown()
        {
            base.OnPopupShown();
            
            this.PopupForm.RightToLeft = this.RightToLeft;
            var memoEdit = this.GetMemoEdit(this);
            if (memoEdit != null)
            {
                memoEdit.Font = this.Font;
                memoEdit.ForeColor = this.ForeColor;
                memoEdit.BackColor = this.BackColor;
                // Handlers are attached on every opening and detached in OnPopupClosed. The two
                // lists must stay matched, or handlers would fire repeatedly on later openings.
                memoEdit.EditValueChanging += new ChangingEventHandler(this.memoEdit_EditValueChanging);
                memoEdit.EditValueChanged += new EventHandler(this.memoEdit_EditValueChanged);
                memoEdit.KeyDown += new KeyEventHandler(this.memoEdit_KeyDown);
                memoEdit.KeyPress += new KeyPressEventHandler(this.memoEdit_KeyPress);
            }
        }

        /// <summary>Handle the closing of the popup displaying the drop-down list.</summary>
        /// <param name="closeMode">Indicates whether the data changed by the end-user or not. Cannot be null.</param>
        protected override void OnPopupClosed(PopupCloseMode closeMode)
        {
            base.OnPopupClosed(closeMode);
            var memoEdit = this.GetMemoEdit(this);
            if (memoEdit != null)
            {
                // Removing a new delegate works because delegates for the same target and method
                // compare equal.
                memoEdit.EditValueChanging -= new ChangingEventHandler(this.memoEdit_EditValueChanging);
                memoEdit.EditValueChanged -= new EventHandler(this.memoEdit_EditValueChanged);
                memoEdit.KeyDown -= new KeyEventHandler(this.memoEdit_KeyDown);
                memoEdit.KeyPress -= new KeyPressEventHandler(this.memoEdit_KeyPress);
            }

            if (this.ValidationSettings != null)
            {
                var fixedText = this.Text;
                // Text is rewritten only when ValidateAndFix returns true.
                if (this.ValidationSettings.ValidateAndFix(ref fixedText))
                {
                    this.Text = fixedText;
                }
            }
        }

        /// <summary>
        /// Opens the drop-down list when the space key is pressed and the list is not already open.
        /// </summary>
        /// <param name="e">The key press event data.</param>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            // The base handler runs first. Marking the space as handled keeps it from being typed
            // into the text.
            base.OnKeyPress(e);
            if (e.KeyChar == ' ' && !this.IsPopupOpen)
            {
                this.DoShowPopup();
                e.Handled = true;
            }
        }

        #region Event handlers

        /// <summary><see cref="BoundValueChanged"/> Receive an event from the base control indicating the bound value has changed.</summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="e">The event data.</param>
        private void DataEntryDropDownTextBox_TextChanged(object sender, EventArgs e)
        {
            if (this.BoundValueChanged != null)
            {
                this.BoundValueChanged(sender, e);
            }
        }

        private void DataEntryDropDownTextBox_Validating(object sender, CancelEventArgs e)
        {
            // When ValidateAndReportError returns true, the error text is shown and cancelling
            // keeps the focus in this control.
            if (this.ValidationSettings != null && this.ValidationSettings.ValidateAndReportError(Convert.ToString(this.EditValue)))
            {
                this.ErrorText = this.ValidationSettings.ErrorMessage;
                e.Cancel = true;
            }
        }

        private void memoEdit_EditValueChanging(object sender, ChangingEventArgs e)
        {
            if (_maskType == MaskType.None)
            {
                return;
            }

            // Non-string or empty new values pass through unchanged.
            var temp = e.NewValue as string;
            if (string.IsNullOrEmpty(temp))
            {
                return;
            }

            string finalString = temp;
            // Typed characters are filtered in KeyPress; only text entered right after Ctrl+V is
            // filtered here.
            if (_isPasting)
            {
                // With "[0-9]*", the pasted text "12ab3" yields the matches "12", "3" and several
                // empty ones, which join to "123".
                var workRegex = new Regex(this.StringMask);
                StringBuilder newString = new StringBuilder();
                foreach (Match match in workRegex.Matches(finalString))
                {
                    newString.Append(match.Value);
                }

                if (newString.Length > 0)
                {
                    finalString = newString.ToString();
                }
                else
                {
                    // If no allowed characters remain, the previous text is kept, or an empty
                    // string if the old value was not a string.
                    finalString = e.OldValue as string ?? string.Empty;
                }

                if (this.ValidationSettings != null)
                {
                    // Lower-case conversion wins when both flags are set.
                    if (this.ValidationSettings.ConvertToLowerCase)
                    {
                        finalString = finalString.ToLower();
                    }
                    else if (this.ValidationSettings.ConvertToUpperCase)
                    {
                        finalString = finalString.ToUpper();
                    }
                }

                // Cleared so that later edits are not filtered as a paste.
                _isPasting = false;
            }

            if (temp != finalString)
            {
                var oldPosition = this.SelectionStart;
                e.NewValue = finalString;
                var total = temp.Length - finalString.Length;
                // The caret moves back by the number of removed characters. A caret at 5 after
                // pasting "12ab3" filtered to "123" moves back by 2 to position 3.
                _newPosition = oldPosition - total;
            }
        }

        private void memoEdit_EditValueChanged(object sender, EventArgs e)
        {
            // Applied only after the new value is committed, then reset to -1 so it applies once.
            if (_newPosition >= 0)
            {
                this.SelectionStart = _newPosition;
                _newPosition = -1;
            }
        }

        private void memoEdit_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Keys pressed with Ctrl or Alt pass unfiltered, so shortcuts such as Ctrl+V still
            // reach the editor. Shift alone is still filtered.
            if ((ModifierKeys & ~Keys.Shift) != 0)
            {
                return;
            }

            // Backspace (character 8) is always allowed.
            if (e.KeyChar == Convert.ToChar(8))
            {
                return;
            }

            if (this.ValidationSettings != null)
            {
                if (this.ValidationSettings.ConvertToLowerCase)
                {
                    // Case is converted before the mask test, so with upper-case on, 'a' is tested
                    // and entered as 'A'.
                    e.KeyChar = char.ToLower(e.KeyChar);
                }
                else if (this.ValidationSettings.ConvertToUpperCase)
                {
                    e.KeyChar = char.ToUpper(e.KeyChar);
                }
            }

            if (!this.CharacterAllowed(e.KeyChar))
            {
                // Marking the key as handled discards the character.
                e.Handled = true;
            }
        }

        private void memoEdit_KeyDown(object sender, KeyEventArgs e)
        {
            // Every key-down rewrites the flag, so it is true only when the last key pressed was
            // Ctrl+V.
            _isPasting = e.Control && e.KeyCode == Keys.V;
        }

        #endregion Event handlers
    }
}
