namespace Seagull.Forms.Controls
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A text of a data entry form; its access key (&amp;) moves the focus to the input control it is linked to.
    /// </summary>
    public class DataEntryLabel : Label, ITransparentControl
    {
        private bool _isParagraph;

        public DataEntryLabel()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
            UseMnemonic = true;
            AutoEllipsis = true;
        }

        /// <summary>The name of the input control the label stands for.</summary>
        public string LinkedControlName { get; set; }

        /// <summary>The input control the label stands for.</summary>
        public Control LinkedControl { get; set; }

        /// <summary>Whether the text wraps as a paragraph (else it is one line, cut with an ellipsis).</summary>
        public bool IsParagraph
        {
            get { return _isParagraph; }
            set
            {
                _isParagraph = value;
                AutoEllipsis = !value;
            }
        }

        protected override bool ProcessMnemonic(char charCode)
        {
            if (LinkedControl != null && LinkedControl.CanFocus && Enabled && IsMnemonic(charCode, Text))
            {
                LinkedControl.Focus();
                return true;
            }
            return base.ProcessMnemonic(charCode);
        }
    }
}
