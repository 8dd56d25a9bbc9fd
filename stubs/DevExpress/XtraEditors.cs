// Stand-in for DevExpress.XtraEditors and .Popup (DevExpress WinForms suite, not served), built on System.Windows.Forms:
// MemoEdit (a multi-line text box whose changes can be vetted), MemoExEdit (a text box with a drop-down button
// opening a MemoExPopupForm that edits the text in a memo, where typing goes; OK or Ctrl+Enter takes the text, Cancel or Esc drops it)
// and SearchControl (a text box that filters its client a moment after the last key stroke).
using System;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Popup;
using DevExpress.XtraEditors.Repository;

namespace DevExpress.XtraEditors
{
    public class MemoEdit : TextBox
    {
        private string _value = string.Empty;
        private bool _changing;

        public MemoEdit()
        {
            Multiline = true;
            AcceptsReturn = true;
        }

        public event ChangingEventHandler EditValueChanging;

        public event EventHandler EditValueChanged;

        /// <summary>
        /// Unlike DevExpress, which raises EditValueChanging before the value changes, this stub
        /// raises it after the box already shows the new text. On Cancel it puts the old text back
        /// and moves the caret to the end. For example, typing "c" into "ab" shows "abc" first and
        /// then reverts to "ab". EditValueChanged and TextChanged fire only when the accepted text
        /// differs from the last accepted value.
        /// </summary>
        protected override void OnTextChanged(EventArgs e)
        {
            if (_changing || Text == _value) return;
            ChangingEventArgs args = new ChangingEventArgs(_value, Text);
            if (EditValueChanging != null) EditValueChanging(this, args);
            string accepted = args.Cancel ? _value : Convert.ToString(args.NewValue);
            if (accepted != Text)
            {
                _changing = true;
                Text = accepted;
                SelectionStart = accepted.Length;
                _changing = false;
            }
            if (accepted == _value) return;
            _value = accepted;
            base.OnTextChanged(e);
            if (EditValueChanged != null) EditValueChanged(this, e);
        }
    }

    public class MemoExEdit : TextBox
    {
        private readonly Button _dropDownButton = new Button();
        private readonly RepositoryItemMemoExEdit _properties;
        private readonly ErrorProvider _errorProvider = new ErrorProvider();
        private MemoExPopupForm _popup;

        public MemoExEdit()
        {
            _dropDownButton.Text = "...";
            _dropDownButton.Width = 18;
            _dropDownButton.Dock = DockStyle.Right;
            _dropDownButton.Cursor = Cursors.Default;
            _dropDownButton.Click += (sender, e) => { if (IsPopupOpen) ClosePopup(PopupCloseMode.Normal); else DoShowPopup(); };
            Controls.Add(_dropDownButton);
            _properties = new RepositoryItemMemoExEdit(this, _dropDownButton);
        }

        public RepositoryItemMemoExEdit Properties
        {
            get { return _properties; }
        }

        /// <summary>
        /// The value is always held as the box's text, so setting null reads back as an empty
        /// string and a number reads back as a string, unlike DevExpress, which keeps the object
        /// that was assigned.
        /// </summary>
        public object EditValue
        {
            get { return Text; }
            set { Text = Convert.ToString(value); }
        }

        /// <summary>The error shown by an icon beside the edit; empty hides it.</summary>
        public string ErrorText
        {
            get { return _errorProvider.GetError(this); }
            set { _errorProvider.SetError(this, value); }
        }

        public ErrorIconAlignment ErrorIconAlignment
        {
            get { return _errorProvider.GetIconAlignment(this); }
            set { _errorProvider.SetIconAlignment(this, value); }
        }

        public MemoExPopupForm PopupWindow
        {
            get { return _popup; }
        }

        protected MemoExPopupForm PopupForm
        {
            get { return _popup; }
        }

        public bool IsPopupOpen
        {
            get { return _popup != null && _popup.Visible; }
        }

        /// <summary>As in DevExpress, the text is edited in the popup: typed characters do not go into the edit box.</summary>
        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (!char.IsControl(e.KeyChar) || e.KeyChar == '\b')
                e.Handled = true;
        }

