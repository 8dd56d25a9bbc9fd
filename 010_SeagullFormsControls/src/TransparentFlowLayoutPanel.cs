namespace Seagull.Forms.Controls
{
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// A FlowLayoutPanel through which the background of its parent (the form's color or image) shows.
    /// </summary>
    public class TransparentFlowLayoutPanel : FlowLayoutPanel, ITransparentControl
    {
        public TransparentFlowLayoutPanel()
        {
            SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            BackColor = Color.Transparent;
        }
    }
}
