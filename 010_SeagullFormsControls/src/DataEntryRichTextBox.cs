/*
 * The bound value is kept as RTF, and a text change or any context-menu click raises
 * BoundValueChanged. The context menu is built in OnHandleCreated from the Allow switches, so they
 * must be set before the handle exists; changing them later has no effect until the handle is
 * created again. Formatting reaches the selection through the SelectionFont, SelectionColor,
 * SelectionCharOffset, indent and alignment properties. Pictures go in by way of the clipboard.
 */
namespace Seagull.Forms.Controls
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A word processor input: formatted text whose context menu offers the formatting its switches allow; its bound
    /// value is the text in RTF.
    /// </summary>
    public class DataEntryRichTextBox : RichTextBox, IDataEntrySingleBinding
    {
        public event EventHandler BoundValueChanged;

        public bool AllowFontName { get; set; }
        public bool AllowFontSizeDropdown { get; set; }
        public bool AllowFontSizeButtons { get; set; }
        public bool AllowFontStyle { get; set; }
        public bool AllowSuperscriptAndSubscript { get; set; }
        public bool AllowFontColor { get; set; }
        public bool AllowLists { get; set; }
        public bool AllowParagraphIndent { get; set; }
        public bool AllowParagraphAlignment { get; set; }
        public bool AllowParagraphSpacing { get; set; }
        public bool AllowFindAndReplace { get; set; }
        public bool AllowChangeCase { get; set; }
        public bool AllowInsertPicture { get; set; }

        public string BoundValue
        {
            get { return Rtf; }
            set
            {
                // A value starting with the RTF header is loaded as RTF so its formatting
                // survives; any other value, null included, is assigned to Text as plain text.
                if (value != null && value.StartsWith(@"{\rtf"))
                    Rtf = value;
                else
                    Text = value;
            }
        }

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // This fires on every text change, so typing and assigning BoundValue both report the
            // value as changed.
            if (BoundValueChanged != null)
                BoundValueChanged(this, e);
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);
            // A new menu replaces ContextMenuStrip each time a handle is created.
            ContextMenuStrip menu = new ContextMenuStrip();
            menu.Items.Add("Cut", null, (s, a) => Cut());
            menu.Items.Add("Copy", null, (s, a) => Copy());
            menu.Items.Add("Paste", null, (s, a) => Paste());
            if (AllowFontName || AllowFontSizeDropdown || AllowFontStyle)
                menu.Items.Add("Font...", null, (s, a) => ChooseFont());
            if (AllowFontSizeButtons)
            {
                // SelectionFont can be null when the selection mixes fonts, so the control's Font
                // stands in. Shrink stops at 1 point: a size of 1.5 becomes Max(1, 0.5) = 1.
                menu.Items.Add("Grow Font", null, (s, a) => SetSelectionFont((SelectionFont ?? Font).Size + 1, (SelectionFont ?? Font).Style));
                menu.Items.Add("Shrink Font", null, (s, a) => SetSelectionFont(Math.Max(1, (SelectionFont ?? Font).Size - 1), (SelectionFont ?? Font).Style));
            }
            if (AllowFontStyle)
            {
                // XOR toggles one style and keeps the others: Bold on Regular gives Bold, and a
                // second click removes it. Each lambda captures its own loop variable.
                foreach (FontStyle style in new[] { FontStyle.Bold, FontStyle.Italic, FontStyle.Underline })
                    menu.Items.Add(style.ToString(), null, (s, a) => SetSelectionFont((SelectionFont ?? Font).Size, (SelectionFont ?? Font).Style ^ style));
            }
            if (AllowSuperscriptAndSubscript)
            {
                // The offset toggles: clicking Superscript on text at +4 resets it to 0, and on
                // subscripted text (-4) it sets +4.
                menu.Items.Add("Superscript", null, (s, a) => SelectionCharOffset = SelectionCharOffset > 0 ? 0 : 4);
                menu.Items.Add("Subscript", null, (s, a) => SelectionCharOffset = SelectionCharOffset < 0 ? 0 : -4);
            }
            if (AllowFontColor)
                menu.Items.Add("Color...", null, (s, a) => ChooseColor());
            if (AllowLists)
                menu.Items.Add("Bullets", null, (s, a) => SelectionBullet = !SelectionBullet);
            if (AllowParagraphIndent)
            {
                // The indent moves in steps of 20 pixels; Decrease stops at 0.
                menu.Items.Add("Increase Indent", null, (s, a) => SelectionIndent += 20);
                menu.Items.Add("Decrease Indent", null, (s, a) => SelectionIndent = Math.Max(0, SelectionIndent - 20));
            }
            if (AllowParagraphAlignment)
            {
                foreach (HorizontalAlignment alignment in new[] { HorizontalAlignment.Left, HorizontalAlignment.Center, HorizontalAlignment.Right })
                    menu.Items.Add("Align " + alignment, null, (s, a) => SelectionAlignment = alignment);
            }
            if (AllowParagraphSpacing)
                menu.Items.Add("Paragraph Spacing", null, (s, a) => SelectionHangingIndent = SelectionHangingIndent == 0 ? 10 : 0);
            if (AllowChangeCase)
            {
                menu.Items.Add("UPPERCASE", null, (s, a) => SelectedText = SelectedText.ToUpper());
                menu.Items.Add("lowercase", null, (s, a) => SelectedText = SelectedText.ToLower());
            }
            if (AllowFindAndReplace)
                menu.Items.Add("Find Next Selected", null, (s, a) => FindNext());
            if (AllowInsertPicture)
                menu.Items.Add("Insert Picture...", null, (s, a) => InsertPicture());
            // A second Click handler runs after each item's own action and raises
            // BoundValueChanged, because formatting changes such as color or font may not raise
            // TextChanged.
            foreach (ToolStripItem item in menu.Items)
                item.Click += (s, a) =>
                {
                    if (BoundValueChanged != null)
                        BoundValueChanged(this, EventArgs.Empty);
                };
            ContextMenuStrip = menu;
        }

        private void SetSelectionFont(float size, FontStyle style)
        {
            Font font = SelectionFont ?? Font;
            SelectionFont = new Font(font.FontFamily, size, style);
        }

        private void ChooseFont()
        {
            using (FontDialog dialog = new FontDialog { Font = SelectionFont ?? Font })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    SelectionFont = dialog.Font;
            }
        }

        private void ChooseColor()
        {
            using (ColorDialog dialog = new ColorDialog { Color = SelectionColor })
            {
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    SelectionColor = dialog.Color;
            }
        }

        private void FindNext()
        {
            string text = SelectedText;
            // The search starts just past the current selection, and a found match becomes the new
            // selection; with nothing found it wraps to the start. An empty selection searches
            // nothing. Example: with "ab" selected at 0 in "ab ab", the search from 2 selects the
            // match at 3.
            int index = text.Length == 0 ? -1 : Find(text, SelectionStart + SelectionLength, RichTextBoxFinds.None);
            if (index < 0 && text.Length > 0)
                Find(text, 0, RichTextBoxFinds.None);
        }

        private void InsertPicture()
        {
            using (OpenFileDialog dialog = new OpenFileDialog { Filter = "Images|*.png;*.jpg;*.jpeg;*.bmp;*.gif" })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                // The picture is pasted through the clipboard, so earlier clipboard content is put
                // back afterwards; when the clipboard held nothing, the image stays on it.
                IDataObject saved = Clipboard.GetDataObject();
                Clipboard.SetImage(Image.FromFile(dialog.FileName));
                Paste();
                if (saved != null)
                    Clipboard.SetDataObject(saved);
            }
        }
    }
}
