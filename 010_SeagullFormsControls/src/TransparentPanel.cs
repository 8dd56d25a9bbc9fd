namespace Seagull.Forms.Controls
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A Panel through which the background of its parent (the form's color or image) shows.
    /// </summary>
    public class TransparentPanel : Panel, ITransparentControl
    {
        public TransparentPanel()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
        }
    }
}