        protected virtual void DoShowPopup()
        {
            if (IsPopupOpen) return;
            if (_popup == null) _popup = new MemoExPopupForm(this);
            MemoEdit memo = _popup.Memo;
            memo.MaxLength = MaxLength;
            memo.PasswordChar = PasswordChar;
            memo.ReadOnly = ReadOnly;
            memo.WordWrap = Properties.WordWrap;
            memo.ScrollBars = Properties.ScrollBars;
            memo.TextAlign = Properties.AppearanceDropDown.TextOptions.ToHorizontalAlignment();
            memo.Text = Text;
            _popup.FormBorderStyle = Properties.PopupSizeable ? FormBorderStyle.SizableToolWindow : FormBorderStyle.FixedToolWindow;
            _popup.ShowIcon = Properties.ShowIcon;
            _popup.MinimumSize = Properties.PopupFormMinSize;
            _popup.Size = Properties.PopupFormSize.IsEmpty ? new Size(Math.Max(Width, 144), 120) : Properties.PopupFormSize;
            _popup.Location = PointToScreen(new Point(0, Height));
            _popup.Show(FindForm());
            memo.Focus();
            OnPopupShown();
        }

        /// <summary>Closes the drop-down; Normal puts the memo's text in the edit.</summary>
        public void ClosePopup(PopupCloseMode closeMode)
        {
            if (!IsPopupOpen) return;
            if (closeMode == PopupCloseMode.Normal && !ReadOnly) EditValue = _popup.Memo.Text;
            if (Properties.PopupSizeable) Properties.PopupFormSize = _popup.Size;
            _popup.Hide();
            OnPopupClosed(closeMode);
        }

        protected virtual void OnPopupShown()
        {
        }

        protected virtual void OnPopupClosed(PopupCloseMode closeMode)
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_popup != null) _popup.Dispose();
                _errorProvider.Dispose();
            }
            base.Dispose(disposing);
        }
    }

    public class SearchControl : TextBox, ISearchControl
    {
        private readonly RepositoryItemSearchControl _properties = new RepositoryItemSearchControl();
        private readonly Timer _findTimer = new Timer();
        private ISearchControlClient _client;

        public SearchControl()
        {
            _findTimer.Tick += (sender, e) => ApplyFilter();
        }

        public RepositoryItemSearchControl Properties
        {
            get { return _properties; }
        }

        public ISearchControlClient Client
        {
            get { return _client; }
            set
            {
                if (_client != null) _client.SetSearchControl(null);
                _client = value;
                if (_client != null) _client.SetSearchControl(this);
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            _findTimer.Stop();
            if (_properties.FindDelay > 0)
            {
                _findTimer.Interval = _properties.FindDelay;
                _findTimer.Start();
            }
            else
            {
                ApplyFilter();
            }
        }

        private void ApplyFilter()
        {
            _findTimer.Stop();
            if (_client != null) _client.ApplyFindFilter(new SearchInfoBase(Text));
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) _findTimer.Dispose();
            base.Dispose(disposing);
        }
    }
}

namespace DevExpress.XtraEditors.Popup
{
    /// <summary>The drop-down of a MemoExEdit: a memo with OK and Cancel buttons.</summary>
    public class MemoExPopupForm : Form
    {
        private readonly MemoExEdit _owner;
        private readonly MemoEdit _memo = new MemoEdit();

        public MemoExPopupForm(MemoExEdit owner)
        {
            _owner = owner;
            ShowInTaskbar = false;
            ControlBox = false;
            StartPosition = FormStartPosition.Manual;
            // Nothing here closes the drop-down when the user clicks elsewhere or focus leaves it;
            // only OK, Cancel, Esc, Ctrl+Enter, the drop-down button or a close request end it.
            // DevExpress popups, by contrast, close on an outside click.
            KeyPreview = true;
            FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 30 };
            Button cancel = new Button { Text = "Cancel" };
            Button ok = new Button { Text = "OK" };
            cancel.Click += (sender, e) => _owner.ClosePopup(PopupCloseMode.Cancel);
            ok.Click += (sender, e) => _owner.ClosePopup(PopupCloseMode.Normal);
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            _memo.Dock = DockStyle.Fill;
            Controls.Add(_memo);
            Controls.Add(buttons);
        }

        internal MemoEdit Memo
        {
            get { return _memo; }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Escape) _owner.ClosePopup(PopupCloseMode.Cancel);
            else if (e.KeyCode == Keys.Enter && e.Control) _owner.ClosePopup(PopupCloseMode.Normal);
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                _owner.ClosePopup(PopupCloseMode.Cancel);
            }
        }
    }
}
