/*
 * Shows help text read-only, wrapped and vertically scrollable in a small tool window with one OK
 * button, centred on its parent and kept out of the taskbar.
 */
namespace Seagull.Forms.Controls
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// Shows the help text of a data entry form.
    /// </summary>
    public class HelpForm : Form
    {
        private readonly TextBox _text = new TextBox();

        public HelpForm()
        {
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
            _text.Multiline = true;
            _text.ReadOnly = true;
            _text.ScrollBars = ScrollBars.Vertical;
            _text.Dock = DockStyle.Fill;
            Controls.Add(_text);
            Controls.Add(ok);
            // One button serves as both accept and cancel, so Enter and Escape both close the
            // dialog with DialogResult.OK.
            AcceptButton = CancelButton = ok;
            Text = "Help";
            ClientSize = new Size(360, 240);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            StartPosition = FormStartPosition.CenterParent;
            ShowInTaskbar = false;
        }

        public string HelpText
        {
            get { return _text.Text; }
            // Line breaks are normalised in two passes so text with "\n" or "\r\n" endings shows
            // as separate lines, e.g. "a\nb\r\nc" becomes "a\r\nb\r\nc"; null passes through.
            set { _text.Text = value == null ? null : value.Replace("\r\n", "\n").Replace("\n", "\r\n"); }
        }
    }
}
