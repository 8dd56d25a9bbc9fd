namespace Seagull.Forms.Controls
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A TableLayoutPanel through which the background of its parent (the form's color or image) shows.
    /// </summary>
    public class TransparentTableLayoutPanel : TableLayoutPanel, ITransparentControl
    {
        public TransparentTableLayoutPanel()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
        }
    }
}
